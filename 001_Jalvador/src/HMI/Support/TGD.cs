/*
 * Loads an XML page description into a Windows Forms Page and can write parts of one back out.
 * Load opens the file, requires a TGD root, sizes and colours the Page from each form element, and
 * hands each components element to ReadHierarchy. ReadHierarchy recurses through nested
 * components, creating controls by reflection, setting their properties and attaching action
 * handlers to their events. Data bindings found along the way go through ReadBinding into the
 * public parameter-block lists, and property values that name other controls are resolved only
 * after the whole tree is built. Load also stores the shared polling data that later culture and
 * value conversion steps read, so it has to run before them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;
using Jalvador.HMI.Controls;
using System.Drawing;
using Jalvador.TECP;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// Manages Jalvador Graphical Data files.
	/// Jalvador Graphical Data files have the extension .tgd and contain information
	/// about the Forms that make up an HMI
	/// </summary>
	class TGD
	{
		/// <summary>
		/// Load returns NO_ERROR, READ_EXCEPTION or PARSE_ERROR; ReadHierarchy can also return
		/// XML_READ_ERROR, which Load turns into a thrown exception.
		/// </summary>
		public enum ErrorCode { NO_ERROR, READ_EXCEPTION, WRITE_EXCEPTION, PARSE_ERROR, PROPERTY_SET_ERROR, XML_READ_ERROR };
		/// <summary>
		/// Tags each TGDParamBlockEntry with the list it was sorted into by ReadBinding; PB_DUMMY
		/// is left out of m_ParamBlockTypes below.
		/// </summary>
		public enum ParamBlockType { PB_AXIS, PB_SYS, PB_VR, PB_TABLE, PB_PROG, PB_DUMMY };

		/// <summary>
		/// Matched against the first colon-separated field of a binding's mcsource text in
		/// ReadBinding; READ_OP and IN bindings both end up in the system list.
		/// </summary>
		public const string PB_AXIS_MARKER = "AXIS";
		public const string PB_PROG_MARKER = "PROGRAM";
		public const string PB_SYS_MARKER = "SYSTEM";
		public const string PB_READ_OP_MARKER = "READ_OP";
		public const string PB_IN_MARKER = "IN";
		public const string PB_VR_MARKER = "VR";
		public const string PB_TABLE_MARKER = "TABLE";

		/// <summary>
		/// Matched against the first semicolon-separated field of an action string in ReadHierarchy
		/// to choose which handler class wraps the event.
		/// </summary>
		public const string EV_GOTOPAGE_MARKER = "GotoPage";
		public const string EV_VARSET_MARKER = "VS";
		public const string EV_EXEC_MARKER = "Exec";
		public const string EV_OPENKEYPAD_MARKER = "OpenKeyPad";

		/// <summary>
		/// Passed to ObjectFactory when property value strings are turned into objects.
		/// </summary>
		private ObjectFactory.Platform m_Platform;
		/// <summary>
		/// Fallback for control type names that the executing assembly does not define, e.g.
		/// "System.Windows.Forms.Button".
		/// </summary>
		private Assembly m_WinFormAsm;
		private Assembly m_DrawingAsm;
		private TGT m_TGT;

		/// <summary>
		/// Stays null until the first form element is read; while it is null WriteFormData writes
		/// nothing.
		/// </summary>
		public FormData m_FormData;
		/// <summary>
		/// Cleared at the start of each Load and given one entry per event element read, matched
		/// later to controls by control name.
		/// </summary>
		public List<CustomEventData> m_EventDataList;
		/// <summary>
		/// Set by Load and read for its HMI directory and culture by ReadBinding,
		/// ReadCustomComponent, the action handlers and ObjectFactory.
		/// </summary>
		private SharedPollingData m_PollingData;

		/// <summary>
		/// Subscribed to KeyPress on every TVBTextBox that ReadHierarchy creates.
		/// </summary>
		private KeyPressEventHandler m_TextControlKeyPressEventHandler;

		// ParamBlock entries
		public List<TGDParamBlockEntry> m_VRParamEntries;
		public List<TGDParamBlockEntry> m_TableParamEntries;
		public List<TGDParamBlockEntry> m_AxisParamEntries;
		public List<TGDParamBlockEntry> m_SystemParamEntries;
		/// <summary>
		/// Program bindings are keyed by the third mcsource field and then by the integer in the
		/// fourth field, so one variable index can hold several entries.
		/// </summary>
		public Dictionary<string, Dictionary<int, List<TGDParamBlockEntry>>> m_ProgParamEntries;

		/// <summary>
		/// Handed to every GotoPage action handler built while loading.
		/// </summary>
		private ShowPageDelegate m_ShowTab;
		/// <summary>
		/// Supplies the GotGocus and LostFocus handlers wired to each created control.
		/// </summary>
		private TVBFocusManager m_FocusManager;

		/// <summary>
		/// Takes the focus manager and popup keyboard from the page manager once, so every page
		/// loaded by this instance shares them.
		/// </summary>
		internal TGD( ObjectFactory.Platform z_Platform,
					  TGT z_TGT,
                      PageManager z_PageManager,
                      CommandStreamHandler z_WriteChannel,
					  KeyPressEventHandler z_TextControlKeyPressEventHandler)
		{
			m_Platform = z_Platform;
			m_TGT = z_TGT;
			m_FocusManager = z_PageManager.FocusManager;	
			m_EventDataList = new List<CustomEventData>();
			m_FormData = null;
			m_WriteChannel = z_WriteChannel;

			m_TextControlKeyPressEventHandler = z_TextControlKeyPressEventHandler;
			m_PopupKeyBoard = z_PageManager.PopupKeyboard;
			
			// Loaded by short name so that GetType can later resolve full Windows Forms type names
			// read from the file.
			m_WinFormAsm = Assembly.Load( "System.Windows.Forms" );
			m_DrawingAsm = Assembly.Load( "System.Drawing" );

			m_VRParamEntries = new List<TGDParamBlockEntry>();
			m_TableParamEntries = new List<TGDParamBlockEntry>();
			m_AxisParamEntries = new List<TGDParamBlockEntry>();
			m_ProgParamEntries = new Dictionary<string, Dictionary<int, List<TGDParamBlockEntry>>>();
			m_SystemParamEntries = new List<TGDParamBlockEntry>();
		}

		/// <summary>
		/// Writes one form element whose children carry the same tag names that ReadFormData
		/// switches on.
		/// </summary>
		public void WriteFormData( XmlTextWriter writer )
		{
			if ( m_FormData != null )
			{
				writer.WriteStartElement( "form" );

				writer.WriteStartElement("platform");
				// Any platform other than XP is written as CE.
				string str = m_FormData.m_Platform == ObjectFactory.Platform.XP ? "XP" : "CE";
				writer.WriteValue(str);
				writer.WriteEndElement();

				writer.WriteStartElement( "top" );
				writer.WriteValue( m_FormData.m_Top );
				writer.WriteEndElement();

				writer.WriteStartElement( "left" );
				writer.WriteValue( m_FormData.m_Left );
				writer.WriteEndElement();

				writer.WriteStartElement( "width" );
				writer.WriteValue( m_FormData.m_Width );
				writer.WriteEndElement();

				writer.WriteStartElement( "height" );
				writer.WriteValue( m_FormData.m_Height );
				writer.WriteEndElement();

				writer.WriteStartElement( "backcolor" );
				// Written in the Color [A=.., R=.., G=.., B=..] form, e.g. an opaque red becomes
				// "Color [A=255, R=255, G=0, B=0]".
				writer.WriteValue( "Color [A=" + m_FormData.m_BackColor.A + ", R=" + m_FormData.m_BackColor.R 
					+ ", G=" + m_FormData.m_BackColor.G + ", B=" + m_FormData.m_BackColor.B + "]" );
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads one node at a time and consumes the text of each known child. The loop stops on
		/// the first node whose name it does not know, normally the closing form tag, and leaves
		/// the reader there for Load's own Read to step past.
		/// </summary>
		public void ReadFormData( XmlReader reader, bool z_Log, int z_Depth )
		{
			bool cont = false;
			if ( m_FormData == null )
			{
				m_FormData = new FormData();
			}
			do
			{
				reader.Read();
				if (z_Log)
				{
					JalvadorLogger.WriteLine("Reading 266{0}", reader.Name + " Depth=" + reader.Depth);
				}

				switch( reader.Name )
				{
					case "platform":
						string pf = reader.ReadString();
						// Only the exact text "XP" gives the XP platform; anything else, including
						// an empty value, gives CE.
						m_FormData.m_Platform = pf.Equals("XP")? ObjectFactory.Platform.XP: ObjectFactory.Platform.CE;
						break;

					case "top":
						// A non-numeric value throws a FormatException, which Load's per-node
						// catch records as READ_EXCEPTION.
						m_FormData.m_Top = Int32.Parse( reader.ReadString().Trim() );
						break;

					case "left":
						m_FormData.m_Left = Int32.Parse( reader.ReadString().Trim() );
						break;

					case "width":
						m_FormData.m_Width = Int32.Parse( reader.ReadString().Trim() );
						break;

					case "height":
						m_FormData.m_Height = Int32.Parse( reader.ReadString().Trim() );
						break;

					case "backcolor":
						m_FormData.m_BackColor = Utilities.ParseColor( reader.ReadString().Trim() );
						break;
					// The value is consumed and discarded so that the loop moves on to the next
					// sibling instead of stopping here.
					case "bindingrefreshperiod":
						reader.ReadString();
						break;
					default:
						cont = true;
						break;
				}
			} while ( cont == false );
		}

		/// <summary>
		/// Compares by exact, case-sensitive name and always returns a new list, which is empty
		/// when the control has no recorded events.
		/// </summary>
		public List<CustomEventData> FindEventData( Control ctrl )
		{
			List<CustomEventData> list = new List<CustomEventData>();
			foreach ( CustomEventData ced in m_EventDataList )
			{
				if ( ctrl.Name.Equals( ced.m_controlName ) )
				{
					list.Add( ced );
				}
			}

			return list;
		}

		public void WriteEvents( XmlTextWriter writer, Control ctrl )
		{
			if ( m_EventDataList != null )
			{
				List<CustomEventData> evtList = FindEventData( ctrl );
				// No events element is written for a control without matching entries.
				if ( evtList.Count > 0 )
				{
					writer.WriteStartElement( "events" );
					foreach ( CustomEventData ced in evtList )
					{
						writer.WriteStartElement( "event" );

						writer.WriteStartElement( "eventtype" );
						writer.WriteValue( ced.m_eventType );
						writer.WriteEndElement();

						writer.WriteStartElement( "action" );
						writer.WriteValue( ced.m_action );
						writer.WriteEndElement();

						writer.WriteStartElement( "arguments" );
						writer.WriteValue( ced.m_arguments );
						writer.WriteEndElement();

						writer.WriteEndElement();
					}
					
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Reads the binding's child elements until an unknown node, normally the closing binding
		/// tag, then splits mcsource on colons. The first field chooses the parameter-block list
		/// that gets a new entry tying the control property to the source. With a write_event name,
		/// the named event on the control is wired to a VS handler. Without one, a TVBTextBox bound
		/// on Text is disabled.
		/// </summary>
		public void ReadBinding( XmlReader reader, Control z_Control, string z_Property, bool z_Log, int depth, ref List<ITGDResolvable> z_ResolutionList, TECPClient z_TECPClient, ulong z_Timeout )
		{
			bool cont = false;
			string mcSource = string.Empty;
			string customHandler = null;
			// Used when no refreshtime element is present; it becomes the entry's m_PollTime.
			int refreshTime = 500;
			JalvadorLogger.WriteLine("Read binding");
			
			while ( !cont )
			{
				reader.Read();
				if ( z_Log )
				{
					JalvadorLogger.WriteLine("Reader.Name 461{0}", reader.Name + " Depth=" + reader.Depth);
				}
				switch ( reader.Name )
				{
					case "mcsource":
						mcSource = reader.ReadString();
						break;
					case "refreshtime":
						refreshTime = Int32.Parse( reader.ReadString() );
						break;
					case "mode":
						// The mode value is skipped without being used; an empty mode element has
						// no text to read.
						if ( !reader.IsEmptyElement )
						{
							reader.ReadString();
						}
						break;
					case "write_event":
						customHandler = reader.ReadString();
						break;
					default:
						cont = true;
						break;
				}
			}

			JalvadorLogger.WriteLine("Binding " + z_Control + " Prop" + z_Property + " to  " + mcSource + " " + refreshTime);

			string[] s = mcSource.Split(':');
			switch ( s[0] )
			{
				case PB_AXIS_MARKER:
					// Example: "AXIS:pos:2" adds an axis entry with name "pos" and index 2; a
					// missing third field throws, and Load's per-node catch handles it.
					int axisIndex = Int32.Parse( s[2] );
					m_AxisParamEntries.Add( new TGDParamBlockEntry( ParamBlockType.PB_AXIS, s[1], axisIndex, -1, refreshTime, z_Control, z_Property ) );
				break;

				case PB_PROG_MARKER:
					// Example: "PROGRAM:v:main:5" adds an entry named "v" under
					// m_ProgParamEntries["main"][5], creating the inner dictionary and list on
					// first use.
					int index = Int32.Parse( s[3] );
					// Get the program dictionary
					Dictionary<int, List<TGDParamBlockEntry>> progDict;
					if ( !m_ProgParamEntries.ContainsKey( s[2] ) )
					{
						progDict = m_ProgParamEntries[ s[2] ] = new Dictionary<int, List<TGDParamBlockEntry>>();
					}
					else
					{
						progDict = m_ProgParamEntries[ s[2] ];
					}

					List<TGDParamBlockEntry> lst;
					// Get the list for this variable
					if ( progDict.ContainsKey( index ) )
					{
						lst = progDict[ index ];
					}
					else
					{
						lst = progDict[ index ] = new List<TGDParamBlockEntry>();
					}

					// Add it!
					lst.Add( new TGDParamBlockEntry( ParamBlockType.PB_PROG, s[1], -1, -1, refreshTime, z_Control, z_Property ) );
				break;

				case PB_SYS_MARKER:
				{
					string varName;
					// Example: "SYSTEM:A:B" is stored as the name "A B"; with two fields only s[1]
					// is used, and any fields after the third are ignored.
					if ( s.Length == 3 )
					{
						varName = s[1] + " " + s[2];
					}
					else
					{
						varName = s[1];
					}
					m_SystemParamEntries.Add( new TGDParamBlockEntry( ParamBlockType.PB_SYS, varName, -1, -1, refreshTime, z_Control, z_Property ) );
				}
				break;
				
				case PB_READ_OP_MARKER:
				case PB_IN_MARKER:
				// Only the two-field form is stored, e.g. "IN:7" becomes the system name "IN(7)";
				// any other field count adds nothing.
				if ( s.Length == 2 )
				{
					string entryVarName = string.Format( "{0}({1})", s[0], s[1] );
					m_SystemParamEntries.Add( new TGDParamBlockEntry( ParamBlockType.PB_SYS, entryVarName, -1, -1, refreshTime, z_Control, z_Property ) );
				}
				break;

				case PB_VR_MARKER:
					// Example: "VR:10:3" stores index 10 and bit 3, while "VR:10" stores bit -1 to
					// mean the whole value; TABLE below follows the same rule.
					int vrIndex = Int32.Parse( s[1] );
					int vrBitIndex;
					if ( s.Length == 2 )
					{
						vrBitIndex = -1;
					}
					else
					{
						vrBitIndex = Int32.Parse( s[2] );
					}
					m_VRParamEntries.Add( new TGDParamBlockEntry( ParamBlockType.PB_VR, null, vrIndex, vrBitIndex, refreshTime, z_Control, z_Property ) );
				break;
				
				case PB_TABLE_MARKER:
					int tableIndex = Int32.Parse( s[1] );
					int tableBitIndex;
					if ( s.Length == 2 )
					{
						tableBitIndex = -1;
					}
					else
					{
						tableBitIndex = Int32.Parse( s[2] );
					}
					m_TableParamEntries.Add( new TGDParamBlockEntry( ParamBlockType.PB_TABLE, null, tableIndex, tableBitIndex, refreshTime, z_Control, z_Property ) );
				break;
				
				default:
					JalvadorLogger.WriteLine("Unknown binding");
					break;
			}

			if (customHandler != null)
			{
				// The event is looked up by name on the control's runtime type; when no such event
				// exists the method returns with nothing attached.
				EventInfo evt = z_Control.GetType().GetEvent(customHandler);
				if (evt == null)
					return;

				// The second argument is the bound property name wrapped in percent signs, e.g.
				// Text becomes "%Text%"; the flag is true only for an exact TVBTextBox.
				EventHandler customHandlerInstance = new EventHandler((new VSEventHandler(mcSource, "%" + z_Property + "%",
											z_Control, ref z_ResolutionList, z_TECPClient, z_Timeout, 
											(z_Control.GetType() == typeof(TVBTextBox)), m_PollingData.m_Culture)).handleEvent);
				attachEventHandler(z_Control, evt, customHandlerInstance);
			}
			else if (z_Control.GetType() == typeof(TVBTextBox) && (z_Property == "Text"))
			{
				// A text box bound on Text with no write event cannot be edited.
				z_Control.Enabled = false;
			}
		}

		/// <summary>
		/// Load clears only the event list, so binding entries from earlier loads stay here until
		/// this method is called.
		/// </summary>
		public void ClearParamBlocks()
		{
			m_AxisParamEntries.Clear();
			m_ProgParamEntries.Clear();
			m_SystemParamEntries.Clear();
			m_TableParamEntries.Clear();
			m_VRParamEntries.Clear();
		}

		/// <summary>
		/// The outer try covers opening the file and checking the root element. The inner try
		/// covers each top-level node, so a failing form or components element adds its message to
		/// z_errorMessage and parsing goes on with the next node. The returned code reflects the
		/// last error set.
		/// </summary>
		public ErrorCode Load( SharedPollingData z_PollingData, string z_FileName, Page z_Page, bool z_Log, ShowPageDelegate z_ShowTab, TECPClient z_TECPClient, ulong z_Timeout, Dictionary<System.Type, List<PropSetter>> z_defPropList, out string z_errorMessage )
		{
			// Parse file
            ErrorCode error = ErrorCode.NO_ERROR;
			m_ShowTab = z_ShowTab;
			XmlTextReader reader = null;
			m_PollingData = z_PollingData;
			
            m_EventDataList.Clear();
			z_errorMessage = "";

			try
			{
				// The directory and file name are joined by plain concatenation, so m_HMIDir must
				// already end with a path separator.
				string file = z_PollingData.m_HMIDir + z_FileName;
				if (z_Log)
				{
					JalvadorLogger.WriteLine("Reading" + file);
				}
				reader = new XmlTextReader(file);
				// With no resolver, external resources such as DTDs referenced by the file are not
				// fetched.
				reader.XmlResolver = null;
                XmlReaderSettings settings = new XmlReaderSettings();
                // Every loop in this class ends on a node name it does not know, so whitespace
                // nodes with empty names would end those loops early.
                settings.IgnoreWhitespace = true;
                XmlReader tgdReader = XmlReader.Create(reader, settings);
                // Skips the XML declaration and comments so that the root element's name can be
                // checked.
                tgdReader.MoveToContent();

				if (z_Log)
				{
                    JalvadorLogger.WriteLine("Reader.Name TGD?{0}", tgdReader.Name + " Depth=" + tgdReader.Depth);
				}
                if (tgdReader.Name.Equals("TGD"))
                {
                    while (tgdReader.Read())
                    {
                        try
                        {
                            if (z_Log)
                            {
                                JalvadorLogger.WriteLine("Reader.Name 673{0}", tgdReader.Name + " Depth=" + tgdReader.Depth);
                            }
                            switch (tgdReader.Name)
                            {
                                case "form":
                                    ReadFormData(tgdReader, z_Log, tgdReader.Depth);
                                    // Only the form's width, height and back colour reach the
                                    // page; top and left are kept in m_FormData alone.
                                    z_Page.BackColor = m_FormData.m_BackColor;
                                    z_Page.Size = new Size(m_FormData.m_Width, m_FormData.m_Height);
                                    break;
                                case "components":
                                    // A fresh list for each components element collects the
                                    // property setters that must wait until all controls exist.
                                    List<ITGDResolvable> resolutionList = new List<ITGDResolvable>();
                                    ErrorCode hierarchyError = ReadHierarchy(tgdReader, z_Page, z_Page, z_Log, tgdReader.Depth, z_TECPClient, resolutionList, z_Timeout, z_defPropList);
                                    if (hierarchyError != ErrorCode.NO_ERROR)
                                    {
                                        throw new Exception(String.Format("Error reading Hierarchy{0}", hierarchyError));
                                    }
                                    //Resolve inteligent bindings
                                    foreach (ITGDResolvable resolver in resolutionList)
                                    {
                                        // Each pending setter is resolved against the page's
                                        // controls once the hierarchy is complete; a failure is
                                        // logged and does not change the error code.
                                        if (resolver.RequiresResolution && !resolver.Resolve(z_Page.Controls))
                                        {
                                            JalvadorLogger.WriteLine("! Unresolved: {0}", resolver.Description());
                                        }
                                    }
                                    break;
                            }
                        }
                        catch (Exception x)
                        {
                            // Messages from several failing nodes are joined, each followed by a
                            // blank line.
                            z_errorMessage += String.Format("{0}\r\n\r\n", x.Message);
                            JalvadorLogger.WriteLine(x);
                            error = ErrorCode.READ_EXCEPTION;
                        }
                    }
                }
                else
                {
                    z_errorMessage += String.Format("Expected TGD tag in file {0}\r\n\r\n", z_FileName);
                    JalvadorLogger.WriteLine("");
                    tgdReader.Close();
                    error = ErrorCode.PARSE_ERROR;
                }
			}
			catch ( Exception ae )
			{
				z_errorMessage += String.Format("READ_EXCEPTION: {0}\r\n\r\n", ae.Message );
				JalvadorLogger.WriteLine( ae );
				error = ErrorCode.READ_EXCEPTION;
			}
			finally
			{
				// Runs on both success and failure so that the file handle is always released.
				if ( reader != null )
				{
					reader.Close();
				}
			}
			return error;
		}

        /// <summary>
        /// Searches only the given collection, not nested children, and returns the first control
        /// whose name matches exactly, or null when none does.
        /// </summary>
        public static Control FindControl(Control.ControlCollection collection, string name)
        {
            foreach (Control ctl in collection)
            {
                if (String.Compare(ctl.Name, name) == 0)
                {
                    return ctl;
                }
            }
            return null;
        }

		/// <summary>
		/// Reads sibling component elements into container and returns NO_ERROR at the first other
		/// node, normally the closing components tag. Inside a component the type element has to
		/// come before name, properties and events, because those use ctrl. The closing component
		/// tag falls to the default case, which adds the control to its container. Nested
		/// components recurse with the new control as container.
		/// </summary>
		private ErrorCode ReadHierarchy( XmlReader reader, Page page,
										 Control container, bool z_Log, int depth, TECPClient z_TECPClient, 
										 List<ITGDResolvable> z_ResolutionList, ulong z_Timeout,
                                         Dictionary<System.Type, List<PropSetter>> z_defPropList)
		{
			// Supplies line and position for the missing-event log message.
			IXmlLineInfo lineInfo = reader as IXmlLineInfo;
			// Shared by the assembly, type, control-name and event-name steps; each one overwrites
			// it.
			string name = string.Empty;
			while ( reader.Read() )
			{
				if ( z_Log )
				{
					JalvadorLogger.WriteLine("Reader.Name 728?{0}", reader.Name + " Depth=" + reader.Depth );
				}

				switch( reader.Name )
				{
					case "component":
					{
						Control ctrl = null;
						Type controlType = null;
						bool finishComponent = false;
						bool isVirtKeyboardType = false;

						while( !finishComponent )
						{
							if ( !reader.Read() )
							{
								return ErrorCode.XML_READ_ERROR;
							}

							if ( z_Log )
							{
								JalvadorLogger.WriteLine("Reader.Name 728?{0}", reader.Name + " Depth=" + reader.Depth );
							}

							switch( reader.Name )
							{
								// The assembly text is consumed, but the type lookup below uses
								// only the type element.
								case "assembly":
									name = reader.ReadString();
									break;

								case "type":
									name = reader.ReadString();
									// The popup keyboard is a single shared instance: it gets no
									// default properties or focus handlers, and it is never added
									// to the container.
									if (name == typeof(TVBVirtKeyBoard).FullName)
									{
										isVirtKeyboardType = true;
										ctrl = page.Manager.PopupKeyboard;
										controlType = ctrl.GetType();
										break;
									}

									// The executing assembly is tried first and creates the
									// control itself; only when that fails is the Windows Forms
									// assembly searched.
									if ( !ReadCustomComponent( name, out ctrl, out controlType ) )
									{
										controlType = m_WinFormAsm.GetType( name );
									}

									// An unknown type gets a TVBUnknown placeholder; controlType
									// stays null, so default properties and focus handlers are
									// skipped and its events cannot be found.
									if ( controlType == null )
									{
										ctrl = new TVBUnknown() { Message = "Unsupported" };
										JalvadorLogger.WriteLine( "Unsupported control type: {0} replaced by TVBUnknown", name );
										break;
									}

									if ( ctrl == null )
									{
										// A Windows Forms type is created through its
										// parameterless constructor.
										ctrl = (Control) Activator.CreateInstance( controlType );
									}

									// apply any default props
									if (z_defPropList.ContainsKey(controlType))
									{
										// Defaults are keyed by exact type and applied before the
										// file's own property values, so values in the file
										// override them.
										foreach (PropSetter ps in z_defPropList[controlType])
										{
											ps.ApplyTo(ctrl);
										}
									}

									// Control Event Handlers for the control attribs
									if (ctrl.GetType() == typeof(TVBTextBox))
									{
										// Exact type checks, so a subclass of TVBTextBox or
										// TVBVKPad gets the general focus handler.
										ctrl.GotFocus += m_FocusManager.TextControlsFocusGot;
										ctrl.KeyPress += m_TextControlKeyPressEventHandler;
									}
									else if (ctrl.GetType() == typeof(TVBVKPad))
									{
										ctrl.GotFocus += m_FocusManager.VKPadControlsFocusGot;
									}
									else
									{
										ctrl.GotFocus += m_FocusManager.AllControlsFocusGot;
									}

									// Every control created from a type name reports focus loss,
									// whatever its focus-gained handler.
									ctrl.LostFocus += m_FocusManager.AllControlsFocusLost;
									break;

								case "name":
									name = reader.ReadString();
									if ( z_Log )
									{
										JalvadorLogger.WriteLine( "Name = " + name );
									}
									// ctrl is still null if name comes before type, which throws
									// and is caught by Load.
									ctrl.Name = name;
									break;

								// Each property element's name, type and value children are
								// collected until the first other node, normally the closing
								// property tag, and only then is the property applied once. A
								// binding child uses the name read before it.
								case "properties":
									bool finishProps = false;
									while( !finishProps )
									{
										if ( !reader.Read() )
										{
											return ErrorCode.XML_READ_ERROR;
										}
										if ( z_Log )
										{
											JalvadorLogger.WriteLine( "Reader.Name 764{0}", reader.Name + " Depth=" + reader.Depth );
										}

										switch( reader.Name )
										{
											case "property":

												bool bProp = false;
												string propName = string.Empty;
												string propType = string.Empty;
												string propValue = string.Empty;
												while ( !bProp )
												{
													if ( !reader.Read() )
													{
														return ErrorCode.XML_READ_ERROR;
													}
													if ( z_Log )
													{
														JalvadorLogger.WriteLine("Reader.Name 778{0}", reader.Name + " Depth=" + reader.Depth);
													}

													switch( reader.Name )
													{
														case "name":
															propName = reader.ReadString();
															if ( z_Log )
															{
																JalvadorLogger.WriteLine("Name = " + propName);
															}
															break;

														case "type":
															propType = reader.ReadString();
															break;

														case "value":
															propValue = reader.ReadString();
															break;

														case "binding":
															ReadBinding( reader, ctrl, propName, z_Log, reader.Depth, ref z_ResolutionList, z_TECPClient, z_Timeout ); 
															break;
					
														default:
															try
															{
																// The property is found by name on the runtime type;
																// a missing one is logged and skipped.
																PropertyInfo propInfo = ctrl.GetType().GetProperty( propName );
																if (propInfo == null) {
																	JalvadorLogger.WriteLine("Missing property: {0}.{1}", ctrl.GetType().Name, propName);
																}
																else if (isVirtKeyboardType)
																	{
																		// SCU-210456 Save modified keyboard prop values on page first load (before 'default' props set).
																		// When these pages subsequently reloaded, the 'modified' values
																		// will not be overwritten by 'default' values.
																		var storedPropValue = CreatePropertyValueFromStringVals( propInfo, propValue );
																		// Keyboard values are stored on the page rather than
																		// set on the shared keyboard; a null conversion
																		// result is not stored.
																		if (storedPropValue != null)
																		{
																			page.AddStoredPropValue(ctrl, propInfo, storedPropValue);
																		}
																	}
																	else
																	{
																		// Conversion or setter failures land in the catch
																		// below, so one bad property does not stop the
																		// component.
																		this.SetPropertyFromStringVals( ctrl, propInfo, propName, propType, propValue, z_ResolutionList );
																	}
															}
															catch ( Exception x )
															{
																JalvadorLogger.WriteLine( x );
																JalvadorLogger.WriteLine( "Error setting property : {0}.{1} to {2} of type {3}", ctrl.GetType().Name, propName, propValue, propType );
															}
															// Any node other than name, type, value or binding
															// ends the property, after the apply attempt above.
															bProp = true; // !EXIT!
															break;
													}
												}
												break;

											default:
												finishProps = true; // !EXIT!
												break;
										}
									}
									break;

								case "events":
									// An empty events element has no children or closing tag, so
									// reading into it would consume the nodes that follow.
									if ( reader.IsEmptyElement )
									{
										break;
									}
									bool finishEvents = false;
									while( !finishEvents )
									{
										if ( !reader.Read() )
										{
											return ErrorCode.XML_READ_ERROR;
										}
										if ( z_Log )
										{
											JalvadorLogger.WriteLine("Reader.Name 827{0}", reader.Name + " Depth=" + reader.Depth);
										}

										switch( reader.Name )
										{
											case "event":
												bool finishEvent = false;
												EventInfo evtInfo = null;
												// Only the control name is filled in on this record.
												CustomEventData eventData = new CustomEventData();
												List< EventHandler> evtToStageList = null;

												// An event before any type element cannot be
												// attached, so the whole hierarchy read fails with
												// PARSE_ERROR.
												if (ctrl == null)
												{
													JalvadorLogger.WriteLine("No control defined for event {0}", reader.Name);
													return ErrorCode.PARSE_ERROR;
												}
												eventData.m_controlName = ctrl.Name;

												while( !finishEvent )
												{
													if (!reader.Read())
													{
														return ErrorCode.XML_READ_ERROR;
													}
													if (z_Log)
													{
														JalvadorLogger.WriteLine("Reader.Name 839{0}", reader.Name + " Depth=" + reader.Depth);
													}

													switch( reader.Name )
													{
														case "name":
															name = reader.ReadString();
															if ( z_Log )
															{
																JalvadorLogger.WriteLine("Name = " + name);
															}
															// Looked up on the declared control type; for a
															// TVBUnknown placeholder controlType is null, so
															// every event is reported as not found.
															evtInfo = ( controlType != null ) ? controlType.GetEvent( name ) : null;
															if(evtInfo == null)
															{
																JalvadorLogger.WriteLine("Error reading TGD: could not find event {0} at line {1}:{2}",name,lineInfo.LineNumber,lineInfo.LinePosition);
																break;
															}
														break;

														case "actions":
															bool actionFinish = false;
															while( !actionFinish )
															{
																if ( !reader.Read() )
																{
																	return ErrorCode.XML_READ_ERROR;
																}
																if ( z_Log )
																{
																	JalvadorLogger.WriteLine("Reader.Name 827{0}", reader.Name + " Depth=" + reader.Depth);
																}

																switch( reader.Name )
																{
																	case "action":
																		// evtToStageList is never assigned here, so actions
																		// only attach when the event was found. The action is
																		// read either way, so parsing goes on after it.
																		string action = reader.ReadString();
																		// Action format is "marker;arg1;arg2", e.g.
																		// "GotoPage;Main" builds a GotoPageEventHandler for
																		// "Main", and "VS;a;b" builds a VSEventHandler from
																		// "a" and "b".
																		if ( (evtInfo != null) || (evtToStageList != null) )
																		{
																			JalvadorLogger.WriteLine("action added {0}", action);

																			// parse eventString + params
																			string[] eventString_Params = action.Split(';');
																			// action - [eventstring];[params*]

																			EventHandler eventHandlerInstance = null;
																			try
																			{
																				// An unknown marker leaves the handler null, so
																				// nothing is attached. Only ArgumentException is
																				// caught here; other exceptions, such as too few
																				// fields, go on up to Load.
																				switch (eventString_Params[0])
																				{
																					case EV_GOTOPAGE_MARKER:
																						eventHandlerInstance = new EventHandler((new GotoPageEventHandler(eventString_Params[1], 
																																			ctrl, ref z_ResolutionList, 
																																			m_ShowTab, m_PollingData.m_Culture)).handleEvent);
																						break;
																					case EV_VARSET_MARKER:
					                                                                    eventHandlerInstance = new EventHandler((new VSEventHandler(eventString_Params[1], 
																																			eventString_Params[2], ctrl, ref z_ResolutionList, 
																																			z_TECPClient, z_Timeout, 
																																			(ctrl.GetType() == typeof(TVBTextBox)), 
																																			m_PollingData.m_Culture)).handleEvent);
																						break;
																					case EV_EXEC_MARKER:
																						eventHandlerInstance = new EventHandler((new ExecEventHandler(eventString_Params[1], 
																																			ctrl, ref z_ResolutionList, z_TECPClient, 
																																			z_Timeout, m_PollingData.m_Culture)).handleEvent);
                                                                        				break;
                                                                        			case EV_OPENKEYPAD_MARKER:
                                                                        				string keyBoardSourceName = eventString_Params[2];
                                                                                    	
                                                                        				// For text-box controls the keypad source is the
                                                                        				// control's own name, and the third field is
                                                                        				// ignored.
                                                                        				if ( ctrl is TextBoxBase )
																						{
																							keyBoardSourceName = ctrl.Name;
																						}
					                                                                    eventHandlerInstance = new EventHandler((new OpenKeypadEventHandler( eventString_Params[1],
                                                                                                                            keyBoardSourceName, m_PopupKeyBoard, z_ResolutionList)).handleEvent );
																						break;
																				}
																			}
																			catch( System.ArgumentException ex )
																			{
																				JalvadorLogger.WriteLine( "Error occurred while attempting to setup event handler" + ex.ToString() );
																			}

																			// if it's associated with staging, add to the stagin evt handler list
																			if (evtToStageList != null)
																			{
																				evtToStageList.Add(eventHandlerInstance);
																			}
																			else if (eventHandlerInstance != null)
																			{
																				// attachEventHandler may keep focus handlers for a
																				// TVBTextBox in its Tag instead of subscribing them.
																				this.attachEventHandler(ctrl, evtInfo, eventHandlerInstance);
																			}
																		}
																		break;

																	default:
																		actionFinish = true; // !EXIT!
																		break;
																}
															}
														break;

														default:
															finishEvent = true; // !EXIT!
														break;
													}
												}
												// Added even when the event name could not be found
												// on the control.
												m_EventDataList.Add( eventData );
											break;
											
											default:
												finishEvents = true; // !EXIT!
											break;
										}
									}
								break;

								case "components":
						
									// The nested call adds children to ctrl's own Controls and
									// returns at the nested closing components tag; its error ends
									// this level too.
									ErrorCode error = ReadHierarchy( reader, page, ctrl, z_Log, reader.Depth, z_TECPClient, z_ResolutionList, z_Timeout, z_defPropList );
									if ( error != ErrorCode.NO_ERROR )
									{
										return error;
									}
									break;

								default:
									// Add control to the container
									if (ctrl != null)
									{
										// Every control except the shared popup keyboard is added,
										// and the placeholder TVBUnknown is added as well.
										TVBVirtKeyBoard virtKeyboard = ctrl as TVBVirtKeyBoard;
										if (virtKeyboard == null)
											container.Controls.Add(ctrl);
									}
									finishComponent = true;
									break;
							}
						}
					}
					break;

					default:
						// Any node other than component, usually the closing components tag, ends
						// this level.
						return ErrorCode.NO_ERROR;
				}
			}
			// Reached when the reader runs out of nodes at this level.
			return ErrorCode.NO_ERROR;
		}

		/// <summary>
		/// Focus events on a TVBTextBox are not subscribed. Their handlers are kept in a
		/// Dictionary&lt;string, object&gt; in the control's Tag, keyed by event name, each value a
		/// List&lt;EventHandler&gt;. Tag must therefore be null or already hold that dictionary, or
		/// the casts throw. Every other event is subscribed through its add accessor by reflection.
		/// </summary>
		private void attachEventHandler(Control z_Control, EventInfo z_evt, EventHandler z_handler)
		{
			if (z_Control.GetType() == typeof(TVBTextBox))
			{
				if ((z_evt.Name.CompareTo("LostFocus") == 0) || (z_evt.Name.CompareTo("GotFocus") == 0))
				{
					if (z_Control.Tag == null)
						z_Control.Tag = new Dictionary<string, object>();
					if (!((Dictionary<string, object>)(z_Control.Tag)).ContainsKey(z_evt.Name))
						((Dictionary<string, object>)(z_Control.Tag))[z_evt.Name] = new List<EventHandler>();
					((List<EventHandler>)((Dictionary<string, object>)(z_Control.Tag))[z_evt.Name]).Add(z_handler);

					return;
				}
			}

			EventInfo eventInfo = z_evt;
			object[] paramValue = new object[] { z_handler };
			// GetAddMethod returns only a public add accessor, which is what the reflected control
			// events expose.
			eventInfo.GetAddMethod().Invoke(z_Control, paramValue);
		}

		/// <summary>
		/// Returns true and a new instance when the executing assembly defines the type. Otherwise
		/// both outputs are null and the caller falls back to Windows Forms. Labels and text boxes
		/// get the loaded culture, so m_PollingData must be set before this runs.
		/// </summary>
		private bool ReadCustomComponent( string z_typeStr, out Control z_Control, out Type z_ControlType )
		{
			z_Control = null;
			z_ControlType = null;
			bool found = false;

			z_ControlType = Assembly.GetExecutingAssembly().GetType( z_typeStr );
			if ( z_ControlType != null )
			{
				z_Control = (Control) Activator.CreateInstance( z_ControlType );
				found = true;
			}

			if ( z_ControlType == typeof( TVBLabel ) )
			{
				((TVBLabel) z_Control).SetCultureInfo( m_PollingData.m_Culture );
			}
			else if ( z_ControlType == typeof( TVBTextBox ) )
			{
				((TVBTextBox) z_Control).SetCultureInfo( m_PollingData.m_Culture );
			}
			else if ( z_ControlType == typeof( TVBVKPad ) )
			{
				TVBVKPad vkPad = (TVBVKPad) z_Control;
				// Commands raised by a VK pad go to the write channel given to the constructor.
				vkPad.CommandStream += m_WriteChannel;
			}

			return found;
		}

		/// <summary>
		/// A null result means the string could not be converted, and callers then leave the
		/// property alone.
		/// </summary>
		private object CreatePropertyValueFromStringVals( PropertyInfo propInfo, string propValueStr )
		{
			return ObjectFactory.CreateObjectFromString( propValueStr, propInfo, m_Platform, m_PollingData );
		}

		private void SetPropertyFromStringVals( Control z_Control, PropertyInfo z_PropInfo, string z_PropNameStr, string z_PropTypeStr, string z_PropValueStr, List<ITGDResolvable> z_ResolutionList )
		{
			// An empty value leaves the property as it is, so default properties applied earlier
			// stay in place.
			if ( z_PropValueStr.Length == 0 )
			{
				return;
			}

			// A reference to another control is deferred, because the target may be declared later
			// in the file; Load resolves these setters after the hierarchy is built.
			if ( z_PropTypeStr.CompareTo( "System.Windows.Forms.Control" ) == 0 )
			{
				z_ResolutionList.Add( new TGDPostParsePropSetter( z_PropInfo, z_PropValueStr, z_Control ) );
				return;
			}

			// Read-only properties and values that could not be converted are skipped without
			// logging.
			object propValue = CreatePropertyValueFromStringVals( z_PropInfo, z_PropValueStr );
			if ( propValue != null && z_PropInfo.CanWrite )
			{
				z_PropInfo.SetValue( z_Control, propValue, null );
			}
		}

		/// <summary>
		/// One event hookup for a named control; FindEventData matches on m_controlName and
		/// WriteEvents writes the other three fields.
		/// </summary>
		public class CustomEventData
		{
			public string m_controlName;
			public string m_eventType;
			public string m_action;
			public string m_arguments;

			public CustomEventData() { }
			/// <summary>
			/// Copies the four string references.
			/// </summary>
			public CustomEventData( CustomEventData z_customEventData )
			{
				m_controlName = z_customEventData.m_controlName;
				m_eventType = z_customEventData.m_eventType;
				m_action = z_customEventData.m_action;
				m_arguments = z_customEventData.m_arguments;
			}

			/// <summary>
			/// Items come in field order: control name, event type, action, arguments.
			/// </summary>
			public string[] GetItems()
			{
				return new string[]{ m_controlName, m_eventType, m_action, m_arguments };
			}
		}

		/// <summary>
		/// One bound control property. As ReadBinding fills it, axis entries use m_Number1 for the
		/// axis index, VR and table entries use m_Number1 for the index and m_Number2 for the bit
		/// (-1 for none), and program and system entries set both to -1.
		/// </summary>
		public class TGDParamBlockEntry
		{
			public ParamBlockType m_Type;
			public string m_VarName;
			public int m_Number1;
			public int m_Number2;
			public int m_PollTime;
			public Control m_Control;
			public string m_Property;

			public TGDParamBlockEntry( ParamBlockType z_Type, string z_VarName, int z_Number1, int z_Number2, int z_PollTime, Control z_Control, string z_Property )
			{
				m_Type = z_Type;
				m_VarName = z_VarName;
				m_Number1 = z_Number1;
				m_Number2 = z_Number2;
				m_PollTime = z_PollTime;
				m_Control = z_Control;
				m_Property = z_Property;
			}
		}

		/// <summary>
		/// Holds the form geometry and colour read by ReadFormData and written by WriteFormData.
		/// </summary>
		public class FormData
		{
			public ObjectFactory.Platform m_Platform;
			public int m_Top;
			public int m_Left;
			public int m_Width;
			public int m_Height;
			public Color m_BackColor;

			public FormData() { }
			/// <summary>
			/// The other fields keep their defaults of zero and an empty Color until set.
			/// </summary>
			public FormData( ObjectFactory.Platform z_Platform )
			{
				m_Platform = z_Platform;
			}

			public void SetWindowSize( int z_Top, int z_Left, int z_Width, int z_Height )
			{
				m_Top = z_Top;
				m_Left = z_Left;
				m_Width = z_Width;
				m_Height = z_Height;
			}

			public void SetBackColor( Color z_BackColor )
			{
				m_BackColor = z_BackColor;
			}
		}
        /// <summary>
        /// Subscribed to the CommandStream of each TVBVKPad created from the executing assembly.
        /// </summary>
        private CommandStreamHandler m_WriteChannel;
		/// <summary>
		/// Taken from the page manager and passed to each OpenKeyPad action handler.
		/// </summary>
		private Controls.TVBVirtKeyBoard m_PopupKeyBoard;

        /// <summary>
        /// Lists every parameter-block kind except PB_DUMMY, in enum order apart from PB_PROG,
        /// which comes last.
        /// </summary>
        public ParamBlockType[] m_ParamBlockTypes = {ParamBlockType.PB_AXIS, ParamBlockType.PB_SYS, ParamBlockType.PB_VR, ParamBlockType.PB_TABLE,
                                                     ParamBlockType.PB_PROG};    
	}
}
