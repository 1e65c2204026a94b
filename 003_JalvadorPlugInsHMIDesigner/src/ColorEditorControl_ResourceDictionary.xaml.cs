/*
 * Code-behind for a resource dictionary. Its handler gives a color editor the colors already used
 * in the editor's page.
 */
namespace Jalvador.PlugIns.HMIDesigner
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Markup;
  using Jalvador.SharedLibrary;
  using Jalvador.HMIComponents;
  /// <summary>
  /// Interaction logic for ColorEditorControl_ResourceDictionary.xaml
  /// </summary>
  public partial class ColorEditorControl_ResourceDictionary : ResourceDictionary
  {
    public ColorEditorControl_ResourceDictionary()
    {
      InitializeComponent();
    }

    void OnColorEditorControlLoaded(object sender, EventArgs e)
    {
      var editor = sender as ColorEditorControl;
      if (editor != null)
      {
        var propertyItem = editor.DataContext as HMIPropertyItemDescriptor;
        if (propertyItem != null)
        {
          // RecentColors is left unchanged if the descriptor has no editor or if the page owner is
          // not a RootItem.
          var rootItem = propertyItem.Editor == null ? null : propertyItem.Editor.Page.Owner as RootItem;
          if (rootItem != null)
          {
            editor.RecentColors = rootItem.ColorsInUse;
          }
        }
      }
    }
  }
}
