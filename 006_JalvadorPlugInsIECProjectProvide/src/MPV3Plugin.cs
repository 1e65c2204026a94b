/*
 * Wraps process variables and their types for editing, display and live monitoring. The VR binding
 * classes turn an index and an optional bit position into a parameter string and back.
 * VariableTreeNode builds a tree from a variable's type, walking the project's type data
 * recursively. Each tree node finds its project by climbing to its root's ProjectItemVar, then
 * reads, forces or subscribes values through the project's DebugManager by dot path. The help
 * class opens .chm files that sit next to the plug-in assembly. The file also holds a project
 * encryptor that strips sources, native entry points, resource lookups and UI factory
 * registrations.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
    using System.Windows;
    using Jalvador.PlugIns.IECProjectProvider.Properties;
    using Jalvador.SharedLibrary;
    using System;
    using System.Collections.Generic;
    using Jalvador.PlugIns.IECProjectProvider.IEC61331;
    using Jalvador.PlugIns.IECProjectProvider.Controls;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml.Serialization;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.Windows.Input;
    using Jalvador.CommunicationsLibrary;
    using SysTxt = global::System.Text;
    using System.Linq;
    using Jalvador.PlugIns.IECProjectProvider.Internal;
    using SysDx = global::System.Drawing;
    using System.Windows.Controls;
    using ICSharpCode.SharpZipLib.Zip;
    using Jalvador.SharedLibrary.Help;
    using System.Windows.Shapes;

    /// <summary>
    /// Binding of a variable to a VR profile slot identified only by Index; visitors reach it
    /// through VisitVR, and the bit variant below extends it.
    /// </summary>
    public class VariableBindingVR : VariableBinding
    {
        /// <summary>
        /// Lets a subclass pass its own factory while reusing this class's members;
        /// VariableBindingVRBit passes FactoryVRBit here.
        /// </summary>
        protected VariableBindingVR(VariableBindingFactory factory)
            : base(factory)
        { }

        public VariableBindingVR()
            : base(VariableBindingFactory.FactoryVR)
        {
        }

        /// <summary>
        /// Double dispatch: the visitor learns the concrete binding kind without a type test.
        /// </summary>
        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitVR(this);
        }

        public override VariableBinding Clone()
        {
            // A fresh binding built with FactoryVR, with only Index copied over.
            return new VariableBindingVR() { Index = this.Index };
        }

        public override string ToString()
        {
            // Prints the index only when the binding reports itself complete; with Index 7 and a
            // complete binding this gives "<profile name>(7)", otherwise the localized not-set
            // text replaces 7.
            return string.Format("{0}({1})", this.ProfileName, this.IsComplete ? this.Index.ToString() : Localizable.StrNotSet);
        }
    }

    /// <summary>
    /// VR binding that also names one bit inside the indexed slot; a BitIndex of -1 means no bit is
    /// chosen.
    /// </summary>
    public class VariableBindingVRBit : VariableBindingVR
    {
        /// <summary>
        /// -1 is the "not set" marker, checked by IsComplete and ToString.
        /// </summary>
        private int _bitIndex = -1;

        public VariableBindingVRBit()
            : base(VariableBindingFactory.FactoryVRBit)
        {
        }

        public int BitIndex
        {
            get { return this._bitIndex; }
            // Raises IsComplete as well, because IsComplete depends on BitIndex and bound views
            // would otherwise show a stale completeness state.
            set
            {
                // Skips notifications when the value does not change, so rebinding the same bit
                // raises no events.
                if (value != this._bitIndex)
                {
                    this._bitIndex = value;
                    NotifyPropertyChanged("BitIndex");
                    NotifyPropertyChanged("IsComplete");
                }
            }
        }

        /// <summary>
        /// Restores the bit from the variable's embedded profile text after the base class loads
        /// the shared state.
        /// </summary>
        public override void LoadFrom(ProjectItemVar var)
        {
            base.LoadFrom(var);
            // A null variable is treated like one with no profile, which leaves the bit unset.
            string embeddedProfile = var != null ? var.EmbeddedProfile : string.Empty;
            if (string.IsNullOrEmpty(embeddedProfile))
            {
                this.BitIndex = -1;
                return;
            }
            // Any parse failure, such as a missing or non-numeric BIT_INDEX entry, falls back to
            // -1 rather than propagating.
            try
            {
                this.BitIndex = ParseProfileValue(embeddedProfile, "BIT_INDEX");
            }
            catch (Exception)
            {
                this.BitIndex = -1;
            }
        }

        public override VariableBinding ApplyTo(ProjectItemVar var)
        {
            var parameters = string.Empty;
            // An incomplete binding is applied with an empty parameter string instead of partial
            // values.
            if (this.IsComplete)
            {
                // With Index 5 and BitIndex 3 this yields "VERS=1 INDEX=5 BIT_INDEX=3", the same
                // BIT_INDEX key that LoadFrom reads back.
                parameters = string.Format("VERS=1 INDEX={0} BIT_INDEX={1}", this.Index, this.BitIndex);
            }
            // The variable applies the binding and returns the resulting binding object to the
            // caller.
            return var.ApplyBinding(this, this.ProfileName, parameters);
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitVRBit(this);
        }

        /// <summary>
        /// Copies both Index and BitIndex; a new instance gets FactoryVRBit from its parameterless
        /// constructor.
        /// </summary>
        public override VariableBinding Clone()
        {
            return new VariableBindingVRBit { Index = this.Index, BitIndex = this.BitIndex };
        }

        public override string ToString()
        {
            // Each part is tested on its own, so a half-filled binding still shows what is set:
            // Index 2 with BitIndex -1 prints "<profile name>(2).<not-set text>".
            return string.Format("{0}({1}).{2}", this.ProfileName, this.Index != -1 ? this.Index.ToString() : Localizable.StrNotSet, this.BitIndex != -1 ? this.BitIndex.ToString() : Localizable.StrNotSet);
        }

        public override bool IsComplete
        {
            get
            {
                // Complete only when the base conditions hold and a bit has been chosen.
                return base.IsComplete && this.BitIndex != -1;
            }
        }
    }

    /// <summary>
    /// Node of the variable browser tree; the root normally wraps a ProjectItemVar and children
    /// describe members of its type, built recursively by TraverseType.
    /// </summary>
    public class VariableTreeNode : NotifyPropertyChangedBase, IRuntimeObject
    {
        /// <summary>
        /// Starts visible; views can hide nodes by clearing this without removing them.
        /// </summary>
        private bool _isVisible = true;
        /// <summary>
        /// Child list kept observable so bound tree views update as children are added or cleared.
        /// </summary>
        private ObservableCollection<VariableTreeNode> _subItems = new ObservableCollection<VariableTreeNode>();
        /// <summary>
        /// Last value read from the debug manager; empty when the node has no readable value.
        /// </summary>
        private string _runtimeValue = string.Empty;

        /// <summary>
        /// Holds what the node stands for: a ProjectItemVar, a FunctionBlockInfo, a keyword
        /// description string, or a bit member's name.
        /// </summary>
        public object Tag
        {
            get;
            set;
        }
        public VariableTreeNode Parent
        {
            get;
            set;
        }
        public Uri Image
        {
            get;
            set;
        }
        public string DisplayText
        {
            get;
            set;
        }
        public string SymbolName
        {
            get;
            set;
        }

        public bool IsVisible
        {
            get
            {
                return this._isVisible;
            }
            set
            {
                if (this._isVisible != value)
                {
                    this._isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// A node with no children is a leaf; only leaves can carry a runtime value.
        /// </summary>
        public bool IsLeaf
        {
            get
            {
                return this._subItems.Count == 0;
            }
        }

        /// <summary>
        /// Walks Parent links to the top; runtime methods use it to find the owning project and
        /// group.
        /// </summary>
        public VariableTreeNode Root
        {
            get
            {
                VariableTreeNode node = this;
                while (node.Parent != null)
                    node = node.Parent;
                return node;
            }
        }

        /// <summary>
        /// Counts ancestors recursively: a root is level 0, its child 1, a grandchild 2.
        /// </summary>
        public int Level
        {
            get
            { 
                if (this.Parent == null)
                    return 0;
                else
                    return this.Parent.Level+1;
            }
        }

        public VariableTreeNode()
        {
            IsVisible = true;
        }

        /// <summary>
        /// Node for a function block; it gets a fixed icon and no children.
        /// </summary>
        public VariableTreeNode(FunctionBlockInfo fbi)
        {
            Image = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/DefaultFBIcon16.png", UriKind.RelativeOrAbsolute);
            SymbolName = DisplayText = fbi.DisplayName;
            Tag = fbi;

            IsVisible = true;
        }

        /// <summary>
        /// Node for a language keyword; the tag holds the description text instead of a project
        /// object.
        /// </summary>
        public VariableTreeNode(string keyword, string detailedDescription)
        {
            Image = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Keyword16.png", UriKind.RelativeOrAbsolute);
            SymbolName = DisplayText = keyword;
            Tag = detailedDescription;

            IsVisible = true;
        }

        /// <summary>
        /// Builds a variable node and its whole member subtree at once; sortByChildName is passed
        /// down to every level of TraverseType.
        /// </summary>
        public VariableTreeNode(ProjectItemVar var, bool prependVariableGroup, bool sortByChildName)
        {
            Tag = var;
            // Global and retain variables are never prefixed with a group name.
            bool  isGlobalVar = ((var.Group == var.IECProject.GlobalVariables) || (var.Group == var.IECProject.RetainVariables));
            // A local variable "Speed" in group "Main" with prependVariableGroup set gets
            // SymbolName "Main/Speed"; a global stays "Speed".
            if (prependVariableGroup && !isGlobalVar)
            {
                SymbolName = string.Format("{0}/{1}", var.Group.DisplayName, var.DisplayName);
            }
            else
            {
                SymbolName = var.DisplayName;
            }
            VariableType = var.VariableType;
            // Resolves the numeric type id from the project database for the type name.
            VariableTypeID = DBSrv.FindType(var.IECProject.DbClient, var.IECProject.ProjectID, VariableType);
            DisplayText = DisplayTextForVariable(var, SymbolName);
            VariableIconConverter converter = new VariableIconConverter();
            // The icon is chosen by the converter from the variable itself rather than from a
            // fixed path.
            Image = converter.Convert(var, typeof(Uri), null, null)  as Uri;
            IsVisible = true;

            // Fills the children from the variable's type; a simple type adds none and leaves the
            // node a leaf.
            TraverseType(var.VariableType, var.IECProject, sortByChildName);
        }

        /// <summary>
        /// Rebuilds a variable node in place; create false leaves it with no children, which makes
        /// it a leaf.
        /// </summary>
        public void UpdateNodeFromContext(bool create, bool sortByChildName)
        {
            // Nodes whose tag is not a ProjectItemVar are left unchanged.
            if (Tag is ProjectItemVar)
            {
                // Old children are dropped first so TraverseType does not append to a stale list.
                this._subItems.Clear();
                if (create)
                {
                    ProjectItemVar var = Tag as ProjectItemVar;
                    // Unlike the constructor, this path always prefixes local variables with their
                    // group name.
                    bool isGlobalVar = ((var.Group == var.IECProject.GlobalVariables) || (var.Group == var.IECProject.RetainVariables));
                    if (!isGlobalVar)
                    {
                        SymbolName = string.Format("{0}/{1}", var.Group.DisplayName, var.DisplayName);
                    }
                    else
                    {
                        SymbolName = var.DisplayName;
                    }
                    VariableType = var.VariableType;
                    VariableTypeID = DBSrv.FindType(var.IECProject.DbClient, var.IECProject.ProjectID, VariableType);
                    DisplayText = DisplayTextForVariable(var, SymbolName);
                    NotifyPropertyChanged("DisplayText");
                    TraverseType(var.VariableType, var.IECProject, sortByChildName);
                }
                // Both properties depend on the child count, which changed above.
                NotifyPropertyChanged("IsLeaf");
                NotifyPropertyChanged("HasRuntimeValue");
            }
        }

        /// <summary>
        /// Arrays get their index ranges appended; other variables show the symbol name as is.
        /// </summary>
        private static string DisplayTextForVariable(ProjectItemVar var, string symbolName)
        {
            if (!var.IsArray)
            {
                return symbolName;
            }
            StringBuilder dispName = new StringBuilder();
            dispName.Append(symbolName);
            dispName.Append("[");
            bool firstTime = true;
            // For dimensions 3 and 4 the loop yields "Name[0..2,0..3]": ranges start at 0, end at
            // size minus one, and are separated by commas.
            foreach (int dimension in ProjectItemVar.GetArrayDimensions(var.ArrayMultyDimension))
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    dispName.Append(",");
                }
                dispName.Append("0..");
                dispName.Append(dimension - 1);
            }
            dispName.Append("]");
            return dispName.ToString();
        }

        public static ProjectItemVar WrapSystemTypeVariable(string groupName, string typeName, string varName, IECProject project, bool isInput, bool isOutput)
        {
            // Wrap the variable with a project item variable so it will have the same context as the main variable
            ProjectItemGroup sysGroup = new ProjectItemGroup(project, DBReg.FindBlock(groupName), true);
            return new ProjectItemVar(project, sysGroup, varName, typeName, isInput, isOutput, true);
        }

        /// <summary>
        /// Adds one child per member of typeName and recurses into each member's type; returns
        /// whether the type is complex according to the project's type data.
        /// </summary>
        private bool TraverseType(string typeName, IECProject project, bool sortByChildName)
        {
            // An empty type name ends the recursion without touching the database.
            if (string.IsNullOrEmpty(typeName))
            {
                return false;
            }

            // Member names, types and element kinds come as parallel arrays indexed by i.
            DetailedTypeInfo typeInfo = DetailedTypeInfo.GetTypeDetailedInfo(project.DbClient, project.ProjectID, typeName);

            // A type without members adds no children.
            if (typeInfo.ChildrenNames != null)
            {
                for (int i = 0; i < typeInfo.ChildrenNames.Length; i++)
                {
                    bool sortable = true;
                    VariableTreeNode eachItem = new VariableTreeNode();
                    eachItem.SymbolName = typeInfo.ChildrenNames[i];
                    // Bit members are BOOL leaves tagged with their own name; they are added
                    // unsorted so bits keep their declared order.
                    if (typeInfo.ChildrenElementTypes[i] == DetailedTypeInfoChild.Bit)
                    {
                        eachItem.Tag = eachItem.SymbolName;
                        eachItem.Image = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Structure.png", UriKind.RelativeOrAbsolute);
                        eachItem.DisplayText = eachItem.SymbolName;
                        eachItem.VariableType = "BOOL";
                        eachItem.VariableTypeID = DBSrv.FindType(project.DbClient, project.ProjectID, eachItem.VariableType);
                        sortable = false;
                    }
                    else
                    {
                        // Other members are looked up as project variables by owning type name and
                        // member name.
                        eachItem.Tag = project.FindVariable(typeName, eachItem.SymbolName);
                        if (eachItem.Tag == null)
                        {
                            // No project variable exists for the member, so a wrapper is made
                            // whose input and output flags come from the element kind.
                            eachItem.Tag = WrapSystemTypeVariable(typeName, typeInfo.ChildrenTypes[i], typeInfo.ChildrenNames[i], project, typeInfo.ChildrenElementTypes[i] == DetailedTypeInfoChild.Input, typeInfo.ChildrenElementTypes[i] == DetailedTypeInfoChild.Output);
                        }
                        eachItem.DisplayText = DisplayTextForVariable(eachItem.Tag as ProjectItemVar, eachItem.SymbolName);
                        eachItem.VariableType = typeInfo.ChildrenTypes[i];
                        eachItem.VariableTypeID = DBSrv.FindType(project.DbClient, project.ProjectID, eachItem.VariableType);
                        // The recursive call both builds the member's children and reports whether
                        // its type is complex, which selects the icon.
                        if (!eachItem.TraverseType(typeInfo.ChildrenTypes[i], project, sortByChildName))
                        {
                            // A simple member gets an icon by direction; any other element kind
                            // keeps no icon.
                            switch (typeInfo.ChildrenElementTypes[i])
                            {
                                case DetailedTypeInfoChild.Input:
                                    eachItem.Image = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/VarComplexIn.png", UriKind.RelativeOrAbsolute);
                                    break;
                                case DetailedTypeInfoChild.Output:
                                    eachItem.Image = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/VarComplexOut.png", UriKind.RelativeOrAbsolute);
                                    break;
                                case DetailedTypeInfoChild.Private:
                                    eachItem.Image = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/VarComplexMid.png", UriKind.RelativeOrAbsolute);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            {
                                // Complex members share one icon whatever their direction.
                                eachItem.Image = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/VarComplexMid.png", UriKind.RelativeOrAbsolute);
                            }
                        }
                    }
                    // Members go in sorted unless they are bits; the sortByChildName argument is
                    // only passed on, not consulted here.
                    AddChild(eachItem, sortable);
                }
            }
            // The caller uses this result to pick icons, not to know whether children were added.
            return typeInfo.IsComplex;
        }

        /// <summary>
        /// Parent is set before insertion, so Root, Level and PathToElement work as soon as the
        /// child is visible.
        /// </summary>
        public void AddChild(VariableTreeNode child, bool insertSorted)
        {
            child.Parent = this;
            if (insertSorted)
            {
                // Keeps the list ordered by DisplayText through the InsertSorted extension, using
                // culture-sensitive string comparison.
                _subItems.InsertSorted(child, (a, b) => a.DisplayText.CompareTo(b.DisplayText));
            }
            else
            {
                this._subItems.Add(child);
            }
            // Adding a child can turn a leaf into a branch, so both dependent properties are
            // raised.
            NotifyPropertyChanged("IsLeaf");
            NotifyPropertyChanged("HasRuntimeValue");
        }

        public IEnumerable<VariableTreeNode> SubItems
        {
            get { return this._subItems; }
        }

        public bool IsArray
        {
            get { return this.Tag is ProjectItemVar && (this.Tag as ProjectItemVar).IsArray; }
        }

        /// <summary>
        /// Builds root nodes for every variable visible from the program, ordered local ones first,
        /// then retain, then global, each group sorted by DisplayText.
        /// </summary>
        public static List<VariableTreeNode> GenerateFor(IECProject project, ProjectItemProgram context, bool prependVariableGroup)
        {
            // Each variable gets a full subtree, so the cost grows with the size of every type
            // involved.
            IEnumerable<ProjectItemVar> allVars = project.AllVisibleFrom(context);
            List<VariableTreeNode> treeItems = new List<VariableTreeNode>();

            List<VariableTreeNode> globals = new List<VariableTreeNode>();
            List<VariableTreeNode> retains = new List<VariableTreeNode>();
            List<VariableTreeNode> others = new List<VariableTreeNode>();

            foreach (ProjectItemVar eachVar in allVars)
            {
                VariableTreeNode dispItem = new VariableTreeNode(eachVar, prependVariableGroup, true);

                // IsGlobal is tested first, so a variable marked both global and retain is placed
                // with the globals.
                if (eachVar.IsGlobal)
                    globals.Add(dispItem);
                else if (eachVar.IsRetain)
                    retains.Add(dispItem);
                else
                    others.Add(dispItem);
            }

            // Sorting is by DisplayText, so array suffixes such as "[0..2]" take part in the
            // order.
            Comparison<VariableTreeNode> varSorter = (a, b) => a.DisplayText.CompareTo(b.DisplayText);
            others.Sort(varSorter);
            treeItems.AddRange(others);
            retains.Sort(varSorter);
            treeItems.AddRange(retains);
            globals.Sort(varSorter);
            treeItems.AddRange(globals);

            return treeItems;
        }

        /// <summary>
        /// Asks the debug manager whether the text can be written to this node's path; no group
        /// name is passed here, unlike the reading path.
        /// </summary>
        public bool CanForceRuntimeValue(string value, IECProject project)
        {
            return project.DebugManager.CanSetStringValue(value, this.VariablePath);
        }

        /// <summary>
        /// Writes the text to the running variable at this node's dot path.
        /// </summary>
        public void ForceRuntimeValue(string value, IECProject project)
        {
            project.DebugManager.SetStringValue(value, this.VariablePath);
        }

        /// <summary>
        /// Only non-array leaves show a value; structures and arrays are browsed through their
        /// children.
        /// </summary>
        public bool HasRuntimeValue
        {
            get
            {
                return this.IsLeaf && !this.IsArray;
            }
        }
        public string VariableType { get; set; }

        /// <summary>
        /// Numeric type id from the project database, filled next to VariableType.
        /// </summary>
        public UInt32 VariableTypeID { get; set; }

        /// <summary>
        /// Zero means the node is not subscribed for online updates; Subscribe and Unsubscribe test
        /// this.
        /// </summary>
        public UInt32 OnlineID { get; set; }

        /// <summary>
        /// Reads the current value through the project found at the root; the value is cleared when
        /// no read is possible.
        /// </summary>
        public void UpdateRuntimeValue()
        {

            string groupName = string.Empty;
            IECProject project = null;

            // Only a root tagged with a ProjectItemVar yields a project; other roots leave project
            // null.
            VariableTreeNode root = Root;
            if (root != null && root.Tag is ProjectItemVar )
            {
                ProjectItemVar var = root.Tag as ProjectItemVar;
                project = var.IECProject;
                // Global and retain variables are addressed with no group name, others by their
                // group's display name.
                groupName = var.Group == project.GlobalVariables || var.Group == project.RetainVariables ? string.Empty : var.Group.DisplayName;
            }

            // Branches, arrays and nodes without a project show an empty value.
            if (!IsLeaf || IsArray || project == null)
            {
                this.RuntimeValue = string.Empty;
                return;
            }
            
            // The path joins SymbolName values from the root down, for example
            // "Motor.Status.Ready".
            string varPath = VariableTreeNode.PathToElement(this);
            // Without a debug manager the value stays empty.
            string val = project.DebugManager != null ? project.DebugManager.GetStringValue(varPath, groupName) : string.Empty;
            this.RuntimeValue = val;
        }

        /// <summary>
        /// Raises a change notification only on an actual change, so repeated polling of an
        /// unchanged value does not refresh bindings.
        /// </summary>
        public string RuntimeValue
        {
            get
            {
                return this._runtimeValue;
            }
            // Set only through UpdateRuntimeValue, so the displayed value always comes from the
            // debug manager.
            private set
            {
                if (this._runtimeValue != value)
                {
                    this._runtimeValue = value;
                    base.NotifyPropertyChanged("RuntimeValue");
                }
            }
        }

        /// <summary>
        /// Recurses to the root and joins names with dots: a root "Main/Axis" with child "Pos"
        /// gives "Main/Axis.Pos".
        /// </summary>
        public static string PathToElement(VariableTreeNode node)
        {
            if (node.Parent != null)
                return PathToElement(node.Parent) + "." + node.SymbolName;
            else
                return node.SymbolName;
        }

        public string VariablePath
        {
            get
            {
                return VariableTreeNode.PathToElement(this);
            }
        }

        /// <summary>
        /// Registers the node for online values once; a nonzero OnlineID means a subscription
        /// already exists and the call does nothing.
        /// </summary>
        public void Subscribe()
        {
            if (this.OnlineID == 0)
            {
                string groupName = string.Empty;
                IECProject project = null;

                VariableTreeNode root = Root;
                if (root != null && root.Tag is ProjectItemVar)
                {
                    ProjectItemVar var = root.Tag as ProjectItemVar;
                    project = var.IECProject;
                    groupName = var.Group == project.GlobalVariables || var.Group == project.RetainVariables ? string.Empty : var.Group.DisplayName;
                }

                // Only non-array leaves with a known project are subscribed, matching
                // HasRuntimeValue.
                if (IsLeaf && !IsArray && project != null)
                {
                    project.DebugManager.SubscribeFor(this, groupName);
                }
            }
        }

        /// <summary>
        /// Releases the subscription of a subscribed node; the project is again found through the
        /// root.
        /// </summary>
        public void Unsubscribe()
        {
            // A node with OnlineID zero was never subscribed, so there is nothing to release.
            if (this.OnlineID != 0)
            {
                IECProject project = null;

                VariableTreeNode root = Root;
                // A root without a ProjectItemVar tag gives no project, and the call ends quietly.
                if (root != null && root.Tag is ProjectItemVar)
                {
                    ProjectItemVar var = root.Tag as ProjectItemVar;
                    project = var.IECProject;

                    project.DebugManager.UnsubscribeFor(this);
                }
            }
        }
    }

    /// <summary>
    /// Opens the plug-in's three .chm help files and looks topics up by keyword.
    /// </summary>
    public class IECHelp
    {
        /// <summary>
        /// These names serve both as .chm base names and as selectors in LaunchGeneralHelpFile.
        /// </summary>
        public static string IECProgrammingHelp = "IECProgrammingHelp";
        public static string IECCommands = "IECCommands";
        public static string JalvadorIECFunctionBlocks = "JalvadorIECFunctionBlocks";

        /// <summary>
        /// One viewer per help file, created once in the constructor and reused for each launch.
        /// </summary>
        private DisplayHelp IECGeneralHelp;
        private DisplayHelp IECCommandsHelp;
        private DisplayHelp JalvadorBlocksHelp;

        /// <summary>
        /// Help files are expected in the same folder as the assembly that holds
        /// IECControllerItemPlugInInfo.
        /// </summary>
        private static string GetIECHelpFilesFolder()
        {
            System.Reflection.Assembly iecAssembly = typeof(IECControllerItemPlugInInfo).Assembly;
            if (iecAssembly == null)
            {
                return string.Empty;
            }
            
            // Get the location of loaded plug in assembly file.
            string iecPlugInAssemblyLocation = iecAssembly.Location;

            // Get the directory where IEC plug-in is running.
            string helpFolder = System.IO.Path.GetDirectoryName(iecPlugInAssemblyLocation);

            // Return the IEC help directory.
            return helpFolder;
        }

        /// <summary>
        /// Builds "&lt;folder&gt;\IECCommands.chm" for the name "IECCommands" when the folder
        /// exists, then makes the path absolute.
        /// </summary>
        private static string GetHelpFilePath(string fileName)
        {
            string helpFolder = GetIECHelpFilesFolder();
            string helpPath = string.Empty;

            // Verify the existence of the help folder
            if (helpFolder != null && System.IO.Directory.Exists(helpFolder))
            {
                // Now append the chm file name.
                helpPath = System.IO.Path.Combine(helpFolder, string.Format( "{0}.chm" , fileName));
            }

            // Return the full path for IEC Help file
            return System.IO.Path.GetFullPath(helpPath);
        }

        private static string GetIECHelpFilePath()
        {
            return GetHelpFilePath(IECProgrammingHelp);
        }

        private static string GetIECCommandsHelpFilePath()
        {
            return GetHelpFilePath(IECCommands);
        }

        private static string GetJalvadorBlocksHelpFilePath()
        {
            return GetHelpFilePath(JalvadorIECFunctionBlocks);
        }

        /// <summary>
        /// The general help viewer gets null as its second argument, while the other two get "kwl".
        /// </summary>
        public IECHelp()
        {
            IECGeneralHelp = new DisplayHelp( GetIECHelpFilePath(), null);
            IECCommandsHelp = new DisplayHelp( GetIECCommandsHelpFilePath(), "kwl");
            JalvadorBlocksHelp = new DisplayHelp( GetJalvadorBlocksHelpFilePath(), "kwl");
        }

        /// <summary>
        /// Only the two exact names choose their files; any other name, null included, opens
        /// general help with no topic.
        /// </summary>
        public void LaunchGeneralHelpFile(string fileName)
        {
            if (fileName == IECCommands)
                IECCommandsHelp.LaunchHelp();
            else
                if (fileName == JalvadorIECFunctionBlocks)
                JalvadorBlocksHelp.LaunchHelp();
            else
                LaunchGeneralHelp(string.Empty);
        }

        /// <summary>
        /// The topic is trimmed and upper-cased before the lookup.
        /// </summary>
        public void LaunchGeneralHelp(string topic)
        {
            IECGeneralHelp.LaunchHelp(PrepareKeyword(topic));
        }

        /// <summary>
        /// Function block help is preferred when it knows the keyword; otherwise the commands help
        /// gets the keyword.
        /// </summary>
        public void LaunchProgrammingHelp(string topic)
        {
            if (JalvadorBlocksHelp.HasHelpFor(PrepareKeyword(topic)))
                JalvadorBlocksHelp.LaunchHelp(PrepareKeyword(topic));
            else
                IECCommandsHelp.LaunchHelp(PrepareKeyword(topic));
        }

        /// <summary>
        /// " abs " becomes "ABS"; null or empty becomes an empty string. ToUpper uses the current
        /// culture.
        /// </summary>
        private static string PrepareKeyword(string topic)
        {
            if (string.IsNullOrEmpty(topic))
                return string.Empty;
            return topic.Trim().ToUpper();
        }
    }

    /// <summary>
    /// Encryptor for IEC projects: it accepts only items of its own descriptor and removes their
    /// sources.
    /// </summary>
    public class IECProgramEncryptor : IProjectItemEncryptor
    {
        /// <summary>
        /// The same descriptor serves as both input and output type.
        /// </summary>
        private IProjectItemDescriptor _desc;

        public IECProgramEncryptor(IProjectItemDescriptor desc)
        {
            _desc = desc;
        }

        /// <summary>
        /// Checks both the descriptor and the concrete type before changing anything, so a wrong
        /// item leaves the project untouched.
        /// </summary>
        public IProjectItem Encrypt(IProjectItem item, IEncryptionService srvc)
        {
            // Interface references are compared by identity, so only the exact descriptor instance
            // passes.
            if (item.Descriptor != _desc)
            {
                throw new ApplicationException("Not supported type");
            }

            // A matching descriptor on a non-IECProject item still throws.
            IECProject project = item as IECProject;

            if (project == null)
            {
                throw new ApplicationException("Not supported type");
            }

            var section = project;
            // Sources are removed from the given project, and that same instance is returned
            // rather than a copy.
            ProjectIO.StripSources(section);

            return section;
        }

        public IProjectItemDescriptor InputType
        {
            get { return _desc; }
        }

        public IProjectItemDescriptor OutputType
        {
            get { return _desc; }
        }
    }
}

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    using System.Windows;
    using Jalvador.PlugIns.IECProjectProvider.Properties;
    using Jalvador.SharedLibrary;
    using System;
    using System.Collections.Generic;
    using Jalvador.PlugIns.IECProjectProvider.IEC61331;
    using System.ComponentModel;
    using System.Globalization;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using Jalvador.CommunicationsLibrary;
    using System.Text;
    using Jalvador.PlugIns.IECProjectProvider.Controls;
    using System.Runtime.InteropServices;
    using System.Windows.Shapes;


    /// <summary>
    /// Entry point into the native K5DBOpt library for editing project libraries.
    /// </summary>
    class DBOpt
    {
        /// <summary>
        /// Named flag values, typed UInt32 to match the dwFlags parameter.
        /// </summary>
        public const UInt32 K5DBOPT_EDIT    = 0;
        public const UInt32 K5DBOPT_UPDATE  = 8;
        public const UInt32 K5DBOPT_QUIET   = 0x200;

        /// <summary>
        /// Strings are marshalled as ANSI and the stack is cleaned by the caller (Cdecl), matching
        /// the native export.
        /// </summary>
        [DllImport("K5DBOpt.dll", EntryPoint = "K5DBOPT_EditLibraries", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EditLibraries(IntPtr hwndParent, string szProjectPath, UInt32 dwFlags);
    }

    /// <summary>
    /// Entry point into the native K5PRP library that takes a project path and a command line.
    /// </summary>
    class PRP
    {
        /// <summary>
        /// Returns a raw native pointer; the managed side gets no string or object from it.
        /// </summary>
        [DllImport("K5PRP.DLL", EntryPoint = "K5PRP_Prompt", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Prompt(string projectPath, string commandLine);
    }
}

namespace Jalvador.PlugIns.IECProjectProvider.Properties
{
    using System;

    /// <summary>
    ///   A resource class, for looking up localized keyword strings.
    /// </summary>
    public class Keywords
    {

        /// <summary>
        /// Created on first access to ResourceManager and kept for the process lifetime.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null until set; a null culture makes lookups use the thread's current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Keywords()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Lazy creation; the base name must match the embedded Keywords resource or every
                // lookup fails.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.IECProjectProvider.Properties.Keywords", typeof(Keywords).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string by its resource name.
        /// </summary>
        public static string GetString(string name)
        {
            // Returns null when the resource has no entry of that name.
            return ResourceManager.GetString(name, resourceCulture);
        }

        /// <summary>
        ///   Returns the Keyword detailed description.
        /// </summary>
        public static string GetKeywordDescription(string keywordTag)
        {
            // Exceptions from the lookup, such as a missing resource file, become an empty string;
            // a missing entry still returns null.
            try
            {
                // The keyword tag "IF" is looked up as "Keyword_IF".
                return GetString(string.Format("Keyword_{0}", keywordTag));
            }
            catch (Exception)
            {

                return string.Empty;
            }
        }
    }

    /// <summary>
    ///   A resource class, for looking up localized function block strings.
    /// </summary>
    public class FunctionBlocks
    {

        /// <summary>
        /// Same lazy caching as Keywords, but for the FunctionBlocks resource.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal FunctionBlocks()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built once on first use from the FunctionBlocks base name in this assembly.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.IECProjectProvider.Properties.FunctionBlocks", typeof(FunctionBlocks).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string by its resource name.
        /// </summary>
        public static string GetString(string name)
        {
            // Culture null means the current UI culture; unknown names return null.
            return ResourceManager.GetString(name, resourceCulture);
        }

        /// <summary>
        ///   Returns the display name of a library.
        /// </summary>
        public static string GetLibName(string libName)
        {
            // The library "Std" is looked up as "Lib_Std"; no exception is caught here.
            return GetString(string.Format("Lib_{0}", libName));
        }

        /// <summary>
        ///   Returns the specific block info.
        /// </summary>
        public static string GetBlockInfo(string block)
        {
            // The block "TON" is looked up as "FB_TON".
            return GetString(string.Format("FB_{0}", block));
        }
    }

    /// <summary>
    ///   A resource class, for looking up localized compiler strings.
    /// </summary>
    public class Compiler
    {

        /// <summary>
        /// Same lazy caching pattern for compiler message strings.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Compiler()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built once on first use from the Compiler base name.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.IECProjectProvider.Properties.Compiler", typeof(Compiler).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string by its resource name.
        /// </summary>
        public static string GetString(string name)
        {
            // Any message key not in the resource returns null.
            return ResourceManager.GetString(name, resourceCulture);
        }
    }
}

namespace Jalvador.PlugIns.IECProjectProvider {
    using System.Collections.Generic;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Registers the plug-in's UI pieces with the host under fixed placement keys.
    /// </summary>
    public class IECUIFactory : UIFactory
    {
        public IECUIFactory()
        {
            // Each entry is an array of factories, so the help menu items are created only when
            // the host invokes them; assigning by key replaces anything already stored there.
            UIFactories["MainWindow.Help.Help"] = new[]
            {
                () => IECResourceDictionary.GetIECHelpMenuItem(),
                () => IECResourceDictionary.GetIECCommandsHelpMenuItem(),
                () => IECResourceDictionary.GetJalvadorFunctionBlocksHelpMenuItem() };
            // One factory adds the IEC help button to the main toolbar.
            UIFactories["MainWindow.ToolBar"] = new[]
            {
                () => IECResourceDictionary.GetIECHelpToolBarButton()
            };

        }
    }
}
