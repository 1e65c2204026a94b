using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// The embedded page if the parent control is in 'QuickReplace' mode 
    /// </summary>
    public partial class FindReplace_QuickReplace : ContentControl
    {
        FindReplaceWindow _owner;
        
        /// <summary>
        /// No DataContext is set here. The boxes bind to the Params object the owner window
        /// assigns.
        /// </summary>
        public FindReplace_QuickReplace(FindReplaceWindow owner)
        {
            _owner = owner;
            InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// Loaded recurs on every switch back to this mode.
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
            ComboBox combo = sender as ComboBox;
            if (combo != null)
            {
                // Present only in an editable ComboBox template.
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
            // Read by the Search-up checkbox's IsEnabled binding.
            get
            {
                return _owner;
            }
        }
        #endregion
    }
}
