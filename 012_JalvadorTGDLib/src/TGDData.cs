/*
 * Holds a TGD form description and reads or writes it as XML. The description is the form's
 * settings plus a list of component descriptors, each with properties, an optional data binding
 * per property, and events. Save writes a root TGD element with version attributes, then the form
 * element, then the components element. Load parses the file into an XmlDocument, checks the root
 * name and hands each known child element to its reader. Each nested class writes its own element,
 * and its reader clears existing data first, so reading replaces previous contents. Property
 * values stay as strings; Serializers converts them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;
using Jalvador.TGDLib.Properties;
using System.Text.RegularExpressions;
using System.IO;

namespace Jalvador.TGDLib
{

	public class TGDData
	{
		/// <summary>
		/// Written as root attributes on save; Load does not read them back.
		/// </summary>
		public const int VersionMajor = 1;
		public const int VersionMinor = 0;

		const string _keyTGD = "TGD";
		const string _keyVersionMajor = "VerMajor";
		const string _keyVersionMinor = "VerMinor";


		/// <summary>
		/// Only the root element is started with this namespace; Load matches element names only.
		/// </summary>
		const string _XSDNamespace = "triomotion:hmi:tgd"; //ns

		/// <summary>
		/// Form can be replaced through its setter, while the component list is fixed and only its
		/// contents change.
		/// </summary>
		FormData _formData = new FormData();
		ComponentDescriptorList _components = new ComponentDescriptorList();

		public FormData Form
		{
			get { return _formData; }
			set { _formData = value; }
		}

		public ComponentDescriptorList Components
		{
			get { return _components; }
		}


		public TGDData()
		{
			Clear();
		}

		public void Clear()
		{
			_components.Clear();
			_formData.Clear();
		}

		/// <summary>
		/// FileMode.Create truncates an existing file. Before components are written, the form's
		/// BindingRefreshPeriod is copied into every binding, so this also changes the in-memory
		/// bindings. Any failure is rethrown as ApplicationException with the localized prefix and
		/// the original exception as inner.
		/// </summary>
		public void Save( string fileName, TGT tgt )
		{
			try
			{
				using ( Stream stream = new FileStream( fileName, 
				                                        FileMode.Create, 
				                                        FileAccess.Write, 
				                                        FileShare.None ) )
				{
					using ( XmlTextWriter xmlWriter = new XmlTextWriter( stream, Encoding.UTF8 ) )
					{
						xmlWriter.Formatting = Formatting.Indented;
						xmlWriter.Indentation = 2;
						xmlWriter.WriteStartDocument();
						xmlWriter.WriteStartElement( _keyTGD, _XSDNamespace );

						//version
						xmlWriter.WriteAttributeString( _keyVersionMajor, VersionMajor.ToString() );
						xmlWriter.WriteAttributeString( _keyVersionMinor, VersionMinor.ToString() );

						//write form
						Form.WritetoXML( xmlWriter );

						//write this refresh time
						OverwriteBindingsRefreshTime(Form.BindingRefreshPeriod);

						//write components
						Components.WritetoXML( xmlWriter );

						//end the document
						xmlWriter.WriteEndElement();
						xmlWriter.WriteEndDocument();
					}
				}
			}
			catch ( Exception ex )
			{
				throw new ApplicationException( Localizable.StrTGDWriteFailed + ex.Message, ex );
			}
		}

		/// <summary>
		/// Existing data is cleared before parsing. Errors from XmlDocument.Load propagate as-is,
		/// and a root not named TGD throws ApplicationException. Child elements other than form and
		/// components are ignored.
		/// </summary>
		public void Load( string fileName )
		{
			Clear();

			var doc = new XmlDocument();
			doc.Load( fileName );

			if ( doc.DocumentElement == null ||
				 doc.DocumentElement.Name != _keyTGD )
			{
				throw new ApplicationException( Localizable.StrTGDLoadFailedInvalidFormat );
			}

			foreach ( XmlElement element in doc.DocumentElement.ChildNodes )
			{
				switch ( element.Name )
				{
					case FormData._keyFormData:
						Form.ReadFormXML( element );
						break;
					case ComponentDescriptorList._keyComponents:
						Components.ReadFromXML( element );
						break;
				}
			}
		}

		/// <summary>
		/// Change the BindingRefreshPeriod of all the bindings to current one.
		/// </summary>
		/// <param name="milliseconds">Time in Milliseconds</param>
		void OverwriteBindingsRefreshTime(int milliseconds)
		{
			foreach (var components in Components)
			{
				// Components without a property list are skipped.
				if (components.Properties != null)
				{
					foreach (var property in components.Properties)
					{
						if (property.Binding != null)
						{
							property.Binding._refreshTime = milliseconds;
						}
					}
				}
			}
		}

        #region interal classes

        /// <summary>
        /// Form-level settings. Clear restores the defaults: 0 by 0 size, WindowsCE platform, the
        /// system Control color and a 500 ms refresh period.
        /// </summary>
        public class FormData
		{
			public const string _keyFormData = "form";
			const string _keyPlatform = "platform";
			const string _keyTop = "top";
			const string _keyLeft = "left";
			const string _keyWidth = "width";
			const string _keyHeight = "height";
			const string _keyBackColor = "backcolor";
			const string _keyBindingRefreshPeriod = "bindingrefreshperiod";

		    public Platform Platform { get; set; }

		    Size _size = new Size();
			public Size Size
			{
				get { return _size; }
				set { _size = value; }
			}
		    public Color BackColor { get; set; }

		    public int BindingRefreshPeriod { get; set; }

		    public FormData()
			{
				Clear();
			}

			public void Clear()
			{
				_size.Width = 0;
				_size.Height = 0;
				Platform = Platform.WindowsCE;
				BackColor = Color.FromKnownColor( KnownColor.Control );
				BindingRefreshPeriod = 500; //500 ms by default
			}

			//XML generating & serizalizing

			public void WritetoXML( XmlTextWriter writer )
			{
				// Elements are written in the order platform, top, left, width, height, backcolor,
				// bindingrefreshperiod. Top and left are always "0" and have no case in
				// ReadFormXML.
				writer.WriteStartElement( _keyFormData );

				//platform
				writer.WriteElementString( _keyPlatform, Platform.ToString() );

				//ScreenLocation
				writer.WriteElementString( _keyTop, "0" );
				writer.WriteElementString( _keyLeft, "0" );
				
				//form size
				writer.WriteElementString( _keyWidth, Size.Width.ToString() );
				writer.WriteElementString( _keyHeight, Size.Height.ToString() );
				
				//background
				writer.WriteElementString( _keyBackColor, Serializers.SerializeColor( BackColor ) );
				//refresh
				writer.WriteElementString( _keyBindingRefreshPeriod, BindingRefreshPeriod.ToString() );

				writer.WriteEndElement();
			}

			/// <summary>
			/// Elements are matched by name, and missing ones keep their current values because
			/// this method does not call Clear; Load clears beforehand. An unparsable value throws
			/// ApplicationException naming the element.
			/// </summary>
			public void ReadFormXML( XmlElement element )
			{
				foreach ( XmlElement child in element.ChildNodes )
				{
					switch ( child.Name )
					{
						// Enum.Parse is case-sensitive here and also accepts numeric text; an
						// unknown name ends up as ApplicationException.
						case _keyPlatform:
							try
							{
                                //Translate 2010 TGD to 2008 TGD
                                if (child.InnerText.Trim() == "FourSight" || child.InnerText.Trim() == "HDTouch")
                                    Platform = Platform.WindowsCE;
                                else
                                    Platform = (Platform)Enum.Parse(typeof(Platform), child.InnerText.Trim());
							}
							catch ( Exception ex )
							{
								throw new ApplicationException( Localizable.StrErrorReadingTGD + ex.Message, ex );
							}
							break;
						case _keyWidth:
							int width;
							if ( !int.TryParse( child.InnerText.Trim(), out width ) )
								throw new ApplicationException( string.Format( Localizable.StrErrorParsingTGDValue_0_, _keyWidth ) );
							_size.Width = width;
							break;
						case _keyHeight:
							int height;
							if ( !int.TryParse( child.InnerText.Trim(), out height ) )
								throw new ApplicationException( string.Format( Localizable.StrErrorParsingTGDValue_0_, _keyHeight ) );
							_size.Height = height;
							break;

						case _keyBackColor:

							Color cl = Color.Black;
							// The text is not trimmed here; TryParseInt32 skips leading whitespace
							// only.
							if ( !Serializers.TryParseColor( child.InnerText, out cl ) )
								throw new ApplicationException( string.Format( Localizable.StrErrorParsingTGDValue_0_, _keyBackColor ) );
							BackColor = cl;
							break;
						case _keyBindingRefreshPeriod:
							int r;
							if ( !int.TryParse( child.InnerText.Trim(), out r ) )
								throw new ApplicationException( string.Format( Localizable.StrErrorParsingTGDValue_0_, _keyBindingRefreshPeriod ) );
							BindingRefreshPeriod = r;
							break;
					}
				}
			}

		}

		/// <summary>
		/// Describes one control: its type, assembly, name, popup flag, properties and events.
		/// </summary>
		public class ComponentDescriptor
		{
			public const string _keyComponent = "component";
			const string _keyType = "type";
			const string _keyAssembly = "assembly";
			const string _keyName = "name";

			const string _keyProperties = "properties";
			const string _keyEvents = "events";
            const string _keyPopup = "popup";
			
			public string AssemblyName;
			public string ControlType;
			public string Name;
            public bool IsPopup;

			#region public

			/// <summary>
			/// Ns.Gauge in assembly Asm gives "Ns.Gauge, Asm"; an empty AssemblyName leaves a
			/// trailing ", ".
			/// </summary>
			public string AssemblyQualifiedTypeName
			{
				get { return ControlType + ", " + AssemblyName; }
			}

			public void Clear()
			{
				ControlType = string.Empty;
				Name = string.Empty;
				AssemblyName = string.Empty;
                IsPopup = false;

				Properties.Clear();
				Events.Clear();
			}
			#endregion


			#region Serialize Routines

			/// <summary>
			/// The popup attribute is written only when true, and the assembly element only when
			/// non-empty. The properties and events elements are always written, even when empty.
			/// </summary>
			public void WritetoXML( XmlTextWriter writer )
			{
				writer.WriteStartElement( _keyComponent );

                if (IsPopup)
                    writer.WriteAttributeString(_keyPopup, XmlConvert.ToString( IsPopup));


				if ( !string.IsNullOrEmpty( AssemblyName ) )
				{
					writer.WriteStartElement( _keyAssembly );
					writer.WriteValue( AssemblyName );
					writer.WriteEndElement();
				}

				writer.WriteStartElement( _keyType );
				writer.WriteValue( ControlType );
				writer.WriteEndElement();

				writer.WriteStartElement( _keyName );
				writer.WriteValue( Name );
				writer.WriteEndElement();

				//properties

				writer.WriteStartElement( _keyProperties );

				//NOTE! : The 'Value' property needs to be the last property to write
				//flag it to write later
				Property valueProperty = null;

				foreach ( Property p in Properties )
				{
					// Matching is ordinal and case-sensitive; if several properties are named
					// "Value", only the last one is written.
					if ( string.CompareOrdinal( p.Name, "Value" ) == 0 )
						valueProperty = p;
					else  //write all but value
						p.WriteToXML( writer );
				}

				// We finally write the Value
				if ( valueProperty != null )
				{
					valueProperty.WriteToXML( writer );
				}

				writer.WriteEndElement();


				//events
				writer.WriteStartElement( _keyEvents );
				foreach ( Event e in Events )
				{
					e.WriteToXML( writer );
				}
				writer.WriteEndElement();

				writer.WriteEndElement();
			}

			/// <summary>
			/// The popup attribute goes through bool.Parse, which accepts the "true" written by
			/// XmlConvert but throws on other text. Unknown child elements are ignored.
			/// </summary>
			public void ReadFromXML( XmlElement element )
			{
				Clear();

                //ispopup
                string _isPopup = element.GetAttribute(_keyPopup);
                if (!string.IsNullOrEmpty(_isPopup))
                    IsPopup = bool.Parse(_isPopup);

				//read child nodes
				foreach ( XmlElement entry in element.ChildNodes )
				{
					switch ( entry.Name )
					{
						case _keyName:
							Name = entry.InnerText.Trim();
							break;
						case _keyType:
							ControlType = entry.InnerText.Trim();
							break;
						case _keyAssembly:
							AssemblyName = entry.InnerText.Trim();
							break;
						case _keyProperties:
							Property valueProperty = null; //we will store the VALUE property here, since it needs to be loaded LAST
							foreach ( XmlElement pe in entry.ChildNodes )
							{
								// Only "property" children are read; others are skipped.
								if ( pe.Name == "property" )
								{
									var p = new Property();
									p.ReadFromXML( pe );

									//save Value property for later
									if ( string.CompareOrdinal( p.Name, "Value" ) == 0 )
										valueProperty = p;
									else
										Properties.Add( p );
								}
							}
							// Appending Value last keeps the same ordering rule as on save; with
							// duplicate Value entries only the last one survives.
							if ( valueProperty != null )
								Properties.Add( valueProperty );

							break;
						case _keyEvents:
							foreach ( XmlElement ee in entry.ChildNodes )
							{
								if ( ee.Name == "event" )
								{
									var ne = new Event();
									ne.ReadFromXML( ee );
									Events.Add( ne );
								}
							}
							break;
					}
				}
			}

			#endregion


			/// <summary>
			/// Both lists are created with the object and emptied in place by Clear, so readers
			/// never see them null.
			/// </summary>
			public List<Property> Properties = new List<Property>();
			public List<Event> Events = new List<Event>();

			#region utility methods
			/// <summary>
			/// The whole name must be one run of word characters starting at index 0. "btn_1"
			/// passes, while "btn 1" fails because the match "btn" is shorter than the name, and ""
			/// fails.
			/// </summary>
			public static bool IsValidName( string name )
			{
				var r = Regex.Match( name, @"\w+" );
				return r.Success && r.Index == 0 && r.Length == name.Length;
			}
			#endregion

			#region internal classes

			/// <summary>
			/// One named, typed property value with its binding. Clear also resets the binding, so
			/// ReadFromXML starts from defaults for it.
			/// </summary>
			public class Property
			{
                public const string ImageTypeName = "System.Drawing.Image";
                public const string ColorTypeName = "System.Drawing.Color";
                public const string ControlTypeName = "System.Windows.Forms.Control";
                public const string _keyProperty = "property";
                const string _keyName = "name";
				const string _keyType = "type";
				const string _keyValue = "value";

				public string PropertyType;
				public string Name;
                public string Value;

				public void Clear()
				{
					Name = string.Empty;
					PropertyType = string.Empty;
					Value = string.Empty;
					Binding.Clear();
				}

				#region XML

                public void WriteToXML(XmlTextWriter writer)
				{
					writer.WriteStartElement( _keyProperty );

					writer.WriteStartElement( _keyName );
					writer.WriteValue( Name );
					writer.WriteEndElement();

					writer.WriteStartElement( _keyType );
					writer.WriteValue( PropertyType );
					writer.WriteEndElement();

					writer.WriteStartElement( _keyValue );
					// A null Value is written as an empty element, so it reads back as an empty
					// string.
					writer.WriteValue( Value ?? string.Empty );
					writer.WriteEndElement();

					// The binding writes its element only when it has a source, so unbound
					// properties carry no binding element.
					Binding.WriteToXML( writer );

					writer.WriteEndElement();
				}

				public void ReadFromXML( XmlElement element )
				{
					Clear();

					foreach ( XmlElement child in element.ChildNodes )
					{
						switch ( child.Name )
						{
							case "name":
								Name = child.InnerText.Trim();
								break;
							case "type":
								PropertyType = child.InnerText.Trim();
								break;
							case _keyValue:
								Value = child.InnerText.Trim();
								break;
							case Binding._keyBinding:
								Binding.ReadFromXML( child );
								break;
						}
					}
				}
				#endregion

				/// <summary>
				/// These checks compare the stored type name with the full type name, ignoring
				/// case.
				/// </summary>
				public bool IsImageType
				{
					get { return String.Compare( PropertyType, ImageTypeName, true ) == 0; }
				}


				public bool IsControlType
				{
					get { return String.Compare( PropertyType, ControlTypeName, true ) == 0; }
				}

				public bool IsColorType
				{
					get { return String.Compare( PropertyType, ColorTypeName, true ) == 0; }
				}

				/// <summary>
				/// Returns a deep copy of the current object 
				/// </summary>
				/// <returns></returns>
				public Property Clone()
				{
					var p = new Property();
					p.Name = Name;
					p.PropertyType = PropertyType;
					p.Value = Value;

					// Binding is readonly, so its data is copied into the new property's own
					// Binding instead of sharing the object.
					Binding.CopyDataTo( p.Binding );

					return p;
				}


                #region OLD

                /// <summary>
                /// Each property owns one Binding for its whole lifetime; Clear and ReadFromXML
                /// reset and refill it in place.
                /// </summary>
                public readonly Binding Binding = new Binding();

                #endregion
			}

			public class EventAction
			{
				const string _keyAction = "action";
				public string Action;

				public void Clear()
				{
					// Clear sets Action to null, while ReadFromXML sets it to the trimmed inner
					// text.
					Action = null;
				}

				public void WriteToXML( XmlTextWriter writer )
				{
					writer.WriteElementString( _keyAction, Action );
				}

				public void ReadFromXML( XmlElement element )
				{
					Clear();
					Action = element.InnerText.Trim();
				}

				public EventAction Clone()
				{
					var act = new EventAction();
					act.Action = Action;
					return act;
				}
			}

			public class Event
			{
                public const string _keyEvent = "event";
                public const string _keyActions = "actions";
                const string _keyName = "name";
                public string Name;

				public readonly List<EventAction> Actions = new List<EventAction>();

				/// <summary>
				/// Only the actions are cleared; Name keeps its value until a "name" element
				/// overwrites it.
				/// </summary>
				public void Clear()
				{
					Actions.Clear();
				}

				#region XML

				public void WriteToXML( XmlTextWriter writer )
				{
					writer.WriteStartElement( _keyEvent );
					writer.WriteElementString( _keyName, Name );

					// The actions element is omitted when there are none, and ReadFromXML simply
					// finds no such child.
					if ( Actions.Count > 0 )
					{
						writer.WriteStartElement( _keyActions );
						foreach ( var a in Actions )
						{
							a.WriteToXML( writer );
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}

				public void ReadFromXML( XmlElement element )
				{
					Clear();
					foreach ( XmlElement el in element.ChildNodes )
					{
						switch ( el.Name )
						{
							case "name":
								Name = el.InnerText.Trim();
								break;
							case _keyActions:
								// Every child of the actions element is read as an action,
								// whatever its name.
								foreach ( XmlElement ace in el.ChildNodes )
								{
									var a = new EventAction();
									a.ReadFromXML( ace );
									Actions.Add( a );
								}
								break;
						}
					}
				}
				#endregion

				/// <summary>
				/// Each action is cloned, so the copy shares no EventAction objects with the
				/// original.
				/// </summary>
				public Event Clone()
				{
					var e = new Event();
					e.Name = Name;
					foreach ( EventAction ea in Actions )
					{
						e.Actions.Add( ea.Clone() );
					}

					return e;
				}

			}

			#endregion
		}


		//------------------------------------------------------------------
		//List class with serizalization support

		public class ComponentDescriptorList : List<ComponentDescriptor>
		{
			public const string _keyComponents = "components";
			public void WritetoXML( XmlTextWriter writer )
			{
				writer.WriteStartElement( _keyComponents );
				foreach ( ComponentDescriptor cd in this )
				{
					cd.WritetoXML( writer );
				}
				writer.WriteEndElement();
			}

			/// <summary>
			/// Unlike the other readers, this one skips non-element nodes through the as-cast;
			/// elements not named component are ignored.
			/// </summary>
			public void ReadFromXML( XmlElement element )
			{
				Clear();

				foreach ( XmlNode node in element.ChildNodes )
				{
					var e = node as XmlElement;
                    if (e != null)
                        switch (e.Name)
                        {
                            case ComponentDescriptor._keyComponent:
                                {
                                    var cd = new ComponentDescriptor();
                                    cd.ReadFromXML(e);
                                    Add(cd);
                                    break;
                                }
                        }
				}
			}

		}

		//-----------------------------------------------------------

		public class Binding
		{
			/// <summary>
			/// These defaults apply to new bindings; Clear restores only the refresh time.
			/// </summary>
			public const int DefaultRefreshTime = 500;
			public const HMIBindingMode DefaultBindingMode = HMIBindingMode.ReadOnly;
			public const string DefaultWriteEvent = "LostFocus";


			public const string _keyBinding = "binding";
			const string _keyRefreshTime = "refreshtime";
			const string _keyMode = "mode";
            const string _keyWriteEvent = "write_event";
            const string _keyMCSource = "mcsource";

			// Fields
			public int _refreshTime = DefaultRefreshTime;
			public string _mcSource;
			public HMIBindingMode _mode;
			public string _writeEvent = DefaultWriteEvent;

			/// <summary>
			/// A binding counts as set only when it has a source, so a binding with a mode but no
			/// source is dropped on save.
			/// </summary>
			public bool HasValue
			{
				get { return !string.IsNullOrEmpty( _mcSource ); }
			}

			/// <summary>
			/// Source, mode and refresh time are always written; write_event is added only for
			/// ReadWrite mode.
			/// </summary>
			protected virtual void WriteElementsXML( XmlTextWriter writer )
			{
				writer.WriteStartElement( _keyMCSource );
				writer.WriteValue( _mcSource );
				writer.WriteEndElement();

				writer.WriteStartElement( _keyMode );
				writer.WriteValue( _mode.ToString() );
				writer.WriteEndElement();

				writer.WriteStartElement( _keyRefreshTime );
				writer.WriteValue( _refreshTime.ToString() );
				writer.WriteEndElement();

				if ( _mode == HMIBindingMode.ReadWrite)
				{
					writer.WriteStartElement( _keyWriteEvent );
					writer.WriteValue( _writeEvent );
					writer.WriteEndElement();
				}
			}

			/// <summary>
			/// Virtual so derived bindings can handle more elements; unknown names fall through and
			/// are ignored. A bad mode or refresh time throws ApplicationException.
			/// </summary>
			protected virtual void ParseXMLElement( XmlElement element )
			{
				switch ( element.Name )
				{
					case _keyMCSource:
						_mcSource = element.InnerText.Trim();
						break;
					case _keyMode:
						try
						{
							_mode = (HMIBindingMode)Enum.Parse( typeof( HMIBindingMode ), element.InnerText.Trim() );

						}
						catch ( Exception ex )
						{
							throw new ApplicationException( Localizable.StrErrorReadingBindingMode + ex.Message, ex );
						}
						break;
					case _keyRefreshTime:
						int r = 0;
						if ( !int.TryParse( element.InnerText.Trim(), out r ) )
							throw new ApplicationException( Localizable.StrErrorParsingBindingRefreshTime );
						_refreshTime = r;
						break;
					case _keyWriteEvent:
						_writeEvent = element.InnerText.Trim();
						break;
				}
			}

			public virtual void ReadFromXML( XmlElement element )
			{
				Clear();
				foreach ( XmlElement e in element.ChildNodes )
				{
					ParseXMLElement( e );
				}
            }

            public virtual void WriteToXML(XmlTextWriter writer)
            {
                if (HasValue)
                {
                    writer.WriteStartElement(_keyBinding);
                    WriteElementsXML(writer);
                    writer.WriteEndElement();
                }
            }

			public Binding Clone()
			{
				var b = new Binding();
				CopyDataTo( b );
				return b;
			}

			/// <summary>
			/// All four fields are copied, so target reads back with the same source, mode, refresh
			/// time and write event.
			/// </summary>
			public void CopyDataTo( Binding target )
			{
				target._mcSource = _mcSource;
				target._mode = _mode;
				target._refreshTime = _refreshTime;
				target._writeEvent = _writeEvent;
			}

            /// <summary>
            /// Only refresh time and source are reset; _mode and _writeEvent keep their values
            /// until an element overwrites them.
            /// </summary>
            public virtual void Clear()
            {
                _refreshTime = DefaultRefreshTime;
                _mcSource = string.Empty;
            }
        }
		#endregion
    }
}
