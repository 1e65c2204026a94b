/*
 * Wraps a program stored in the project database so it can act as a project tree item, a sub-item
 * and a drag source. Almost every property reads or writes the database through DBSrv, using the
 * project's client and id together with this item's ItemID, so ItemID must be valid before any of
 * them is used. Programs in section 16, or that carry the sub-program property, are also
 * registered as function blocks in the project's UDFBs or LibFBs list. That entry is rebuilt on
 * rename and removed on dispose. A program's variables live in the project group whose name equals
 * the program's display name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// Item that represents a program in a project
    /// </summary>
    public abstract class ProjectItemProgram : IECItem,
                                ISubItem,
                                IDragDropSource
    {
        /// <summary>
        /// Wraps a program that already exists in the database under itemID. The descriptor comes
        /// from the subclass override, which picks the task or library variant from
        /// IECProject.IsLibrary.
        /// </summary>
        protected ProjectItemProgram(IECProject project, uint itemID)
            : base(project, itemID)
        {
            SubItemContext = new ProgramSubItem(project, this.InternalGetDescriptor() as IECControllerItemFactory.IECSubItemDescriptor, this);
            // Only UDFBs and sub-programs are registered in the function block lists; main
            // programs are left out.
            if (IsUDFB || IsSubProgram)
                AddThisAsUDFB();
        }

        /// <summary>
        /// Creates a new program row in the database and then wraps it. The base receives
        /// uint.MaxValue until CreateProgram returns the real id.
        /// </summary>
        protected ProjectItemProgram(IECProject project, string name, string desc, uint lang, uint section, bool isSubProgram)
            : base(project, uint.MaxValue)
        {
            // A sub-program is always stored in section 4, whatever section the caller passed. It
            // is then marked by writing "1" to property 2, which IsSubProgram reads.
            if (isSubProgram)
                section = 4;
            this.ItemID = DBSrv.CreateProgram(IECProject.DbClient, project.ProjectID, lang, section, 0, name);
            // An id of 0 from CreateProgram means the program was not created, and the exception
            // names the requested program.
            if (this.ItemID == 0)
                throw new ApplicationException(string.Format(Localizable.FormatCantCreateProgram, name));

            DBSrv.RegisterProgramChanges(IECProject.DbClient, project.ProjectID, this.ItemID);
            if(isSubProgram)
                DBSrv.SetProperty(IECProject.DbClient, project.ProjectID, this.ItemID, 2, "1");
            Comment = desc;
            // IsUDFB and IsSubProgram query the database by ItemID, so this check only works after
            // ItemID and property 2 have been set above.
            if (IsUDFB || IsSubProgram)
                AddThisAsUDFB();
        }

        /// <summary>
        /// Returns the full path of the program
        /// </summary>
        public string GetProgramPath()
        {
            // The database call writes the path into a StringBuilder created with capacity 261.
            System.Text.StringBuilder path = new System.Text.StringBuilder(261);
            DBSrv.GetProgramPath(IECProject.DbClient, IECProject.ProjectID, ItemID, path);
            return path.ToString();
        }

        #region IECItem Members

        public override string DisplayName
        {
            // The name is derived from the stored path rather than kept in a field, so each read
            // queries the database; a path ending in Pump.st yields Pump.
            get
            {
                //Return the file name withouth extension
                return Path.GetFileNameWithoutExtension(GetProgramPath());
            }
            set
            {
                // A null or empty name is ignored silently rather than raising an error.
                if (string.IsNullOrEmpty(value))
                    return;
                if(IsProtected)
                    throw new ApplicationException(Localizable.StrItemIsProtected);
                // The old name is captured before renaming because UpdateProgramNameInFiles needs
                // it as the text to search for.
                string oldName = this.DisplayName;
                if (oldName != value)
                {
                    //Rename All Item's Contents In All Pages First
                    MainWindow.ItemContentsManager.RenameItemsContent(this, value);
                    uint response = DBSrv.RenameProgram(
                                                        IECProject.DbClient,
                                                     IECProject.ProjectID,
                                                 this.ItemID,
                                                 value);
                    // A response of 0 is success. On any other value the database's message is
                    // raised.
                    if (response != 0)
                    {
                        throw new ApplicationException(DBSrv.GetMessage(response).PtrToStringAnsi());
                    }
                    if (response == 0)
                    {
                        // After a successful rename the project is marked dirty and the function
                        // block entry is rebuilt so it carries the new name.
                        IECProject.SetDirty();
                        AddThisAsUDFB();
                        // This must run after the database rename, since UpdateProgramNameInFiles
                        // reads DisplayName as the replacement text.
                        UpdateProgramNameInFiles(oldName);
                        NotifyPropertyChanged("DisplayName");
                    }
                }
            }
        }

        /// <summary>
        /// The function block entry is removed only on explicit disposal, not during finalization,
        /// and before the base cleanup runs.
        /// </summary>
        protected override void OnDispose(bool isDisposing)
        {
            if (isDisposing)
                RemoveThisAsUDFB();
            base.OnDispose(isDisposing);
        }

        /// <summary>
        /// Gets whether this program is as function block
        /// </summary>
        public bool IsUDFB
        {
            get
            {
                // GetProgramDesc reports language, section and a program count; only the section
                // is used, and section 16 marks a user-defined function block.
                uint lang = 0;
                uint section = 0;
                uint nprogs = 0;
                DBSrv.GetProgramDesc(IECProject.DbClient,
                                     IECProject.ProjectID, ItemID, ref lang, ref section, ref nprogs);
                return section == 16;
            }
        }

        /// <summary>
        /// Gets whether this program is a SubProgram
        /// </summary>
        public bool IsSubProgram
        {
            get
            {
                // Property 2 holds the sub-program flag. Null or empty, "0" and "false" in any
                // letter case mean no; any other text, such as "1", means yes.
                string tmp = DBSrv.GetProperty(IECProject.DbClient,
                                     IECProject.ProjectID, ItemID, 2);
                if (string.IsNullOrEmpty(tmp))
                    return false;
                if (string.Compare(tmp, "0", true) == 0 ||
                    string.Compare(tmp, "false", true) == 0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Gets whether this program is external
        /// </summary>
        public override bool IsExternal
        {
            get
            {
                // Any non-empty value in property 9 marks the program as external; the content
                // itself is not examined.
                string val = DBSrv.GetProperty(IECProject.DbClient, IECProject.ProjectID, ItemID, 9);

                return !string.IsNullOrEmpty(val);
            }
        }

        /// <summary>
        /// Gets whether this program is protected
        /// </summary>
        public bool IsProtected
        {
            get
            {
                // Same rule as IsExternal, but using property 10.
                string val = DBSrv.GetProperty(IECProject.DbClient, IECProject.ProjectID, ItemID, 10);

                return !string.IsNullOrEmpty(val);
            }
        }

        /// <summary>
        /// Gets or sets whether the program is locked
        /// </summary>
        public override bool IsLocked
        {
            get
            {
                // A nonzero result from IsObjectLocked means the program is locked.
                return !(DBSrv.IsObjectLocked(this.ItemID) == 0);
            }
            set
            {
                // The program is locked or unlocked in the database, and IsLocked is raised even
                // when the state did not change.
                if (value)
                {
                    DBSrv.LockProgram(IECProject.DbClient, IECProject.ProjectID, this.ItemID);
                }
                else
                {
                    DBSrv.UnlockProgram(IECProject.DbClient, IECProject.ProjectID, this.ItemID);
                }
                NotifyPropertyChanged("IsLocked");
            }
        }

        /// <summary>
        /// Returns the item type. Usually "Program" or "Sub-program"
        /// </summary>
        public override string ItemType
        {
            get
            {
                // Sub-program is tested before UDFB, so a program that is both is reported as a
                // sub-program; everything else is a main program.
                if (IsSubProgram)
                    return Localizable.StrSubProgram;
                if (IsUDFB)
                    return Localizable.StrUserDefinedFunctionBlock;
                return Localizable.StrMainProgram;
            }
        }

        public override string ItemSubType
        {
            get
            {
                // Comes from the descriptor chosen when SubItemContext was built.
                return SubItemContext.ProgramDescriptor.FriendlyName;
            }
        }

        /// <summary>
        /// Updates all source code in library files. Developer needs to recompile.
        /// </summary>
        void UpdateProgramNameInFiles(string oldName)
        {
            // Replaces whole-word, case-sensitive, plain-text occurrences of the old name with the
            // new one across the project's programs.
            FindReplaceTextParamsBase parms = new FindReplaceTextParamsBase();
            parms.MatchCase = true;
            parms.MatchWholeWord = true;
            parms.SearchString = oldName; // Old program name
            parms.ReplaceString = this.DisplayName; // ProgramName
            parms.UseRegularExpressions = false;
            IECProject.FindReplaceInPrograms(parms, true, null);
        }

        public override void RemoveFromProject()
        {
            IECProject.DeleteProgram(this);
        }

        public bool CanAccessVariable(string symbol)
        {
            // Lookup ignores case and checks the program's own variables first, then global, then
            // retain variables, returning true on the first match.
            foreach (ProjectItemVar item in ProgramVariables)
                if (string.Compare(item.DisplayName, symbol, true) == 0)
                    return true;
            foreach (ProjectItemVar item in IECProject.GlobalVariables.Variables)
                if (string.Compare(item.DisplayName, symbol, true) == 0)
                    return true;
            foreach (ProjectItemVar item in IECProject.RetainVariables.Variables)
                if (string.Compare(item.DisplayName, symbol, true) == 0)
                    return true;
            return false;
        }

        public ProjectItemVar CreateNewVariable(string name, bool isInput, bool isOutput)
        {
            ProjectItemGroup grp = null;
            // The variable group is found by an exact, case-sensitive match on DisplayName; if no
            // group matches, nothing is created and null is returned.
            foreach (ProjectItemGroup item in IECProject.Groups)
                if (string.Compare(item.DisplayName, this.DisplayName) == 0)
                {
                    grp = item;
                    break;
                }
            if (grp != null)
            {
                // When no name is given, NewVar1, NewVar2 and so on are tried until one is free in
                // the group. If NewVar1 and NewVar2 exist, the result is NewVar3; the check is
                // case-sensitive.
                if (string.IsNullOrEmpty(name))
                {
                    string varName = "NewVar";
                    int num = 1;
                    bool exists;
                    do
                    {
                        exists = false;
                        name = string.Format("{0}{1}", varName, num++);
                        foreach (ProjectItemVar item in grp.Variables)
                        {
                            if (string.Compare(item.DisplayName, name) == 0)
                            {
                                exists = true;
                                break;
                            }
                        }
                    } while (exists == true);
                }
                // Only function blocks and sub-programs have parameters, so a main program's new
                // variable is forced to be neither input nor output.
                if (!IsUDFB && !IsSubProgram)
                    isInput = isOutput = false;
                ProjectItemVar param = new ProjectItemVar(IECProject, grp, name, isInput, isOutput);
                grp.AddVariable(param);
                return param;
            }
            return null;
        }

        public override void ExportToFile(string fileName)
        {
            // A nonzero result is an error code, which is turned into the database's message and
            // thrown.
            uint res = DBSrv.ExportProgram(IECProject.DbClient, IECProject.ProjectID, ItemID, fileName);
            if (res != 0)
            {
                string msg = DBSrv.GetMessage(res).PtrToStringAnsi();
                throw new ApplicationException(msg);
            }
        }

        #endregion

        public IEnumerable<ProjectItemVar> ProgramVariables
        {
            get
            {
                // Uses the first group whose name exactly equals DisplayName; otherwise it returns
                // an empty list, so callers can enumerate without a null check.
                foreach (ProjectItemGroup item in IECProject.Groups)
                    if (string.Compare(item.DisplayName, this.DisplayName) == 0)
                        return item.Variables;
                return new List<ProjectItemVar>();
            }
        }

        #region ISubItem Members

        /// <summary>
        /// Built by the first constructor; the ISubItem and IProjectItem members below forward to
        /// it.
        /// </summary>
        public ProgramSubItem SubItemContext { get; set; }

        #endregion

        public FunctionBlockInfo CreateFunctionBlockInfo()
        {
            FunctionBlockInfo fbInfo = null;
            // Main programs yield null. For the others, inputs and outputs are counted from
            // ProgramVariables, and a variable that is both counts once in each total.
            if (IsUDFB || IsSubProgram)
            {
                //Calculate number of parameters 
                uint childs = 0;
                uint outputs = 0;
                foreach (ProjectItemVar item in ProgramVariables)
                {
                    if (item.IsInput)
                        childs++;
                    if (item.IsOutput)
                        outputs++;
                }
                // External programs go in the libraries toolbox category and all others in the
                // UDFB category.
                fbInfo = new FunctionBlockInfo(DisplayName, this.IsExternal ? FunctionBlockToolBoxComponent.CategoryLibrariesName : FunctionBlockToolBoxComponent.CategoryUdfbsName, null, ItemID,
                                                (int)childs, (int)outputs, this.IsUDFB, true, IECProject.DbClient,IECProject.ProjectID,false);
            }
            return fbInfo;
        }

        /// <summary>
        /// IF this program is an UDFB, it should create an UDFB FB
        /// </summary>
        void AddThisAsUDFB()
        {
            // Any existing entry for this ItemID is removed first, so repeated calls, such as the
            // one after a rename, do not add a second entry here.
            RemoveThisAsUDFB();
            FunctionBlockInfo fbInfo = CreateFunctionBlockInfo();

            if (fbInfo != null)
            {
                // The entry goes to LibFBs for external programs and to UDFBs otherwise. The
                // toolbox is refreshed even when nothing was added.
                if (this.IsExternal)
                    IECProject.LibFBs.Add(fbInfo);
                else
                    IECProject.UDFBs.Add(fbInfo);
            }
            IECProject.UpdateToolBox();
        }

        /// <summary>
        /// Removes this UDFB as FB in the FBList
        /// </summary>
        void RemoveThisAsUDFB()
        {
            // Entries are matched by ItemID, not by name, so a renamed program's old entry is
            // still found; the first match in UDFBs and in LibFBs is removed.
            FunctionBlockInfo delFB = null;
            foreach (FunctionBlockInfo item in IECProject.UDFBs)
            {
                if (item.ID == this.ItemID)
                {
                    delFB = item;
                    break;
                }
            }
            if (delFB != null)
                IECProject.UDFBs.Remove(delFB);
            //Check whether it was a library function block
            delFB = null;
            foreach (FunctionBlockInfo item in IECProject.LibFBs)
            {
                if (item.ID == this.ItemID)
                {
                    delFB = item;
                    break;
                }
            }
            if (delFB != null)
                IECProject.LibFBs.Remove(delFB);
            IECProject.UpdateToolBox();
        }

        #region ISubItem Members

        /// <summary>
        /// Returns the descriptor for this item
        /// </summary>
        public ISubItemDescriptor Descriptor
        {
            get
            {
                return this.SubItemContext.Descriptor;
            }
        }

        public IProjectItem Parent
        {
            get
            {
                return this.SubItemContext.Parent;
            }
        }

        #endregion

        #region IProjectItem Members

        /// <summary>
        /// Gets the name of the item (DisplayName)
        /// </summary>
        public string ItemName
        {
            get
            {
                return SubItemContext.ItemName;
            }
        }

        /// <summary>
        /// Gets the item fileName (if any)
        /// </summary>
        public string FileName
        {
            get
            {
                return this.SubItemContext.FileName;
            }
        }

        /// <summary>
        /// Gets the item file (full path) (if any)
        /// </summary>
        public string FileNameAndPath
        {
            get
            {
                return this.SubItemContext.FileNameAndPath;
            }
        }

        /// <summary>
        /// Returns the descriptor for this item
        /// </summary>
        IItemDescriptorBase IItemBase.Descriptor
        {
            get
            {
                return this.SubItemContext.Descriptor;
            }
        }

        /// <summary>
        /// Occurs when an item is added by the user externally
        /// </summary>
        public void OnAddedByUser()
        {
            SubItemContext.OnAddedByUser();
        }

        /// <summary>
        /// Called before user deletes an item
        /// </summary>
        void IItemBase.OnDelete()
        {
            //noop
        }

        #endregion

        public void RemoveItem(Jalvador.SharedLibrary.ISubItem item, bool deleteLocalFiles)
        {
            this.SubItemContext.RemoveItem(item, deleteLocalFiles);
        }

        public IEnumerable<IItemBase> ChildItems
        {
            get { return this.SubItemContext.ChildItems; }
        }

        #region IDragDropSource Members

        public void DoDragDrop(DependencyObject source)
        {
            // Only UDFBs and sub-programs can be dragged; the data object carries the block's
            // display name, and the drop is offered as a copy.
            FunctionBlockInfo fbInfo = CreateFunctionBlockInfo();
            if (fbInfo != null)
                DragDrop.DoDragDrop(source, new FBDataObject(fbInfo.DisplayName), DragDropEffects.Copy);
        }

        #endregion
    }
}
