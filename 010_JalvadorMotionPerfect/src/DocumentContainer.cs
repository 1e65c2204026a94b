/*
 * Wraps one document's content so it can be hosted in an AvalonDock LayoutDocument. It keeps the
 * hosted document in step with the content's title, active state, close permission and close
 * events. Alongside the live Content it holds a hibernated snapshot, so content can be rebuilt on
 * demand. CreateFromId rebuilds a container from a restored layout document's ContentId and the
 * hibernated registry XML, then wakes it later on the dispatcher. When the layout document closes,
 * the contents are serialized first, the Closed event is raised, and then the container detaches
 * itself, leaves the MainWindow list and drops its content and bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using System.Windows.Data;
using Xceed.Wpf.AvalonDock.Layout;
using System.ComponentModel;
using Jalvador.SharedLibrary;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvador.MotionPerfect
{
    public class DocumentContainer : System.Windows.Controls.Control, IDocumentContainer
    {
        static DocumentContainer()
        {
            // Makes the theme style keyed on DocumentContainer apply to this control. The static
            // field initializers, including _myType, have already run by the time this constructor
            // body executes.
            DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
        }
        /// <summary>
        /// Static field initializers run in textual order, so this field must stay above the
        /// DependencyProperty registrations that pass _myType.
        /// </summary>
        private static Type _myType = typeof(DocumentContainer);

        public DocumentContainer( IHibernatedContent hibernated ):this(Guid.NewGuid(), hibernated) { }
        /// <summary>
        /// The ContentId has the form "document_" followed by 32 hex digits (Guid format "N"),
        /// which is what s_DocumentContentPrefix accepts in CreateFromId. Binding IsLocked to
        /// "Content.IsLocked" with this as Source makes the lock state follow whatever Content
        /// currently holds.
        /// </summary>
        private DocumentContainer(Guid id, IHibernatedContent hibernated)
        {
            ContentId = "document_" + id.ToString("N");
            _hibernated = hibernated;
            BindingOperations.SetBinding(this, IsLockedProperty, new System.Windows.Data.Binding("Content.IsLocked") { Source = this });
        }
        public string ContentId
        {
            get;
            private set;
        }
        #region properties

        /// <summary>
        /// Serialized form of the content, used to rebuild it in Awake. SaveLayout replaces it with
        /// a fresh snapshot whenever the live content can produce one.
        /// </summary>
        private IHibernatedContent _hibernated;

        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked", typeof(bool), _myType);
        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
                "Content",
                typeof(IDocumentControl),
                _myType,
                new PropertyMetadata(OnContentPropertyChanged));
        public IDocumentControl Content
        {
            get { return (IDocumentControl)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentContainer c = d as DocumentContainer;
            // The event is raised for every change of Content, including being set to null during
            // OnClosed.
            EventHandler handler = c.ContentChanged;
            if (handler != null)
                handler(c, EventArgs.Empty);
        }
        public event System.EventHandler ContentChanged;
        #endregion
        #region Title binding
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title",
                typeof(string),
                _myType,
                new PropertyMetadata(TitleChangedCallback));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        /// <summary>
        /// Any locally set Title is cleared before binding, and TitleChangedCallback then pushes
        /// each bound value on to the layout document.
        /// </summary>
        public void SetTitleBinding(BindingBase binding)
        {
            ClearValue(TitleProperty);
            BindingOperations.SetBinding(this, TitleProperty, binding);
        }
        static private void TitleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentContainer c = d as DocumentContainer;
            if (c != null)
                c.TitleChangedCallback(e);
        }
        private void TitleChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            // With no layout document attached, the title is kept only here; SetLayoutDocument
            // copies it across when one is attached.
            if (_ld != null)
                _ld.Title = Title;
        }
        #endregion
        /// <summary>
        /// The AvalonDock document currently hosting this container, or null while detached or
        /// after closing.
        /// </summary>
        private LayoutDocument _ld;
        /// <summary>
        /// Detaching unhooks the old document's events and clears its Content and ContentId, so the
        /// old document no longer points at this container. Attaching copies ContentId and Title
        /// and syncs IsActiveContent before subscribing. Passing null only detaches, as OnClosed
        /// does.
        /// </summary>
        public void SetLayoutDocument(LayoutDocument ld)
        {
            // Remove any company we are keeping
            if (_ld != null)
            {
                _ld.IsActiveChanged -= OnIsActiveChanged;
                _ld.Closing -= OnClosing;
                _ld.Closed -= OnClosed;
                _ld.Content = null;
                _ld.ContentId = null;
            }

            // Now register it
            _ld = ld;
            if (_ld != null)
            {
                _ld.Content = this;
                _ld.ContentId = ContentId;
                _ld.Title = Title;                
                IsActiveContent = _ld.IsActive;
                _ld.Closed += OnClosed;
                _ld.Closing += OnClosing;
                _ld.IsActiveChanged += OnIsActiveChanged ;
            }
        }

        private void OnIsActiveChanged(object sender, EventArgs e)
        {
            IsActiveContent = _ld.IsActive;
            FocusOnDefaultElement();
        }

        /// <summary>
        /// Sets focus on the default focused element of the content, if it has one.
        /// </summary>
        private void FocusOnDefaultElement()
        {
            // Focus is posted at Input priority so it runs after the pending activation work. The
            // conditions are checked again inside because the document may have been deactivated
            // or emptied before the callback runs.
            if (IsActiveContent && Content != null && Content.DefaultFocusedElement != null )
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => 
                {
                    if (IsActiveContent && Content != null)
                        MainWindow.SetFocusConditionally(Content.DefaultFocusedElement);
                }));
            }
        }


        #region Closing event forwarder
        public event System.EventHandler<System.ComponentModel.CancelEventArgs> Closing;
            /// <summary>
            /// The layout document's CancelEventArgs is passed on unchanged, so a subscriber that
            /// sets Cancel stops the close.
            /// </summary>
            private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            EventHandler<System.ComponentModel.CancelEventArgs> handler = Closing;
            if ( handler != null )
                handler(this, e);
 
        }
        #endregion
        #region Closed event forwarder
        public event System.EventHandler Closed;
        /// <summary>
        /// The order matters: Serialize needs Content still present, and subscribers to Closed
        /// still see the layout document attached. Only after that is the container detached and
        /// stripped.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            // Serialize the content first into the window hibernator before we 
            // remove this hierarchy
            Serialize();
            EventHandler handler = Closed;
            if (handler != null)
                handler(this, e);

            // Do away with the documentwindow data so the dangling doc will show that it
            // has nothing behind.
            SetLayoutDocument(null);
            // Remove this container from the MainWindow's list
            MainWindow.Instance.DocumentContainers.Remove( this );

            // Get rid of its contents
            Content = null;
            // Finally cut all references to the central idea
            DataContext = null;
            BindingOperations.ClearAllBindings(this);


        }
        #endregion
        #region serialization
        /// <summary>
        /// Stores the current Content's state through the main window's ItemContentsManager;
        /// OnClosed calls it before the content is discarded.
        /// </summary>
        public void Serialize()
        {
            MainWindow.Instance.ItemContentsManager.Serialize(Content);
        }
        /// <summary>
        /// Requires a non-null Content, as Awake ensures. The toolbar position is restored before
        /// the item contents are deserialized.
        /// </summary>
        public void Deserialize()
        {
            IToolBarContainer tb = Content.ToolBars;
            if (tb != null)
            {
                MainWindow.Instance.ToolBarManager.RestoreToolBarPosition(tb);
            }
            MainWindow.Instance.ItemContentsManager.Deserialize(Content);
        }
        #endregion
        #region IsActiveContentChanged
        public event System.EventHandler IsActiveContentChanged;
        /// <summary>
        /// This is true if the content is the active document in the main window.
        /// </summary>
        public bool IsActiveContent
        {
            get
            {
                return _isActiveContent;
            }
            private set
            {
                // The event fires only on a real change, so repeated IsActiveChanged notifications
                // with the same state are absorbed here.
                if (_isActiveContent != value)
                {
                    _isActiveContent = value;
                    var handler = IsActiveContentChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }
        private bool _isActiveContent = false;
        #endregion

        /// <summary>
        /// Accepts exactly "document_" plus 32 hex digits, in any case, and captures the digits as
        /// "id" for Guid.TryParse.
        /// </summary>
        private static readonly Regex s_DocumentContentPrefix = new Regex(@"^document_(?'id'[\da-f]{32})$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #region  AvalonDock load on demand
        /// <summary>
        /// If content is already live, the hosting document is re-docked, optionally activated and
        /// focused, and the existing Content is returned. Otherwise a hibernated snapshot is woken
        /// through AwakeIn, but only while the controller is synchronized, and is then
        /// deserialized. In every failing case, the layout document is closed and null is returned.
        /// </summary>
        public IDocumentControl Awake( bool activate )
        {
            MainWindow controllingWindow = MainWindow.Instance;
            if (controllingWindow == null) return null;
            if (Content != null)
            {
                if (_ld != null)
                {
                    _ld.DockAsDocument();
                    if (activate)
                    {
                        _ld.IsActive = true;
                    }
                    FocusOnDefaultElement();
                }

                return Content;
            }

            if (_hibernated != null)
            {
                // Without synchronization the document cannot be restored now, so it is closed
                // rather than left empty.
                if (controllingWindow.Controller.IsSynchronized)
                {
                    IDocumentControl awoken = _hibernated.AwakeIn(this, activate);
                    if (awoken != null)
                    {
                        Deserialize();
                        FocusOnDefaultElement();
                    }
                    return awoken;
                }
                else
                {
                    // Otherwise cannot awake without sync, not now
                    if (_ld != null)
                    {
                        _ld.Close();
                    }
                    return null;
                }
            }

            if (_ld != null)
            {
                _ld.Close();
            }

            return null;
        }
        /// <summary>
        /// A hibernation taken from the live Content is preferred, and the stored snapshot is used
        /// only when none can be produced. With neither, the result is false and completeMatch is
        /// false.
        /// </summary>
        public bool MatchContained(IHibernatedContent memo, out bool completeMatch)
        {
            IHibernatedContent live = HibernationManager.CreateHibernation(Content);
            if (live == null) live = _hibernated;
            if (live != null)
            {
                return live.Match(memo, out completeMatch);
            }
            completeMatch = false;
            return false;
        }
        public XElement SaveLayout()
        {
            // First check if there's a live hibernation wating to be saved first
            IHibernatedContent live = HibernationManager.CreateHibernation(Content);
            // Caching the fresh snapshot keeps _hibernated current for later MatchContained and
            // Awake calls.
            if (live != null)
            {
                _hibernated = live;
                return live.ToXml();
            }
            else
            {
                if (_hibernated != null)
                {
                    return _hibernated.ToXml();
                }

                // Otherwise we've got no reference to save
                return null;
            }
        }

        /// <summary>
        /// Returns null at the first failing step: missing ContentId, wrong format, bad Guid, no
        /// registry XML elements, or an unsupported hibernation type. On success the container
        /// reuses the parsed Guid, so its ContentId equals the layout document's.
        /// </summary>
        public static DocumentContainer CreateFromId(LayoutDocument ld)
        {
            string contentId = ld == null ? null : ld.ContentId;
            if (String.IsNullOrEmpty(contentId))
            {
                return null;
            }

            Match m = s_DocumentContentPrefix.Match(contentId);
            if (!m.Success)
            {
                return null;
            }

            Guid guid;
            if (!Guid.TryParse(m.Groups["id"].Value, out guid))
            {
                return null;
            }

            MainWindow controllingWindow = MainWindow.Instance;
            XElement hibernatedState = controllingWindow.HibernatedRegistry.GetXmlContent(contentId);
            if (!hibernatedState.HasElements)
            {
                return null;
            }

            // Only care about hte first element, and test to see if it's valid
            XElement element = hibernatedState.Elements().FirstOrDefault();
            // Only the first child element of the registry entry is used; any further elements are
            // ignored.
            if (element == null)
            {
                return null;
            }

            IHibernatedContent hibernated = null;
            try
            {
                hibernated = HibernationManager.CreateHibernation(element);
            }
            catch (KeyNotFoundException)
            {
                // Hibernation requested is not supported. Just ignore.
            }

            if (hibernated == null)
            {
                return null;
            }


            DocumentContainer dc = new DocumentContainer(guid, hibernated);
            controllingWindow.DocumentContainers.Add( dc );
            dc.SetLayoutDocument(ld);
            // Always awaken context into the dispatcher
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    dc.Awake(false);
                }
                catch (Exception)
                {
                }
            }));
            return dc;
        }
        #endregion
        #region IDocumentContainer

        IMainWindow IDocumentContainer.MainWindow
        {
            get { return MainWindow.Instance; }
        }

        public bool CanClose
        {
            get
            {
                // While attached, the getter refreshes the cached value from the layout document.
                // While detached, it returns the last cached value, which starts as true.
                return _ld != null ? (_canClose = _ld.CanClose) : _canClose;
            }
            set
            {
                _canClose = value;
                if (_ld != null)
                    _ld.CanClose = value;
            }
        }
        bool _canClose = true;

        /// <summary>
        /// Adds this container to the main window's list only once. Errors are logged, not thrown.
        /// </summary>
        public void Install()
        {
            try
            {
                MainWindow wnd = MainWindow.Instance;
                if (wnd != null && !wnd.DocumentContainers.Contains(this))
                {
                    wnd.DocumentContainers.Add(this);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Activation happens through the layout document; if none is attached, only Install takes
        /// effect.
        /// </summary>
        public void Activate()
        {
            try
            {
                Install();
                if (_ld != null)
                {
                    _ld.IsActive = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        public void Close()
        {
            if (_ld != null)
            {
                // Closing goes through the layout document; with none attached, the call does
                // nothing.
                _ld.Close();
            }
        }

        object IDocumentContainer.DataContext
        {
            get
            {
                return DataContext;
            }
            set
            {
                DataContext = value;
            }
        }
        #endregion
    }
}
