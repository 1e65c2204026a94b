/*
 * A dockable tool shows the variables of the IEC project that belongs to the active editor
 * document. While awake it listens to active-document changes and to changes in the global IEC
 * item collection. Every event re-derives the project from the active document and hands it to the
 * embedded editor. Hibernating removes both handlers and clears the editor. Saving and loading the
 * tool layout also writes and reads the editor's column settings.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Aga.Controls.Tree;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Web;
using System.Collections.Concurrent;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.PlugIns.IECProjectProvider.Windows;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Interaction logic for VariablesEditorControl.xaml
    /// </summary>
    public partial class IECVariablesToolControl : UserControl, IToolControl
    {
        public static ToolFactory Factory
        {
            get { return _factory; }
        }
        /// <summary>
        /// This field must stay above _factory, because static initializers run in textual order.
        /// Otherwise the factory would receive a null position.
        /// </summary>
        private static ToolPositionSettings _defaultPosition =
            new ToolPositionSettings(true, DockHint.Right, SizeToContent.Manual) { fwidth = 200, fheight = 500 };
        private static ToolFactory<IECVariablesToolControl> _factory = new ToolFactory<IECVariablesToolControl>(_defaultPosition);

        public ITool Tool { get { return _tool; } }
        private MyTool _tool;

        /// <summary>
        /// Focus goes to the editor's tree when the tool is activated.
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get { return __Editor.__tree; }
        }

        /// <summary>
        /// _tool is created first because Tool.Title reads it. __Editor only exists after
        /// InitializeComponent, so it gets the tool last.
        /// </summary>
        public IECVariablesToolControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
            Tool.Title = Properties.Localizable.TitleVariables;
            __Editor.Tool = this.Tool;
        }

        /// <summary>
        /// Any change to the IEC item collection recomputes the context rather than applying the
        /// change itself.
        /// </summary>
        public void IECCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetContextFromActiveEditor();
        }

        public void ActiveDocumentChangedHandler(object sender, EventArgs e)
        {
            SetContextFromActiveEditor();
        }

        /// <summary>
        /// Nothing happens for a null variable or before the editor exists.
        /// </summary>
        internal void Select(ProjectItemVar v)
        {
            if (__Editor != null && v != null)
                __Editor.SelectedVariable = v;
        }

        internal void SetContext(IECProject context)
        {
            // protected projects do not show their variables
            if (context != null && context.IsProtected)
                context = null;

            // A null context, including one cleared because the project is protected, clears the
            // project the editor holds.
            __Editor.Project = context;
        }

        /// <summary>
        /// The chain runs main window, active document, K5EditorControl, its Control's Context, and
        /// then that item's IECProject. A null at any step, or a document of another type, leaves
        /// project null, and SetContext then clears the editor.
        /// </summary>
        internal void SetContextFromActiveEditor()
        {
            IMainWindow mainWindow = Tool.MainWindow;
            IECProject project = null;
            IDocumentContainer document = mainWindow == null ? null : mainWindow.ActiveDocument;
            if (document != null && document.Content is K5EditorControl)
            {
                IECItem item = null;
                K5EditorControl editor = document.Content as K5EditorControl;
                if (editor.Control != null)
                    item = editor.Control.Context;

                if (item != null)
                    project = item.IECProject;
            }
            SetContext(project);
        }

        class MyTool : Tool<IECVariablesToolControl>
        {
            internal MyTool(IECVariablesToolControl control)
                : base(control, _factory)
            {
            }
            protected override void OnHibernate()
            {
                // A fresh delegate removes the handler added in OnWakeUp, because delegate
                // equality compares target and method.
                MainWindow.ActiveDocumentChanged -= new EventHandler<ActiveDocumentChangedEventArgs>(_control.ActiveDocumentChangedHandler);
                IECControllerItemFactory.IECItems.CollectionChanged -= new NotifyCollectionChangedEventHandler(_control.IECCollectionChangedEventHandler);
                // Clearing the project drops the editor's hold on it while the tool sleeps.
                _control.__Editor.Project = null;
                base.OnHibernate();
            }
            protected override void OnWakeUp()
            {
                MainWindow.ActiveDocumentChanged += new EventHandler<ActiveDocumentChangedEventArgs>(_control.ActiveDocumentChangedHandler);
                IECControllerItemFactory.IECItems.CollectionChanged += new NotifyCollectionChangedEventHandler(_control.IECCollectionChangedEventHandler);
                // The context is set at once, so the tool shows the current document without
                // waiting for the next event.
                _control.SetContextFromActiveEditor();
                base.OnWakeUp();
            }
         /// <summary>
         /// Column properties are written into the same element after the base tool settings.
         /// FromXML reads them back in the same order.
         /// </summary>
         protected override bool ToXml(XElement xeContent)
            {
                base.ToXml(xeContent);
                _control.__Editor.StoreColumnProps(xeContent);
                return true;
            }
            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);
                _control.__Editor.RestoreColumnProps(xeToolContent);
            }
        }
    }
}
