using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace SimulatorForm
{
	public partial class communications_parameters
	{
		/// <summary>
		/// The settings: XML element, registry value (under the address and port's key), command-line
		/// key and default. The command-line keys are the XML names the IDE reads back.
		/// </summary>
		static communications_parameters()
		{
			tag = new parameter_tag[] {
				new_tag("hostname", "", "hostname", "hostname", "127.0.0.1"),
				new_tag("mpe_port", "", "mpe_port", "mpe_port", "23"),
				new_tag("remote_port", "", "remote_port", "remote_port", "3240"),
				new_tag("hmi_port", "", "hmi_port", "hmi_port", "10000"),
				new_tag("iec_port", "", "iec_port", "iec_port", "41100"),
				new_tag("text_file_loader_port", "", "text_file_loader_port", "text_file_loader_port", "3241"),
				new_tag("text_file_loader_np_port", "", "text_file_loader_np_port", "text_file_loader_np_port", "3242"),
				new_tag("modbus_tcp_port", "", "modbus_tcp_port", "modbus_tcp_port", "502"),
				new_tag("flash_file", "", "flash_file", "flash_file", null),
				new_tag("sdcard_directory", "", "sdcard_directory", "sdcard_directory", null),
				new_tag("position", "", "position", "position", null),
			};
		}

		static unsafe parameter_tag new_tag(string xml_tag, string registry_key, string registry_tag, string command_tag, string default_value)
		{
			fixed (char* x = xml_tag, k = registry_key, r = registry_tag, c = command_tag, d = default_value)
			{
				return new parameter_tag(x, k, r, c, d);
			}
		}

		/// <summary>
		/// Every port must be a number from 1 to 65535 and the host name must give an IPv4 address;
		/// otherwise the error dialog lists what is wrong and the simulator does not start.
		/// </summary>
		public bool validate_parameters()
		{
			string details = "";
			foreach (parameter_tag t in tag)
			{
				if (t.xml_tag.EndsWith("_port"))
				{
					string value = read(t.xml_tag);
					ushort port;
					if (!ushort.TryParse(value, out port) || port == 0)
					{
						details += string.Format("{0}={1} is not a port number from 1 to 65535\r\n", t.command_tag, value);
					}
				}
			}
			if (read("ip_address") == uint.MaxValue.ToString())
			{
				details += string.Format("hostname={0} has no IPv4 address\r\n", read("hostname"));
			}
			if (details.Length != 0)
			{
				using (CommunicationsParameterError error = new CommunicationsParameterError())
				{
					error.ShowDialog("The simulator cannot start with these communications parameters.", details);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Starts the thread that hands the settings to the IDE through the pipe
		/// Jalvador_MC400Simulator_{process id}.
		/// </summary>
		public bool run_pipe_server()
		{
			pipe_name = string.Format("Jalvador_MC400Simulator_{0}", Process.GetCurrentProcess().Id);
			pipe_run = 1;
			pipe_running = 1;
			Thread thread = new Thread(new ParameterizedThreadStart(pipe_thread)) { IsBackground = true, Name = pipe_name };
			thread.Start(this);
			return true;
		}

		/// <summary>
		/// Each connection gets the settings document as UTF-16 text, then the pipe closes. The wait
		/// for a client wakes every 100 ms so that stop() can end the thread.
		/// </summary>
		protected void pipe_thread()
		{
			try
			{
				while (pipe_run != 0)
				{
					using (NamedPipeServerStream server = new NamedPipeServerStream(pipe_name, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
					{
						IAsyncResult connection = server.BeginWaitForConnection(null, null);
						while (pipe_run != 0 && !connection.AsyncWaitHandle.WaitOne(100))
						{
						}
						if (pipe_run == 0)
						{
							break;
						}
						server.EndWaitForConnection(connection);
						string xml;
						Monitor.Enter(parameters);
						try
						{
							xml = parameters.OuterXml;
						}
						finally
						{
							Monitor.Exit(parameters);
						}
						byte[] data = Encoding.Unicode.GetBytes(xml);
						server.Write(data, 0, data.Length);
						server.Flush();
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.Message + " serving pipe " + pipe_name);
			}
			finally
			{
				pipe_running = 0;
			}
		}
	}
}
