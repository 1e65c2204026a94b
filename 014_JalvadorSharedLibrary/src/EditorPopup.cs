/*
 * A WPF popup base for inline editors. Escape closes it, Enter calls OnEnterPressed, and the Apply
 * and Cancel button handlers route to ApplyAndClose and ForceClose. While Locked is set, a coerce
 * callback keeps IsOpen true, so only ForceClose, which clears the flag for the duration of the
 * close, can shut it. On opening, it finds the enclosing popup so it can close along with it. If
 * it is locked, ChainLocker also disables hit testing on the enclosing popups and window until
 * OnClosed releases them. The base OnEnterPressed, ApplyAndClose and FocusTarget throw, and
 * OnOpened reads FocusTarget through GrabFocus, so a derived editor must override them before it
 * can be opened.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace Jalvador.SharedLibrary
{
    public class EditorPopup : Popup, IPopup
    {
        #region "CTOR"
        static EditorPopup()
        {
            fixStaysOpen();
        }

        private static void fixStaysOpen()
        {
            // The coerce callback is registered for this type and its subclasses only, so the cast
            // in coerceIsOpen always sees an EditorPopup, and other popups keep their normal
            // IsOpen handling.
            Popup.IsOpenProperty.OverrideMetadata(typeof(EditorPopup), new FrameworkPropertyMetadata(false, null, new CoerceValueCallback(coerceIsOpen)));
        }

        private static object coerceIsOpen(DependencyObject d, object basevalue)
        {
            EditorPopup editorPopup = d as EditorPopup;

            // A close request (false) arriving while the popup is open and locked is turned back
            // into true. Opening and unlocked closing pass through unchanged.
            if (editorPopup.Locked && !(bool)basevalue && editorPopup.IsOpen == true)
                return true;

            // coerce the value the usual way
            return basevalue;
        }

        public EditorPopup()
            : base()
        {
            // StaysOpen keeps an outside click from closing the popup. Closing comes from keys,
            // buttons, a closing parent popup or code setting IsOpen.
            this.StaysOpen = true;
        }

        /// <summary>
        /// Handling the preview event catches Escape and Enter before the focused child editor
        /// receives them. Marking them handled stops further routing.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ForceClose(true);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                OnEnterPressed(e);
                e.Handled = true;
            }
            else
                base.OnPreviewKeyDown(e);
        }

        protected virtual void OnEnterPressed(KeyEventArgs e)
        {
            throw new NotImplementedException("OnEnterPressed");
        }

        protected virtual void ApplyAndClose()
        {
            throw new NotImplementedException("OnEnterPressed");
        }       

        /// <summary>
        /// The tooltip is created once, owned by the window of this popup's own PlacementTarget,
        /// and reused. The placementTarget argument only chooses where each message is shown.
        /// </summary>
        protected void ShowErrorTooltipFor(UIElement placementTarget, Object errorTooltipContent, int millisecondsAutoClose)
        {

            // use the window-container of the placementTarget or create a new option-window as last resort
            if (_errorTooltip == null)
                _errorTooltip = new ErrorTooltip(Window.GetWindow(this.PlacementTarget));

            _errorTooltip.Show(placementTarget, errorTooltipContent, false, false, millisecondsAutoClose);
        }

        protected void HideErrorTooltip()
        {
            if (_errorTooltip != null)
                _errorTooltip.Hide();
        }

        protected override void OnOpened(EventArgs e)
        {
            // The nearest Popup found above the placement target becomes the logical parent. Its
            // Closed event force-closes this popup with byKey false.
            _logicalParent = this.PlacementTarget.TryFindParent<Popup>();
            if (_logicalParent != null)
                _logicalParent.Closed += OnParentClosed;

            // The parent chain is locked only if Locked is already set when the popup opens.
            // Setting Locked later leaves the parents usable.
            if (this.Locked)
                _parentChainLocked = ChainLocker.LockChain(this.PlacementTarget);

            base.OnOpened(e);

            // Focus is requested after the base open so the popup content is in place when
            // FocusTarget.Focus runs.
            GrabFocus();
        }

        private void OnParentClosed(object sender, EventArgs e)
        {
            ForceClose(false);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            _logicalParent = null;
            // Unlock re-enables the chain. The following Dispose calls Unlock again, which returns
            // at once because the stack has been set to null.
            if (_parentChainLocked != null)
            {
                _parentChainLocked.Unlock();
                _parentChainLocked.Dispose();
                _parentChainLocked = null;
            }
        }
        
        #endregion
        #region "Buttons"
        public void ButtonApply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplyAndClose();
        }

        public void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ForceClose(true);
        }

        #endregion
        #region "IClosablePopup, IHostedInPopup Interface"
        /// <summary>
        /// Set by ForceClose just before IsOpen is cleared, so Closed handlers can already read
        /// ClosedByKey.
        /// </summary>
        protected bool _isClosedByKey = false;
        protected System.Windows.Controls.Primitives.Popup _logicalParent;

        /// <summary>
        /// True only while the popup is closed and the most recent ForceClose was made with byKey
        /// true.
        /// </summary>
        public bool ClosedByKey
        {
            get { return IsOpen == false && _isClosedByKey; }
        }

        public virtual Popup LogicalParent
        {
            get { return _logicalParent; }
        }

        public virtual IInputElement FocusTarget
        {
            get { throw new NotImplementedException("OnEnterPressed"); }
        }

        public virtual bool GrabFocus()
        {
            // Returns false when there is no focus target. Otherwise returns the result of Focus.
            return (this.FocusTarget != null) ? this.FocusTarget.Focus() : false;
        }
               
        /// <summary>
        /// Make popup closed
        /// </summary>
        public virtual void ForceClose(bool byKey)
        {
            // Example: a locked, open popup gets Escape. Locked is cleared, _isClosedByKey becomes
            // true, and IsOpen false now passes coercion, so OnClosed releases the chain. Locked
            // is then restored to true, and the next opening locks the chain again. If IsOpen is
            // still true after the assignment, the by-key flag is cleared.
            if (IsOpen)
            {
                // locked popups can be forced to close with some weird manipulation
                bool temp = Locked;
                Locked = false;

                    // don't apply focus change after popup is closed!
                    this._isClosedByKey = byKey;

                    IsOpen = false;

                    // if not auto-closed
                    if (IsOpen)
                    {
                        // focus handling like in ComboEdit/ComboBox
                        if (byKey)
                            _isClosedByKey = false;
                    }

                // recover locking state
                Locked = temp;
            }
        }
        
        private bool _isLocked;
        /// <summary>
        /// Setting Locked does not re-coerce IsOpen. It only affects later close requests and
        /// whether the next opening locks the parent chain.
        /// </summary>
        public virtual bool Locked
        {
            get { return _isLocked; }
            set { _isLocked = value; }
        }
        #endregion
        #region "ErrorTooltip"
        private ErrorTooltip _errorTooltip;
        #endregion
        #region "chain locker"
        private ChainLocker _parentChainLocked;

        /// <summary>
        /// Records every element whose hit testing it disabled so Unlock can restore them. Popups
        /// are pushed from the innermost outward, and the window goes last, so it is restored
        /// first.
        /// </summary>
        private class ChainLocker : IDisposable
        {
            private Stack<FrameworkElement> _lockedObjects;

            #region IDisposable Members

            public void Dispose()
            {
                Unlock();
            }

            #endregion

            private ChainLocker(Stack<FrameworkElement> lockedObjects)
            {
                _lockedObjects = lockedObjects;
            }

            /// <summary>
            /// Example: an editor placed inside popup A, which sits in window W, gives a stack of A
            /// then W. A's Child and W's Content stop receiving hit tests, and A is locked if it
            /// implements IPopup. The walk stops at the first popup whose PlacementTarget has no
            /// enclosing Popup. It returns null when there is neither a parent popup nor a window
            /// with UIElement content.
            /// </summary>
            public static ChainLocker LockChain(DependencyObject start)
            {
                Stack<FrameworkElement> lockedObjects = null;

                Popup parentPopup = start.TryFindParent<Popup>();
                IPopup ipopup;

                while (parentPopup != null)
                {
                    if (lockedObjects == null)
                        lockedObjects = new Stack<FrameworkElement>();

                    lockedObjects.Push(parentPopup);

                    // parentPopup.IsHitTestVisible = false stops the GUI in modal dialogs so we use straight recursion of child controls
                    // meaning: the plain ContentElement has the "IsHitTestVisible" but the popups require some trickery

                    parentPopup.Child.IsHitTestVisible = false;

                    // lock if possible
                    ipopup = parentPopup as IPopup;
                    if (ipopup != null)
                        ipopup.Locked = true;

                    // check next popup
                    // stop if parent is in a non-popup window
                    Popup nextPopup = parentPopup.PlacementTarget.TryFindParent<Popup>();
                    if (nextPopup == null)
                        break;
                    parentPopup = nextPopup;
                }

                // locking window if testing for hittest directly from window content leaves popup active
                Window window = (parentPopup != null) ? parentPopup.PlacementTarget.TryFindParent<Window>() : start.TryFindParent<Window>();
                // The window is found from the outermost popup's PlacementTarget, or from start
                // when no popup encloses it. Only UIElement content can have its hit testing
                // switched off.
                if (window != null && window.Content is UIElement)
                {
                    (window.Content as UIElement).IsHitTestVisible = false;

                    if (lockedObjects == null)
                        lockedObjects = new Stack<FrameworkElement>();

                    lockedObjects.Push(window);
                }

                if (lockedObjects == null || lockedObjects.Count == 0)
                    return null;

                return new ChainLocker(lockedObjects);
            }

            /// <summary>
            /// Each popped element also has its own IsHitTestVisible forced to true, whatever it
            /// was before locking. After that, a popup's Child or a content control's Content is
            /// re-enabled, and IPopup elements are unlocked.
            /// </summary>
            public void Unlock()
            {
                if (_lockedObjects == null || _lockedObjects.Count == 0)
                    return;

                while (_lockedObjects.Count > 0)
                {
                    UIElement uiElement = _lockedObjects.Pop();
                    uiElement.IsHitTestVisible = true;

                    // do proper unlocks
                    IPopup itf = uiElement as IPopup;
                    if (itf != null)
                        itf.Locked = false;

                    // A Window is a ContentControl, so the else branch restores the window entry
                    // pushed by LockChain.
                    Popup popup = uiElement as Popup;
                    if (popup != null)
                        popup.Child.IsHitTestVisible = true;
                    else
                    {
                        ContentControl control = uiElement as ContentControl;
                        if (control != null && control.Content is UIElement)
                            (control.Content as UIElement).IsHitTestVisible = true;
                    }
                }

                _lockedObjects.Clear();
                // Clearing the stack makes every later Unlock or Dispose do nothing.
                _lockedObjects = null;
            }
        }
        #endregion
    }
}
