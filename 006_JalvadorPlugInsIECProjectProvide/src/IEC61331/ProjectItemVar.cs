/*
 * Wraps one variable of an IEC project as an editable item, with nearly every property read from
 * or written to the DBSrv project database on each access rather than kept in fields. The only
 * values captured once are for system variables (name, type, input and output flags), which have
 * no writable database record. Setters follow one pattern: read the packed descriptor with
 * GetVarDesc, change one part, write it back with SetVarDesc, and raise change notifications only
 * when the write returns 0. Renames push the new name into program text, bindings are built lazily
 * from stored profile properties, and runtime values go through the project's DebugManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    public class ProjectItemVar : IECItem, IDragDropSource, IRuntimeObject
    {
        //Fields
        private readonly bool _isSystem;
        /// <summary>
        /// Captured once when the object is built, because IsInput and IsOutput of a system
        /// variable never ask the database.
        /// </summary>
        private readonly bool _isSysInput;
        private readonly bool _isSysOutput;
        private readonly string _sysName;
        private readonly string _sysType;
        /// <summary>
        /// Set only through the private Group setter, by a constructor or MoveTo; most database
        /// calls below use this group's ItemID.
        /// </summary>
        private ProjectItemGroup _group;
        /// <summary>
        /// Null until Binding first builds it or ApplyBinding replaces it; Binding then returns the
        /// cached instance.
        /// </summary>
        private VariableBinding _binding;
        /// <summary>
        /// Built lazily by SubElements and kept, so later type or array changes must refresh it
        /// through UpdateSubElements.
        /// </summary>
        private VariableTreeNode _subElements;
        //runtime properties
        private string _cachedName = string.Empty;
        /// <summary>
        /// The previous display name, kept so a rename can find and replace the old name in program
        /// text.
        /// </summary>
        private string _runtimeValue = string.Empty;

        //Constructors
        public ProjectItemVar(IECProject project, uint itemID, ProjectItemGroup group)
            : base(project, itemID)
        {
            // Property 4 marks system variables: any non-empty value there makes this a system
            // variable.
            _isSystem = !string.IsNullOrEmpty(DBSrv.GetProperty(IECProject.DbClient, IECProject.ProjectID, ItemID, 4));
            if (_isSystem)
            {
                uint id = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;

                // GetVarDesc returns the name pointer and fills id with the type id, dim with the
                // array size and flags with the attribute bits.
                _sysName = PtrToString.PtrToStringAnsi(DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, group.ItemID, ItemID, ref id, ref dim, ref init, ref flags));
                // Input and output are taken from flags now, because the GetTypeDesc call below
                // also receives flags by ref.
                _isSysInput = ((flags & 0x08) != 0);
                _isSysOutput = ((flags & 0x10) != 0);
                _sysType = PtrToString.PtrToStringAnsi(DBSrv.GetTypeDesc(IECProject.DbClient, IECProject.ProjectID, id, ref flags));
            }
            // Group is set only after the reads above, which take the group id straight from the
            // parameter.
            Group = group;
            // Seeds the rename baseline; for a system variable this is the name read above.
            _cachedName = this.DisplayName;
        }

        /// <summary>
        /// The base starts with uint.MaxValue as a placeholder id; a non-system variable gets its
        /// real id from CreateVar, while a system variable keeps the placeholder and writes nothing
        /// to the database.
        /// </summary>
        public ProjectItemVar(IECProject project, ProjectItemGroup group, string name, string type, bool isInput, bool isOutput, bool isSystem)
            : base(project, uint.MaxValue)
        {
            Group = group;
            _isSystem = isSystem;
            if (!isSystem)
            {
                uint flags = 0;
                // Input wins when both isInput and isOutput are true, so the new variable gets
                // flag 0x08 only.
                if (isInput) flags = 0x08;
                else if (isOutput) flags = 0x10;
                uint id = DBSrv.CreateVar(project.DbClient, project.ItemID, group.ItemID, uint.MaxValue, DBSrv.FindType(project.DbClient, project.ItemID, type), 0, 0, flags, name);
                // CreateVar returns 0 on failure, and then no object is returned to the caller.
                if (id == 0)
                    throw new ApplicationException(string.Format(Localizable.StrFailedToCreateVar, name));
                ItemID = id;
                _cachedName = this.DisplayName;
            }
            else
            {
                _sysName = name;
                _sysType = type;
                _isSysInput = isInput;
                _isSysOutput = isOutput;
                // The name is cached here after the system fields are set, so DisplayName returns
                // _sysName.
                _cachedName = this.DisplayName;
            }
        }

        public ProjectItemVar(IECProject project, ProjectItemGroup group, string name, bool isInput, bool isOutput)
            : this(project, group, name, "BOOL", isInput, isOutput, false) { }

        public ProjectItemVar(IECProject project, ProjectItemGroup @group, string name, string type)
            : this(project, group, name, type, false, false, false) { }

        /// <summary>
        /// Global and retain variables have a bare name; any other variable is qualified with its
        /// group, so Counter in group Main gives "Main/Counter".
        /// </summary>
        public string VariablePath
        {
            get 
            {
                if(
                   Group == IECProject.GlobalVariables || 
                   Group == IECProject.RetainVariables 
                  )
                   return this.DisplayName;
                else
                    return string.Format("{0}/{1}", Group.DisplayName, this.DisplayName);
            }
        }

        public override IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
        {
            // Compatibility depends only on whether this variable's binding suits the given
            // controller.
            return VariableBinding.CheckBinding(this, controller);
        }

        public bool IsSystem
        {
            get { return _isSystem; }
        }

        #region Variable Group

        public ProjectItemGroup Group
        {
            get
            {
                return _group;
            }
            private set
            {
                _group = value;
            }
        }

        public void MoveTo(ProjectItemGroup g)
        {
            Group = g;
        }

        #endregion

        #region Locking

        /// <summary>
        /// System variables always report unlocked and ignore lock changes; other variables read
        /// and set their lock in the database.
        /// </summary>
        public override bool IsLocked
        {
            get
            {
                if(IsSystem)
                    return false;
                return DBSrv.IsObjectLocked(this.ItemID) != 0;
            }
            set
            {
                if (!IsSystem)
                {
                    if (value)
                        DBSrv.LockVar(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID);
                    else
                        DBSrv.UnlockVar(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID);
                    NotifyPropertyChanged("IsLocked");
                }
            }
        }

        #endregion

        #region Binding

        /// <summary>
        /// Stores the new binding and the profile name and text, raising one "Binding" notification
        /// if any of them changed, and returns the binding in effect before. When the same instance
        /// is passed again it may already hold the new settings, so the returned old binding is a
        /// clone reloaded from the values still stored in this variable. Otherwise the previous
        /// field value is returned as it was, which is null if Binding was never read.
        /// </summary>
        public VariableBinding ApplyBinding (VariableBinding binding, string profileName, string profile)
        {
            bool changed = false;
            VariableBinding oldBinding = _binding;
            if (binding == _binding)
            {
                oldBinding = _binding.Clone();
                oldBinding.LoadFrom(this);
            }
            else
            {
                _binding = binding;
                changed = true;
            }
            if (this.ProfileName != profileName)
            {
                // The ProfileName and EmbeddedProfile setters write only when the value differs,
                // so these extra checks just decide whether to notify.
                ProfileName = profileName;
                changed = true;
            }
            if (this.EmbeddedProfile != profile)
            {
                this.EmbeddedProfile = profile;
                changed = true;
            }
            if (changed)
                NotifyPropertyChanged("Binding");
            return oldBinding;
        }

        public bool CanHaveBinding
        {
            get
            {
                // Variables inside structure or UDFB groups, and variables of complex type, cannot
                // be bound.
                return !Group.IsStructure && !Group.IsUDFBGroup && !IECProject.IsComplexType(VariableType);
            }
        }

        /// <summary>
        /// Built on first read: no profile name means the shared "none" binding; otherwise the
        /// first factory for this controller whose MatchBinding accepts this variable creates it
        /// and loads its settings from here. If no factory matches, the unknown-binding factory is
        /// used, so the result is never null once a profile name exists.
        /// </summary>
        public VariableBinding Binding
        {
            get
            {
                if (_binding == null)
                {
                    if (string.IsNullOrEmpty(ProfileName))
                        _binding = VariableBindingNone.Instance;
                    else
                    {
                        foreach (VariableBindingFactory factory in VariableBindingFactory.GetAllBindingTypes(this.Controller))
                        {
                            if (factory.MatchBinding(this))
                            {
                                _binding = factory.CreateBinding();
                                _binding.LoadFrom(this);
                                break;
                            }
                        }
                        if (_binding == null)
                        {
                            _binding = VariableBindingFactory.FactoryUnknown.CreateBinding();
                            _binding.LoadFrom(this);
                        }
                    }
                }
                return _binding;
            }
        }
        #endregion

        #region Binding properties

        /// <summary>
        /// Property 2 holds the profile name; system variables always report an empty name and
        /// ignore writes.
        /// </summary>
        public string ProfileName
        {
            get
            {
                if (IsSystem)
                    return string.Empty;
                return (DBSrv.GetProperty(IECProject.DbClient, IECProject.ProjectID, this.ItemID, 2));
            }
            private set
            {
                if (!IsSystem && string.Compare(value, ProfileName) !=0)
                {
                    DBSrv.SetProperty(IECProject.DbClient, IECProject.ProjectID, this.ItemID, 2, value);
                    NotifyPropertyChanged("ProfileName");
                    IECProject.SetDirty();
                }
            }
        }

        /// <summary>
        /// Property 1 holds the embedded profile text in its stored form: wrapped in parentheses
        /// and tab-separated.
        /// </summary>
        public string EmbeddedProfile
        {
            get
            {
                if (IsSystem)
                    return string.Empty;
                IntPtr profile = DBSrv.GetPropertyPtr(IECProject.DbClient, IECProject.ProjectID, this.ItemID, 1);
                if (profile == IntPtr.Zero)
                    return string.Empty;
                string str = Marshal.PtrToStringAnsi(profile);
                if (string.IsNullOrEmpty(str))
                    return string.Empty;
                // Converts the stored form back to display form, so "(a\tb)" is returned as "a b".
                str = str.Trim(new char[] { '(', ')' });
                str = str.Replace('\t', ' ');
                // Each Replace call makes a single pass, so a run of three spaces still leaves
                // two.
                str = str.Replace("  ", " ");
                str = str.Replace(",,", ",");
                return str;
            }
            private set
            {
                // Compares against the normalized getter output, so text that already matches the
                // stored value is not written again; unlike ProfileName, no property change is
                // raised here.
                if (!IsSystem && string.Compare(value, EmbeddedProfile) != 0)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Line breaks and spaces become tabs and the text is re-wrapped, so "a
                        // b\r\nc" is stored as "(a\tb\tc)".
                        string str = value.Replace("\r\n", "\t");
                        str = str.Replace(' ', '\t');
                        str = str.Trim(new char[] { '(', ')' });
                        str = string.Format("({0})", str);
                        // The ANSI copy lives in unmanaged memory and is freed right after the
                        // call; an empty value clears the property with a null pointer instead.
                        IntPtr buffer = Marshal.StringToHGlobalAnsi(str);
                        DBSrv.SetPropertyPtr(IECProject.DbClient, IECProject.ProjectID, ItemID, 1, buffer);
                        Marshal.FreeHGlobal(buffer);
                    }
                    else
                    {
                        DBSrv.SetPropertyPtr(IECProject.DbClient, IECProject.ProjectID, ItemID, 1, IntPtr.Zero);
                    }
                    IECProject.SetDirty();
                }
            }
        }

        /// <summary>
        /// 0 means no profile: returned for system variables and for an empty profile name, with no
        /// registry lookup in either case.
        /// </summary>
        public uint ProfileID
        {
            get
            {
                if (IsSystem)
                    return 0;
                string profileName = ProfileName;
                if (profileName.Length == 0)
                    return 0;
                return DBReg.FindProfile(profileName);
            }
        }

        #endregion

        /// <summary>
        /// A plain variable toggles read-only, an input toggles IN/INOUT, and an output alone is
        /// left as it is.
        /// </summary>
        public void ToggleAttributes()
        {
            if (IsSystem)
                return;
            if (!IsInput && !IsOutput)
            {
                IsReadOnly = !IsReadOnly;
                return;
            }
            if (IsInput)
                IsINOUT = !IsINOUT;
        }
    
        /// <summary>
        /// Precedence is output, then input (INOUT before IN), then read-only, so an output never
        /// shows the read-only label.
        /// </summary>
        public string Attributes
        {
            get
            {
                if (IsOutput)
                {
                    return Localizable.StrOUT;
                }
                else if (IsInput)
                {
                    if (IsINOUT)
                    {
                        return Localizable.StrINOUT;
                    }
                    else
                    {
                        return Localizable.StrIN;
                    }
                }
                else if (IsReadOnly)
                {
                    return Localizable.StrReadOnly;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public int IndexInGroup
        {
            get
            {
                return Group.Variables.IndexOf(this);
            }
        }


        /// <summary>
        /// Flag bit 0x01 is the read-only bit; it is only reported when the variable is not an
        /// output.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (IsSystem)
                    return false;
                if (!IsOutput && !IsOutput)
                {
                    uint id = 0;
                    uint dim = 0;
                    uint init = 0;
                    uint flags = 0;
                    DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                    return ((flags & 0x01) != 0);
                }
                return false;
            }
            set
            {
                if (IsSystem)
                    return;
                // Read-only is changed only for variables that are neither input nor output; the
                // read-modify-write keeps every other flag bit as stored.
                if (!IsOutput && !IsInput)
                {
                    uint id = 0;
                    uint dim = 0;
                    uint init = 0;
                    uint flags = 0;
                    DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                    if (value)
                        flags |= 0x1;
                    else
                        flags &= ~0x1u;
                    uint err = DBSrv.SetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, id, dim, init, flags);
                    // Notifications are raised only when SetVarDesc reports 0, so a failed write
                    // leaves the UI showing the stored state.
                    if (err == 0)
                    {
                        NotifyPropertyChanged("IsReadOnly");
                        NotifyPropertyChanged("Attributes");
                    }
                }
            }
        }

        /// <summary>
        /// Flag bit 0x08 marks an input, the same bit the creating constructor sets.
        /// </summary>
        public bool IsInput
        {
            get
            {
                if (IsSystem)
                    return _isSysInput;
                uint id = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;
                DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                return ((flags & 0x08) != 0);
            }
        }

        /// <summary>
        /// Bit 0x40 marks INOUT and is only meaningful on inputs; non-inputs always report false.
        /// </summary>
        public bool IsINOUT
        {
            get
            {
                if (IsSystem)
                    return false;
                if (IsInput)
                {
                    uint id = 0;
                    uint dim = 0;
                    uint init = 0;
                    uint flags = 0;
                    DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                    return ((flags & 0x40) != 0);
                }
                return false;
            }
            // Only inputs can gain or lose the INOUT bit; the write and notifications follow the
            // same pattern as IsReadOnly.
            set
            {
            if(IsSystem)
                return;
            if (IsInput)
            {
                uint id = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;
                DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                if (value)
                    flags |= 0x40;
                else
                    flags &= ~0x40u;
                uint err = DBSrv.SetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, id, dim, init, flags);
                if (err == 0)
                {
                    NotifyPropertyChanged("IsINOUT");
                    NotifyPropertyChanged("Attributes");
                }
            }
        }
        }

        /// <summary>
        /// Bit 0x10 marks an output.
        /// </summary>
        public bool IsOutput
        {
            get
            {
                if (IsSystem)
                    return _isSysOutput;
                uint id = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;
                DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                return ((flags & 0x10) != 0);
            }
        }

        /// <summary>
        /// A variable counts as an array when the stored dimension is non-zero.
        /// </summary>
        public bool IsArray
        {
            get
            {
                uint id = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;
                DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                return dim != 0;
            }
            set
            {
                if (_isSystem)
                    return;

                uint id = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;
                DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                // Setting true stores a dimension of exactly 1 and setting false stores 0,
                // whatever size was stored before.
                if (value) 
                    dim = 1;
                else 
                    dim = 0;
                uint err = DBSrv.SetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, id, dim, init, flags);
                if (err == 0)
                {
                    NotifyPropertyChanged("IsArray");
                    NotifyPropertyChanged("ArrayDim");
                    NotifyPropertyChanged("CanHaveInitialValue");
                    NotifyPropertyChanged("ArrayMultyDimension");
                    // The sub-element tree is refreshed because a variable's children depend on
                    // whether it is an array.
                    UpdateSubElements();
                }
            }
        }

        /// <summary>
        /// The stored dimension is the total element count; the per-axis sizes are kept separately
        /// in property 3 by ArrayMultyDimension.
        /// </summary>
        public uint ArrayDim
        {
            get
            {

                uint id = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;
                DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                return dim;
            }
            set
            {
                if (_isSystem)
                    return;

                uint id = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;
                DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                // The raw value replaces the count without changing property 3, so after this a
                // differing per-axis string can remain stored.
                dim = value;
                uint err = DBSrv.SetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, id, dim, init, flags);
                if (err == 0)
                {
                    NotifyPropertyChanged("IsArray");
                    NotifyPropertyChanged("ArrayDim");
                    NotifyPropertyChanged("CanHaveInitialValue");
                    NotifyPropertyChanged("ArrayMultyDimension");
                    UpdateSubElements();
                }
            }
        }

        public bool CanHaveInitialValue
        {
            get
            {
                // Arrays, complex types and system variables cannot take an initial value.
                return !IsArray && !IsComplexType && !IsSystem;
            }
        }

        public string InitialValue
        {
            get
            {
                uint init = 0;
                IntPtr ptr = DBSrv.GetVarInitValue(IECProject.DbClient, this.IECProject.ProjectID, Group.ItemID, ItemID, ref init);
                return PtrToString.PtrToStringAnsi(ptr);
            }
            set
            {
                // The current value is read back from the database for comparison, so assigning
                // the same text triggers no write and no notification.
                if (value != this.InitialValue)
                {
                    if (!IsSystem)
                    {
                        uint err = DBSrv.SetVarInitValue(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, value);
                        if (err == 0)
                        {
                            NotifyPropertyChanged("InitialValue");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a comma list into integers, trimming each entry and dropping any that do not
        /// parse, so "4, ,3" yields 4 and 3.
        /// </summary>
        public static IEnumerable<int> GetArrayDimensions(string arrayDims)
        {
            string[] arrays = arrayDims.Split(new char[] { ',' });
            List<int> dimList = new List<int>();
            foreach (string x in arrays)
            {
                int i = 0;
                if (Int32.TryParse(x.Trim(), out i)) // some users enter '4, ' (note the whitespace)
                    dimList.Add(i);
            }
            return dimList;
        }

        /// <summary>
        /// Returns empty for a scalar; otherwise the per-axis text in property 3, or just the
        /// element count when that property is empty, so a dimension of 6 with no stored axes reads
        /// "6".
        /// </summary>
        public string ArrayMultyDimension
        {
            get
            {

                uint id = 0, dim = 0, init = 0, flags = 0;
                DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                if (dim == 0)
                    return string.Empty;
                IntPtr ptr = DBSrv.GetPropertyPtr(IECProject.DbClient, this.IECProject.ProjectID, this.ItemID, 3);
                string str = Marshal.PtrToStringAnsi(ptr);
                if (string.IsNullOrEmpty(str))
                    return dim.ToString();
                else
                    return str;
            }
            set
            {
                if (value != ArrayMultyDimension)
                {
                    if (IsSystem)
                        return;

                    uint id = 0, dim = 0, init = 0, flags = 0;
                    string strColMap = string.Empty;
                    DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                    uint oldColumnMapSize = dim;
                    // Empty clears the array and a plain number is stored as the count with no
                    // axis text; anything else is read as a comma list whose parsed non-zero
                    // entries are multiplied, so "2,3" stores 6 with axis text "2,3", and entries
                    // such as "x" or "0" count as 1.
                    if (string.IsNullOrEmpty(value))
                        dim = 0;
                    else if (!uint.TryParse(value, out dim))
                    {
                        string[] colMaps = value.Split(new char[] { ',' });
                        dim = 1;
                        uint tmp;
                        foreach (string col in colMaps)
                        {
                            tmp = 1;
                            if (uint.TryParse(col, out tmp) && tmp != 0)
                                dim *= tmp;
                        }
                        strColMap = value;
                    }

                    // The descriptor and property 3 are written only when the total element count
                    // differs from the stored one.
                    if (oldColumnMapSize != dim)
                    {
                        DBSrv.SetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, id, dim, init, flags);
                        DBSrv.SetProperty(IECProject.DbClient, IECProject.ProjectID, ItemID, 3, strColMap);
                        NotifyPropertyChanged("CanHaveInitialValue");
                        NotifyPropertyChanged("ArrayMultyDimension");
                        UpdateSubElements();
                    }
                }
            }
        }

        #region Update

        /// <summary>
        /// Used when the name was changed elsewhere: takes the old name from the cache, refreshes
        /// the cache, marks the project dirty, and rewrites references in program text.
        /// </summary>
        public void UpdateName()
        {
            if (!IsSystem)
            {
                var oldName = _cachedName;
                _cachedName = this.DisplayName;
                IECProject.SetDirty();
                this.NotifyPropertyChanged("DisplayName");
                UpdateVarNameInFiles(oldName);
            }
        }

        /// <summary>
        /// Replaces whole-word, case-sensitive, literal occurrences of the old name with the
        /// current one. For a local variable only programs whose name equals the group name are
        /// searched; global and retain variables are replaced in every program the filter is asked
        /// about.
        /// </summary>
        void UpdateVarNameInFiles(string oldName)
        {
            IECProject.ReplaceFilterDelegate filter = p =>
                {
                    if (string.Compare(this.Group.DisplayName, IECProject.GlobalVariablesGroupName) != 0 &&
                        string.Compare(this.Group.DisplayName, IECProject.RetainVariablesGroupName) != 0)
                        return string.Compare(p.DisplayName, this.Group.DisplayName) == 0;
                    else
                        return true;
                };
            var parameters = new FindReplaceTextParamsBase
            {
                MatchCase = true,
                MatchWholeWord = true,
                SearchString = oldName,
                ReplaceString = this.DisplayName,
                UseRegularExpressions = false
            };
            IECProject.FindReplaceInPrograms(parameters, true, filter);
        }
        #endregion

        /// <summary>
        /// Non-system names are read fresh from the variable descriptor on every access, so the
        /// property never holds its own copy.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (IsSystem)
                    return _sysName;

                uint id = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;
                IntPtr p = DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref id, ref dim, ref init, ref flags);
                return Marshal.PtrToStringAnsi(p);
            }
            set 
            {
                // A name equal to the current one, or an empty name, is ignored; system variables
                // cannot be renamed at all.
                if(string.Compare(DisplayName, value) == 0)
                    return;
                if(!IsSystem)
                {
                    if(string.IsNullOrEmpty(value))
                        return;
                    // Renaming needs the variable unlocked, so a lock is lifted around RenameVar
                    // and then restored to its earlier state whether or not the rename succeeded.
                    bool restoreLock = this.IsLocked;
                    if (restoreLock)
                        IsLocked = false;
                    // The old name must be taken before RenameVar so references in program text
                    // can still be found afterwards.
                    var old = DisplayName;
                    var err = DBSrv.RenameVar(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, value);
                    IsLocked = restoreLock;
                    if (err == 0)
                    {
                        _cachedName = this.DisplayName;
                        IECProject.SetDirty();
                        NotifyPropertyChanged("DisplayName");
                        UpdateVarNameInFiles(old);
                    }
                }
            }
        }

        /// <summary>
        /// Removal goes through the group, which owns the variable list.
        /// </summary>
        public override void RemoveFromProject()
        {
            Group.DeleteVariable(this);
        }

        /// <summary>
        /// Returns the variable's serialized text. The client's shared serialization buffer must be
        /// copied into a managed string before ReleaseSerBuffer, and only one serialization per
        /// client can be in progress between these calls.
        /// </summary>
        public override string ToString()
        {
            DBSrv.SerializeVar(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID);
            var ptr = DBSrv.GetSerBuffer(IECProject.DbClient);
            var str = Marshal.PtrToStringAnsi(ptr);
            DBSrv.ReleaseSerBuffer(IECProject.DbClient);
            return str;
        }

        /// <summary>
        /// Builds the minimal two-line serialized form, for example "var:T=INT\r\nvar:N=x", which
        /// InsertFromSerialized can paste.
        /// </summary>
        public static string FormatSerializedString(string variableName, string variableType)
        {
                   return string.Format("var:T={0}\r\nvar:N={1}", variableType, variableName);
        }
        public static string FormatSerializedString(string variableName)
        {
            return FormatSerializedString(variableName, "BOOL");
        }
        /// <summary>
        /// Pastes serialized text into the group through the shared buffer and wraps the created
        /// database variable. Returns null for empty text, a null group, a failed paste (id 0), or
        /// a pasted system variable, which is also not added to the group's list.
        /// </summary>
        public static ProjectItemVar InsertFromSerialized(string serializedVar, ProjectItemGroup parentGroup, int index = -1)
        {
            uint id = 0;
            if (!string.IsNullOrEmpty(serializedVar) && parentGroup != null)
            {
                DBSrv.SetSerBuffer(parentGroup.IECProject.DbClient, serializedVar);
                // The default index of -1 becomes uint.MaxValue after the cast; the managed list
                // below then appends the variable, because a negative index is outside the range
                // checked there.
                id = DBSrv.PasteSerializedVar(parentGroup.IECProject.DbClient, parentGroup.IECProject.ProjectID, parentGroup.ItemID, (uint)index);
                DBSrv.ReleaseSerBuffer(parentGroup.IECProject.DbClient);
            }
            if (id != 0)
            {
                ProjectItemVar newVar = new ProjectItemVar(parentGroup.IECProject, id, parentGroup);
                if (!newVar.IsSystem) 
                {
                    // Index equal to Count is allowed and appends at the end, matching the usual
                    // list insert rule.
                    if (index >= 0 && index <= parentGroup.Variables.Count)
                        parentGroup.Variables.Insert(index, newVar);
                    else
                        parentGroup.AddVariable(newVar);
                    return newVar;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// A typeID of 0 matches any variable; a variable with no stored type (0) matches no other
        /// id.
        /// </summary>
        public bool IsOfType(uint typeID)
        {
            if (typeID == 0)
                return true;
            uint typeId = 0;
            uint dim = 0;
            uint init = 0;
            uint flags = 0;
            DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref typeId, ref dim, ref init, ref flags);
            if (typeId == 0)
                return false;
            return typeId == typeID;
        }

        public bool IsComplexType
        {
            get
            {
                return IECProject.IsComplexType(VariableType);
            }
        }

        public bool IsBitFieldOrEnum
        {
            get
            {
                return IECProject.IsBitField(this.VariableType) || IECProject.IsEnum(this.VariableType);
            }
        }

        public bool IsEnum
        {
            get
            {
                return IECProject.IsEnum(this.VariableType);
            }
        }

        public bool IsBitField
        {
            get
            {
                return IECProject.IsBitField(this.VariableType);
            }
        }

        /// <summary>
        /// System variables report the type captured at construction; others resolve the stored
        /// type id to its name, giving empty text when there is no type id or no description.
        /// </summary>
        public string VariableType
        {
            get
            {
                if (IsSystem)
                    return _sysType;
                uint typeId = 0;
                uint dim = 0;
                uint init = 0;
                uint flags = 0;
                DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref typeId, ref dim, ref init, ref flags);
                if (typeId == 0)
                    return string.Empty;
                IntPtr type = DBSrv.GetTypeDesc(IECProject.DbClient, IECProject.ProjectID, typeId, ref flags);
                if (type == IntPtr.Zero)
                    return string.Empty;
                return Marshal.PtrToStringAnsi(type);
            }
            set
            {
                if (!this.IsSystem)
                {
                    uint typeId = 0;
                    uint dim = 0;
                    uint init = 0;
                    uint flags = 0;
                    DBSrv.GetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, ref typeId, ref dim, ref init, ref flags);
                    // The requested name is resolved to an id first, and nothing happens when it
                    // equals the current type id.
                    uint newTypeId = DBSrv.FindType(IECProject.DbClient, IECProject.ProjectID, value);
                    if (newTypeId != typeId)
                    {
                        // A new STRING type whose init value is 0 gets 255 stored in that field.
                        if (value == "STRING" && init == 0)
                            init = 255;
                        // The descriptor is written before the checks below, so IsComplexType,
                        // IsArray and CanHaveBinding already see the new type.
                        DBSrv.SetVarDesc(IECProject.DbClient, IECProject.ProjectID, Group.ItemID, ItemID, newTypeId, dim, init, flags);

                        var tp = this.IECProject as IECTask;
                        if (tp != null)
                        {
                            // On task projects whose settings disable arrays of structs, a
                            // complex-typed array is turned back into a scalar.
                            if (IsComplexType && IsArray && !tp.Settings.EnableArrayOfStructs)
                                IsArray = false;

                            // A binding the new type can no longer carry is replaced by the "none"
                            // binding.
                            if (!CanHaveBinding && this.Binding != null && this.Binding.VariableBindingType != BindingType.None)
                                VariableBindingNone.Instance.ApplyTo(this);
                        }
                        NotifyPropertyChanged("VariableType");
                        NotifyPropertyChanged("CanHaveInitialValue");
                        NotifyPropertyChanged("CanHaveBinding");
                        NotifyPropertyChanged("IsComplexType"); 
                        NotifyPropertyChanged("IsBitFieldOrEnum");
                        NotifyPropertyChanged("IsBitField");
                        NotifyPropertyChanged("IsEnum");
                        UpdateSubElements();
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search that is true when this node or any node below it has the given type
        /// id.
        /// </summary>
        static bool IsDependantOn(VariableTreeNode node, uint typeID)
        {
            if (node.VariableTypeID == typeID)
                return true;
            if (node.SubItems != null)
            {
                foreach (VariableTreeNode subnode in node.SubItems)
                {
                    if (IsDependantOn(subnode, typeID))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reading SubElements creates the tree if needed, so this check always searches from the
        /// root node.
        /// </summary>
        public bool IsDependantOn(uint typeId)
        {
            if (SubElements != null)
                return IsDependantOn(SubElements, typeId);
            return false;
        }

        #region Sub-Elements property
        /// <summary>
        /// Children are expanded only for a scalar of complex or bit-field type; arrays and plain
        /// types get no children. The SubElements read creates the tree on first use.
        /// </summary>
        public void UpdateSubElements()
        {
            VariableTreeNode node = SubElements;
            if (node != null)
                node.UpdateNodeFromContext(!IsArray && (IsComplexType || IsBitField), false);
        }
        /// <summary>
        /// The tree is built on first read and a change is raised then, so bindings that read it
        /// late still see it appear.
        /// </summary>
        public VariableTreeNode SubElements
        {
            get
            {
                if (_subElements == null)
                {
                    VariableTreeNode node = new VariableTreeNode(this, true, false);
                    _subElements = node;
                    NotifyPropertyChanged("SubElements");
                }
                return _subElements;
            }
        }

        #endregion
        #region IRuntimeObject Members

        /// <summary>
        /// Written only by UpdateRuntimeValue; a notification is raised only when the text actually
        /// changes.
        /// </summary>
        public string RuntimeValue
        {
            get { return _runtimeValue; }
            private set
            {
                if (value != _runtimeValue)
                {
                    _runtimeValue = value;
                    NotifyPropertyChanged("RuntimeValue");
                }
            }
        }

        /// <summary>
        /// Variables inside structure, sub-program or UDFB groups have no runtime value of their
        /// own.
        /// </summary>
        public bool HasRuntimeValue
        {
            get
            {
                return !Group.IsStructure && !Group.IsSubProgGroup && !Group.IsUDFBGroup;
            }
        }

        /// <summary>
        /// Global and retain variables are looked up with an empty scope and others with their
        /// group name; with no DebugManager the shown value becomes empty.
        /// </summary>
        public void UpdateRuntimeValue()
        {
            var str = IECProject.DebugManager != null ? IECProject.DebugManager.GetStringValue(DisplayName, IsGlobal ||IsRetain ? string.Empty : Group.DisplayName) : string.Empty;
            RuntimeValue = str;
        }

        public bool IsGlobal
        {
            get { return Group == IECProject.GlobalVariables; }
        }

        public bool IsRetain
        {
            get { return Group == IECProject.RetainVariables; }
        }

        /// <summary>
        /// Local simply means the group is neither the global nor the retain group.
        /// </summary>
        public bool IsLocal
        {
            get { return !IsGlobal && !IsRetain; }
        }

        #endregion

        #region IDragDropSource implementation
        /// <summary>
        /// Starts a copy-only drag with this variable's data; WPF's DragDrop.DoDragDrop blocks
        /// until the drop ends, and nothing starts when no data object is created.
        /// </summary>
        public void DoDragDrop(DependencyObject source)
        {
            var data = VariableDataObject.CreateVariableDataObject(this);
            if (data != null)
            {
                DragDrop.DoDragDrop(source, data,
                    DragDropEffects.Copy);
            }
        }
        #endregion

        /// <summary>
        /// Forcing uses the group-qualified path from VariablePath, whereas reading and subscribing
        /// pass the name and scope separately.
        /// </summary>
        public bool CanForceRuntimeValue(string value, IECProject project)
        {
            return project.DebugManager.CanSetStringValue(value, this.VariablePath);
        }
        public void ForceRuntimeValue(string value, IECProject project)
        {
            project.DebugManager.SetStringValue(value, this.VariablePath);
        }
        #region Events suscription

        /// <summary>
        /// An OnlineID of 0 means not subscribed, so repeated calls subscribe only once, with the
        /// same scope rule as UpdateRuntimeValue.
        /// </summary>
        public void Subscribe()
        {
            if (OnlineID == 0)
            {
                OnlineID = IECProject.DebugManager.SubscribeFor(this, (IsGlobal || IsRetain) ? string.Empty : Group.DisplayName);
            }
        }
        /// <summary>
        /// Resetting OnlineID to 0 lets a later Subscribe register again.
        /// </summary>
        public void Unsubscribe()
        {
            if (OnlineID != 0)
            {
                IECProject.DebugManager.UnsubscribeFor(this);
                OnlineID = 0;
            }
        }
        #endregion
    }
}
