/*
 * A tool window whose content follows the active document: when that document's content implements
 * IToolBoxContentProvider, its ToolBoxContent is shown here. On wake-up, MyTool subscribes to the
 * main window's ActiveDocumentChanged and refreshes at once. Each change is queued onto the
 * control's dispatcher and calls SetCurrentContext, which unhooks the previous document, shows the
 * new provider's content and listens for later "ToolBoxContent" changes. On hibernate, it
 * unsubscribes and ReleaseContext clears the content.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// ToolBoxControl displays the content of other tools.
    /// This a default placeholder control is for when there is no tool content or target.
    /// </summary>
    public partial class ToolBoxControl : UserControl, IToolControl
    {
        #region IToolControl

        private MyTool _tool;
        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            // Focus goes to the shown content when that content is an input element, and to
            // nothing otherwise.
            get { return Content as IInputElement; }
        }

        #endregion

        /// <summary>
        /// Docked on the right, with a manual size of 200 by 500.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(true, DockHint.Right, SizeToContent.Manual)
        {
            // width and height in coordinates from DefaultPositionOnMainWindow.
            fwidth = 200,
            fheight = 500
        };
        private static ToolFactory<ToolBoxControl> _factory = new ToolFactory<ToolBoxControl>(_defaultPosition);

        /// <summary>
        /// Gets the tool box factory.
        /// </summary>
        /// <value>The tool box factory.</value>
        public static ToolFactory<ToolBoxControl> Factory
        {
            get { return _factory; }
        }

        /// <summary>
        /// The one document content currently being observed; it is unhooked before any other is
        /// hooked or the context is released.
        /// </summary>
        private INotifyPropertyChanged _npp;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBoxControl"/> class.
        /// and create the tool class, then call the initialise component.
        /// </summary>
        public ToolBoxControl()
        {
            _tool = new MyTool(this);

            InitializeComponent();

            Tool.Title = StringTable.TitleToolbox;
        }

        #region Support functions

        public void ActiveDocumentChangedHandler(object sender, EventArgs e)
        {
            // Queued on the control's dispatcher, so the refresh runs later on the UI thread
            // whichever thread raised the event.
            this.Dispatcher.BeginInvoke(new Action(() => SetCurrentContext()));
        }

        internal void ReleaseContext()
        {
            if (_npp != null)
            {
                _npp.PropertyChanged -= OnContextPropertyChanged;
                _npp = null;
            }

            Content = null;
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the document are ignored.
            if (e.PropertyName == "ToolBoxContent")
            {
                IToolBoxContentProvider provider = sender as IToolBoxContentProvider;
                if (provider != null)
                {
                    Content = provider.ToolBoxContent;
                }
            }
        }

        internal void SetCurrentContext()
        {
            // for context change - disconnect property changed notify of past
            if (_npp != null)
            {
                // Unhooking first keeps the old document from replacing Content after the active
                // document has changed.
                _npp.PropertyChanged -= OnContextPropertyChanged;
                _npp = null;
            }

            UIElement content = null;

            IMainWindow mainWin = Tool.MainWindow;
            IDocumentContainer cont = mainWin == null ? null : mainWin.ActiveDocument;
            if (cont != null)
            {
                IToolBoxContentProvider provider = cont.Content as IToolBoxContentProvider;
                if (provider != null)
                {
                    content = provider.ToolBoxContent;
                    // Property changes are watched only for content that is also a provider.
                    _npp = cont.Content as INotifyPropertyChanged;
                    if (_npp != null)
                    {
                        _npp.PropertyChanged += OnContextPropertyChanged;
                    }
                }
            }

            // Content becomes null when there is no main window, no active document or no
            // provider.
            Content = content; // can be none
        }

        #endregion

        private class MyTool : Tool<ToolBoxControl>
        {
            internal MyTool(ToolBoxControl control)
                : base(control, _factory)
            {
            }

            protected override void OnHibernate()
            {
                MainWindow.ActiveDocumentChanged -= _control.ActiveDocumentChangedHandler;
                _control.ExecuteInUIContext(() => { _control.ReleaseContext(); });
                base.OnHibernate();
            }

            protected override void OnWakeUp()
            {
                // Removing the handler before adding it keeps repeated wake-ups from stacking
                // handlers.
                MainWindow.ActiveDocumentChanged -= _control.ActiveDocumentChangedHandler;
                MainWindow.ActiveDocumentChanged += _control.ActiveDocumentChangedHandler;

                // Refreshes right away, so the content matches the document that is already
                // active.
                _control.ActiveDocumentChangedHandler(this, EventArgs.Empty);

                base.OnWakeUp();
            }
        }
    }
}
