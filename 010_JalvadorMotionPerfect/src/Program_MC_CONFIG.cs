using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Text;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using System.IO;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// This class encapsulates all the operations and features
    /// for the MC_CONFIG Program.
    /// </summary>
    public class Program_MC_CONFIG : Program, IMCConfigReader, IMCConfigWriter, ISingleEditorEditable
    {
        #region Fields

        private IDocumentControl _activeEditor;
        /// <summary>
        /// Ticks of the file's last write time as seen by OnCodeFileChanged; zero means no time has
        /// been recorded yet, so the first change is never treated as a foreign modify.
        /// </summary>
        private long _lastWriteTime;

        #endregion

        #region Costruction/Operators

        #region Construction

        /// <summary>
        /// Creates an instance of a specific Program file.
        /// </summary>
        /// <param name="p">The project containing this program file.</param>
        internal Program_MC_CONFIG(Project p, FixedSuffixItemDescriptor descriptor, string name)
            : base(p, descriptor, name)
        {
        }

        #endregion

        #endregion

        #region Methods

        #region Private/Protected Methods

        /// <summary>
        /// Factory for the parameter editor, so callers get an editor bound to the given project
        /// without depending on the concrete class.
        /// </summary>
        public static IMCConfigParameterEditor CreateParameterEditor(IProject project)
        {
            return new MCConfigParameterEditor(project);
        }

        /// <summary>
        /// This method will synchronize the metadata in the current instance with the metadata
        /// in the given controller.
        /// </summary>
        /// <param name="c">The controller which must supply the metadata.</param>
        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            // The base synchronization runs first, so the mismatch check reads the file as it
            // stands after synchronizing.
            base.SynchronizeMetadata(c, action);

            // Null when the given controller is not a Controller; the detector then reads its
            // connection settings from a null reference.
            Controller controller = c as Controller;
            
            // After a flash reset the check is skipped, so no mismatch dialog is raised during
            // that adjustment.
            if(action != ProjectItemSyncAction.AdjustForFlashReset)
            {
                EthernetSettingsMismatchDetector.Run(this, controller);
            }
        }

        /// <summary>
        /// This method will prepare the file for projec check
        /// </summary>
        /// <param name="args"></param>
        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            base.PrepareForProjectCheck(args);

            // If still uncanceled
            if (args == null || args.Cancel == false)
            {
                // If the document is open and has some unsaved changes in the editor, save the content
                // to file immediately. This may be needed before comparing with the file on the controller.
                if (Editor is IDocumentEditor)
                {
                    IDocumentEditor de = Editor as IDocumentEditor;
                    if (de.IsModified == true)
                    {
                        // Saving here updates the file on disk, so a later comparison with the
                        // controller uses the text shown in the editor.
                        de.SaveDocument(false);
                    }
                }
            }
        }

        /// <summary>
        /// This method close all opened editors on the File
        /// </summary>
        /// <param name="args"></param>
        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            // If a file is not opened, nothing to do
            if (_activeEditor == null || _activeEditor.Container == null)
            {
                // With no editor or no container there is no window to close and the user is not
                // prompted.
                return;
            }

            // Close the editor, will prompt the user for save modified file if needed
            _activeEditor.Container.Close();
        }

        #endregion

        #endregion

        #region ISingleEditorEditable Member

        public IDocumentControl Editor
        {
            get { return _activeEditor; }
            set
            {
                // The change notification is raised only when a different editor is assigned;
                // setting the same one again is silent.
                if (_activeEditor != value)
                {
                    _activeEditor = value;
                    NotifyPropertyChanged("Editor");
                }
            }
        }

        #endregion

        #region IMCConfigReader Member

        public IEnumerable<IMCConfigParameter> ReadParameters()
        {
            IEnumerable<IMCConfigParameter> parameters;
            // A missing file yields an empty list instead of an exception, so callers can always
            // enumerate the result.
            if (File.Exists(FileNameAndPath))
            {
                using (LineIteratorFile fileIter = new LineIteratorFile(FileNameAndPath))
                {
                    // The parsed result is used inside the using block; if Parse yields lazily,
                    // items read after the iterator is disposed may fail, which is why the
                    // detector materializes them.
                    parameters = ReadParameters(fileIter);
                }
            }
            else
            {
                parameters = new List<IMCConfigParameter>();
            }

            return parameters;
        }

        private static IEnumerable<IMCConfigParameter> ReadParameters(ILineIterator lineIterator)
        {
            return MCConfigParameterBase.Parse(lineIterator);
        }

        #endregion

        #region IMCConfigWriter Member

        public void WriteParameters(IEnumerable<IMCConfigParameter> parameters)
        {
            // The false argument overwrites the whole file; only the parameters passed in are
            // kept.
            using(StreamWriter sw = new StreamWriter(FileNameAndPath, false)) // Restore default overwrite
            {
                MCConfigParameterBase.Format(parameters, sw);
            }

            // Transfer the file to controller
            Controller.TransferToControllerAndSync(this, true);
            // Calling this here updates the stored write time, so the file just written is not
            // seen later as changed by someone else.
            OnCodeFileChanged(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// When the code file changed
        /// </summary>
        /// <param name="sender"></param>
        public override void OnCodeFileChanged(object sender)
        {
            // Decide whether this is a foreign modify
            // Since it is a foreign modify, we have to mark the controller tree node MC_CONFIG node to a modified-status
            // (not the file, but the MC_CONFIG node since it owns the MC_CONFIG file)
            bool isForeignModify = false;
            string fileAndPath = FileNameAndPath;
            if (File.Exists(fileAndPath))
            {
                // A foreign modify is a change of write time after a time has already been
                // recorded; the first call only records the time.
                DateTime dt = File.GetLastWriteTime(fileAndPath);
                isForeignModify = _lastWriteTime != 0 && _lastWriteTime != dt.Ticks;
                _lastWriteTime = dt.Ticks;
            }

            // Only mark the MC_CONFIG branch, not the MC_CONFIG file!!
            if (isForeignModify)
            {
                // Only the controller's MC_CONFIG branch is marked modified, not this file item.
                Controller.SetIsModifiedMC_CONFIG();
            }

            // Call base
            base.OnCodeFileChanged(sender);
        }

        /// <summary>
        /// We encapsulate the action here so it won't clutter-up our other place.
        /// </summary>
        static class EthernetSettingsMismatchDetector
        {
            /// <summary>
            /// In the MC_CONFIG file contents, it is possible that the IP address 
            /// is represented in its integer format, i.e. IP=167837953.
            /// In this case, when we read it, it will be parsed as "10.1.10.1" and 
            /// when we write back the file, it will be overwritten to its string format.
            /// Overwriting the string format will add additional modification to the file so should
            /// prevent it. We call this method to "unify" (normalize) the format before we try to
            /// write back the file.
            /// </summary>
            /// <param name="ipParam"></param>
            static void UnifyIPValueFormat(IMCConfigParameter ipParam)
            {
                IPAddress ip;
                if (ipParam != null && IPAddress.TryParse(ipParam.Value, out ip))
                {
                    ipParam.Value = ip.ToString();
                }
            }

            /// <summary>
            /// Ethernet settings in the MC_CONFIG file should normally match the ethernet
            /// settings in the controller and the network settings on the PC.
            /// On the contrary, we do observe many times: ethernet settings in MC_CONFIG conflict
            /// with the actual settings in the controller, which leads to user confusion.
            /// 
            /// This detection algoritm is to resolve this issue. It does not prevent 
            /// the modification of the MC_CONFIG file during download/controller synchronization, 
            /// it rather tries to give the user some hints and guidance when such situation occured.
            /// </summary>
            /// <param name="c"></param>
            public static void Run(Program_MC_CONFIG file, Controller c)
            {
                // First, extract ip & subnet mask settings within the MC_CONFIG file
                IMCConfigParameter paramIP = null;
                IMCConfigParameter paramSubNet = null;
                IMCConfigParameter paramGateway = null;
                // The full list is kept because the write-back later writes every complete
                // parameter, not only the three network ones.
                List<IMCConfigParameter> parameters = file.ReadParameters().ToList();

                foreach (IMCConfigParameter param in parameters)
                {
                    // Names are compared ignoring case; if a name occurs twice, the last
                    // occurrence wins.
                    if (String.Compare(param.Name, "IP_ADDRESS", true) == 0)
                    {
                        paramIP = param;
                    }
                    else if (String.Compare(param.Name, "IP_NETMASK", true) == 0)
                    {
                        paramSubNet = param;
                    }
                    else if(String.Compare(param.Name, "IP_GATEWAY", true) == 0)
                    {
                        paramGateway = param;
                    }
                }

                // If we cannot read normalized ip settings from MC_CONFIG, we leave.
                if (paramIP == null
                    && paramSubNet == null
                    && paramGateway == null
                    )
                {
                    // A file with none of the three settings has nothing to compare, so the
                    // controller is not queried.
                    return;
                }

                // Unify format so we won't prompt the user in the case that the values are munged
                UnifyIPValueFormat(paramIP);
                // Normalizing before the comparison means an integer-form value that equals the
                // controller's dotted value is not reported as a mismatch.
                UnifyIPValueFormat(paramSubNet);
                UnifyIPValueFormat(paramGateway);

                // We need to get the current controller setting
                string controllerIP = null;
                string controllerSubNet = null;
                string controllerGateway = null;
                if (paramIP != null)
                {
                    // The controller IP comes from the connection settings, not from the device;
                    // on a non-Ethernet connection the whole check is dropped.
                    ConnectionSettingsEthernet settings = c.ConnectionSettings as ConnectionSettingsEthernet;
                    if (settings == null)
                    {   // We only handle ethernet
                        return;
                    }
                    controllerIP = settings.IP;
                }

                // Each of the two reads gets its own 500 ms budget, because InitTimeout is called
                // again before the netmask read.
                int timeoutMS = 500;
                string operationError = null;
                try
                {
                    CancelableOperation.ExecuteInThread<TimeoutCommunicationsContext>(
                        delegate(TimeoutCommunicationsContext oc)
                        {
                            SystemVariable.Info_t gateway = new SystemVariable.Info_t("IP_GATEWAY");
                            oc.InitTimeout(timeoutMS);
                            // The netmask is requested only if the gateway read succeeds; the
                            // first failure ends the sequence and keeps its error text.
                            if (SystemVariable.ExecuteGet(c.CommandQueue, gateway, null, oc))
                            {
                                controllerGateway = gateway.value;

                                SystemVariable.Info_t netmask = new SystemVariable.Info_t("IP_NETMASK");
                                oc.InitTimeout(timeoutMS);
                                if (SystemVariable.ExecuteGet(c.CommandQueue, netmask, null, oc))
                                {
                                    controllerSubNet = netmask.value;
                                }
                                else
                                {
                                    operationError = oc.Error.ErrorString;
                                }
                            }
                            else
                            {
                                operationError = oc.Error.ErrorString;
                            }
                        },
                        new TimeoutCommunicationsContext(),
                        -1);
                }
                catch (Exception ex)
                {
                    operationError = ex.Message;
                }

                if (operationError != null)
                {   // We should better let the user know that the retrieval failed...
                    // A failed read is raised to the caller instead of comparing against null
                    // controller values, which would always look like a mismatch.
                    throw new ApplicationException(operationError);
                }

                // Firstly, we are comparing IP & subnet mask settings
                if ((paramIP != null && !string.Equals(paramIP.Value, controllerIP))
                    || (paramSubNet != null && !string.Equals(paramSubNet.Value, controllerSubNet))
                    || (paramGateway != null && !string.Equals(paramGateway.Value, controllerGateway))
                    )
                {
                    // Prompt the user for user choice...
                    Jalvador.MotionPerfect.Editor.MC_CONFIG.MC_CONFIG_IPResolveAction.Action action = Jalvador.MotionPerfect.Editor.MC_CONFIG.MC_CONFIG_IPResolveAction.Action.KeepCurrent;
                    CancelableOperation.ExecuteInUIContext(
                        delegate(CancelableOperation.UICancelableOperationContext oc)
                        {
                            MC_CONFIG_IPResolveAction content = null;
                            MPMessageBox.Show(MainWindow.Instance, delegate(MPMessageBox.Initializer m)
                            {
                                m.outlook = MPMessageBox.Outlook.Question;
                                content = new MC_CONFIG_IPResolveAction(
                                    m.dlg.TaskDialogWindow, 
                                    file.DisplayName, 
                                    controllerIP, 
                                    controllerSubNet, 
                                    controllerGateway, 
                                    paramIP, 
                                    paramSubNet,
                                    paramGateway);
                                m.content = content;
                                m.button = Sid.Windows.Controls.TaskDialogButton.Ok;
                                m.header = StringTable.TitleIPParametersMismatch;
                            });

                            if (content != null)
                            {
                                action = content.UserChoice;
                            }
                        },
                        500
                        );

                    bool isModified = false;
                    switch (action)
                    {
                        case Jalvador.MotionPerfect.Editor.MC_CONFIG.MC_CONFIG_IPResolveAction.Action.RemoveSettings:
                            // We should remove all IP address relevant settings from MC_CONFIG
                            if (paramIP != null)
                            {
                                // A null value makes the parameter incomplete, so the filter on
                                // the write-back drops it from the file.
                                paramIP.Value = null;
                            }
                            if (paramSubNet != null)
                            {
                                paramSubNet.Value = null;
                            }
                            if (paramGateway != null)
                            {
                                paramGateway.Value = null;
                            }
                            isModified = true;
                            break;

                        case Jalvador.MotionPerfect.Editor.MC_CONFIG.MC_CONFIG_IPResolveAction.Action.UpdateFromController:
                            // We should update all IP address relevant settings in MC_CONFIG from the controller
                            if (paramIP != null)
                            {
                                // The file takes the controller's values as they are; a null
                                // controller value also drops the parameter on write-back.
                                paramIP.Value = controllerIP;
                            }
                            if (paramSubNet != null)
                            {
                                paramSubNet.Value = controllerSubNet;
                            }
                            if (paramGateway != null)
                            {
                                paramGateway.Value = controllerGateway;
                            }
                            isModified = true;
                            break;

                        default:
                            break;
                    }

                    // Write back the modifications to the MC_CONFIG file
                    if (isModified)
                    {
                        // Only complete parameters are written, so removed or empty settings
                        // disappear from the file and the rest are sent to the controller.
                        file.WriteParameters(parameters.Where(p => p.IsComplete(null)));
                    }
                }

                // Then, we are comparing the combination of Subnet/IPAddress vs. Gateway
                // Please note that the paramGateway, if non-null, has a potentially incomplete value, cannot
                // trust it. Similarly for subnetMask, we use a complete but possibly outdated value in MC_CONFIG.
                bool gatewayInMC_CONFIG = false;
                IPAddress subnetMask = null;
                if (paramGateway != null || paramIP != null)
                {
                    // For each of mask, IP and gateway a complete file value is preferred and the
                    // controller value is the fallback; if a value fails to parse, that address
                    // stays null and the check below is skipped.
                    if (paramSubNet != null && paramSubNet.IsComplete(null))
                    {
                        // Try to get the subnet mask
                        IPAddress.TryParse(paramSubNet.Value, out subnetMask);
                    }
                    else if (controllerSubNet != null && !string.IsNullOrEmpty(controllerSubNet))
                    {
                        IPAddress.TryParse(controllerSubNet, out subnetMask);
                    }

                    IPAddress ipIP = null;
                    if (paramIP != null && paramIP.IsComplete(null))
                    {
                        // Use the IP as stored in MC_CONFIG when it is parseable
                        IPAddress.TryParse(paramIP.Value, out ipIP);
                    }
                    else if (controllerIP != null && !string.IsNullOrEmpty(controllerIP))
                    {
                        IPAddress.TryParse(controllerIP, out ipIP);
                    }

                    IPAddress ipGateway = null;
                    if (paramGateway != null && paramGateway.IsComplete(null))
                    {
                        // Use the gateway as stored in MC_CONFIG when it is parseable
                        gatewayInMC_CONFIG = true;
                        IPAddress.TryParse(paramGateway.Value, out ipGateway);
                    }
                    else if (controllerGateway != null && !string.IsNullOrEmpty(controllerGateway))
                    {
                        IPAddress.TryParse(controllerGateway, out ipGateway);
                    }

                    if (subnetMask != null && ipGateway != null && ipIP != null)
                    {
                        byte[] iplist = ipIP.GetAddressBytes();
                        byte[] gwlist = ipGateway.GetAddressBytes();
                        byte[] snMask = subnetMask.GetAddressBytes();

                        // IPv4 and IPv6 addresses have different byte lengths, so any mix skips
                        // the check instead of comparing bytes out of range.
                        if (snMask.Length != gwlist.Length || gwlist.Length != iplist.Length)
                        {
                            return;
                        }

                        for (int i = 0; i < snMask.Length; i++)
                        {
                            int iGatewayNib = gwlist[i];
                            int iNIP = iplist[i];
                            int iSubnetMask = snMask[i];

                            if ((iSubnetMask & iNIP) != (iSubnetMask & iGatewayNib))
                            {
                                // This subnet is configured inconsistently (maybe it means for another gateway)
                                CancelableOperation.ExecuteInUIContext(
                                    delegate(CancelableOperation.UICancelableOperationContext oc)
                                    {
                                        MPMessageBox.Show(MainWindow.Instance, delegate(MPMessageBox.Initializer m)
                                        {
                                            m.outlook = MPMessageBox.Outlook.Warning;
                                            m.content = new IPSubNetMismatchMessage(file.DisplayName, gatewayInMC_CONFIG, ipIP, ipGateway);
                                            m.button = Sid.Windows.Controls.TaskDialogButton.Close;
                                            m.header = StringTable.TitleIPSubnetMismatch;
                                        });
                                    },
                                    500
                                    );

                                // Yes we detected the mismatch but we have no mean to resolve it
                                break;  // stop the enumeration
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
