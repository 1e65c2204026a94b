/*
 * Builds the FPGA programming wizard and reads the controller's FPGA version.
 * CreateFPGAProgramWizard creates one context holding the controller, a new ControllerConnection
 * and a ReconnectHelper over that same connection, and makes it the dialog's DataContext, where
 * every page finds it. It wires the finish, cancel and close handlers and adds four pages in this
 * order: select, confirm, program, reconnect. ControllerFPGAVersion picks one of two query paths
 * depending on whether the controller has StaticData.
 */
using System;
using Jalvador.SharedLibrary;
using System.Windows;

namespace Jalvador.MotionPerfect
{
    public static class ProgramFPGAWizard
    {
        /// <summary>
        /// Returns the dialog without showing it; closing it disconnects the wizard's own
        /// connection if that connection is still open.
        /// </summary>
        public static WizardDialog CreateFPGAProgramWizard(Controller c, MainWindow mw)
        {
            WizardDialog dlg = new WizardDialog();
            dlg.Title = LocalResources.StringTable.TitleProgramFPGA;

            // Create the wizard context and set it as the DataContext for the dialog
            ProgramFPGAContext Context = new ProgramFPGAContext();
            Context.Controller = c;
            Context.Connection = new ControllerConnection();
            Context.MainWindow = mw;
			// The helper gets the same connection object as Context.Connection, so the reconnect
			// page waits on the connection that the program page opened.
			Context.ReconnectHelper = new ReconnectHelper(mw, Context.Connection);
			dlg.DataContext = Context;

            dlg.Finish += delegate(object sender, EventArgs args)
            {
                dlg.DialogResult = true;
            };

            dlg.Cancel += delegate(object sender, System.ComponentModel.CancelEventArgs args)
            {
                // The cancel is vetoed whenever DisplayMessageIfAnyOperationsInProgress returns
                // true.
                args.Cancel = CancelableOperation.DisplayMessageIfAnyOperationsInProgress(dlg);
            };

            dlg.Closed += delegate(object sender, EventArgs args)
                          {
                              // Make sure to disconnect
                              if (Context.Connection.IsConnected)
                              {
                                  // Any disconnect failure is swallowed, so closing the dialog
                                  // does not fail on a disconnect error.
                                  try
                                  {
                                      CancelableOperation.ExecuteInThread(
                                          (oc) => 
                                          {Context.Connection.Disconnect();}
                                          , new CommunicationsLibrary.SimpleCommunicationsContext(), 500);
                                  }
                                  catch (Exception)
                                  {
                                      // Ignore
                                  }
                              }
                          };

            WizardPageBase p = null;

		    // Pages are added in the order they are shown; each one reaches the shared context
		    // through dlg.DataContext.
		    p = new ProgramFPGAWizardPage_Select(dlg);
            dlg.AddPage(p);

			p = new ProgramFPGAWizardPage_Confirm(dlg);
			dlg.AddPage(p);
			
			p = new ProgramFPGAWizardPage_Program(dlg);
			dlg.AddPage(p);
       		
			p = new ProgramFPGAWizardPage_Reconnect(dlg);
			dlg.AddPage(p);
			
			return dlg;
        }
        
        /// <summary>
        /// With StaticData the version comes from GetFPGAVersion for slot -1. Otherwise the
        /// FPGA_VERSION system variable is read with a SLOT modifier of -1 and parsed as an int.
        /// For example, "12" gives 12, while "abc" throws an ApplicationException.
        /// </summary>
        public static int ControllerFPGAVersion(Controller controller)
        {
            if (controller.StaticData != null)
            {
            	return CancelableOperation.ExecuteWithResultInThread(
            		(oc) => {return controller.GetFPGAVersion(-1, oc);},
            		new CommunicationsLibrary.SimpleCommunicationsContext(), 500);
            }
            else
            {
            	return CancelableOperation.ExecuteWithResultInThread(
            		(oc) => {
            			// Extract the info we need
            			CommunicationsLibrary.SystemVariable.Info_t info = new CommunicationsLibrary.SystemVariable.Info_t("FPGA_VERSION");
						CommunicationsLibrary.SystemVariable.Modifier_t modifier = new CommunicationsLibrary.SystemVariable.Modifier_t("SLOT", -1);
							
						if (!CommunicationsLibrary.SystemVariable.ExecuteGet(controller.CommandQueue, info, modifier, 0, oc))
						{
							// The failure text is taken from the operation context's error.
							throw new ApplicationException(oc.Error.ErrorString);
						}
						
						int val = 0;
						if (!int.TryParse(info.value, out val))
						{
							throw new ApplicationException(string.Format(LocalResources.StringTable.MsgInvalidValueOfFPGA_VERSIONReturnedByTheController_0_, info.value));
						}
						
						// Return the value
						return val;
		            },
		            new CommunicationsLibrary.SimpleCommunicationsContext(), 500);
            }
        }
    }
}
