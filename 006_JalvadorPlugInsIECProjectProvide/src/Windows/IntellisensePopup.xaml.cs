using System.Collections.Generic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Linq;
using System.ComponentModel;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary;
using Sid.Windows.Controls;

namespace Jalvador.PlugIns.IECProjectProvider.Windows {
  /// <summary>
  /// The intellisense for entering symbols in the K5 controls.
  /// </summary>
  public partial class IntellisensePopup : Window, INotifyPropertyChanged {
    
    /// <summary>
    /// The base class used as the intellisense mode for individual symbol
    /// types (i.e. variables, functions, etc.)
    /// </summary>
    public abstract class IntellisenseMode : NotifyPropertyChangedBase {
      /// <summary>
      /// A list of items to be displayed in the intellisense.
      /// </summary>
      public List<VariableTreeNode> Items {
        get;
        set;
      }

      /// <summary>
      /// The title of the mode.
      /// </summary>
      public string Title {
        get;
        protected set;
      }

      /// <summary>
      /// Use this to perform an operation when the user clicks Apply.
      /// </summary>
      /// <param name="data">The intellisense containing this object.</param>
      public abstract void Apply( IntellisensePopup data );
      
      /// <summary>
      /// Use this method to check if the intellisense can be closed at any
      /// given moment.
      /// </summary>
      /// <param name="data">The intellisense containing this object.</param>
      /// <returns>True if the intellisense window is allowed to close, false otherwise.</returns>
      public abstract bool Validate(IntellisensePopup data);

      /// <summary>
      /// Implement this method to opent the documentation for this item type.
      /// </summary>
      /// <param name="helpFile">The IEC help file.</param>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      public abstract void LaunchHelp( IECHelp helpFile, IntellisensePopup data );

      /// <summary>
      /// Creates the full path from an item in the tree view and the user typed text.
      /// </summary>
      /// <param name="item">A node currently selected in the tree view.</param>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      /// <returns>The new full path.</returns>
      public abstract string FullPathFromItem( VariableTreeNode item, IntellisensePopup data );

      /// <summary>
      /// A unique identifier for this intellisense mode.
      /// </summary>
      public abstract uint ID {
        get;
      }
    }
    
    /// <summary>
    /// The intellisense mode for variables.
    /// </summary>
    public class IntellisenseMode_Variables : IntellisenseMode {
      /// <summary>
      /// The title of this mode.
      /// </summary>
      public static string ModeTitle {
        get {
          return Properties.Localizable.StrSourceVariablesAll;
        }
      }

      /// <summary>
      /// The constructor.
      /// </summary>
      /// <param name="project">The current IEC project.</param>
      /// <param name="context">The current program context.</param>
      /// <param name="blocks">A list of function blocks used in the construction of the symbol's children.</param>
      public IntellisenseMode_Variables( IECProject project, ProjectItemProgram context, IEnumerable<FunctionBlockInfo> blocks, bool prependVariableGroup ) {
        Items = VariableTreeNode.GenerateFor( project, context, prependVariableGroup );
        Title = ModeTitle;
      }

      /// <summary>
      /// True to show local variables only, false to show all variables.
      /// </summary>
      public bool ShowLocalVarsOnly {
        get { return _showLocalVarsOnly; }
        set {
          if (_showLocalVarsOnly != value) {
            _showLocalVarsOnly = value;
            NotifyPropertyChanged( "ShowLocalVarsOnly" );
            UpdateVariablesVisibility();
          }
        }
      }
      private bool _showLocalVarsOnly;

      /// <summary>
      /// True to show more complex variables (i.e. array variables, udfb
      /// variables, etc.), false otherwise.
      /// </summary>
      public bool HideFBInstances {
        get { return _hideFBInstances; }
        set {
          if (_hideFBInstances != value) {
            _hideFBInstances = value;
            NotifyPropertyChanged( "HideFBInstances" );
            UpdateVariablesVisibility();
          }
        }
      }
      private bool _hideFBInstances;

      /// <summary>
      /// Determines whether to hide variables or not based upon the
      /// current settings.
      /// </summary>
      private void UpdateVariablesVisibility() {
        // Only top-level items are filtered, and nodes whose Tag is not a ProjectItemVar are left
        // as they are. Each node is reset to visible, and either setting can then hide it.
        foreach (VariableTreeNode node in Items) {
          ProjectItemVar var = node.Tag as ProjectItemVar;
          if (var != null) {
            node.IsVisible = true;

            if (var.IsComplexType &&
              HideFBInstances) {
              node.IsVisible = false;
            }

            if (!var.IsLocal && ShowLocalVarsOnly) {
              node.IsVisible = false;
            }
          }
        }
      }

      /// <summary>
      /// Launches the nav help file. Uses a variable's type to guess where to navigate.
      /// </summary>
      /// <param name="helpFile">The IEC help file.</param>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      public override void LaunchHelp(IECHelp helpFile, IntellisensePopup data) {
        string symbolType = string.Empty;

        VariableTreeNode node = data.__treeItems.SelectedItem as VariableTreeNode;
        if (node != null) {
          ProjectItemVar var = node.Tag as ProjectItemVar;
          if (var != null) {
            symbolType = var.VariableType; 
          }
        }

        helpFile.LaunchProgrammingHelp(symbolType);
      }

      /// <summary>
      /// Applies the text in the text box in the intellisense to the control.
      /// </summary>
      /// <param name="data">The intellisense window.</param>
      public override void Apply(IntellisensePopup data) {
        // The path is inserted only when the popup closed with a true DialogResult.
        if (data.DialogResult.GetValueOrDefault(false) == true) {
          data.Control.Execute_InsertSymbol( data.FullPath );
        }
      }

      /// <summary>
      /// Validate the current text into the ladder. When invalid, it will
      /// prompt the user with the option to create a new variable that
      /// matches the incoming text in the ladder.
      /// </summary>
      /// <param name="data">The intellisense window.</param>
      /// <returns>True to force the intellisense popup to close, false otherwise.</returns>
      public override bool Validate(IntellisensePopup data) {
        string[] tokens = data.FullPath.Split( '.' );
        string first = tokens[0];
        first = first.Trim();

        // If this is not an FB variable that's part of a struct, then make sure that it's defined
        // in this project at least.
        if (tokens.Length == 1 && !string.IsNullOrEmpty( first ) &&
          data._context != null && !data._context.CanAccessVariable( first )) {

          // But before prompting the user, check to see if this is a keyword or constant. That will be okay.
          bool symbolIsOK = false;
          // The prompt appears only when the name is not a constant, keyword or listed top-level
          // node and CompilerNode reports it as an acceptable symbol.
          if (!IsVariableConstantOrKeyword( first, data, out symbolIsOK )) {
            if (symbolIsOK) {

              List<string> types = data._parentProject.AllAvailableTypes;
              List<string> groups = new List<string>() { data._context.DisplayName, Properties.Localizable.StrGroupNameGlobal, Properties.Localizable.StrGroupNameRetain };
              PromptCreateVarContent content = new PromptCreateVarContent( types, groups, data._preferredSymbolType, data._context.DisplayName, data._context.IECProject );
              TaskDialogResult res = MPMessageBox.Show( MPMessageBox.Outlook.Question, data, 
                string.Format( Properties.Localizable.StrThisSymbolExistsPrompt, first ),
                content, TaskDialogButton.YesNoCancel, TaskDialogResult.Yes );
              // Yes creates the variable and closes, and No closes without creating one. Cancel or
              // dismissing the dialog returns false, which keeps the popup open.
              switch (res) {
                case TaskDialogResult.Yes:
                  ProjectItemGroup group = null;
                  // The chosen group name is mapped back to a group. The two localized names stand
                  // for global and retain; any other name is looked up among the project groups by
                  // display name.
                  if (content.SelectedGroup == Properties.Localizable.StrGroupNameGlobal) {
                    group = data._parentProject.GlobalVariables;
                  } else if (content.SelectedGroup == Properties.Localizable.StrGroupNameRetain) {
                    group = data._parentProject.RetainVariables;
                  } else {
                    group = data._parentProject.Groups.FirstOrDefault( g => g.DisplayName == content.SelectedGroup );
                  }

                  try {
                    // Input and output flags are honored only for UDFB or sub-program contexts and
                    // are false otherwise.
                    ProjectItemVar newVar = new ProjectItemVar( data._parentProject, group, first, content.SelectedType,
                      content.IsUDFBOrSub ? content.IsInput : false,
                      content.IsUDFBOrSub ? content.IsOutput : false, false );
                    group.AddVariable( newVar );
                  } catch (Exception ex) {
                    MPMessageBox.Show( MPMessageBox.Outlook.Error, data, Properties.Localizable.TitleError, ex.Message );
                  }
                  break;
                case TaskDialogResult.No:
                  // Don't do anything.
                  break;
                default:
                  return false;
              }

            }
          }
        }

        return true;
      }
      /// <summary>
      /// Used to parse the current mode's dimension text inside brackets and
      /// get the dimensions from that (if it's valid).
      /// </summary>
      /// <param name="node">The node that's a child of this type.</param>
      /// <param name="data">The intellisense.</param>
      /// <returns>The array indeces in string form.</returns>
      /// <remarks>Otherwise, the default element is used (ex. [0,0] for 2D).</remarks>
      private string ElementArrayIndeces( VariableTreeNode node, IntellisensePopup data ) {
        string[] tokens = data.FullPath.Split( '.' );
        // The node's Level indexes the dot-separated segments, so it must equal the node's segment
        // position. Indices the user typed there are kept. For example, "Arr[2,3].x" gives "2,3"
        // for the node at level 0.
        if (node.Level < tokens.Length) {
          string dimensions = tokens[node.Level].Trim();
          if (!string.IsNullOrEmpty( dimensions )) {
            Match valueMatch = s_regexArrayIndeces.Match( dimensions );
            if (valueMatch.Success) {
              Group g = valueMatch.Groups["Indeces"];
              if (g != null) {
                return g.Value;
              }
            }
          }
        }

        // When nothing usable was typed, every dimension defaults to 0; three dimensions give
        // "0,0,0". Typed indices containing spaces, such as "[1, 2]", fail the pattern and also
        // fall back to this.
        StringBuilder sb = new StringBuilder();
        bool first = true;
        foreach (int dim in ProjectItemVar.GetArrayDimensions( (node.Tag as ProjectItemVar).ArrayMultyDimension )) {
          if (!first) {
            sb.Append( "," );
          } else {
            first = false;
          }
          sb.Append( "0" );
        }
        return sb.ToString();
      }

      /// <summary>
      /// The opposite of <see cref="VariableTreeNode.PathToElement"/>
      /// </summary>
      /// <param name="node"></param>
      /// <param name="data"></param>
      /// <returns></returns>
      private string PathToElement( VariableTreeNode node, IntellisensePopup data ) {
        StringBuilder sb = new StringBuilder( node.SymbolName );

        if (node.IsArray) {
          sb.Append( "[" );
          sb.Append( ElementArrayIndeces( node, data ) );
          sb.Append( "]" );
        }

        // Parents are built first, giving root-first paths such as "Motors[0].Speed".
        if (node.Parent != null) {
          return PathToElement( node.Parent, data ) + "." + sb.ToString();
        }
        return sb.ToString();
      }

      /// <summary>
      /// The opposite of <see cref="ConvertPathToElement"/>
      /// </summary>
      /// <param name="node">A hierarchy display node.</param>
      /// <param name="data">The intellisense popup.</param>
      /// <returns>The full path text.</returns>
      public override string FullPathFromItem( VariableTreeNode node, IntellisensePopup data ) {
        return PathToElement( node, data );
      }
      /// <summary>
      /// The pattern is a name without spaces, then bracketed indices without spaces. Text after
      /// the closing bracket is ignored.
      /// </summary>
      private static Regex s_regexArrayIndeces = new Regex( @"^\s*(?<Name>\S+\s*)\[(?<Indeces>\S+)\]\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );

      /// <summary>
      /// A unique ID.
      /// </summary>
      public override uint ID {
        // This must differ from the other modes' IDs, which are 2 for functions and 3 for
        // keywords.
        get { return 1; }
      }

      /// <summary>
      /// Searches all nodes of keyword, variable, reserved, etc. types and checks to see if the token matches any of them.
      /// </summary>
      /// <param name="token">The variable name to check for.</param>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      /// <param name="isSymbolOK">Set to true if the token is ok, false otherwise. (For example, if this function
      /// returns false, but the token is a valid symbol, then isSymbolOK will be true).</param>
      /// <returns>True if this token is a constant or keyword.</returns>
      private bool IsVariableConstantOrKeyword( string token, IntellisensePopup data, out bool isSymbolOK ) {
        isSymbolOK = true;
        if (string.IsNullOrEmpty( token ))
          return false;

        // isSymbolOK is written here. The early return above leaves it true.
        if (CompilerNode.IsConstantOrKeyword( token, out isSymbolOK )) {
          return true;
        }

        // Search through every node we offer in the intellisense's TreeView. Not the best accuracy, but it
        // will find most of them if not at least a few.
        foreach (VariableTreeNode node in Items) {
          // The match is case-insensitive and covers only top-level nodes of this mode.
          if (string.Compare( node.SymbolName, token, true ) == 0) {
            return true;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// The intellisense mode for functions.
    /// </summary>
    public class IntellisenseMode_Functions : IntellisenseMode {
      /// <summary>
      /// The title of this mode.
      /// </summary>
      public static string ModeTitle {
        get {
          return Properties.Localizable.StrSourceFunctions;
        }
      }

      /// <summary>
      /// The constructor.
      /// </summary>
      /// <param name="blocks">The list of blocks.</param>
      public IntellisenseMode_Functions( List<FunctionBlockInfo> blocks ) {
        Items = new List<VariableTreeNode>();
        foreach (FunctionBlockInfo fb in blocks) {
          // Should structs be visible?
          if (!fb.IsStruct) {
            Items.Add( new VariableTreeNode( fb ) );
          }
        }

        // Items are ordered by display text using the current culture's string comparison.
        Comparison<VariableTreeNode> comparisonFunc = (VariableTreeNode a, VariableTreeNode b) => a.DisplayText.CompareTo(b.DisplayText);
        Items.Sort(comparisonFunc);
        Title = ModeTitle;
      }

      /// <summary>
      /// Launches the nav help file. Uses a function's type to guess where to navigate.
      /// </summary>
      /// <param name="helpFile">The official IEC help file.</param>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      public override void LaunchHelp(IECHelp helpFile, IntellisensePopup data) {
        string symbolType = string.Empty;

        VariableTreeNode node = data.__treeItems.SelectedItem as VariableTreeNode;
        if (node != null) {
          FunctionBlockInfo var = node.Tag as FunctionBlockInfo;
          if (var != null) {
            symbolType = var.DisplayName; 
          }
        }

        helpFile.LaunchProgrammingHelp(symbolType);
      }

      /// <summary>
      /// Apply function blocks to the ladder.
      /// </summary>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      public override void Apply(IntellisensePopup data) {
        if (data.DialogResult.GetValueOrDefault(false) == true) {
          object rawData = data.__treeItems.SelectedItem;
          VariableTreeNode selected = rawData as VariableTreeNode;
          if (selected != null) {
            FunctionBlockInfo info = selected.Tag as FunctionBlockInfo;
            if (info != null && data.Control != null) {
              info.ChangeBlock( data.Control );
            }
          }
        }

        // Give focus back to the control so it doesn't look goofy.
        data.Control.Focus();
      }

      /// <summary>
      /// Functions are always valid.
      /// </summary>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      /// <returns>True.</returns>
      public override bool Validate(IntellisensePopup data) {
        return true;
      }

      /// <summary>
      /// The opposite of <see cref="ConvertPathToElement"/>
      /// </summary>
      /// <param name="node">A hierarchy display node.</param>
      /// <param name="data">The intellisense popup.</param>
      /// <returns>The full path text.</returns>
      public override string FullPathFromItem( VariableTreeNode node, IntellisensePopup data ) {
        return VariableTreeNode.PathToElement( node );
      }

      /// <summary>
      /// A unique ID.
      /// </summary>
      public override uint ID {
        get { return 2; }
      }
    }

    /// <summary>
    /// The intellisense mode for keywords.
    /// </summary>
    public class IntellisenseMode_Keywords : IntellisenseMode {
      /// <summary>
      /// The title of this mode.
      /// </summary>
      public static string ModeTitle {
        get {
          return Properties.Localizable.StrSourceKeywords;
        }
      }

      /// <summary>
      /// The constructor.
      /// </summary>
      public IntellisenseMode_Keywords() {
        Items = new List<VariableTreeNode>();

        foreach (var child in CompilerNode.IECKeywords) {
          Items.Add( new VariableTreeNode( child, Properties.Keywords.GetKeywordDescription(child) ) );
        }

        Comparison<VariableTreeNode> comparisonFunc = (VariableTreeNode a, VariableTreeNode b) => a.DisplayText.CompareTo(b.DisplayText);
        Items.Sort(comparisonFunc);
        Title = ModeTitle;
      }

      /// <summary>
      /// Launches the nav help file. Uses a keyword's type to guess where to navigate.
      /// </summary>
      /// <param name="helpFile">The official IEC help file.</param>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      public override void LaunchHelp(IECHelp helpFile, IntellisensePopup data) {
        string symbolType = string.Empty;

        VariableTreeNode node = data.__treeItems.SelectedItem as VariableTreeNode;
        if (node != null) {
          string var = node.Tag as string;
          if (var != null) {
            symbolType = var; 
          }
        }

        helpFile.LaunchProgrammingHelp(symbolType);
      }

      /// <summary>
      /// Validates and applies keywords to the control.
      /// </summary>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      public override void Apply(IntellisensePopup data) {
        if (data.DialogResult.GetValueOrDefault(false) == true) {
          // Set standard types, keywords and variables
          data.Control.Execute_InsertSymbol( data.FullPath );
        } else {
          // On cancel, the control's selection is cleared and the control gets focus back.
          data.Control.SelectNone();
          data.Control.Focus();
        }
      }

      /// <summary>
      /// Keywords are always valid.
      /// </summary>
      /// <param name="data">The <see cref="IntellisensePopup"/>.</param>
      /// <returns>True.</returns>
      public override bool Validate(IntellisensePopup data) {
        return true;
      }

      /// <summary>
      /// The opposite of <see cref="ConvertPathToElement"/>
      /// </summary>
      /// <param name="node">A hierarchy display node.</param>
      /// <param name="data">The intellisense popup.</param>
      /// <returns>The full path text.</returns>
      public override string FullPathFromItem( VariableTreeNode node, IntellisensePopup data ) {
        return VariableTreeNode.PathToElement( node );
      }

      /// <summary>
      /// A unique ID.
      /// </summary>
      public override uint ID {
        get { return 3; }
      }
    }

    #region Private Members
    
    /// <summary>
    /// The list of intellisense modes added to this window.
    /// </summary>
    private List<IntellisenseMode> _modes = new List<IntellisenseMode>();


    /// <summary>
    /// The intellisense mode currently being used.
    /// </summary>
    private IntellisenseMode _currentMode;

    /// <summary>
    /// True if text is changing, false otherwise.
    /// </summary>
    private bool _isInTextChanged;

    /// <summary>
    /// True if the intellisense is changing the tree view selection, false otherwise.
    /// </summary>
    private bool _isChangingSelection;
    
    /// <summary>
    /// True if the window can't be closed anymore, FALSE otherwise.
    /// </summary>
    private bool _isAlreadyClosing;

    /// <summary>
    /// The IEC project related to this control.
    /// </summary>
    private IECProject _parentProject;

    /// <summary>
    /// The context that this symbol is being added to.
    /// </summary>
    private ProjectItemProgram _context;

    /// <summary>
    /// Full path to a symbol.
    /// </summary>
    private string _fullPath = string.Empty;

    /// <summary>
    /// Default symbol type to use.
    /// </summary>
    private string _preferredSymbolType = "BOOL";
    #endregion

    #region Public Properties and Methods

    /// <summary>
    /// A list of available intellisense modes in this intellisense popup.
    /// </summary>
    public List<string> AllItemsSourcesForTreeViewName {
      get {
        List<string> context = new List<string>();
        foreach (IntellisenseMode mode in _modes) {
          context.Add( mode.Title );
        }
        return context;
      }
    }

    /// <summary>
    /// Returns the current mode's title. Set to change the mode.
    /// </summary>
    public string ItemsSourceForTreeViewName {
      get { return _currentMode.Title; }
      // An empty or unknown title falls back to the first mode. This needs at least one mode to
      // exist, which is why the constructor fills _modes before setting this.
      set {
        if (_currentMode == null ||
          _currentMode.Title != value) {
          // Clearing first makes the CurrentMode setter see a change and raise its notification.
          _currentMode = null;
          foreach (IntellisenseMode mode in _modes) {
            if (mode.Title == value) {
              CurrentMode = mode;
              break;
            }
          }

          // If the mode doesn't exist, default to the first one.
          if (CurrentMode == null) {
            CurrentMode = _modes[0];
          }
          NotifyPropertyChanged( "ItemsSourceForTreeViewName" );
        }
      }
    }

    /// <summary>
    /// The current intellisense mode selected by the window.
    /// </summary>
    public IntellisenseMode CurrentMode {
      get { return _currentMode; }
      private set {
        if (_currentMode != value) {
          _currentMode = value;
          NotifyPropertyChanged( "CurrentMode" );

          // Before load, the constructor and the deferred text update take care of selection.
          if (IsLoaded) {
            UpdateSelectedItem(false, true);
          }
        }
      }
    }

    /// <summary>
    /// The root of the tree view. Visually this doesn't appear as the root ("[RootProject]"), but instead is the little 
    /// arrow that lets people expand it.
    /// </summary>
    public IECProject Root {
      get;
      set;
    }

    /// <summary>
    /// The control that initiated the intellisense.
    /// </summary>
    public Controls.K5ControlBase Control {
      get;
      private set;
    }

    /// <summary>
    /// Returns the current full path in the line edit.
    /// </summary>
    public string FullPath {
      get { return _fullPath; }
    }
    
    /// <summary>
    /// The detailed information for the currently selected item in the
    /// tree view (if able to find any).
    /// </summary>
    public string DetailedInfo {
      get {
        VariableTreeNode selected = __treeItems.SelectedItem as VariableTreeNode;
        if (selected != null) {
          // Dual purpose tag for Keywords and Addressing
          string keyword = selected.Tag as string;
          if (!string.IsNullOrEmpty( keyword )) {
            return keyword;
          }

          FunctionBlockInfo fb = selected.Tag as FunctionBlockInfo;
          if (fb != null) {
            return fb.DetailedInfo;
          }

          ProjectItemVar var = selected.Tag as ProjectItemVar;
          if (var != null) {
            StringBuilder sb = new StringBuilder();

            // The group shown is global, then retain, and otherwise the variable's own group name.
            sb.Append( string.Format( Properties.Localizable.FmtVariableDetailedInfo, var.DisplayName, var.VariableType, var.IsGlobal ? Properties.Localizable.StrGroupNameGlobal : (var.IsRetain ? Properties.Localizable.StrGroupNameRetain : var.Group.DisplayName) ) );
            if (var.IsArray) {
              sb.Append( Properties.Localizable.FmtVariableIsArray );
            }
            if (var.IsInput) {
              sb.Append( Properties.Localizable.FmtVariableIsInput );
            }
            if (var.IsOutput) {
              sb.Append( Properties.Localizable.FmtVariableIsOutput );
            }

            return sb.ToString();
          }
        }
        return Properties.Localizable.StrNoDetailedInfoAvailable;
      }
    }
    #endregion

    #region Handlers

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="blocks">A list of function blocks that are located in the current control given by control.</param>
    /// <param name="selectedSymbol">The initial full path to the symbol.</param>
    /// <param name="control">The control using this intellisense.</param>
    /// <param name="itemsSourceName">The title section to display by default. If it is an empty string it will default to the first one available.</param>
    /// <param name="preferredSymbolType">The symbol type being put into the new variable from this intellisense window, use BOOL in most cases.</param>
    public IntellisensePopup( List<FunctionBlockInfo> blocks, string selectedSymbol, Controls.K5ControlBase control, string itemsSourceName, string preferredSymbolType )
    {
      this.Control = control;
      this._parentProject = control.Context.IECProject;
      this._context = control.Context as ProjectItemProgram;
      
      if (!string.IsNullOrEmpty( preferredSymbolType )) {
        List<string> types = _parentProject.AllAvailableTypes;
        // The preferred type must name one of the project's types, compared case-insensitively.
        bool isTypeValid = !string.IsNullOrEmpty( types.FirstOrDefault( t => string.Compare( t, preferredSymbolType, true ) == 0 ) );
        if (!isTypeValid ) {
          preferredSymbolType = string.Empty;

          // Try to default to the current IN's type first, then global, then retain
          string selectedGroup = _context != null ? _context.DisplayName : null;
          List<ProjectItemGroup> groups = new List<ProjectItemGroup> {
            selectedGroup != null ? _parentProject.FindGroup( selectedGroup ) : null, _parentProject.GlobalVariables, _parentProject.RetainVariables
          };
          foreach (ProjectItemGroup group in groups) {
            if (group != null) {
              ProjectItemVar var = group.FindVariable( selectedSymbol );
              if (var != null) {
                preferredSymbolType = var.VariableType;
                break;
              }
            }
          }
        }
      }
      _preferredSymbolType = !string.IsNullOrEmpty( preferredSymbolType ) ? preferredSymbolType : _preferredSymbolType;

      // Get the bounds of the area we will position into.

      User32.POINT pt;
      control.Execute_GetSymbolPos( out pt );
      // The symbol position comes in device pixels, but Left and Top are in device-independent
      // units. At 150% scaling, (300,150) px becomes (200,100).
      Point logicalPt = PixelsToLogicalUnits( new Point( pt.X, pt.Y ) );
      Left = logicalPt.X;
      Top = logicalPt.Y;

      // Set initial values for the popup.
      SetFullPath(selectedSymbol, false, false);
      Root = _parentProject;

      DataContext = this;

      // Create all the modes
      _modes.Add( new IntellisenseMode_Variables( _parentProject, _context, blocks, _context == null ) );
      _modes.Add( new IntellisenseMode_Functions( blocks ) );
      _modes.Add( new IntellisenseMode_Keywords() );

      // Always default to variables. If that's not available...just the first item.
      ItemsSourceForTreeViewName = itemsSourceName;

      InitializeComponent();

      CollapseAll();
      UpdateSelectedItem(false, true);

      // The initial text is set later through the dispatcher. Setting it raises TextChanged, which
      // drives selection and completion for the starting symbol.
      this.Dispatcher.BeginInvoke( new Action( delegate {
        // Make sure the initial text is in the message box and focus is in the message box
        int caretPos = string.IsNullOrEmpty(FullPath) ? 0 : FullPath.Length;
        const int noSelecttion = -1;
        const bool focusIn = true;
        SetTextInTextBox( FullPath, caretPos, noSelecttion, noSelecttion, focusIn);
      } ) );

      this.Closing += new CancelEventHandler( OnClosing );
      IsVisibleChanged += new DependencyPropertyChangedEventHandler( OnIsVisibleChanged );
    }

    /// <summary>
    /// Converts device independent pixels to window units.
    /// </summary>
    private Point PixelsToLogicalUnits( Point pt ) {
      // This window has no source of its own yet, so the first existing one supplies the DPI
      // transform. Without one, raw pixels are used.
      var src = PresentationSource.CurrentSources.OfType<PresentationSource>().FirstOrDefault();
      if (src != null) {
        return src.CompositionTarget.TransformFromDevice.Transform( pt );
      }

      // Basically if this fails things are probably wrong.
      return pt;
    }

    /// <summary>
    /// Handled when the visibility changes. If it is visible this function will check see if this intellisense is in view, or else
    /// it will correct this.
    /// </summary>
    private void OnIsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e ) {
      if (IsVisible) {
        WindowInteropHelper helper = new WindowInteropHelper( this );
        // The popup is placed at the symbol, which may be off-screen. In that case it is centered
        // on the nearest display.
        if (!WindowLocationCorrector.IsFullyVisible( helper.Handle )) {
          WindowLocationCorrector.CenterOnClosestDisplay( this );
        }
      }
    }

    /// <summary>
    /// Handled during closing.
    /// </summary>
    private void OnClosing( object sender, CancelEventArgs e ) {
      // This runs on every close, including Cancel, Escape and the title bar button. Each mode
      // checks DialogResult itself to decide whether to insert anything.
      CurrentMode.Apply( this );
    }

    /// <summary>
    /// When the mouse is double clicked this invokes the selection.
    /// </summary>
    /// <param name="sender">Unused.</param>
    /// <param name="e">Unused.</param>
    private void OnItemMouseDoubleClick( object sender, MouseButtonEventArgs e ) {
      FrameworkElement elem = sender as FrameworkElement;
      if (!(elem.DataContext is VariableTreeNode))
        return;

      if (elem != null) {
        // MouseDoubleClick bubbles up through the enclosing TreeViewItems, which share this style.
        // Marking it handled keeps their handlers from running again for an ancestor node.
        e.Handled = true;
        SelectAndClose( elem.DataContext as VariableTreeNode );
      }
    }

    /// <summary>
    /// Handled during launch help.
    /// </summary>
    /// <param name="sender">Unused.</param>
    /// <param name="e">Unused.</param>
    private void OnLaunchHelp( object sender, RoutedEventArgs e ) {
      CurrentMode.LaunchHelp( IECResourceDictionary.IECHelp, this );
    }

    /// <summary>
    /// Handled during cancel.
    /// </summary>
    /// <param name="sender">Unused.</param>
    /// <param name="e">Unused.</param>
    private void OnCancel( object sender, RoutedEventArgs e ) {
      this.DialogResult = false;
    }

    /// <summary>
    /// Handled during apply.
    /// </summary>
    /// <param name="sender">Unused.</param>
    /// <param name="e">Unused.</param>
    private void OnApply( object sender, RoutedEventArgs e ) {
      SelectAndClose(null);
    }

    /// <summary>
    /// Handled on key press.
    /// </summary>
    /// <param name="sender">Unused.</param>
    /// <param name="e">Used for keyboard info.</param>
    private void OnKeyDown( object sender, KeyEventArgs e ) {
      // Escape cancels without validation; Return goes through the same path as Apply.
      if (e.Key == Key.Escape) {
        this.DialogResult = false;
      } else if (e.Key == Key.Return && e.IsDown) {
        SelectAndClose(null);
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Use this method to set the currently selected item and close
    /// this intellisense, accepting either the given HD Item or
    /// the string in the file system for the selection.
    /// </summary>
    /// <param name="item">
    /// The object to select in the tree view to be taken as the
    /// satisfactory data from the user or null to use what's currently
    /// selected.
    /// </param>
    private void SelectAndClose( VariableTreeNode item ) {
      if (!_isAlreadyClosing) {
        if (item != null) {
          // A double-clicked node provides the path. Apply and Return use the text as typed.
          SetFullPath( CurrentMode.FullPathFromItem( item, this ), false, false );
        } else {
          SetFullPath( __text.Text, false, false );
        }

        // Validate may show a prompt. When it returns false the popup stays open and no flag is
        // set, so the user can retry.
        if (!CurrentMode.Validate( this ))
          return;

        // The flag is set before DialogResult so a second Return or double click during closing is
        // ignored. Setting DialogResult closes the window, which runs OnClosing and then Apply.
        _isAlreadyClosing = true;
        this.DialogResult = true;
      }
    }

    /// <summary>
    /// Uncheck all checked items in the tree view.
    /// </summary>
    private void DeselectAll() {
      foreach (object child in __treeItems.Items) {
        TreeViewItem item = __treeItems.ItemContainerGenerator.ContainerFromItem( child ) as TreeViewItem;
        if (item != null) {
          DeselectAll( item );
        }
      }
    }
    
    /// <summary>
    /// Uncheck all checked items that are children of the given tree view.
    /// </summary>
    /// <param name="root"></param>
    private void DeselectAll( TreeViewItem root ) {
      if (root.IsSelected) {
        root.IsSelected = false;
      }
      // Only items whose containers exist are reached.
      foreach (object child in root.Items) {
        TreeViewItem item = root.ItemContainerGenerator.ContainerFromItem( child ) as TreeViewItem;
        if (item != null) {
          DeselectAll( item );
        }
      }
    }
    
    /// <summary>
    /// Collapses all expanded treeview items.
    /// </summary>
    private void CollapseAll() {
      foreach (object child in __treeItems.Items) {
        TreeViewItem item = __treeItems.ItemContainerGenerator.ContainerFromItem( child ) as TreeViewItem;
        if (item != null) {
          CollapseAll( item );
        }
      }
    }
    
    /// <summary>
    /// Uncheck all checked items that are children of the given tree view.
    /// </summary>
    /// <param name="root"></param>
    private void CollapseAll( TreeViewItem root ) {
      foreach (object child in root.Items) {
        TreeViewItem item = root.ItemContainerGenerator.ContainerFromItem( child ) as TreeViewItem;
        if (item != null) {
          CollapseAll( item );
          // The children are visited before this item is collapsed, so nested levels are reached
          // while it is still expanded.
          item.IsExpanded = false;
        }
      }
    }

    /// <summary>
    /// Given a full path ([a].[b].[c].[d]) this searches to find the TreeViewItem
    /// representing the path.
    /// </summary>
    /// <param name="path">A list of strings that represent the symbol path.</param>
    /// <param name="currentSource">The source that we're currently using.</param>
    /// <param name="currentParentItem">The parent item for the currentSource.</param>
    /// <returns></returns>
    private TreeViewItem FindTreeViewItem( List<string> path, IEnumerable<VariableTreeNode> currentSource, TreeViewItem currentParentItem ) {
      if (path.Count == 0)
        return null;

      // Find the first child that matches this name
      VariableTreeNode bestChild = null;
      string head = string.Empty;
      // Leading empty segments are consumed. For example, ".a" searches for "a". If every segment
      // is empty, the search returns null. The list is shared with the recursive calls, so each
      // level removes the segment it matched.
      while (string.IsNullOrEmpty( head )) {
        head = path[0];
        path.RemoveAt( 0 );
        if (path.Count == 0)
          break;
      }

      // Skip any whitespace (shouldn't be any(?), but just in case).
      if (string.IsNullOrEmpty( head ))
        return null;

      if (currentSource != null) {
        // First search for a perfect match. Not the 'weighted string match' below search algorithm always returns
        // the exact highest match anyways.
        foreach (VariableTreeNode child in currentSource) {
          if (string.Compare( child.SymbolName, head, true ) == 0) {
            bestChild = child;
            break;
          } else {
            // Closests matches
            double current = 0;
            if (bestChild != null) {
              current = WeightedStringMatch.Match( head, bestChild.SymbolName, false );
            }
            double other = WeightedStringMatch.Match( head, child.SymbolName, false );
            if (other > current && other > 0.0 ) {
              bestChild = child;
            }
          }
        }
      }

      {
        if (bestChild != null) {
          TreeViewItem item = null;
          
          // Continue on down the chain and eventually it will get to here on every successive call until there
          // is no more fits.
          if (currentParentItem != null) {
            // Child containers are looked up through the parent's generator, so the parent is
            // expanded first. If no container is found, this level yields null and the caller
            // falls back to its own item.
            currentParentItem.IsExpanded = true;
            item = currentParentItem.ItemContainerGenerator.ContainerFromItem( bestChild ) as TreeViewItem;
          } else {
            // The top level belongs to the single __root item bound to CurrentMode.Items, not to
            // the TreeView itself.
            item = __root.ItemContainerGenerator.ContainerFromItem( bestChild ) as TreeViewItem;
          }

          TreeViewItem rightMostChild = null;
          if (item != null)  {
            rightMostChild = FindTreeViewItem( path, bestChild.SubItems, item );
          }
          // The deepest item that could be matched is returned. For "a.b.zz" where "zz" matches
          // nothing, the item for "b" comes back.
          if (rightMostChild != null) {
            return rightMostChild;
          }
          return item;
        }
      }

      return null;
    }

    /// <summary>
    /// Correctly sets the full path and updates the selected item with respect to the ... er ... something about autocomplete.
    /// </summary>
    /// <param name="value">A string representing the full symbol path.</param>
    /// <param name="autoComplete">Where the 
    ///   <see cref="UpdateSelectedItem(bool, bool)"/> method should auto-complete the text. (Currently this is not used at all
    ///   by that method, but instead a specialized method in this body below. To be better generalized perhaps the UpdateSelectedItem
    ///   method should have an override delegate for that).</param>
    /// <param name="selectTreeItem">
    ///   True to select the item(s) in the tree view pane, false otherwise.
    /// </param>
    /// <see cref="FullPath"/>
    /// <seealso cref="UpdateSelectedItem(bool, bool)"/>
    private void SetFullPath(string value, bool autoComplete, bool selectTreeItem) {
      // Null becomes empty, and leading and trailing spaces are removed.
      _fullPath = !string.IsNullOrEmpty( value ) ? value.Trim() : string.Empty;
      NotifyPropertyChanged("FullPath");
      UpdateSelectedItem(autoComplete, selectTreeItem);
    }

    /// <summary>
    /// Sets the given text into the text box, positions the caret in the appropriate location and
    /// focuses the textbox if needed.
    /// </summary>
    /// <param name="text">The text for the text box.</param>
    /// <param name="caretPosition">The caret position for the textbox.</param>
    /// <param name="selectionStart">The start of the text box selection (-1 for no selection).</param>
    /// <param name="selectionLength">The end of the text box selection (-1 for no selection).</param>
    /// <param name="focus">True to focus the texbox or false to do nothing.</param>
    private void SetTextInTextBox( string text, int caretPosition, int selectionStart, int selectionLength, bool focus) {
      __text.Text = text;
      __text.CaretIndex = caretPosition;
      // A negative start means only the caret is placed and no text is selected.
      if (selectionStart >= 0) {
        __text.Select(selectionStart, selectionLength);
      }
      if (focus) {
        __text.Focus();
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Handles the TextChanged event on the __text TextBox control.
    /// </summary>
    /// <param name="sender">Unused.</param>
    /// <param name="e">Unused.</param>
    private void OnTextChanged( object sender, TextChangedEventArgs e ) {
      if (_isInTextChanged)
        return;

      try {
        // Writing to the text box from inside this handler raises TextChanged again. This flag
        // makes that nested call return at once, and the finally block clears it even when an
        // exception is thrown.
        _isInTextChanged = true;
        bool isCharacterRemoved = false;
        bool isCharacterAdded = false;
        foreach (TextChange textChange in e.Changes) {
          if (textChange.RemovedLength > 0) {
            isCharacterRemoved = true;
          }
          if (textChange.AddedLength > 0) {
            isCharacterAdded = true;
          }
        }

        // Don't let the text box "autocomplete" or "autorefine" its text box if the
        // user is deleting.
        SetFullPath( __text.Text, isCharacterRemoved ? isCharacterAdded : true, true );
      } finally {
        _isInTextChanged = false;
      }
    }

    /// <summary>
    /// Seaches for and selects the treeview item, given the full path from either the
    /// proper path or the full path from text box.
    /// </summary>
    /// <param name="autoComplete">
    ///   True to automatically complete the text in the text box with any excess
    ///   text from a full path within the tree view.
    /// </param>
    /// <param name="selectTreeItem">
    ///   True to select the tree view item (if found), false otherwise.
    /// </param>
    private void UpdateSelectedItem(bool autoComplete, bool selectTreeItem) {
      // Before load there are no containers to search, so nothing is done.
      if (!IsLoaded)
        return;

      // The old selection is cleared first so that nothing stays selected when the text matches no
      // node.
      if (selectTreeItem) {
        DeselectAll();
      }
      // If we need to search for an item
      if (!string.IsNullOrEmpty( FullPath )) {

        // Fix for VPR-1319 where spaces could cause intellisense to close unintentionally.
        bool isModified = false;
        // Segments are trimmed only for the search; FullPath itself keeps the spaces. For example,
        // "Motor . Speed" searches "Motor" then "Speed".
        string[] paths = FullPath.Split( '.' );
        for (int i = 0; i < paths.Length; i++) {
          string fixedPath = paths[i].Trim();
          if (fixedPath != paths[i]) {
            isModified = true;
            paths[i] = fixedPath;
          }
        }
        // Any space around a segment turns autocomplete off, so spaces can be typed without text
        // being inserted after them.
        if (isModified) {
          // Since backspacing causes weird behavior, this is resolved upon detection of
          // a space.
          autoComplete = false;
        }

        if (selectTreeItem || autoComplete) {
          TreeViewItem item = FindTreeViewItem( paths.ToList(), CurrentMode.Items, null );
          if (item != null) {
            item.BringIntoView();
            if (!item.IsSelected) {
              if (selectTreeItem) {
                // Setting IsSelected raises SelectedItemChanged. While this flag is set,
                // OnSelectedItem only refreshes the details and does not overwrite the text the
                // user is typing. The earlier value is restored instead of false so an outer
                // caller's guard survives.
                bool autoRestore = _isChangingSelection;
                _isChangingSelection = true;
                item.IsSelected = true;
                _isChangingSelection = autoRestore;
              }
            }

            // This is the spot where we'll attempt to do some sort of autocompletion in
            // the textbox. This might be better as a method of overriding this function.
            if (autoComplete) {
              VariableTreeNode interpreted = item.DataContext as VariableTreeNode;
              string fullPath = CurrentMode.FullPathFromItem( interpreted, this );
              // Completion happens only when the typed text is a shorter, case-insensitive prefix
              // of the node's path. For example, typed "Mot" and path "Motor1" give the text
              // "Motor1", with the caret at 3 and "or1" (start 3, length 3) selected so the next
              // keystroke overwrites it.
              if (__text.Text.Length < fullPath.Length && fullPath.StartsWith( __text.Text, StringComparison.InvariantCultureIgnoreCase )) {
                int caret = __text.Text.Length;
                // Autocomplete and select are both passed as false so this call cannot start
                // another completion. FullPath is updated before the text box so the selection
                // length comes from the completed path.
                SetFullPath( fullPath, false, false );
                SetTextInTextBox( FullPath, caret, caret, FullPath.Length - caret, true );
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Handled when the selected item in the tree view changes.
    /// </summary>
    /// <param name="sender">Unused.</param>
    /// <param name="e">Used for getting the newly selected item.</param>
    private void OnSelectedItem( object sender, RoutedPropertyChangedEventArgs<object> e ) {
      if (__scrollerText != null) {
        __scrollerText.ScrollToHome();
      }

      // This runs before the recursion guard so the details pane also updates for selections made
      // in code.
      NotifyPropertyChanged("DetailedInfo");

      // This function should not recurse.
      if (_isChangingSelection)
        return;
      _isChangingSelection = true;

      VariableTreeNode selected = __treeItems.SelectedItem as VariableTreeNode;
      // Selecting a node rewrites both FullPath and the text box with that node's path.
      // _isInTextChanged is held true meanwhile so OnTextChanged ignores the write and does not
      // autocomplete or reselect.
      if (selected != null) {
        SetFullPath( CurrentMode.FullPathFromItem( selected, this ), false, false );
        bool inTextChanged = _isInTextChanged;
        _isInTextChanged = true;
        const bool dontSetFocus = false;
        const int unused = -1;
        SetTextInTextBox( FullPath, FullPath.Length, unused, unused, dontSetFocus );
        _isInTextChanged = inTextChanged;
      }
      _isChangingSelection = false;
    }
    #endregion
    #region INotifyPropertyChanged data members and methods

    /// <summary>
    /// Called whenever this object notifies/notices a change to a member variable.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Normal private PropertyChanged event function used for notifying child
    /// and parent classes of a change.
    /// </summary>
    private void NotifyPropertyChanged( String propertyName ) {
      if (null != PropertyChanged) {
        PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
      }
    }
    #endregion
  }
} 
