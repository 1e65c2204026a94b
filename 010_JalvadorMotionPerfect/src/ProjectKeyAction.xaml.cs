/*
 * Content for a task dialog that asks whether to keep the existing project key or generate a new
 * one. Each of the two buttons records its choice in Option, sets the parent window's DialogResult
 * to true and closes it, so the caller reads Option once the dialog is confirmed. When items and
 * group are shown, the top message names the encryption group; otherwise it shows a general
 * explanation. The item list is sorted by DisplayName.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for ProjectKeyAction.xaml
  /// </summary>
  public partial class ProjectKeyAction : UserControl, INotifyPropertyChanged
  {
    #region Enumerations

    public enum ProjectKeyOption
    {
      UseExisting,
      GenerateNew
    }

    #endregion Enumerations

    #region Constructors

    public ProjectKeyAction(TaskDialogWindow parentWindow, bool displayItemsAndGroup, string group, IEnumerable<IProjectItem> items)
    {
      _parentWindow = parentWindow;
      _displayItemsAndGroup = displayItemsAndGroup;
      // A null, empty or whitespace group falls back to the default group name.
      _encryptionGroup = string.IsNullOrWhiteSpace(group) ? LocalResources.StringTable.StrDefaultGroup : group;
      _items = items;

      if (!_displayItemsAndGroup)
        _topMessage = LocalResources.StringTable.StrResolveProjectKeyDescription;
      else
        _topMessage = string.Format(LocalResources.StringTable.StrProgramsOfEncryptionGroupX, _encryptionGroup);

      InitializeComponent();

      // Sorting goes by each item's DisplayName property.
      _itemList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));

      _buttonExisting.Click += (s, e) =>
      {
        this.Option = ProjectKeyOption.UseExisting;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };
      _buttonGenerate.Click += (s, e) =>
      {
        this.Option = ProjectKeyOption.GenerateNew;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };
    }

    #endregion Constructors

    #region Properties

    public bool DisplayItemsAndGroup
    {
      get { return _displayItemsAndGroup; }
    }

    public IEnumerable Items
    {
      get { return _items; }
    }

    /// <summary>
    /// Until a button is clicked this stays UseExisting, the enum's default value.
    /// </summary>
    public ProjectKeyAction.ProjectKeyOption Option { get; private set; }

    public string TopMessage
    {
      get { return _topMessage; }
      // TopMessage is the only property here that raises a change notification; the others are
      // fixed at construction.
      set { if (_topMessage != value) { _topMessage = value; NotifyPropertyChanged("TopMessage"); } }
    }

    #endregion Properties

    #region Change Handling

    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion Change Handling

    #region Variables

    private TaskDialogWindow _parentWindow;
    private bool _displayItemsAndGroup;
    private string _encryptionGroup;
    private string _topMessage;
    private IEnumerable _items;

    #endregion Variables
  }
}
