using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;


using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Static class to create the load firmware wizard.
    /// </summary>
    /// <remarks>
    /// For the purposes of this class the "Load" operation is defined as the operation to transfer new system software
    /// to the controller.   This includes both "Store" and "Load" as defined in the MCL.
    /// </remarks>
    public static class LoadFirmwareWizard
    {
        /// <summary>
        /// This class is a command that is executed with a CancelableOperation in a thread where the timeout is 
        /// controller via a TimeoutCommunicationContext.
        /// </summary>
        public class CommandWithTimeout : Command
        {
            /// <summary>
            /// Executes a command on the given command queue using the TimeoutCommunicationsContext with the given
            /// timeout.
            /// </summary>
            /// <param name="commandQueue">The command queue on which to execute the command.</param>
            /// <param name="command">The command to execute.</param>
            /// <param name="timeout">The timeout in ms.</param>
            /// <param name="context">The context.</param>
            /// <returns>True if success, otherwise false.</returns>
            public static bool Execute(CommandQueue commandQueue, string command, int timeout, TimeoutCommunicationsContext context)
            {
                // The timeout is always reset to -1 in finally, even if the command throws, so a
                // shared context never keeps a stale timeout.
                try
                {
                    context.InitTimeout(timeout);
                    // An empty command string is sent by CheckIfInBootMode only to make the queue
                    // detect boot mode.
                    return Command.Execute(commandQueue, Channel_t.channel0, command, context);
                }
                finally
                {
                    context.InitTimeout(-1);
                }
            }
        }

        /// <summary>
        /// This function creates the load firmware wizard.
        /// </summary>
        /// <param name="c">The controller for the wizard to load onto.</param>
        /// <param name="mw">The parent of he wizard.</param>
        /// <returns></returns>
        public static WizardDialog CreateLoadFirmwareWizard(Controller c, MainWindow mw)
        {
            // Boot mode is checked first because a controller in boot mode is never asked whether
            // it is locked, and the memory card check changes its behaviour in boot mode.
            bool inBootMode = CheckIfInBootMode(c);

            bool isLocked = false;
            if (!inBootMode)
            {
            	isLocked = LoadFirmwareContext.IsControllerLocked(c);
            }

            bool haveMemoryCard = false;
            if (LoadFirmwareContext.ControllerSupportsMC(c))
            {
                bool allowContinue;
                // Any non empty message, including the blind warning shown when detection is
                // impossible, counts as a card and adds the warning page. The allowContinue result
                // is not used here.
                string mcError = LoadFirmwareContext.CheckMemoryCard(c, inBootMode, out allowContinue);
                if (!string.IsNullOrEmpty (mcError))
                {
                    haveMemoryCard = true;
                }
            }
            
            // One connection is shared by the context and the reconnect helper, and it is
            // disconnected when the dialog closes.
            ControllerConnection connection = new ControllerConnection();

            WizardDialog dlg = new WizardDialog();
            dlg.Title = Jalvador.MotionPerfect.LocalResources.StringTable.TitleLoadSystemSoftware;
            dlg.Closed += delegate(object sender, EventArgs args)
            {
                if (connection.IsConnected)
                {
                    try
                    {
                        // Disconnect errors are ignored because the dialog is already closing.
                        CancelableOperation.ExecuteInThread(
                            oc =>
                            connection.Disconnect(),
                        new SimpleCommunicationsContext(),
                        500
                        );
                    }
                    catch (Exception)
                    {
                        // The main program will get the first exception
                    }
                }
            };

            string getStaticDataError;
            // Static data is read now with a 500 ms timeout. It can be null, and later checks
            // treat null as unsupported or fall back to the controller.
            Jalvador.SharedLibrary.XSD.controllerStaticData_t sd = c.GetStaticData(500, out getStaticDataError);

            if (inBootMode)
            {
                // In boot mode BOOT_LOADER is sent before the context is built, so the loader is
                // ready for the standard pages.
                CancelableOperation.ExecuteInThread(
                    oc =>
                    CommandWithTimeout.Execute(
                        c.CommandQueue,
                        "BOOT_LOADER",
                        500,
                        oc
                        ),
                    new TimeoutCommunicationsContext(500),
                    500
                    );
            }


            LoadFirmwareContext context = new LoadFirmwareContext(c, connection, new ReconnectHelper(mw, connection), inBootMode, mw, sd);

            dlg.DataContext = context;
            // FPGA programming is allowed only when static data was read and reports support.
            context.ControllerSupportsFPGAProgramming =  sd != null && sd.SupportsFPGAProgramming;
            dlg.Finish += delegate(object sender, EventArgs args)
            {
                dlg.DialogResult = true;
            };

            dlg.Cancel += (object sender, CancelEventArgs args) =>
                {
                    // While a store is in progress the cancel prompt adds the store warning.
                    // Cancelling is blocked if the user declines while operations are running.
                    args.Cancel = CancelableOperation.DisplayMessageIfAnyOperationsInProgress(
                            dlg,
                            context.StoringPhase == LoadFirmwareContext.StorePhase.During ? Jalvador.MotionPerfect.LocalResources.StringTable.MsgStoreCancellationWarning : null
                        );
                };

            // Unlocking comes first. The memory card page is then added by the unlock page's
            // PagePassed handler, so it only appears after a successful unlock.
            if (isLocked)
            {
                AddUnlockControllerPage(dlg, context, haveMemoryCard);
            }
            else if (haveMemoryCard)
            {
                AddMemoryCardPage(dlg, context, true);
            }

            AddStdPages(dlg, context);

            return dlg;
        }

        /// <summary>
        /// This function adds the unlock controller page as the 1st page.
        /// </summary>
        /// <param name="dlg">The wizard dialog.</param>
        /// <param name="context">The load firmware context.</param>
        /// <param name="addMemoryCardWarning">Add the memory card page after this page.</param>
        private static void AddUnlockControllerPage(WizardDialog dlg, LoadFirmwareContext context, bool addMemoryCardWarning)
        {
            LoadFirmwareWizardPage_UnlockController page = new LoadFirmwareWizardPage_UnlockController(dlg);
            page.Context = context;
            // The page is inserted at index 0 ahead of the standard pages and marked as the first
            // page.
            dlg.InsertPage(page, 0, true);

            page.PagePassed += delegate(object e, EventArgs a)
                {
                    // The page removes itself once passed, so Back cannot return to an unlock that
                    // is already done.
                    dlg.RemovePage(page);
                    if (addMemoryCardWarning)
                    {
                        AddMemoryCardPage(dlg, context, false);
                    }
                }; 
        }

        /// <summary>
        /// This function add the memory card warning page.
        /// </summary>
        /// <param name="dlg">The wizard dialog.</param>
        /// <param name="context">The load firmware context.</param>
        /// <param name="isFirstPage">Whether or not this will be the 1st page.</param>
        private static void AddMemoryCardPage(WizardDialog dlg, LoadFirmwareContext context, bool isFirstPage)
        {
            LoadFirmwareWizardPage_SDCardCheck page = new LoadFirmwareWizardPage_SDCardCheck(dlg);
            page.Context = context;
            // The page is inserted at index 0 either way. isFirstPage is false when it follows a
            // removed unlock page.
            dlg.InsertPage(page, 0, isFirstPage);

            page.PagePassed += delegate(object e, EventArgs a)
            {
                dlg.RemovePage(page);
            };
        }

        /// <summary>
        /// This function appends the "standard" pages to the wizard
        /// </summary>
        /// <param name="dlg">The wizard dialog.</param>
        /// <param name="context">The load firmware context.</param>
        private static void AddStdPages(WizardDialog dlg, LoadFirmwareContext context)
        {
            // The order is fixed as warning, choose file, confirm, load, store, reconnect, and
            // later pages depend on state set by earlier ones.
            LoadFirmwareWizardPage page = null;

            page = new LoadFirmwareWizardPage_Warning(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_ChooseFile(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_Confirm(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_Load(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_Store(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_Reconnect(dlg);
            page.Context = context;
            dlg.AddPage(page);

        }

        /// <summary>
        /// This function checks whether or not the given controller is in boot mode.
        /// </summary>
        /// <param name="controller">The controller to check.</param>
        /// <returns>True if the controller is in boot mode, otherwise false.</returns>
        private static bool CheckIfInBootMode(Controller controller)
        {
            bool inBootMode = false;
            // A controller that is not connected is reported as not in boot mode without sending
            // anything.
            if (controller.ConnectionState == Jalvador.SharedLibrary.ConnectionState.DirectMode)
            {
                CancelableOperation.ExecuteInThread(
                    oc =>
                    {
                        // The empty command only lets the queue observe the controller's reply.
                        // Its success is ignored, and IsInBootMode is read afterwards.
                        CommandWithTimeout.Execute(
                            controller.CommandQueue,
                            "",
                            LoadFirmwareWizardPage.CommandTimeoutMS,
                            oc
                            );
                        inBootMode = controller.CommandQueue.IsInBootMode;
                    },
                    new TimeoutCommunicationsContext(),
                    0
                    );
            }
            return inBootMode;
        }
    }
}
