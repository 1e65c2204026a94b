using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// This popup is being opened when you're trying to work with a PropertyGrid control inside our environment.
    /// It's quite a straightforward and easy implementation
    /// </summary>
    public partial class PropertiesPopup
        : Popup,
        IPopup
    {

        #region Private Fields

        /// <summary>
        /// Set by CloseByKey. It is read only through ClosedByKey, which hides it while the popup
        /// is open.
        /// </summary>
        private bool _isClosedByKey;

        #endregion


        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        static PropertiesPopup()
        {
            // Override the metadata of the IsOpen property to replace some default logics of the control
            IsOpenProperty.OverrideMetadata(
                  typeof(PropertiesPopup),
                  new FrameworkPropertyMetadata(
                      false,
                      null,
                      new CoerceValueCallback(coerceIsOpen)));
        }

        /// <summary>
        /// Only close requests are coerced; opening is never blocked. A locked popup, or one that
        /// stays open while the mouse is over it, keeps IsOpen true.
        /// </summary>
        private static object coerceIsOpen(DependencyObject d, object basevalue)
        {
            PropertiesPopup This = d as PropertiesPopup;

            if (!(bool)basevalue)
            {
                if (This.Locked)
                    return true;
                if (This.StaysOpen && IsMouseOverPopup(This))
                    return true;
            }

            return basevalue;
        }

        // This method check if the popup has mouse over, in other case it will allow to set a different  state and 
        // popup will be closed
        private static bool IsMouseOverPopup(Popup popup)
        {
            // Compares the popup that contains the element under the mouse with this popup.
            return (Mouse.DirectlyOver as DependencyObject).TryFindParent<Popup>() == popup;
        }

        #endregion

        #region IPopup Members

        /// <summary>
        /// This property contains information
        /// about popup closing state is user initialized (by the ESCAPE button)
        /// </summary>
        public bool ClosedByKey
        {
            get { 
                // Reports a key close only while the popup is closed, so a reopened popup does not
                // claim it.
                return !IsOpen && _isClosedByKey;
            }
        }

        /// <summary>
        /// This is a reference to the parent popup. Every PropertyPopup can have a reference to a context popup
        /// It's not good solution, because of every popup has the link to a parent popup.
        /// In this case we have a common logic in one class and this not violates the principle of encapsulation
        /// </summary>
        public Popup LogicalParent
        {
            // Links popups into a chain that CheckRelation and isFocusUpInChain walk upward. It is
            // cleared when the popup closes.
            get { return (Popup)GetValue(LogicalParentProperty); }
            set { SetValue(LogicalParentProperty, value); }
        }

        // Used for Dependency properties. Register a property that user can modify
        public static readonly DependencyProperty LogicalParentProperty =
            DependencyProperty.Register("LogicalParent", typeof(Popup), typeof(PropertiesPopup));

        // This is used to grab the focus back in case of popup loses it
        public IInputElement FocusTarget { get { return __Border; } }


        /// <summary>
        /// Forces the popup to a state that is ready to read keyboard input
        /// </summary>
        /// <returns>Success</returns>
        // Use this method to set the focus to a popup
        public bool GrabFocus()
        {
            // Focus moves the logical focus and Keyboard.Focus moves the keyboard focus. The
            // result is true only if keyboard focus really landed on the border.
            FocusTarget.Focus();
            IInputElement success = Keyboard.Focus(FocusTarget);
            return success == FocusTarget;
        }

        //Grant the focus to a popup using presentation dispatcher with delayed alghoritm
        private void DelayedGrabFocus()
        {
            // Focus the placement target (or its nearest focusable parent) first
            UIElement target = PlacementTarget;
            if (target != null)
            {
                // If the placement target cannot take focus, its nearest focusable ancestor is
                // focused instead.
                target = target.Focusable ? target : target.TryFindParent<UIElement>(p => p.Focusable);
                if (target != null)
                    target.Focus();
            }

            // Grabbing focus is deferred to Input priority so it runs after the opening work
            // queued before it. It is skipped if the popup closed in the meantime.
            Dispatcher.BeginInvoke(
            (new Action(() =>
               { 
                if (IsOpen)
                {
                    GrabFocus();
                }
            })),
            DispatcherPriority.Input);
        }

        /// <summary>
        /// Closes the popup considering its relation to its parent popup
        /// </summary>
        // Use this when you should close popup
        public void CloseByKey()
        {
            // A locked popup ignores Escape entirely.
            if (Locked)
                return;

            // Set before IsOpen goes false, so the parent's Closed handler sees ClosedByKey as
            // true.
            _isClosedByKey = true;
            
            // Focus is handed to the open parent first, so the parent keeps focus instead of
            // treating the close as focus leaving its chain.
            if (LogicalParent != null && LogicalParent.IsOpen)
            {
                LogicalParent.Focus();
                Keyboard.Focus(LogicalParent);
            }

            // StaysOpen is cleared so coerceIsOpen does not keep the popup open while the mouse is
            // over it.
            StaysOpen = false;
            IsOpen = false;
        }

        /// <summary>
        /// Gets or sets security about possible unwanted closing by the system
        /// </summary>
        public bool Locked
        {
            get { return _isLocked; }
            set { _isLocked = value; }
        }

        /// <summary>
        /// Checks if the keyboard focus is in the current popup context (actually even going deeper)
        /// </summary>
        public bool IsKeyboardFocusInChain
        {
            get
            {
                if (IsKeyboardFocusWithin)
                    return true;
                IInputElement focused = Keyboard.FocusedElement;
                // Finds the popup holding the focused element, then checks it and its
                // LogicalParent ancestors for keyboard focus.
                Popup container = (focused as DependencyObject).TryFindParent<Popup>();
                return isFocusUpInChain(container);
            }
        }
        #endregion

        #region Constructor and Initializations

        /// <summary>
        /// Constructor
        /// </summary>
        public PropertiesPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method initializes the content of popup
        /// </summary>
        /// <param name="content"></param>
        public void SetContent(UIElement content)
        {
            __Border.Child = content;
        }
        #endregion

        #region Focus & Docking logics

        Popup _nextPopupOpened;
        IDocumentContainer _docContainer;

        // The method is called on Popup opening
        protected override void OnOpened(EventArgs e)
        {
            // Handlers are removed before they are added, so repeated openings never subscribe
            // twice to the same container.
            UIElement docCont = (PlacementTarget as DependencyObject).TryFindParent<UIElement>(d => d is IDocumentContainer);

            if (docCont != null)
            {
                _docContainer = docCont as IDocumentContainer;
                _docContainer.Closing -= DocContainer_Closing;
                _docContainer.Closing += DocContainer_Closing;
                _docContainer.IsActiveContentChanged -= DocContainer_IsActiveContentChanged;
                _docContainer.IsActiveContentChanged += DocContainer_IsActiveContentChanged;
            }
            
            // Call the parent method
            base.OnOpened(e);

            // Focus grabbing
            DelayedGrabFocus();
        }

        // The method is called on Popup closing
        protected override void OnClosed(EventArgs e)
        {
            // Un-subscribe
            if (_docContainer != null)
            {
                _docContainer.Closing -= DocContainer_Closing;
                _docContainer.IsActiveContentChanged -= DocContainer_IsActiveContentChanged;
                _docContainer = null;
            }

            // Detaching also closes a still-open child whose LogicalParent is this popup.
            AttachToNextOpenedPopup(null);

            base.OnClosed(e);

            // Cleared after base.OnClosed because Closed handlers, such as the parent's
            // OnNextPopupClosed, still read LogicalParent.
            LogicalParent = null;
        }

        // IF no new context opened, focus the popup when appear, the default logics is overriden in a way
        // that user don't want to lose the focus on opening a new popup
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // While a child popup is linked, hovering does not pull focus away from it.
            if (_nextPopupOpened == null)
                GrabFocus();
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Determines if the specified popup is in its child tree or deeper
        /// </summary>
        /// <param name="parent">Parent popup</param>
        /// <param name="child">Child that should be checked</param>
        /// <returns></returns>
        // CheckRelation - this checks is the object child is inside the object parent - Popup-logic
        public static bool CheckRelation(Popup parent, IPopup child)
        {
            // True only if parent is reached by following child's LogicalParent links. The child
            // itself is not counted, and the walk stops at a popup that is not IPopup.
            if (parent == null || child == null || child.LogicalParent == null)
                return false;
            Popup logicalParent = child.LogicalParent;
            while (logicalParent != null)
            {
                if (logicalParent == parent)
                    return true;
                IPopup popup = logicalParent as IPopup;
                if (popup == null)
                    return false;
                logicalParent = popup.LogicalParent;
            }
            return false;
        }

        // This method checks all the inheritance logics in the popup tree
        private static bool isFocusUpInChain(Popup popup)
        {
            if (popup == null)
                return false;
            while (popup != null)
            {
                if (popup.IsKeyboardFocusWithin)
                    return true;
                IPopup ipopup = popup as IPopup;
                if (ipopup == null)
                    break;
                popup = ipopup.LogicalParent;
            }
            return false;
        }

        // Attach to the next opened popup, create a link
        private void AttachToNextOpenedPopup(Popup popup)
        {
            // Relinking the same popup changes nothing, including StaysOpen.
            if (_nextPopupOpened == popup)
                return;
            if (_nextPopupOpened != null)
            {
                _nextPopupOpened.Closed -= OnNextPopupClosed;
                IPopup castedPopup = _nextPopupOpened as IPopup;
                // Only an open child that still names this popup as its parent is closed here.
                if (castedPopup != null && castedPopup.LogicalParent == this && _nextPopupOpened.IsOpen)
                    _nextPopupOpened.IsOpen = false;
                _nextPopupOpened = null;
            }

            // The popup is one of this popup's parents, so it is not linked as the next one
            if (CheckRelation(popup, this))
            {
                // A popup above this one in the chain is never linked as its child, so the link
                // never points back up the chain.
                _nextPopupOpened = null;
                return;
            }

            // Only IPopup popups are linked; null or a plain Popup leaves no link.
            if (popup is IPopup)
            {
                _nextPopupOpened = popup;
                if (_nextPopupOpened != null)
                    _nextPopupOpened.Closed += OnNextPopupClosed;
            }

            // StaysOpen is true while a child is linked, so focus moving into the child does not
            // close this popup.
            StaysOpen = popup != null;
        }

        // On the child popup closed
        private void OnNextPopupClosed(object sender, EventArgs e)
        {

            // Captured before detaching, because detaching clears _nextPopupOpened.
            IPopup clicked = _nextPopupOpened as IPopup;

            // Detach
            AttachToNextOpenedPopup(null);

            // The status of the popup has been changed
            if (!FocusTarget.IsKeyboardFocusWithin && clicked != null)
            {
                // Closed not by ESC key, close this popup
                if (!clicked.ClosedByKey)
                {
                    IsOpen = false;
                }
                // Is not closed in chain but in popup by ESC key, grab focus
                else if (clicked.LogicalParent == this && IsOpen)
                    DelayedGrabFocus();
            }
        }
        #endregion

        #region Event Handlers

        // Close the Popup by Escape, highly used property
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Handled in the preview phase so the hosted content never sees Escape. It closes only
            // this level of the chain.
            if (e.Key == Key.Escape)
            {
                CloseByKey();
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        // A lot of sophisticated logics
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Focus left the border. If it went into another popup, that popup becomes the linked
            // child. If no element has focus and StaysOpen is false, the popup closes.
            if (!FocusTarget.IsKeyboardFocusWithin)
            {
                DependencyObject focused = Keyboard.FocusedElement as DependencyObject;

                if (focused != null)
                {
                    Popup container = focused.TryFindParent<Popup>();
                    AttachToNextOpenedPopup(container);
                }
                else if (!StaysOpen && IsOpen)
                {
                    // If we are here, we can just close the popup
                    IsOpen = false;
                }
            }
        }

        // Ordinary overriden logic
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // A click inside this popup detaches its child popup and closes it.
            if (_nextPopupOpened != null)
                AttachToNextOpenedPopup(null);
        }


        private bool _isLocked;
        private void UnlockAndClose()
        {
            // Unlocking comes first, because coerceIsOpen keeps a locked popup open.
            Locked = false;
            IsOpen = false;
        }

        /// <summary>
        /// Closing the hosting document closes the popup even when it is locked.
        /// </summary>
        private void DocContainer_Closing(object sender, EventArgs args)
        {
            UnlockAndClose();
        }

        /// <summary>
        /// Switching the active content closes the popup even when it is locked.
        /// </summary>
        void DocContainer_IsActiveContentChanged(object sender, EventArgs e)
        {
            UnlockAndClose();
        }
        #endregion
    }
}
