using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.ProjectCheck;
using Sid.Windows.Controls;
using System.Windows.Controls.Primitives;
using IOPath = System.IO.Path;
using Microsoft.VisualBasic.FileIO;

namespace Jalvador.MotionPerfect.ProjectCheck
{
  /// <summary>
  /// Interaction logic for ResolveAutoRunItem.xaml
  /// </summary>
  public partial class ResolveAutoRunItem : ResourceDictionary
  {
    /// <summary>
    /// Each thread gets its own instance, because WPF objects in a dictionary belong to the thread
    /// that created them.
    /// </summary>
    [ThreadStatic()]
    private static ResolveAutoRunItem _instance;

    public static ResolveAutoRunItem Instance
    {
      get
      {
        // Created on first use on each thread. No locking is needed because the field is
        // thread-static.
        if (_instance == null)
        {
          _instance = new ResolveAutoRunItem();
        }
        return _instance;
      }
    }

    /// <summary>
    /// Gives null if the key is missing or holds something other than a DataTemplate.
    /// </summary>
    public DataTemplate ItemTemplate
    {
      //Get the resource out of the dictionary using the string indexer, 
      //cast it to a DataTemplate since the type is not strongly typed
      get { return this["ResolveAutoRunItemTemplate"] as DataTemplate; }
    }
    public UserControl ResolveAutoRunMessageContent
    {
      get { return this["ResolveAutoRunMessageContent"] as UserControl; }
    }
    public UserControl ResolveAutoRunFailedMessageContent
    {
      get { return this["ResolveAutoRunFailedMessageContent"] as UserControl; }
    }

    public ResolveAutoRunItem()
    {
      InitializeComponent();
    }
  }
}
