/*
 * A WPF user control for editing the binding of one variable; it works on a cloned copy of that
 * binding. Setting Variable clones the variable's binding into Binding, clears the cached list of
 * binding factories, and rebuilds the key and command bindings from those factories. When a
 * factory's command runs, the factory creates a new binding, which is validated and then stored in
 * Binding; the control then queues the in-place integer editor to switch into edit mode. A static
 * entry point sets up a standalone context menu with the same factories, but the created binding
 * is passed to a caller's callback instead. One resource dictionary is loaded lazily and shared by
 * every such menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public partial class BindingControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Edits act on this clone, not on the variable's own binding object.
        /// </summary>
        private VariableBinding _binding;
        private ProjectItemVar _variable;
        /// <summary>
        /// Static, so it is loaded on the first InitializeBindingContextMenu call and then shared
        /// by every menu set up afterwards.
        /// </summary>
        private static ResourceDictionary _bindingMenuRD;
        /// <summary>
        /// Cache for BindingTypes; null means the list is built again on the next read.
        /// </summary>
        private IEnumerable<VariableBindingFactory> _bindingTypes;

        public ProjectItemVar Variable
        {
            get { return _variable; }
            set
            {
                if (_variable != value)
                {
                    _variable = value;
                    // Setting Variable to null leaves Binding null.
                    Binding = _variable != null ? _variable.Binding.Clone() : null;
                    NotifyPropertyChanged("Variable");
                    // The cache is cleared before BindingTypes is announced, so listeners that
                    // re-read it get the list for the new controller.
                    _bindingTypes = null;
                    NotifyPropertyChanged("BindingTypes");

                    // When Variable becomes null, the existing input and command bindings stay in
                    // place.
                    if (_variable != null)
                        SetCommandBindings(this, BindingTypes);
                }
            }
        }

        /// <summary>
        /// Replaces every input and command binding on the element with one per factory. Every
        /// command goes to Cmd_BindTo_Execute, which finds the factory by matching the command.
        /// </summary>
        private void SetCommandBindings(UIElement element, IEnumerable<VariableBindingFactory> bindingTypes)
        {
            element.InputBindings.Clear();
            element.CommandBindings.Clear();

            foreach (VariableBindingFactory binding in bindingTypes)
            {
                // Some bindings may not supply a key binding
                if (binding.KeyBinding != null)
                    element.InputBindings.Add(binding.KeyBinding);
                // All have a command binding
                element.CommandBindings.Add(new CommandBinding(binding.Command, Cmd_BindTo_Execute));
            }
        }

        /// <summary>
        /// Same setup as SetCommandBindings, except the handler captures bindingTypes and the
        /// callback. The created binding goes to executedHandler without validation and is never
        /// stored in a control.
        /// </summary>
        private static void SetStandaloneContextMenuBindings(UIElement element, IEnumerable<VariableBindingFactory> bindingTypes, Action<VariableBinding> executedHandler)
        {
            ExecutedRoutedEventHandler handler = (sender, e) =>
            {
                VariableBindingFactory factory = null;

                // Commands are compared by reference, and the first matching factory is used.
                foreach (VariableBindingFactory f in bindingTypes)
                    if (f.Command == e.Command)
                    {
                        factory = f;
                        break;
                    }

                // If no factory matches or there is no callback, the command does nothing.
                if (factory != null && executedHandler != null)
                    executedHandler(factory.CreateBinding());
            };

            element.InputBindings.Clear();
            element.CommandBindings.Clear();

            foreach (VariableBindingFactory binding in bindingTypes)
            {
                // Some bindings may not supply a key binding
                if (binding.KeyBinding != null)
                    element.InputBindings.Add(binding.KeyBinding);
                // All have a command binding
                element.CommandBindings.Add(new CommandBinding(binding.Command, handler));
            }
        }

        /// <summary>
        /// The menu items are the factory objects themselves, so their look depends on the
        /// templates in the merged dictionary.
        /// </summary>
        public static void InitializeBindingContextMenu(ContextMenu menu, IController controller, Action<VariableBinding> executedHandler)
        {
            if (_bindingMenuRD == null)
                _bindingMenuRD = new ResourceDictionary { Source = new Uri("/IECProjectProvider.MPV3PlugIn;component/Windows/BindingsControlDictionary.xaml", UriKind.RelativeOrAbsolute) };
            
            // Add all binding templates from BindingsControlDictionary.xaml to the menu
            menu.Resources.MergedDictionaries.Add(_bindingMenuRD);

            // Set own style for menu items
            menu.ItemContainerStyle = menu.TryFindResource("ValueMenuItemStyle") as Style;
            // Both style lookups run after the merge, because TryFindResource searches the menu's
            // resources, which now include the shared dictionary.
            menu.Style = menu.TryFindResource("CommonContextMenu") as Style;

            // Add all binding types known for the controller
            IEnumerable<VariableBindingFactory> enumeration = VariableBindingFactory.GetKnownBindingTypes(controller);
            // The same enumeration instance feeds both the items and the command handler, so a
            // command resolves against the factories shown in the menu.
            menu.ItemsSource = enumeration;

            SetStandaloneContextMenuBindings(menu, enumeration, executedHandler);
        }

        public VariableBinding Binding
        {
            get { return _binding; }
            set
            {
                // Assigning the same instance again raises no notification.
                if (_binding != value)
                {
                    _binding = value;
                    NotifyPropertyChanged("Binding");
                }
            }
        }

        /// <summary>
        /// Sets the shared None binding and passes allowIncomplete as false. The click is ignored
        /// if the sender is not a FrameworkElement.
        /// </summary>
        private void OnBindingDeleteClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement editor = sender as FrameworkElement;
            if (editor == null)
                return;
            ApplyBindingCore(VariableBindingNone.Instance, false);
        }

        /// <summary>
        /// Returns true only for a non-null binding that passes validation; any error text is
        /// thrown away.
        /// </summary>
        private bool ApplyBindingCore(VariableBinding binding, bool allowIncomplete)
        {
            if (binding != null)
            {
                string unused = string.Empty;
                if (ValidateBindingCore(binding, ref unused, allowIncomplete))
                {
                    Binding = binding;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A binding a factory has just created may not be complete yet, so incomplete bindings are
        /// allowed here; the user fills in the value in the editor afterwards.
        /// </summary>
        private void Cmd_BindTo_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            VariableBindingFactory factory = null;

            foreach (VariableBindingFactory f in BindingTypes)
                if (f.Command == e.Command)
                {
                    factory = f;
                    break;
                }

            if (factory != null)
            {
                ApplyBindingCore(factory.CreateBinding(), true);

                // try to move focus to the beginning of the edit box
                InPlaceIntEditorControl editor = UIExtensions.FindVisualChildByType<InPlaceIntEditorControl>(this, true);
                // Edit mode is switched on later through the dispatcher. The check is repeated
                // when that runs, so an editor already in edit mode is left alone.
                if (editor != null)
                    Dispatcher.BeginInvoke(new Action(
                    delegate
                    {
                        if (!editor.IsInEditMode)
                            editor.IsInEditMode = true;
                    }));
            }
        }
        
        public IEnumerable<VariableBindingFactory> BindingTypes
        {
            get
            {
                // With no Variable, a null controller is passed to GetKnownBindingTypes.
                if (_bindingTypes == null)
                    _bindingTypes = VariableBindingFactory.GetKnownBindingTypes(Variable != null ? Variable.Controller : null);
                return _bindingTypes;
            }
        }

        public BindingControl()
        {
            // DataContext is set to the control itself before InitializeComponent, so the XAML
            // bindings resolve against this class's properties.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// With no binding or no Variable there is nothing to check, and the result is true. An
        /// incomplete binding fails when allowIncomplete is false, leaving errorString empty.
        /// Otherwise, issues marked CanBeOmitted are skipped, and the first other issue sets
        /// errorString to its description and fails the check.
        /// </summary>
        private bool ValidateBindingCore(VariableBinding binding, ref string errorString, bool allowIncomplete)
        {
            errorString = string.Empty;
            if (binding == null || Variable == null)
                return true;

            // Disallow breif moments when the binding is still empty
            if (!allowIncomplete && !binding.IsComplete)
                return false;

            IEnumerable<CompatibilityIssue> issues = VariableBinding.CheckBinding(Variable, binding, Variable.Controller);
            if (issues != null)
            {
                // Find the fist issue that cannot be omitted
                CompatibilityIssue issue = null;
                foreach (CompatibilityIssue ci in issues)
                    if (!ci.CanBeOmitted)
                    {
                        issue = ci;
                        break;
                    }
                if (issue != null)
                {
                    errorString = issue.Description;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validation only fills in errorString; its boolean result is not used. The result depends
        /// only on value: -1 is rejected, while 5 returns true even when errorString holds an
        /// issue.
        /// </summary>
        private bool ValidateBindingHandler(object sender, int value, ref string errorString)
        {
            errorString = string.Empty;

            FrameworkElement editor = sender as FrameworkElement;
            if (editor != null)
            {
                VariableBinding binding = editor.DataContext as VariableBinding;
                if (binding != null)
                    ValidateBindingCore(binding, ref errorString, false);

                return value != -1;
            }
            // If the sender is not a FrameworkElement, any value is accepted.
            return true;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // When no handlers are attached, the event is not raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When the editor template loads, edit mode is switched on through the same queued
        /// dispatcher step.
        /// </summary>
        private void OnInPlaceIntEditorControlLoaded(object sender, RoutedEventArgs e)
        {
            // try to move focus to the beginning of the edit box

            InPlaceIntEditorControl editor = sender as InPlaceIntEditorControl;
            if (editor != null)
                Dispatcher.BeginInvoke(new Action(
                    delegate
                    {
                        if (!editor.IsInEditMode)
                            editor.IsInEditMode = true;
                    }));
        }

        private void OnBindingTypesContextMenuLoaded(object sender, RoutedEventArgs e)
        {
            // Puts the factory commands on the menu itself, so menu items raising them reach
            // Cmd_BindTo_Execute.
            SetCommandBindings(sender as UIElement, BindingTypes);
        }
    }
}
