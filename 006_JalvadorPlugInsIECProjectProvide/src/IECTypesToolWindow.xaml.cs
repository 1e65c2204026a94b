/*
 * Hosts the project's type editors as tabs for structures, enumerated types and bit fields, each
 * built on the same IECProject. Select moves to the tab for a type's kind and hands the type to
 * that editor. F1 is bound through a static routed command that opens the general help page for
 * the types editor.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media.Animation;
  using Jalvador.PlugIns.IECProjectProvider.IEC61331;
  using Jalvador.PlugIns.IECProjectProvider.Windows;

  /// <summary>
  /// Interaction logic for IECTypesWindow.xaml
  /// </summary>
  public partial class IECTypesToolWindow : UserControl
  {
    /// <summary>
    /// Shared by all instances and created in the static constructor with F1 as its only gesture.
    /// </summary>
    public static readonly RoutedUICommand Cmd_Help;
    private static KeyGesture Cmd_Help_KeyGesture;
    private CommandBinding Cmd_Help_Binding = null;

    private IECProject _project;
    private VariablesEditorContent _structuresEditor;
    private EnumEditor _enumsEditor;
    private BitFieldEditor _bitFieldsEditor;

    #region private void Cmd_Help_Execute(object sender, ExecutedRoutedEventArgs e)
    /// <summary>
    /// The binding is created once per window and added only if absent, so calling this more than
    /// once adds no duplicate.
    /// </summary>
    private void AddHelpCommandBinding()
    {
      if (this.Cmd_Help_Binding == null)
        this.Cmd_Help_Binding = new CommandBinding(Cmd_Help, this.Cmd_Help_Execute);
      if (!this.CommandBindings.Contains(this.Cmd_Help_Binding))
        this.CommandBindings.Add(this.Cmd_Help_Binding);
    }

    private void Cmd_Help_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      // Marks the command handled so it does not route on to other bindings.
      e.Handled = true;
      Jalvador.PlugIns.IECProjectProvider.IECResourceDictionary.IECHelp.LaunchGeneralHelp("IECTypesEditor");
    }
    #endregion

    static IECTypesToolWindow()
    {
      Cmd_Help_KeyGesture = new KeyGesture(Key.F1, ModifierKeys.None);//  F1
      Cmd_Help = new RoutedUICommand(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.Cmd_IECHelp, "Cmd_IECHelp", typeof(IECTypesToolWindow), new InputGestureCollection(new KeyGesture[] { Cmd_Help_KeyGesture }));
    }

    public IECTypesToolWindow(IECProject project)
    {
      this._project = project;
      // The editors are assigned after InitializeComponent because the tab items they go into are
      // created by it.
      InitializeComponent();

      __itemStructures.Content = this._structuresEditor = new VariablesEditorContent(this._project);
      __itemEnumerated.Content = this._enumsEditor = new Jalvador.PlugIns.IECProjectProvider.Windows.EnumEditor(this._project);
      __itemBitFields.Content = this._bitFieldsEditor = new Jalvador.PlugIns.IECProjectProvider.Windows.BitFieldEditor(this._project);

      this.AddHelpCommandBinding();
    }

    #region public void Select(ProjectItemType type)
    public void Select(ProjectItemType type)
    {
      // A null type leaves the current tab and selections unchanged, as does a type of any kind
      // not tested below.
      if (type == null)
        return;

      if (type is ProjectItemTypeStruct)
      {
        this.__tab.SelectedItem = this.__itemStructures;
        // Structures are selected as a group found by the type's display name; the other two
        // editors take the type object itself.
        this._structuresEditor.SelectedGroup = this._project.FindGroup(type.DisplayName);
      }
      else if (type is ProjectItemTypeEnum)
      {
        this.__tab.SelectedItem = this.__itemEnumerated;
        this._enumsEditor.SelectedType = type as ProjectItemTypeEnum;
      }
      else if (type is ProjectItemTypeBitField)
      {
        this.__tab.SelectedItem = this.__itemBitFields;
        this._bitFieldsEditor.SelectedType = type as ProjectItemTypeBitField;
      }
    }
    #endregion
  }
}
