/*
 * Defines an attached boolean property for menu items whose data context is a Windows Forms
 * control. Setting it to true highlights that control's host in the editor, and setting it to
 * false removes the highlight. The change callback goes up from the menu item to its ContextMenu,
 * gets a validator from it, and uses the validator's editor control to find the host by the
 * control's name.
 */
namespace Jalvador.PlugIns.HMIDesigner
{
  using System.Windows;
  using System.Windows.Controls;
  using Jalvador.SharedLibrary;
  using Jalvador.HMIComponents;
  using Jalvador.HMIComponents.Editor;


  public static class ControlHighlighterFromMenuItem
  {
    public static DependencyProperty IsControlMenuItemSelectedProperty = DependencyProperty.RegisterAttached("IsControlMenuItemSelected", typeof(bool), typeof(ControlHighlighterFromMenuItem), new PropertyMetadata(false, IsControlMenuItemSelectedPropertyChangedCallback));
    static private void IsControlMenuItemSelectedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // d is the menu item
      var menuItem = d as MenuItem;
      var control = menuItem.DataContext as System.Windows.Forms.Control;
      if (control != null)
      {
        var contextMenu = d.TryFindParent<ContextMenu>();
        IBindingAndEventActionValidator host = ValidatorHelper.GetValidator(contextMenu);
        // Without a validator there is no editor to search, so the change is ignored.
        if (host == null)
        {
          return;
        }
        ContentHost contentHost = host.EditorControl.FindHostByContentName(control.Name);
        if (contentHost != null)
        {
          // The new value turns the effect on or off, so the highlight follows the menu item's
          // selected state.
          contentHost.SetVisualEffect(ContentHost.VisualEffect.ContentHighlight, (bool)e.NewValue);
        }
      }
    }
    public static void SetIsControlMenuItemSelected(UIElement element, bool value)
    {
      element.SetValue(IsControlMenuItemSelectedProperty, value);
    }

    public static bool GetIsControlMenuItemSelected(UIElement element)
    {
      return (bool)element.GetValue(IsControlMenuItemSelectedProperty);
    }
  }
}
