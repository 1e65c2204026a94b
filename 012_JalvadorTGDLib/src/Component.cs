/*
 * Describes one component type: its assembly, type name, and the public properties and events
 * found on it, each flagged as used or not. Members come from reflection through
 * LoadPropertiesFromType, which merges onto existing entries by name and type name, or from XML
 * through Load. Save writes the same elements back, and SaveInTGM writes a reduced form with only
 * the type and the properties that have a default value. The owning TGT supplies enum descriptors:
 * LoadPropertiesFromType requests them while reflecting, and UpdatePropertyTypes links them after
 * an XML load, because the XML carries only type names. Setters raise change notifications only
 * when the value actually differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml;

namespace Jalvador.TGDLib
{
    public class Component: NotifyPropertyChangedBase
    #region Class Variable Definitions
    {
        /// <summary>
        /// These element names are used by both Load and Save, so changing one changes the file
        /// format and stops files already written from being read.
        /// </summary>
        public const string s_KeyIsUsed        = "IsUsed";
        public const string s_KeyIsInternal    = "IsInternal";
        public const string s_KeyName          = "Name";
        public const string s_KeyType          = "Type";
        public const string s_KeyProperties    = "Properties";
        public const string s_KeyProperty      = "Property";
        public const string s_KeyEvents        = "Events";
        public const string s_KeyEvent         = "Event";
        public const string s_KeyAssembly      = "Assembly";

        protected bool      _isVisible         = false; // This isn't stored in the development file… It is managed by users at runtime instead.
        protected bool      _isUsed            = false;
        protected bool      _isInternal        = false;
        /// <summary>
        /// The owner provides the Enums list and the enum descriptor lookup; both enum paths
        /// dereference it, so they need a non-null owner.
        /// </summary>
        protected TGT       _owner;
        protected string    _name              = string.Empty;
        protected string    _assemblyFullName   = string.Empty; // Full name includes FullVersion, Culture, and PublicKeyToken
        protected string    _typeName          = string.Empty;
        /// <summary>
        /// This class creates the collections once and never replaces them, so bindings to
        /// Properties and Events stay attached; Reset and Load change only their contents.
        /// </summary>
        protected ObservableCollection< Property > _properties       = new ObservableCollection< Property >();
        protected ObservableCollection< Event >    _events           = new ObservableCollection< Event >();
        #endregion
    
        #region Constructor


        /// <summary>
        /// Use this constructor when the type is not yet known. TypeName stays empty until Load
        /// reads it, and Load refuses Properties or Events until both type and assembly are set.
        /// </summary>
        public Component( TGT owner, string assemblyName )
        {
            _owner = owner;

            Assembly = assemblyName;
            if ( string.IsNullOrEmpty( assemblyName ) )
                throw new ArgumentException( "assemblyName" );
        }
    
        ///<summary>Create an instance from type information</summary>
        public Component( TGT owner, Type type, System.Resources.ResourceManager rm )
        {
            _owner = owner;
            // The Assembly setter also derives the short name. The call below passes
            // updateAssemblyFromType as false because the assembly is already set here.
            Assembly    = type.Assembly.FullName;
            _typeName   = type.FullName;

            LoadPropertiesFromType( type , rm, false );
        }
        #endregion


        #region Properties
        public string Name
        {
            get { return _name; }
            set 
            { 
                // string.Compare ranks null below the empty string, so changing null to empty
                // still counts as a change and notifies.
                if ( string.Compare( _name, value ) != 0  )
                {
                    _name = value;
                    NotifyPropertyChanged( s_KeyName );
                }
            }
        }

        public string   TypeName
        {
            get{ return _typeName; }
            private set
            {
                _typeName = value;
            }
        }

        /// <summary>
        /// Return Assembly Name ( Full name with version ), it is required for CreateInstance
        /// </summary>
        private string _assemblyShortName;
        public string Assembly
        {
            get { return _assemblyFullName; }
            protected set
            {
                _assemblyFullName = value;
                int index = _assemblyFullName.IndexOf( ',' );
                _assemblyShortName = index > 0 ? _assemblyFullName.Substring( 0, index ) : _assemblyFullName;
            }
        }

        public string AssemblyName
        {
            get { return _assemblyShortName; }
        }
        /// <summary>
        /// Joins the type name and the full assembly name in the "Namespace.Type, Assembly,
        /// Version=..." form that Type.GetType accepts; with an empty type name the result begins
        /// with a comma.
        /// </summary>
        public string AssemblyQualifiedTypeName
        {
            get{ return this._typeName+", " + _assemblyFullName; }
        }

        public ObservableCollection< Property >  Properties
        {
            get { return _properties; }
        }

        public ObservableCollection< Event > Events
        {
            get { return _events; }
        }
        
        public bool  IsVisible
        {
            get { return _isVisible; }
            set
            {
                if ( value != _isVisible )
                {
                    _isVisible = value;
                    NotifyPropertyChanged( "IsVisible" );
                }
            }
        }

        public bool IsUsed
        {
            get { return _isUsed; }
            set 
            { 
                if ( value != _isUsed )
                {
                    _isUsed = value;
                    NotifyPropertyChanged(s_KeyIsUsed);
                }
            }
        }
    
        public bool  IsInternal
        {
            get { return _isInternal; }
            set 
            { 
                if ( value != _isInternal )
                {
                    _isInternal = value;
                    NotifyPropertyChanged(s_KeyIsInternal);
                }
            }
        }
        #endregion
    
        /// <summary>
        /// Returns the first entry with this name that passes both filters. A skipped entry does
        /// not stop the search, so a later property with the same name can still be returned; such
        /// duplicates are possible because reflection merging keys on name and type. Returns null
        /// when none qualifies.
        /// </summary>
        public Property   GetProperty( string name , bool availableOnly , bool bindableOnly)
        {
            foreach( Property p in _properties)
                if ( p.Name == name )
                {
                    if ( availableOnly && !p.IsUsed)
                        continue;
                    if ( bindableOnly && !p.IsBindable)
                        continue;
                    return p;
                }
            return null;
        }

        /// <summary>
        /// Works like GetProperty, with only the IsUsed filter; returns null when no entry with
        /// this name passes.
        /// </summary>
        public Event  GetEvent( string name , bool availableOnly )
        {
            foreach( Event e in _events)
                if ( e.Name == name )
                {
                    if ( availableOnly && !e.IsUsed )
                        continue;
                    return e;
                }
            return null;
        }

        /// <summary>
        /// Empties both collections in place rather than replacing them, and goes through the
        /// setters so each notifying property raises a change for any value that differs.
        /// </summary>
        private void    Reset()
        {
            IsUsed      = false;
            IsInternal  = false;
            IsVisible   = false;

            Name        = string.Empty;
            TypeName    = string.Empty;
            Assembly    = string.Empty;

            Properties.Clear();
            Events.Clear();
        }
    
    
        #region Deserialization
        /// <summary>
        /// Reads the child elements of the current node into this instance and appends to
        /// Properties and Events without clearing them first. Element names here are matched
        /// case-sensitively, and ReadXmlNode skips unknown ones. It returns true in every case; a
        /// malformed boolean throws from bool.Parse instead.
        /// </summary>
        public bool Load(XmlReader reader )
        {
            reader.ReadXmlNode( null , ( r =>
                {
                    switch( r.Name )
                    {
                        case s_KeyIsUsed:
                            IsUsed       = bool.Parse( reader.ReadXmlNodeText() );
                            return XmlNodeReadResult.Parsed;
                        
                        case s_KeyIsInternal:
                            IsInternal   = bool.Parse( reader.ReadXmlNodeText() );
                            return XmlNodeReadResult.Parsed;

                        case s_KeyName:
                            // ReadXmlNodeText returns null for an empty element such as <Name/>,
                            // so the ?? keeps the field non-null.
                            Name         = reader.ReadXmlNodeText() ?? string.Empty;
                            return XmlNodeReadResult.Parsed;
                        
                        case s_KeyType:
                            TypeName     = reader.ReadXmlNodeText() ?? string.Empty;
                            return XmlNodeReadResult.Parsed;
                        
                        case s_KeyAssembly:
                            this.Assembly      = reader.ReadXmlNodeText() ?? string.Empty;
                            return XmlNodeReadResult.Parsed;
                        
                        case s_KeyProperties:
                            // Type and Assembly must appear earlier in the file than Properties,
                            // or this throws. Save writes them in that order.
                            if ( string.IsNullOrEmpty( _typeName ) || string.IsNullOrEmpty( _assemblyFullName ) )
                                throw new ApplicationException( TGDLib.Properties.Localizable.StrTypeAndAssemblyShouldBeKnown );

                            reader.ReadXmlNode( null , r1 => 
                                {
                                    // Child element names are matched case-insensitively here,
                                    // unlike the outer switch.
                                    if ( string.Compare( r1.Name , s_KeyProperty , true ) == 0 )
                                    {
                                        Property p = new Property();
                                        // A Property without a name or type makes Load return
                                        // false and is dropped. It still reports Parsed because
                                        // its element has already been consumed.
                                        if ( p.Load( r1 ) )
                                            this.Properties.Add(p);
                                        return XmlNodeReadResult.Parsed;
                                    }
                                    return XmlNodeReadResult.Unknown;
                                });
                            return XmlNodeReadResult.Parsed;
                        
                        case s_KeyEvents:
                            if ( string.IsNullOrEmpty( _typeName ) || string.IsNullOrEmpty( _assemblyFullName ) )
                                throw new ApplicationException( TGDLib.Properties.Localizable.StrTypeAndNameShouldBeKnown );

                            reader.ReadXmlNode( null , r1 => 
                                {
                                    if ( string.Compare( r1.Name , s_KeyEvent , true ) == 0 )
                                    {
                                        Event e = new Event();
                                        if ( e.Load( r1 ) )
                                            Events.Add(e);
                                        return XmlNodeReadResult.Parsed;
                                    }
                                    return XmlNodeReadResult.Unknown;
                                });
                            return XmlNodeReadResult.Parsed;
                            
                        default:
                            return XmlNodeReadResult.Unknown;
                    }
                }));

            return true;
        }
        #endregion
    
        #region Serialization
        /// <summary>
        /// Writes only child content, so the caller must open the enclosing component element
        /// before calling and close it afterwards. Properties and Events are written whether or not
        /// they are empty. Each member gets its own element because Member.Save begins with
        /// attributes, which must come directly after WriteStartElement.
        /// </summary>
        public void Save( XmlWriter x )
        {
            // XmlConvert writes "true" or "false", which bool.Parse in Load reads back.
            x.WriteElementString( s_KeyIsUsed      , XmlConvert.ToString( IsUsed ) );
            x.WriteElementString( s_KeyIsInternal  , XmlConvert.ToString( IsInternal ) );
            x.WriteElementString( s_KeyName        , Name );
            x.WriteElementString( s_KeyAssembly, _assemblyFullName );
            x.WriteElementString( s_KeyType        , _typeName );
        
            x.WriteStartElement( s_KeyProperties );
                foreach (Property p in this.Properties)
                {
                    x.WriteStartElement( s_KeyProperty );
                        p.Save( x );
                    x.WriteEndElement();
                }
            x.WriteEndElement();
        
            x.WriteStartElement( s_KeyEvents );
                foreach (Event e in Events)
                {
                    x.WriteStartElement( s_KeyEvent );
                        e.Save( x );
                    x.WriteEndElement();
                }
            x.WriteEndElement();
        }
    

        /// <summary>
        /// Save the information needed in TGM files only
        /// </summary>
        /// <param name="x"></param>
        public void SaveInTGM( XmlWriter x )
        {
            // Writes only the type and the properties with a non-empty default value; names,
            // assembly, flags and events are left out. The Properties element is written even when
            // no property qualifies.
            x.WriteElementString( s_KeyType , _typeName );

            x.WriteStartElement( s_KeyProperties );
            foreach (Property p in this.Properties)
            {
                if ( !string.IsNullOrEmpty( p.DefaultValue))
                {
                    x.WriteStartElement( s_KeyProperty );
                    p.SaveInTGM( x );
                    x.WriteEndElement();
                }
            }
            x.WriteEndElement();
        }
        #endregion
    
    
        #region XmlParse
        /// <summary>
        /// Links each property that has no enum descriptor yet to the first of the owner's
        /// descriptors whose EnumTypeName equals the property's TypeName. This is needed after
        /// Load, because the XML stores only type names. Properties with a non-enum type stay
        /// unlinked.
        /// </summary>
        public void UpdatePropertyTypes()
        {
            foreach (Property p in this.Properties)
            {
                if ( p.EnumDescriptor == null )
                {
                    foreach ( EnumTypeDescriptor d in _owner.Enums )
                    {
                        if ( string.Compare( d.EnumTypeName , p.TypeName ) == 0 )
                        {
                            p.EnumDescriptor = d;
                            break;
                        }
                    }
                }
            }
        }
    
        #endregion
    
        /// <summary>
        /// Sets IsBrowsable, and Description when one is found, from attribute metadata read
        /// through CustomAttributeData, which inspects attributes without constructing them.
        /// Attribute types are compared by their names.
        /// </summary>
        private void UpdateAttributesOf(Member p, System.Reflection.MemberInfo pi, System.Resources.ResourceManager rm)
        {
            bool browsableState = true;
            bool editorBrowsableState = true;

            IList<System.Reflection.CustomAttributeData> attrs = System.Reflection.CustomAttributeData.GetCustomAttributes(pi);
            if (attrs.Count > 0)
            {
                string attrDef_Browsable = typeof(BrowsableAttribute).ToString();
                string attrDef_EditorBrowsable = typeof(EditorBrowsableAttribute).ToString();
                string attrDef_Description = typeof(DescriptionAttribute).ToString();

                string attrObj_EditorBrowsable = typeof(EditorBrowsableState).ToString();
                string attrObj_Description = typeof(string).ToString();

                foreach (System.Reflection.CustomAttributeData d in attrs)
                {
                    // Browsable(false) clears the flag; if a member carries more than one
                    // Browsable attribute, the last one in the list wins.
                    if (string.Compare(d.Constructor.DeclaringType.ToString(), attrDef_Browsable) == 0 && d.ConstructorArguments.Count > 0 &&    d.ConstructorArguments[0].ArgumentType.Equals( typeof(bool) ))
                    {
                        browsableState = (bool)d.ConstructorArguments[0].Value;
                    }
                    if (string.Compare(d.Constructor.DeclaringType.ToString(), attrDef_EditorBrowsable) == 0 && d.ConstructorArguments.Count > 0 && string.Compare(d.ConstructorArguments[0].ArgumentType.ToString(), attrObj_EditorBrowsable) == 0)
                    {
                        EditorBrowsableState v = (EditorBrowsableState)d.ConstructorArguments[0].Value;
                        // Only Never counts as hidden; Always and Advanced leave the member
                        // editor-browsable.
                        editorBrowsableState = v != EditorBrowsableState.Never;
                    }
                    // Walking the attribute's base types also counts subclasses of
                    // DescriptionAttribute. The break leaves only this walk, so a later
                    // description attribute in the list can still overwrite the value.
                    for ( Type type = d.Constructor.DeclaringType ; type != null ; type=type.BaseType)
                        if (string.Compare(type.ToString(), attrDef_Description) == 0 && d.ConstructorArguments.Count > 0 && string.Compare(d.ConstructorArguments[0].ArgumentType.ToString(),attrObj_Description) == 0)
                        {

                            string v = ( string ) d.ConstructorArguments[0].Value;
                            // The attribute text is tried as a resource key, and the raw text is
                            // kept when the lookup throws or returns empty. For example, text
                            // "DescKey" with a resource "DescKey" = "Width in pixels" stores
                            // "Width in pixels".
                            if ( rm != null )
                            {
                                try
                                {
                                    string localized =  rm.GetString( v);
                                    if ( !string.IsNullOrEmpty( localized ) )
                                        v = localized;
                                }
                                catch( Exception )
                                {
                                 /// No-op
                                }
                            }
                            p.Description = v;
                            break; 
                        }
                }
            }
            else
            {
                browsableState = true;
            }

            // A member becomes non-browsable only when it has Browsable(false) together with
            // EditorBrowsable(Never). Browsable(false) alone still gives true, and a member with
            // no attributes is browsable.
            p.IsBrowsable = browsableState ? true : editorBrowsableState;
        }
        /// <summary>
        /// Merges the public instance properties and events of type into the collections, matching
        /// existing entries by name and full type name. Matched entries, such as those loaded from
        /// XML, keep their IsUsed flag and default value, while new entries start unused. A null
        /// type adds nothing.
        /// </summary>
        public void LoadPropertiesFromType(Type type, System.Resources.ResourceManager rm, bool updateAssemblyFromType)
        {
            if ( type != null)
                if ( updateAssemblyFromType )
                    Assembly = type.Assembly.FullName; 

            Type t = type;

            // GetProperties and GetEvents without DeclaredOnly already include inherited members.
            // Passes over base types therefore find the entries added earlier and only rerun the
            // enum and attribute updates, and the pass for the most basic type runs last.
            while ( t != null )
            {
                foreach ( System.Reflection.PropertyInfo pi in t.GetProperties( System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance ) )
                {
                    Property existing = null;
                    foreach (Property e in this.Properties)
                    {
                        // A member with the same name but a different type name, such as a
                        // property hidden with new under another type, becomes a second entry.
                        if (  string.Compare( e.Name , pi.Name ) == 0 && string.Compare( e.TypeName , pi.PropertyType.FullName ) == 0 )
                        {
                            existing = e;
                            break;
                        }
                    }
                    Property p = null;
                    if ( existing == null)
                    {
                        p      = new Property();
                        p.Name = pi.Name;
                        p.TypeName = pi.PropertyType.FullName;
                        p.IsUsed   = false;

                        this.Properties.Add(p);
                    }
                    else
                    {
                        p = existing;
                    }

                    if ( pi.PropertyType.IsEnum )
                    {
                        // Requests the descriptor from the owner by the enum's full name and
                        // passes the enum type to its Load. This runs on every pass, for existing
                        // entries too.
                        p.EnumDescriptor = _owner.RequestEnumTypeDescriptor( pi.PropertyType.FullName );
                         p.EnumDescriptor.Load( pi.PropertyType );
                    }

                    UpdateAttributesOf(p, pi, rm);
                }
                foreach ( System.Reflection.EventInfo ei in t.GetEvents( System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance ))
                {
                    Event existing = null;
                    foreach (Event e in Events)
                    {
                        if (string.Compare(e.Name, ei.Name) == 0 && string.Compare(e.TypeName, ei.EventHandlerType.FullName) == 0)
                        {
                            existing = e;
                            break;
                        }
                    }
                    Event v = null;
                    if (existing == null)
                    {
                        v = new Event();
                        v.Name = ei.Name;
                        // Events are keyed on the handler's delegate type, for example
                        // System.EventHandler.
                        v.TypeName = ei.EventHandlerType.FullName;
                        v.IsUsed = false;

                        Events.Add(v);
                    }
                    else
                    {
                        v = existing;
                    }

                    UpdateAttributesOf(v, ei , rm );
                }
                t = t.BaseType;
            }
        }
    }
}
