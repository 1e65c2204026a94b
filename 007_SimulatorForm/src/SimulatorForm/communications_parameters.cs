using System;
using System.Net;

using Microsoft.Win32;

using System.Windows.Forms;
using System.Xml;
using System.Threading;

namespace SimulatorForm
{
	/// <summary>
	/// One setting's XML element name, registry location, command-line key and default; a null
	/// pointer leaves that field null.
	/// </summary>
	public class parameter_tag
	{
		public string xml_tag;
		public string registry_key;
		public string registry_tag;
		public string command_tag;
		public string default_value;
		
		public void initialise()
		{
			xml_tag = null;
			registry_key = null;
			registry_tag = null;
			command_tag = null;
			default_value = null;
		}
		
		/// <summary>
		/// Each non-null pointer must point at a null-terminated string, which is copied.
		/// </summary>
		public unsafe parameter_tag(char * xml_tag, char * registry_key, char * registry_tag, char * command_tag, char * default_value)
		{
			initialise();
			if (xml_tag != null)
			{
				this.xml_tag = new string(xml_tag);
			}
			if (registry_key != null)
			{
				this.registry_key = new string(registry_key);
			}
			if (registry_tag != null)
			{
				this.registry_tag = new string(registry_tag);
			}
			if (command_tag != null)
			{
				this.command_tag = new string(command_tag);
			}
			if (default_value != null)
			{
				this.default_value = new string(default_value);
			}
		}
	}
	
	public partial class communications_parameters
	{
		protected XmlDocument parameters;	/* communications parameters */
		protected unsafe void * pipe_server_handle;	/* MPE named pipe server handle */
		protected string pipe_name;	/* MPE named pipe name */
		protected volatile int pipe_run;	/* flag whether thread should run */
		protected volatile int pipe_running;	/* flag whether thread is running */
		
		/// <summary>
		/// Static, so the default_value rewrites in load affect every instance.
		/// </summary>
		protected static parameter_tag[] tag;
		
		protected static void pipe_thread(object data)
		{
			((communications_parameters)data).pipe_thread();
		}
		
		protected uint resolve_hostname(string host)
		{
			uint result = uint.MaxValue;
			
			if (string.Compare(host, "0.0.0.0") == 0)	/* if IP address is lookupall */
			{
				result = 0;	/* just return lookupall */
			}
			else
			{
				IPAddress[] addr_list = Dns.GetHostAddresses(host);
				uint i;		/* loop index */
				
				/* loop through all addresses */
				for (i = 0; i < addr_list.Length; i++)
				{
					byte [] a;	/* address bytes */
					
					/* if it's an IP4 address */
					a = addr_list[i].GetAddressBytes();
					if (a.Length == 4)
					{
						result = BitConverter.ToUInt32(a, 0);
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sets or adds the element under a lock on the document, and writes to the registry when
		/// permanent and the name is in the table. Storing "hostname" also stores the resolved
		/// "ip_address"; the lock can be re-entered on the same thread.
		/// </summary>
		public bool store(string name, string value, bool permanent, ref string reason)
		{
			uint index;	/* index in table */
			XmlNode root;	/* root of document */
			XmlNode prev;	/* matching node if any */
			XmlElement item = null;
			Exception exception = null;	/* exception being worked on */
			bool result = false;	/* function result */
			
			/* prevent multiple access */
			Monitor.Enter(parameters);
			try
			{
				/* search for the node */
				root = parameters.DocumentElement;
				if (null != root)
				{
					// The name is used as an XPath relative to the root, so it must be a plain
					// element name.
					prev = root.SelectSingleNode(name);
				}
				else
				{
					prev = null;
				}
				if (null == prev)
				{
					item = parameters.CreateElement(name);
					item.InnerText = value;
					root.AppendChild(item);
				}
				else
				{
					prev.InnerText = value;
				}

				if (permanent)
				{
					/* find command tag index */
					for (index = 0; (index < tag.Length) && (string.Compare(tag[index].xml_tag, name) != 0); index++) ;
					// A name not in the table is kept only in the document, with no error.
					if (index < tag.Length)
					{
						simulator_registry.write(tag[index].registry_key, tag[index].registry_tag, value);
					}
				}
				
				/* special case for IP address */
				if (string.Compare(name, "hostname") == 0)
				{
					uint ip_address;	/* IP address value to work with */
					
					/* resolve the hostname */
					ip_address = resolve_hostname(value);
					result = store("ip_address", ip_address.ToString(), permanent, ref reason);
				}
				else
				{
					result = true;
				}
			}
			catch (Exception e)
			{
				exception = e;
				reason += string.Format("{0} storing XML tag <{1}>{2}</{1}>\n", exception.Message, name, value);
			}
			finally
			{
				Monitor.Exit(parameters);
			}
			return result;
		}
		
		public string read(string name)
		{
			return read(parameters, name);
		}

		/// <summary>
		/// Returns null when the element is absent.
		/// </summary>
		public string read(XmlDocument parameters, string name)
		{
			XmlNode root;	/* root of document */
			XmlNode item;	/* item if any */
			string value = null;	/* function result */

			/* prevent multiple access */
			Monitor.Enter(parameters);
			try
			{
				/* select the node */
				root = parameters.DocumentElement;
				if (null != root)
				{
					item = root.SelectSingleNode(name);
				}
				else
				{
					item = null;
				}
				if (null != item)
				{
					/* return the value */
					value = item.InnerText;
				}
			}
			catch (Exception e)
			{
				/* handle with a global handler */
				MessageBox.Show(e.Message, "MC400Simulator");
			}
			finally
			{
				Monitor.Exit(parameters);
			}
			return value;
		}
		
		/// <summary>
		/// Blocks until the pipe thread clears pipe_running, polling every 100 ms and pumping
		/// messages so the UI keeps responding.
		/// </summary>
		public void stop()
		{
			pipe_run = 0;
			if (0 != pipe_running)
			{
				do
				{
					Application.DoEvents();
					Thread.Sleep(100);
				} while (0 != pipe_running);
			}
		}
		
		/// <summary>
		/// Returns false when the program should not go on, after a /register, /unregister or
		/// /remove action or a failure.
		/// </summary>
		public bool load(string [] args)
		{
			bool prompt_continue = true;	/* flag whether program should continue execution */
			bool result = true;	/* function result */
			string report = "";
			XmlDocument document = new XmlDocument();
			
			try
			{
				XmlDocument parameters = new XmlDocument();
				string port = null;
				string ip = null;
				string subkey;
				
				/* store the document */
				this.parameters = parameters;
				
				/* initialise the parameters */
				parameters.LoadXml("<simulator/>");
				
				{
					/* work through the parameters */
					int index;
					bool register = false;
					bool unregister = false;
					bool remove = false;
					
					for (index = 0; result && (index < args.Length); index++)
					{
						string [] parts;	/* parameter parts */
						
						/* break up 'key=value' types */
						parts = args[index].Split('=');
						switch (parts.Length)
						{
						case 2:
							int tag_index;
							
							/* find the XML tag */
							for (tag_index = 0; (tag_index < tag.Length) && (string.Compare(tag[tag_index].command_tag, parts[0]) != 0); tag_index++) ;
							if (tag_index < tag.Length)
							{
								result &= store(tag[tag_index].xml_tag, parts[1], false, ref report) && result;
							}
							else
							{
								report += "Unknown parameter " + args[index] + "\n";
							}
							break;
						case 1:
							parts[0] = parts[0].ToLower();
							if (string.Compare(parts[0], "/register") == 0)
							{
								register = true;
							}
							else if (string.Compare(parts[0], "/unregister") == 0)
							{
								unregister = true;
							}
							else if (string.Compare(parts[0], "/remove") == 0)
							{
								remove = true;
							}
							else
							{
								report += "Unknown parameter " + args[index] + "\n";
							}
							break;
						default:
							report += "Unknown parameter " + args[index] + "\n";
							break;
						}
					}
					
					/* if the uninstall parameter is used */
					if (register || unregister || remove)
					{
						/* see that the uninstall parameter is the only one */
						if (args.Length > 1)
						{
							report += "Invalid mix of parameters.\n/register, /unregister and /remove must be the only parameter";
							result = false;
						}
						else if (register)
						{
							result = application_registration.register_application(report);
							prompt_continue = false;	/* indicate no need to push on with execution */
						}
						else if (unregister)
						{
							result = application_registration.unregister_application(report);
							prompt_continue = false;	/* indicate no need to push on with execution */
						}
						else if (remove)
						{
							result = application_registration.remove_application(report);
							prompt_continue = false;	/* indicate no need to push on with execution */
						}
					}
					/* if the program needs to push on with execution */
					else if(result)
					{
						/* ensure we have all the parameters */
						port = read(parameters, "mpe_port");
						ip = read(parameters, "ip_address");
						if (   (null != port)
						       && (null != ip))
						{
							ip = new IPAddress((long)uint.Parse(ip)).ToString();
							subkey = string.Format(@"{0}\{1}", ip, port);
						}
						else
						{
							if (null == port)
							{
								// If either is missing, both fall back where needed and the shared
								// "default" subkey is used.
								port = "23";
								/* save the default MPE port */
								store("mpe_port", port, false, ref report);
							}
							
							if (null == ip)
							{
								ip = "127.0.0.1";
								/* save the default IP address */
								store("ip_address", ip, false, ref report);
							}
							subkey = @"default";
						}
						// Must come before the defaults and registry reads below so they use this
						// instance's subkey.
						simulator_registry.set_subkey(subkey);
						
						/* make sure the flash file default has unique subkey */
						for (index = 0; (index < tag.Length) && (string.Compare(tag[index].xml_tag, "flash_file") != 0); index++) ;
						if (index < tag.Length)
						{
							tag[index].default_value = string.Format(@"{0}\BellaDex\Simulator\{1}\simulator.flash", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), subkey);
						}
						/* make sure the sdcard directory default has unique subkey */
						for (index = 0; (index < tag.Length) && (string.Compare(tag[index].xml_tag, "sdcard_directory") != 0); index++) ;
						if (index < tag.Length)
						{
							tag[index].default_value = string.Format(@"{0}\BellaDex\Simulator\{1}\SDCARD\", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), subkey);
						}
						
						/* cycle through the default parameters */
						for (index = 0; result && (index < tag.Length); index++)
						{
							string stored_value;	/* replacement existing parameters */

							if ((null != tag[index].xml_tag)
							    && (null != tag[index].registry_key)
							    && (null != tag[index].registry_tag))
							{
								stored_value = read(parameters, tag[index].xml_tag);
								if (null == stored_value)
								{
									store(tag[index].xml_tag, simulator_registry.read_string(tag[index].registry_key, tag[index].registry_tag, tag[index].default_value), false, ref report);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				report += e.Message + " processing parameters";
				result = false;
			}
			
			/* report a summary of any errors */
			if (report.Length != 0)
			{
				MessageBoxIcon icon;	/* icon to show for error message */
				// Unknown parameters only warn; the error icon appears only when result is false.
				if (!result)
				{
					icon = MessageBoxIcon.Error;
				}
				else
				{
					icon = MessageBoxIcon.Warning;
				}
				MessageBox.Show(report, "MC400Simulator", MessageBoxButtons.OK, icon);
			}
			
			return prompt_continue && result;
		}
	}
}
