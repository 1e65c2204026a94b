/*
 * Find-in-project panel of the find and replace window. It is bound to the shared
 * FindAndReplaceManager.Params, so its fields read and write the same search settings. It focuses
 * the find box on load and selects the find text whenever its binding updates. It also toggles the
 * regular expression menu, and asks the main window to resize the floating window when the targets
 * section expands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Interaction logic for FindReplace_FindInProject.xaml
	/// </summary>
	public partial class FindReplace_FindInProject : ContentControl
	{
    FindReplaceWindow _owner;

    public FindReplace_FindInProject( FindReplaceWindow owner )
    {
      _owner = owner;
      this.InitializeComponent();
      this.DataContext = FindAndReplaceManager.Params;
    }

    private void ButtonRegEx_Click( object sender, RoutedEventArgs e )
    {
      var btn = sender as FrameworkElement;
      if( btn != null && btn.ContextMenu != null && btn.ContextMenu.HasItems )
      {
        // Placement is set only when opening, so the menu appears to the right of the button.
        if( !btn.ContextMenu.IsOpen )
        {
          btn.ContextMenu.Placement = PlacementMode.Right;
          btn.ContextMenu.PlacementTarget = btn;
        }
        btn.ContextMenu.IsOpen = !btn.ContextMenu.IsOpen;
      }
    }

    #region Properties

    public FindReplaceWindow FindReplaceWindow
    {
      get { return _owner; }
    }

    #endregion Properties

    #region Events

    private void ContentControl_Loaded( object sender, RoutedEventArgs e )
    {
      __cbFindText.Focus();
    }

    private void OnFindTargetUpdated( object sender, DataTransferEventArgs args )
    {
      var cb = sender as ComboBox;
      if( cb != null )
      {
        // PART_EditableTextBox is the text box inside an editable WPF ComboBox template.
        var textBox = cb.Template.FindName( "PART_EditableTextBox", cb ) as TextBox;
        if( textBox != null )
          textBox.SelectAll();
      }
    }

    private void OnFindReplaceTargetsControlExpanded( object sender, EventArgs e )
    {
      _owner.Tool.MainWindow.AdjustFloatingWindowSizeToToolContent( _owner );
    }

    #endregion
  }
}
