/*
 * Holds a code location with change notification: program, line, column, SFC child details, and
 * optional variable and type fields. It reads and writes that location as XML using key names the
 * subclass passes to the constructor, and an empty key turns the matching optional field off in
 * SaveAsXml and ReadVCurrent. SaveAsXml always writes the attribute format tagged with version 1.
 * LoadFromXml chooses between that format and the older child-element format read by ReadV0.
 * SaveAsXml writes attributes only, so the caller must have opened the element first.
 */
using System;
using System.Linq;
using System.Xml;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
	public class CodeElement : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Attribute name shared by every subclass. SaveAsXml writes it with the value 1, and
		/// LoadFromXml uses it to choose the reader.
		/// </summary>
		public readonly string s_keyCodeElementVersion = "CodeElementVersion";
		
		public readonly string s_keyProgramName;

		public readonly string s_keyLine;

		public readonly string s_keyCol;
		
		public readonly string s_keyIsSFCChild;
		bool _isSFCChild;

		public readonly string s_keySFCChildType;
		
		public readonly string s_keySFCChildID;
		
		int _sfcChildID;
		
		public readonly string s_keyIsVariable;
		bool _isVariable;

		public readonly string s_keyVariableName;
		
		public readonly string s_keyIsType;
		bool _isType;
		
		/// <summary>
		/// Version assumed when an element has no version attribute; Bookmark passes 0, which sends
		/// such elements to ReadV0.
		/// </summary>
		private int _defaultVersion;
		
		public CodeElement(string keyProgramName, string keyLine, string keyCol, string keyIsSFCChild, string keySFCChildType, string keySFCChildID, string keyIsVariable, string keyVariableName, string keyIsType, int defaultVersion)
		{
			this.s_keyProgramName = keyProgramName;
			this.s_keyLine = keyLine;
			this.s_keyCol = keyCol;
			this.s_keyIsSFCChild = keyIsSFCChild;
			this.s_keySFCChildType = keySFCChildType;
			this.s_keySFCChildID = keySFCChildID;
			this.s_keyIsVariable = keyIsVariable;
			this.s_keyVariableName = keyVariableName;
			this.s_keyIsType = keyIsType;
			this._defaultVersion = defaultVersion;
		}
		
		#region Fields
		
		private string _projectName = string.Empty;
		
		private string _programName = string.Empty;

		/// <summary>
		/// Line and column start at -1 until they are set or loaded.
		/// </summary>
		private int _line = -1;
		
		private int _col = -1;
		
		private Jalvador.PlugIns.IECProjectProvider.Controls.EditSFC.Level2Item _sfcChildType = EditSFC.Level2Item.L2I_INVALID;
		
		string _variableName = string.Empty;
		
		#endregion
		
		public string ProjectName
		{
			get
			{
				return this._projectName;
			}
			set
			{
				if (this._projectName != value)
				{
					this._projectName = value;
					this.NotifyPropertyChanged("ProjectName");
				}
			}
		}
		
		/// <summary>
		/// Searched on each access by comparing ProjectName with DisplayName over
		/// IECControllerItemFactory.IECItems; returns null when nothing matches. ProjectName is not
		/// written or read by the XML methods here, so it has to be set separately.
		/// </summary>
		public IECProject Project
		{
			get
			{
				foreach(IECProject item in IECControllerItemFactory.IECItems)
				{
					if (item.DisplayName == this.ProjectName)
						return item;
				}
				return null;
			}
		}
		
		public string ProgramName
		{
			get
			{
				return this._programName;
			}
			set
			{
				if (this._programName != value)
				{
					this._programName = value;
					this.NotifyPropertyChanged("ProgramName");
				}
			}
		}

		public int Line
		{
			get 
			{
				return this._line;
			}
			set
			{
				if (this._line != value)
				{
					this._line = value;
					this.NotifyPropertyChanged("Line");
				}
			}
		}

		public int Col
		{
			get 
			{
				return this._col;
			}
			set
			{
				if (this._col != value)
				{
					this._col = value;
					this.NotifyPropertyChanged("Col");
				}
			}
		}

		public bool IsSFCChild
		{
			get { return _isSFCChild; }
			set
			{
				if (this._isSFCChild != value)
				{
					_isSFCChild = value;
					this.NotifyPropertyChanged("IsSFCChild");
				}
			}
		}

		public Jalvador.PlugIns.IECProjectProvider.Controls.EditSFC.Level2Item SFCChildType
		{
			get 
			{
				return this._sfcChildType;
			}
			set
			{
				if (this._sfcChildType != value)
				{
					this._sfcChildType = value;
					this.NotifyPropertyChanged("SFCChildType");
				}
			}
		}

		public int SFCChildID
		{
			get { return _sfcChildID; }
			set
			{
				if (this._sfcChildID != value)
				{
					_sfcChildID = value;
					NotifyPropertyChanged("SFCChildID");
				}
			}
		}

		public bool IsVariable
		{
			get { return _isVariable; }
			set
			{
				if (this._isVariable != value)
				{
					_isVariable = value;
					this.NotifyPropertyChanged("IsVariable");
				}
			}
		}

		public string VariableName
		{
			get
			{
				return this._variableName;
			}
			set
			{
				if (this._variableName != value)
				{
					this._variableName = value;
					this.NotifyPropertyChanged("VariableName");
				}
			}
		}

		public bool IsType
		{
			get { return _isType; }
			set
			{
				if (this._isType != value)
				{
					_isType = value;
					NotifyPropertyChanged("IsType");
				}
			}
		}

		public virtual void SaveAsXml(XmlWriter sw)
		{
            sw.WriteAttributeString(this.s_keyCodeElementVersion, "1");
			sw.WriteAttributeString(this.s_keyProgramName, this.ProgramName);

			sw.WriteAttributeString(this.s_keyLine, this.Line.ToString());
			
			sw.WriteAttributeString(this.s_keyCol, this.Col.ToString());
			
			if (!string.IsNullOrEmpty(this.s_keyIsSFCChild))
			{
				sw.WriteAttributeString(this.s_keyIsSFCChild, this.IsSFCChild.ToString());
			}
			
			if (!string.IsNullOrEmpty(this.s_keySFCChildID))
			{
				sw.WriteAttributeString(this.s_keySFCChildID, this.SFCChildID.ToString());
			}
			
			if (!string.IsNullOrEmpty(this.s_keySFCChildType))
			{
				// The enum is stored as its integer value, which ReadVCurrent casts back.
				sw.WriteAttributeString(s_keySFCChildType, ((int)this.SFCChildType).ToString());
			}
			
			if (!string.IsNullOrEmpty(this.s_keyIsVariable))
			{
				sw.WriteAttributeString(this.s_keyIsVariable, this.IsVariable.ToString());
			}
			
			if (!string.IsNullOrEmpty(this.s_keyVariableName))
			{
				sw.WriteAttributeString(this.s_keyVariableName, this.VariableName);
			}
			
			if (!string.IsNullOrEmpty(this.s_keyIsType))
			{
				sw.WriteAttributeString(this.s_keyIsType, this.IsType.ToString());
			}
		}

		public virtual bool LoadFromXml(XmlElement element)
		{
			try
			{
                // The version attribute overrides the default. If it is present but not a number,
                // TryParse leaves version at 0 and the loop goes on without a match, so the
                // element is read as V0. Any number other than 0 goes to ReadVCurrent.
                int version = this._defaultVersion;
                foreach (XmlAttribute attr in element.Attributes)
                {
                    if (attr.Name == this.s_keyCodeElementVersion && int.TryParse(attr.Value, out version))
                    {
                        break;
                    }
                }

                if (version == 0)
                	return ReadV0(element);
                return ReadVCurrent(element);
			}
			catch (Exception ) {}
			// Any exception from either reader ends here, so callers get false instead of an
			// exception.
			return false;
		}
		
		/// <summary>
		/// Handles one attribute at a time in document order; unknown attributes, the version
		/// attribute among them, are skipped.
		/// </summary>
		bool ReadVCurrent(XmlElement element)
		{
            foreach (XmlAttribute attr in element.Attributes)
            {
                if (attr.Name == this.s_keyProgramName)
                {
                    // ProgramName and SFCChildType go through their setters and raise
                    // PropertyChanged. The other fields are written directly through out arguments
                    // and raise no notification.
                    this.ProgramName = attr.Value;
                    continue;
                }

                if (attr.Name == this.s_keyLine)
                {
                    // A failed TryParse still writes 0 into the field before returning false, and
                    // attributes read earlier stay applied, so a false result can leave a partly
                    // updated object. For Line="abc", Line becomes 0.
                    if (!int.TryParse(attr.Value, out this._line))
                        return false;
                    continue;
                }

                if (attr.Name == this.s_keyCol)
                {
                    if (!int.TryParse(attr.Value, out this._col))
                        return false;
                    continue;
                }

                if (!string.IsNullOrEmpty(this.s_keyIsSFCChild) && attr.Name == this.s_keyIsSFCChild)
                {
                    // An empty value means false here rather than a failure, as the empty cases of
                    // the other optional flags do.
                    if (string.IsNullOrEmpty(attr.Value))
                    {
                        _isSFCChild = false;
                        continue;
                    }
                    if (!bool.TryParse(attr.Value, out this._isSFCChild))
                        return false;
                    continue;
                }

                if (!string.IsNullOrEmpty(this.s_keySFCChildID) && attr.Name == this.s_keySFCChildID)
                {
                    if (string.IsNullOrEmpty(attr.Value))
                    {
                        _sfcChildID = 0;
                        continue;
                    }
                    if (!int.TryParse(attr.Value, out this._sfcChildID))
                        return false;
                    continue;
                }

                if (!string.IsNullOrEmpty(this.s_keySFCChildType) && attr.Name == this.s_keySFCChildType)
                {
                    if (string.IsNullOrEmpty(attr.Value))
                    {
                        // Empty text resets to L2I_INVALID; any integer is cast to the enum as it
                        // is.
                        this.SFCChildType = EditSFC.Level2Item.L2I_INVALID;
                    }
                    else
                    {
                        int val = 0;
                        if (!int.TryParse(attr.Value, out val))
                            return false;
                        this.SFCChildType = (EditSFC.Level2Item)val;
                    }
                    continue;
                }

                if (!string.IsNullOrEmpty(this.s_keyIsVariable) && attr.Name == this.s_keyIsVariable)
                {
                    if (string.IsNullOrEmpty(attr.Value))
                    {
                        _isVariable = false;
                        continue;
                    }
                    if (!bool.TryParse(attr.Value, out this._isVariable))
                        return false;
                    continue;
                }


                if (!string.IsNullOrEmpty(this.s_keyVariableName) && attr.Name == this.s_keyVariableName)
                {
                    this._variableName = attr.Value;
                    continue;
                }
                
                if (!string.IsNullOrEmpty(this.s_keyIsType) && attr.Name == this.s_keyIsType)
                {
                    if (string.IsNullOrEmpty(attr.Value))
                    {
                        _isType = false;
                        continue;
                    }
                    
                    if (!bool.TryParse(attr.Value, out this._isType))
                        return false;
                    
                    continue;
                }
            }
			return true;
		}
		
		/// <summary>
		/// Older format with one child element per field, whose first child node holds the value as
		/// text. The variable and type fields are not read in this format.
		/// </summary>
		bool ReadV0(XmlElement element)
		{
			foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
			{
				if (child.Name == this.s_keyProgramName)
				{
					// ProgramName, Line and Col need text and return false without it. Parse
					// errors throw, and LoadFromXml turns them into false.
					if (child.FirstChild != null)
						this.ProgramName = child.FirstChild.Value;
					else
						return false;
					continue;
				}
				
				if (child.Name == this.s_keyLine)
				{
					if (child.FirstChild != null)
						this.Line = int.Parse(child.FirstChild.Value);
					else
						return false;
					continue;
				}

				if (child.Name == this.s_keyCol)
				{
					if (child.FirstChild != null)
						this.Col = int.Parse(child.FirstChild.Value);
					else
						return false;
					continue;
				}
				
	            // The optional SFC fields are read only when their key is configured, and fall
	            // back to false, 0 or L2I_INVALID when the element is empty. Unlike ReadVCurrent,
	            // every value here goes through its property setter and notifies.
	            if (!string.IsNullOrEmpty(this.s_keyIsSFCChild) && child.Name == this.s_keyIsSFCChild)
	            {
	                if (child.FirstChild != null && !string.IsNullOrEmpty(child.FirstChild.Value))
	                    this.IsSFCChild = bool.Parse(child.FirstChild.Value);
	                else
	                    this.IsSFCChild = false;
	            }
	            else if (!string.IsNullOrEmpty(this.s_keySFCChildID) && child.Name == this.s_keySFCChildID)
	            {
	                if (child.FirstChild != null && !string.IsNullOrEmpty(child.FirstChild.Value))
	                    this.SFCChildID = int.Parse(child.FirstChild.Value);
	                else
	                    this.SFCChildID = 0;
	            }
	            else if (!string.IsNullOrEmpty(this.s_keySFCChildType) && child.Name == this.s_keySFCChildType)
	            {
	                if (child.FirstChild != null && !string.IsNullOrEmpty(child.FirstChild.Value))
	                    this.SFCChildType = (EditSFC.Level2Item)int.Parse(child.FirstChild.Value);
	                else
	                    this.SFCChildType = EditSFC.Level2Item.L2I_INVALID;
	            }
			}
			return true;
		}
		
		
		public string CodeLocation
		{
			get
			{
				// The formatting is left to CompilerNode.FormatCodeLocation, which receives this
				// whole element.
				return CompilerNode.FormatCodeLocation(this);
			}
		}
	}
}
