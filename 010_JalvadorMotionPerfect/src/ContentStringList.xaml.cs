using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for ContentStringList.xaml
  /// </summary>
  public partial class ContentStringList : UserControl
  {
    /// <summary>
    /// Null or empty prologue and epilogue collapse their TextBlocks, so they take no space in the
    /// StackPanel; the list block is always shown, even when empty.
    /// </summary>
    public ContentStringList( string prologue, string list, string epilogue )
    {
      // Must run first, because the named TextBlocks are null until it does.
      InitializeComponent();

      // Use only if needed
      if( String.IsNullOrEmpty( prologue ) )
      {
        __Prologue.Visibility = Visibility.Collapsed;
      }
      else
      {
        __Prologue.Text = prologue;
      }

      // Use only if needed
      if( String.IsNullOrEmpty( epilogue ) )
      {
        __Epilogue.Visibility = Visibility.Collapsed;
      }
      else
      {
        __Epilogue.Text = epilogue;
      }

      // List will always be there
      __List.Text = list;
    }
  }
}
