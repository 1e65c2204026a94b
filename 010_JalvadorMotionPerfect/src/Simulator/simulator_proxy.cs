using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Simulator
{
    public class SimulatorParameters : IEnumerable<string>
    {
        #region Constants
        
        public const string KeySimulator = "simulator";
        public const string KeyHostName = "hostname";
        public const string KeyIP = "ip_address";
        public const string KeyFlashPath = "flash_file";
        public const string KeySDCardPath = "sdcard_directory";
        public const string KeyMPEPort = "mpe_port";
        public const string KeyRemotePort = "remote_port";
        public const string KeyIECPort = "iec_port";
        public const string KeyHMIPort = "hmi_port";
        public const string KeyTextFileLoaderPort = "text_file_loader_port";
        public const string KeyTextFileLoaderNPPort = "text_file_loader_np_port";
        public const string KeySDCardPresent = "sdvard_present";
        public const string KeySchedulingType = "scheduling_type";
        
        public const string KeyIsIconinc = "iconic";
        public const string KeyIsMaximized = "maximized";
        public const string KeyPosition = "position";

        #endregion

        #region Static Methods
        public static SimulatorParameters FromXml(XmlDocument doc)
        {
            SimulatorParameters retVal = null;
            if (String.Compare(doc.DocumentElement.Name, KeySimulator) == 0)
            {
                retVal = new SimulatorParameters();
                retVal.ReadFromXml(doc.DocumentElement);
            }
            return retVal;
        }
        #endregion

        #region Private Members
        Dictionary<string, object> _properties = new Dictionary<string, object>();
        #endregion

        #region Public Members

        /// <summary>
        /// Reads parameters from an xml element, overriding any existing ones that are present in the xml element
        /// </summary>
        /// <param name="xml"></param>
        public void ReadFromXml(XmlElement xml)
        {
            foreach (XmlElement childNode in xml.ChildNodes.OfType<XmlElement>())
            {
                try
                {
                    switch (childNode.Name)
                    {
                        case KeyHostName: this[KeyHostName] = childNode.InnerText; break;
                        case KeyIP: UInt32 ip; this[KeyIP] = UInt32.TryParse(childNode.InnerText, out ip) ? new System.Net.IPAddress(ip) : System.Net.IPAddress.Parse(childNode.InnerText); break;
                        case KeyFlashPath: this[KeyFlashPath] = childNode.InnerText; break;
                        case KeySDCardPath: this[KeySDCardPath] = childNode.InnerText; break;
                        case KeyMPEPort: this[KeyMPEPort] = UInt16.Parse(childNode.InnerText); break;
                        case KeyRemotePort: this[KeyRemotePort] = UInt16.Parse(childNode.InnerText); break;
                        case KeyIECPort: this[KeyIECPort] = UInt16.Parse(childNode.InnerText); break;
                        case KeyHMIPort: this[KeyHMIPort] = UInt16.Parse(childNode.InnerText); break;
                        case KeyTextFileLoaderPort: this[KeyTextFileLoaderPort] = UInt16.Parse(childNode.InnerText); break;
                        case KeyTextFileLoaderNPPort: this[KeyTextFileLoaderNPPort] = UInt16.Parse(childNode.InnerText); break;
                        case KeySDCardPresent: this[KeySDCardPresent] = Int32.Parse(childNode.InnerText); break;
                        case KeySchedulingType: this[KeySchedulingType] = Int32.Parse(childNode.InnerText); break;

                        case KeyIsIconinc: this[KeyIsIconinc] = Int32.Parse(childNode.InnerText); break;
                        case KeyIsMaximized: this[KeyIsMaximized] = Int32.Parse(childNode.InnerText); break;
                        case KeyPosition: this[KeyPosition] = Rect.Parse(childNode.InnerText); break;
                    }
                }
                catch (Exception) { }
            }
        }
        #region Indexer
        public object this[string property]
        {
            get { try { return _properties[property]; } catch (Exception) { return null; } }
            set { _properties[property] = value; }
        }

        #endregion Indexer
        
        #region IEnumerable<string> Members

        public IEnumerator<string> GetEnumerator()
        {
            return _properties.Keys.GetEnumerator();
        }

        #endregion
                

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _properties.Keys.GetEnumerator();
        }

        #endregion
        #endregion
    }

    public class SimulatorProxy : IDisposable
    {
        #region Constants
        public const string Format_PipeName = "Jalvador_MC400Simulator_{0}";
        #endregion
        #region Constructors and Destructors
        public SimulatorProxy(Process process, bool logMessage)
        {
            if (process == null) throw new ArgumentNullException("process");
            _process = process;
            Refresh(logMessage);
        }
        #endregion

        #region Private Members
        SimulatorParameters _params;
        Process _process;
        #endregion

        #region Public Members
        public void Refresh(bool logMessage)
        {
            _params = null;
            if (_process != null)
            {
                CancelableOperation.ExecuteInThread(
                oc =>
                {
                    if (logMessage)
                        CancelableOperation.Progress.LogMessage(StringTable
                            .StrUpdatingSimulatorInfo);
                    bool retry = true;
                    while (retry)
                    {
                        if (oc.Cancel) retry = false;
                        else
                        {
                            if (_process != null && _process.HasExited) 
                            { 
                                retry = false;
                                throw new ApplicationException(StringTable.StrSimulatorExitedUnexpectedly);
                            }
                            try
                            {
                                string pipeName = String.Format(Format_PipeName, _process.Id);
                                using (System.IO.Pipes.NamedPipeClientStream clientStream =
                                    new System.IO.Pipes.NamedPipeClientStream(".", pipeName, System.IO.Pipes.PipeDirection.In))
                                {
                                    clientStream.Connect(1000);
                                    using (System.IO.StreamReader reader = new System.IO.StreamReader(clientStream, System.Text.Encoding.Unicode))
                                    {
                                        string data = reader.ReadToEnd();
                                        XmlDocument doc = new XmlDocument();
                                        doc.XmlResolver = null;
                                        doc.LoadXml(data);
                                        _params = SimulatorParameters.FromXml(doc);
                                        retry = false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
#if DEBUG
                                ErrorLogger.GetErrorLogger().HandleError(ex);
#endif
                            }
                        }
                    }
                },
                new SimpleCommunicationsContext(), 1000);
            }
        
        }
        public SimulatorParameters SimulatorParameters
        {
            get { return _params; }
        }
        public string ShortDescription
        {
            get { return String.Format(StringTable.StrSimulatorOnIP, _params == null ? null : _params[SimulatorParameters.KeyHostName]); }
        }
        public void StopSimulator()
        {
            if (_process != null)
            {
                _process.CloseMainWindow();
            }
        }
        public Process SimulatorProcess { get { return _process; } }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_process != null)
            {
                _process.Dispose();
                _process = null;
            }
        }

        #endregion

    }
}
