/*
 * Backs the properties tool window, which shows the active elements of the main window's current
 * document in a property grid host and lists all of that document's elements in a combo box. The
 * document's content is used only if it is an IActiveElementProvider, and the Context setter moves
 * every event subscription and grid provider from the old provider to the new one. Selection flows
 * both ways: provider changes update the grid and the combo, and a user choice in the combo goes
 * back through SetActiveElements. Hibernation drops these subscriptions, and wake-up rebuilds them
 * from the current active document.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel.Design;

using Jalvador.TGDLib;
using Jalvador.SharedLibrary;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Microsoft.Win32;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class PropertiesControl : UserControl, IToolControl
    {
        #region static components
        static ToolPositionSettings _defaultPosition = new ToolPositionSettings(System.Windows.SizeToContent.Manual);
        static ToolFactory<PropertiesControl> _factory = new ToolFactory<PropertiesControl>(_defaultPosition);

        public static ToolFactory Factory { get { return _factory; } }

        public ITool Tool { get { return _tool; } }

        public IInputElement DefaultFocusedElement { get { return null; } }

        #endregion
        /// <summary>
        /// Tool wrapper that ties the control's subscriptions to the tool's hibernate and wake-up
        /// cycle.
        /// </summary>
        private class MyTool : Tool<PropertiesControl>
        {
            internal MyTool(PropertiesControl control)
                : base(control, _factory)
            {
                Title = Localizable.tProperties;
            }
            protected override void OnHibernate()
            {
                MainWindow.ActiveDocumentChanged -= _control.OnActiveDocumentChanged;
                // Setting Context to null runs the setter's detach path, which unhooks the
                // provider's events and clears the grid's descriptor providers.
                _control.Context = null;
                if (_control._activeDocument != null)
                {
                    _control._activeDocument.ContentChanged -= _control.OnActiveDocumentContentChanged;
                    _control._activeDocument = null;
                }
                base.OnHibernate();
            }
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                // Removing before adding keeps a single subscription even if OnWakeUp runs twice
                // without an OnHibernate in between.
                MainWindow.ActiveDocumentChanged -= _control.OnActiveDocumentChanged;
                MainWindow.ActiveDocumentChanged += _control.OnActiveDocumentChanged;
                _control.SetCurrentContext();
            }
        }
        private MyTool _tool;

        public PropertiesControl()
        {
            _tool = new MyTool(this);

            InitializeComponent();
        }

 
        /// <summary>
        /// Re-resolves Context from the main window's active document. If the document's content is
        /// not yet an element provider, the method listens for ContentChanged and runs again when
        /// the content changes. The previous document's ContentChanged handler is removed first, so
        /// only one document is watched at a time.
        /// </summary>
        internal void SetCurrentContext()
        {
            IDocumentContainer activeDoc = _tool.MainWindow.ActiveDocument;
            if (_activeDocument != null)
            {
                _activeDocument.ContentChanged -= OnActiveDocumentContentChanged;
            }

            Context = activeDoc == null ? null : activeDoc.Content as IActiveElementProvider;
            if (Context == null && activeDoc != null)
            {
                activeDoc.ContentChanged -= OnActiveDocumentContentChanged;
                activeDoc.ContentChanged += OnActiveDocumentContentChanged;
            }
            _activeDocument = activeDoc;
        }

        private void OnActiveDocumentChanged(object sender, EventArgs args)
        {
            SetCurrentContext();
        }
        private void OnActiveDocumentContentChanged(object sender, EventArgs args)
        {
            SetCurrentContext();
        }

        IDocumentContainer _activeDocument;
        IActiveElementProvider _context = null;

        public IActiveElementProvider Context
        {
            get { return _context; }
            set
            {
                // Assigning the same provider again does nothing, so its events are not subscribed
                // twice.
                if (_context != value)
                {
                    if (_context != null)
                    {
                        _context.ActiveElementChanged -= OnActiveElementChanged;
                        _context.ElementCollectionChanged -= OnElementCollectionChanged;
                        IPropertyGridDescriptorsProvider p = _context as IPropertyGridDescriptorsProvider;
                        if (p != null)
                        {
                            __InstanceHost.ClearValue(PropertyGridInstanceHostControl.PropertyDescriptorsProviderProperty);
                            __InstanceHost.ClearValue(PropertyGridInstanceHostControl.EventDescriptorsProviderProperty);
                            p.PropertyDescriptorsChanged -= OnPropertyDescriptorsChanged;
                            p.EventDescriptorsChanged -= OnEventDescriptorsChanged;
                        }

                    }
                    _context = value;
                    if (_context != null)
                    {
                        _context.ActiveElementChanged += OnActiveElementChanged;
                        _context.ElementCollectionChanged += OnElementCollectionChanged;
                        IEnumerable<object> acts = _context.GetActiveElements;
                        // An empty active set yields an empty array here, while
                        // OnActiveElementChanged turns an empty set into null.
                        __InstanceHost.Instances = acts == null ? null : acts.ToArray();
                        IPropertyGridDescriptorsProvider p = _context as IPropertyGridDescriptorsProvider;
                        if (p != null)
                        {
                            __InstanceHost.PropertyDescriptorsProvider = p.PropertyDescriptorsProvider;
                            __InstanceHost.EventDescriptorsProvider = p.EventDescriptorsProvider;
                            p.PropertyDescriptorsChanged += OnPropertyDescriptorsChanged;
                            p.EventDescriptorsChanged += OnEventDescriptorsChanged;
                        }

                        IEnumerable<object> allEls = _context.GetAllElements;
                        // The flag is cleared while ItemsSource and SelectedItem are set from
                        // code, so ComboBox_SelectionChanged does not push this selection back
                        // into the provider.
                        _selectionChangedInComboBox = false;
                        __comboItems.ItemsSource = allEls;
                        // The combo shows an item only when exactly one element is active; with
                        // zero or several it shows no selection, though the grid still receives
                        // every active element.
                        __comboItems.SelectedItem =
                            (acts == null || acts.Count() != 1)
                                ? null
                                : acts.FirstOrDefault();
                        _selectionChangedInComboBox = true;
                    }
                    else
                    {
                        __InstanceHost.Instances = null;
                        __InstanceHost.PropertyDescriptorsProvider = null;
                        __comboItems.ItemsSource = null;
                    }
                }
            }
        }
        private void OnPropertyDescriptorsChanged(object sender, EventArgs e)
        {
            __InstanceHost.DeferredUpdateProperties();
        }
        private void OnEventDescriptorsChanged(object sender, EventArgs e)
        {
            __InstanceHost.DeferredUpdateEvents();
        }

        /// <summary>
        /// The element list is reread from the provider on every collection change, without
        /// touching the active selection.
        /// </summary>
        private void OnElementCollectionChanged(object sender, EventArgs e)
        {
            if (_context != null)
            {
                __comboItems.ItemsSource = _context.GetAllElements;
            }
            else
            {
                __comboItems.ItemsSource = null;
            }
        }

        private void OnActiveElementChanged(object sender, EventArgs args)
        {
            // Once the dispatcher starts shutting down, the grid is emptied instead of refreshed.
            if (_context != null && !Dispatcher.HasShutdownStarted)
            {
                IEnumerable<object> acts = _context.GetActiveElements;
                __InstanceHost.Instances = (acts != null && acts.Any()) ? acts.ToArray() : null;
                _selectionChangedInComboBox = false;
                __comboItems.SelectedItem = (acts != null && acts.Count() == 1) ? acts.FirstOrDefault() : null;
                _selectionChangedInComboBox = true;
            }
            else
            {
                __InstanceHost.Instances = null;
            }
        }
        bool _selectionChangedInComboBox = true;

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A user pick sets exactly one active element; clearing the combo sets none, passed as
            // null.
            if (_selectionChangedInComboBox && this.Context != null)
            {
                Context.SetActiveElements(
                    __comboItems.SelectedItem == null ?
                        null :
                    new object[] { __comboItems.SelectedItem });
            }
        }
    }
}
