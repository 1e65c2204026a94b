/*
 * Shows a modal picker that lists Item entries in a ListBox, using the selection mode and optional
 * top note given by the caller. OK or a double-click on an entry closes the dialog. OK with
 * nothing selected closes it with a false result. Callers read the chosen entries through Selected
 * and can reach the buttons and the list directly. EnableNewButton shows an extra button that runs
 * a caller-supplied action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.CodeDom.Compiler;
using System.Windows.Media;
using Controls = System.Windows.Controls;
using Media = System.Windows.Media;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interaction logic for SelectExistingItemWnd.xaml
  /// </summary>
  public partial class SelectExistingItemWnd : Window
  {
    public SelectExistingItemWnd(ObservableCollection<Item> items, Controls.SelectionMode selectionMode, object topNote)
    {
      // Attached before InitializeComponent, so the handler is in place before the window can
      // load.
      this.Loaded += (sender, e) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
      InitializeComponent();
      // The caller's collection is bound directly, so later changes to it show up in the list.
      __list.ItemsSource = items;
      __list.SelectionMode = selectionMode;

      if (topNote == null) {
        this.__topNote.Visibility = Visibility.Collapsed; // we don't even want the slightest bit of empty space at the top of the dialog!
      } else {
        this.__topNote.Content = topNote;
        this.__topNote.Visibility = Visibility.Visible;
      }

    }

    private void ButtonOk_Click( object sender, RoutedEventArgs e )
    {
        // Gives a false result when nothing is selected, so callers that check for true never see
        // an empty selection.
        this.DialogResult = __list.SelectedItem != null;

        this.Close();
    }

    public Controls.Button ButtonOK {
      get {
        return __buttonOK;
      }
    }

    public Controls.Button ButtonCancel {
      get {
        return __buttonCancel;
      }
    }

    // Get the items selected by the user
    public IEnumerable<Item> Selected
    {
      get
      {
        // OfType keeps only Item objects and works with any selection mode, including multiple
        // selection.
        return __list.SelectedItems.OfType<Item>();
      }
    }

    public Controls.ListBox List
    {
      get
      {
        return __list;
      }
    }

    public class Item
    {
      public string          Name      { get; set; }
      public ImageSource     Image     { get; set; }
      public object          Element   { get; set; }
      public string          Comment   { get; set; }
      public bool            IsEnabled { get; set; }
    }

    private void ListBox_MouseDblClick( object sender, MouseButtonEventArgs e )
    {
      if ( __list.SelectedItem != null )
      {
        this.DialogResult = true;
        Close();
      }
    }

    /// <summary>
    /// A null image or text hides that part of the button, and a null or empty tooltip keeps the
    /// current one. Every call adds one more click handler, so calling this twice makes one click
    /// run the action twice.
    /// </summary>
    public void EnableNewButton( ImageSource image, string text, string tooltip, Action onClickAction )
    {
      if ( image != null )
      {
        __btnNew_Image.Source = image;
        __btnNew_Image.Visibility = Visibility.Visible;
      }
      else
      {
        __btnNew_Image.Visibility = Visibility.Collapsed;
      }

      if ( text != null )
      {
        __btnNew_Text.Text = text;
        __btnNew_Text.Visibility = Visibility.Visible;
      }
      else
      {
        __btnNew_Text.Visibility = Visibility.Collapsed;
      }

      if ( !String.IsNullOrEmpty( tooltip ) )
      {
        __btnNew.ToolTip = tooltip;
      }

      if ( onClickAction != null )
      {
        __btnNew.Click += ( s, a ) => onClickAction();
      }

      __btnNew.Visibility = Visibility.Visible;
    }
  }
}
