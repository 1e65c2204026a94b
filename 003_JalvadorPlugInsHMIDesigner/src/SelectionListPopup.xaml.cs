/*
 * Popup that lists every content host of a page editor as a checkable Item, pre-checked from the
 * editor's active elements. Hovering over an entry highlights its host. Leaving the entry, or
 * closing the popup, puts back the highlight that host had when the popup was built. Apply, or the
 * Return key, makes the checked hosts the editor's active elements; Escape and Cancel close the
 * popup without applying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Jalvador.HMIComponents.Editor;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// HMI content selection list popup
    /// </summary>
    public partial class SelectionListPopup : Popup
    {
        public IInputElement FocusTarget
        {
            get
            {
                return __ListBox;
            }
        }

        /// <summary>
        /// Gives the list box logical focus, then keyboard focus, and reports whether keyboard
        /// focus really landed on it.
        /// </summary>
        private bool GrabFocus()
        {
            FocusTarget.Focus();
            return (Keyboard.Focus(FocusTarget) == FocusTarget);
        }

        private PageEditor _editor;

        public PageEditor Editor
        {
            get
            {
                return _editor;
            }
        }

        public SelectionListPopup(PageEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");

            _editor = editor;

            // The list is filled before InitializeComponent because it is a plain List that raises
            // no change notifications, so it has to be complete before the XAML is loaded.
            foreach (var item in editor.__EditorComponent.EditorControl.Hosts)
                _controls.Add(new Item(_editor, item));

            InitializeComponent();
        }

        private List<Item> _controls = new List<Item>();

        public List<Item> Controls
        {
            get
            {
                return _controls;
            }
        }

        public class Item
        {
            public ContentHost ControlHost { get; set; }
            public bool IsSelected { get; set; }
            /// <summary>
            /// Snapshot of the host's highlight when the item was created; the restores below
            /// return to this value, not to off.
            /// </summary>
            private bool _wasHighlighted;

            private bool _isHighlighted;

            public bool IsHighlighted
            {
                get
                {
                    return _isHighlighted;
                }
                set
                {
                    // The visual effect on the host is switched only when the value actually
                    // changes.
                    if (_isHighlighted != value)
                    {
                        _isHighlighted = value;
                        ControlHost.SetVisualEffect(VisualEffect, _isHighlighted);
                    }
                }
            }

            public const ContentHost.VisualEffect VisualEffect = ContentHost.VisualEffect.ContentHighlight;

            private PageEditor _editor;

            internal Item(PageEditor editor, ContentHost host)
            {
                _editor = editor;
                ControlHost = host;
                _wasHighlighted = host.HasVisualEffect(VisualEffect);
                // The item starts checked when its host is among the editor's currently active
                // elements.
                IsSelected = editor.GetActiveElements.Contains(host);
            }

            public void RestoreHighlightState()
            {
                IsHighlighted = _wasHighlighted;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Return moves focus out of a focused TextBox to the next element before applying.
            // Unlike the Apply button, it leaves the popup open.
            if (e.Key == Key.Escape)
                IsOpen = false;
            else if(e.Key == Key.Return)
            {
                TextBox tb = Keyboard.FocusedElement as TextBox;

                if(tb != null)
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                CheckAndApply();
            }
        }

        /// <summary>
        /// Passes a deferred query, so the checked state is read when SetActiveElements enumerates
        /// it; if nothing is checked, an empty sequence is passed.
        /// </summary>
        private void CheckAndApply()
        {
            _editor.SetActiveElements(
                from c in _controls where c.IsSelected select c.ControlHost
                );
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            GrabFocus();
        }

        /// <summary>
        /// Closes the popup when its owner closes, but only if the popup is still open.
        /// </summary>
        private void OnParentClosed(object sender, EventArgs e)
        {
            if (IsOpen)
                IsOpen = false;
        }

        /// <summary>
        /// Every item's highlight is restored whether the popup was applied or cancelled, so hover
        /// highlights never remain after closing.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            foreach (Item ctrl in _controls)
                ctrl.RestoreHighlightState();
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            CheckAndApply();
            IsOpen = false;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }

        private void Item_MouseEnterHandler(object sender, MouseEventArgs e)
        {
            FrameworkElement src = sender as FrameworkElement;

            if (src != null)
            {
                Item item = src.DataContext as Item;

                if (item != null)
                    item.IsHighlighted = true;
            }
        }

        /// <summary>
        /// Restores the original state instead of clearing it, so a host that was already
        /// highlighted stays highlighted.
        /// </summary>
        private void Item_MouseLeaveHandler(object sender, MouseEventArgs e)
        {
            FrameworkElement src = sender as FrameworkElement;

            if (src != null)
            {
                Item item = src.DataContext as Item;

                if (item != null)
                    item.RestoreHighlightState();
            }
        }
    }
}
