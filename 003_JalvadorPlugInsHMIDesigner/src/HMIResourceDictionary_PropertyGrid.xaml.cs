/*
 * Code-behind for a WPF resource dictionary of property-grid templates, whose event handlers
 * finish setting up template parts as they load or are clicked. One handler gives a name editor's
 * validation rule its text box, and one labels the "set as default" menu item with the component
 * types of the editor's active elements. Another opens a button's context menu, and another fills
 * the locale combo box with locales sorted by display name. LocaleInfo pairs a locale name with a
 * readable display name for that combo box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;
using System.ComponentModel;
using System.Windows.Data;
using Jalvador.SharedLibrary;
using System.Globalization;
using System.Windows;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for HMIResourceDictionary_PropertyGrid.xaml
    /// </summary>
    public partial class HMIResourceDictionary_PropertyGrid : ResourceDictionary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HMIResourceDictionary_PropertyGrid"/> class.
        /// </summary>
        public HMIResourceDictionary_PropertyGrid()
        {
            // Loads the XAML, which also attaches the handlers below to the template parts.
            InitializeComponent();
        }

        /// <summary>
        /// Handles the PartLoaded event of the control named EDITOR.
        /// Assigns the text box as scope of its ControlNameValidationRule
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ControlNameEditorEDITOR_PartLoaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Only the first validation rule of the Text binding is checked, and only a
                // ControlNameValidationRule there receives the text box as its Scope.
                Binding compiledBinding = BindingOperations.GetBinding(textBox, TextBox.TextProperty);
                if (compiledBinding != null && compiledBinding.ValidationRules != null && compiledBinding.ValidationRules.Count > 0)
                {
                    ControlNameValidationRule rule = compiledBinding.ValidationRules[0] as ControlNameValidationRule;
                    if (rule != null)
                    {
                        rule.Scope = textBox;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the menu header from the distinct runtime types of the editor's active elements,
        /// taking the Content type of any ContentHost wrapper instead of the wrapper itself.
        /// </summary>
        private void SetCurrentAsDefault_MenuItemLoaded(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                HMIPropertyItemDescriptor desc = menuItem.DataContext as HMIPropertyItemDescriptor;
                if (desc != null)
                {
                    HashSet<Type> types = new HashSet<Type>();
                    foreach (Object o in desc.EditorControl.GetActiveElements)
                    {
                        ContentHost host = o as ContentHost;
                        Type t = host != null ? host.Content.GetType() : o.GetType();
                        // The HashSet drops repeats, so three buttons and one label give two types
                        // and two names.
                        types.Add(t);
                    }
                    StringBuilder sb = new StringBuilder(32);
                    foreach (Type t in types)
                    {
                        // A type found through TGTFilter by its full name shows the component's
                        // Name; otherwise the plain CLR type name is used.
                        var component = desc.EditorControl.TGTFilter.FindComponent(t.FullName);
                        sb.Append(component != null ? component.Name : t.Name);
                        sb.Append(',');
                    }
                    // Cutting the last character drops the trailing comma, so "Button,Label,"
                    // becomes "Button,Label" before it goes into the localized format string.
                    menuItem.Header = string.Format(Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrSetAsDefaultForType0, sb.ToString(0, sb.Length - 1));
                }
            }
        }

        /// <summary>
        /// Opens the button's context menu anchored to the button; a button without a context menu
        /// is ignored.
        /// </summary>
        private void OnPropertyDisplayNameClick(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button != null && button.ContextMenu != null)
            {
                ContextMenu cm = button.ContextMenu;
                cm.PlacementTarget = button;
                cm.IsOpen = true;
            }
        }

        public class LocaleInfo
        {
            /// <summary>
            /// Stays null when the name is not a known culture.
            /// </summary>
            private CultureInfo _ci;
            public LocaleInfo(string name) 
            { 
                Name = name;
                // An unknown culture name is swallowed here, so DisplayName falls back to the raw
                // Name.
                try
                {
                    _ci = CultureInfo.GetCultureInfo(name);
                }
                catch (CultureNotFoundException)
                {
                }
            }
            public string Name { get; set; }
            public string DisplayName { get { return _ci == null ? Name : _ci.DisplayName; } }
        }

        /// <summary>
        /// If the client returns no locale list, ItemsSource is left as it was.
        /// </summary>
        private void LocaleEditor_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBoxWithNullElement combo = sender as ComboBoxWithNullElement;
            if (combo != null)
            {
                var serverLocales = TGILocalePicker.GetAvailableLocalesFromClient();
                if (serverLocales != null)
                {
                    List<LocaleInfo> temp = new List<LocaleInfo>(serverLocales.Count);
                    foreach (string n in serverLocales)
                    {
                        temp.Add(new LocaleInfo(n));
                    }
                    // Sorting uses string.Compare on the display names, so the combo lists
                    // readable names in order, not locale codes.
                    temp.Sort((x, y) => string.Compare(x.DisplayName, y.DisplayName));
                    combo.ItemsSource = temp;
                }
            }

        }
    }
}
