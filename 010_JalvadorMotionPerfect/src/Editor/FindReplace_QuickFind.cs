using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// The embedded page if the parent control is in 'QuickFind' mode 
    /// </summary>
    public partial class FindReplace_QuickFind : ContentControl
    {
        FindReplaceWindow _owner;

        /// <summary>
        /// Key of the converter the options panel's visibility binds through; the converter is put
        /// in this control's resources before the markup loads.
        /// </summary>
        public static readonly ComponentResourceKey BoolToVisibilityKey = new ComponentResourceKey(typeof(FindReplace_QuickFind), "BoolToVisibility");
        
        public FindReplace_QuickFind(FindReplaceWindow owner)
        {
            _owner = owner;
            Resources[BoolToVisibilityKey] = new BooleanToVisibilityConverter();
            InitializeComponent();
            this.DataContext = FindAndReplaceManager.Params;
        }

        #region Event Handlers

        /// <summary>
        /// Does nothing unless the button has a menu with items. Placement is set before opening so
        /// the menu sits right of the button rather than at the mouse. A second press closes it.
        /// </summary>
        void ButtonRegEx_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if ((button != null) && (button.ContextMenu != null) && button.ContextMenu.HasItems)
            {
                // Required for repeat presses that may not fire close trigger...
                if (button.ContextMenu.IsOpen == false)
                {
                    button.ContextMenu.Placement = PlacementMode.Right;
                    button.ContextMenu.PlacementTarget = button;
                }
                button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen; 
            }
        }

        /// <summary>
        /// Loaded fires again each time this page is put back into the window, so every switch to
        /// this mode refocuses the find box.
        /// </summary>
        private void ContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When control is loaded, prepare control for user input
            __cbFindText.Focus();
        }

        /// <summary>
        /// When the text within a Combo editbox is updated, select all text so that it may be overwritten easily
        /// </summary>
        private void OnFindTargetUpdated(object sender, DataTransferEventArgs args)
        {
            // Raised only where NotifyOnTargetUpdated is set, i.e. the find box.
            // PART_EditableTextBox exists only in an editable ComboBox template.
            ComboBox combo = sender as ComboBox;
            if (combo != null)
            {
                TextBox tb = combo.Template.FindName("PART_EditableTextBox", combo) as TextBox;
                if (tb != null)
                    tb.SelectAll();
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Return the parent editor window associated with this page
        /// </summary>
        public FindReplaceWindow FindReplaceWindow
        {
            // Read by the Search-up checkbox through FindReplaceWindow.CanSearchBackwards.
            get
            {
                return _owner;
            }
        }
        #endregion
    }
}
