/*
 * Registers five project-encryption tasks with a component host and supplies the handler that each
 * task runs. The constructor builds the task list once. Install and Uninstall both walk that same
 * list, so the host receives, and later removes, the same instances under the "App.EncryptionTask"
 * key. Each handler builds a wizard window from ProjectEncryptWizard for the given context and
 * shows it as a child dialog of the main window. Any exception is reported in an error message box
 * instead of propagating. Two of the tasks also carry a predicate that allows them only while a
 * controller is connected or half-connected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class NativeProjectEncryptorTasks
    {
        /// <summary>
        /// Filled only in the constructor. Uninstall passes the same instances that Install
        /// registered, so the list should keep the same contents between those two calls.
        /// </summary>
        private List<IEncryptionTask> _tasks;

        public NativeProjectEncryptorTasks()
        {
            _tasks = new List<IEncryptionTask>();

            // This entry and the last one use the longer constructor form, which repeats the title
            // and adds two boolean flags. This one passes null for the run predicate, while the
            // last passes CanRunTaskEnterProjectKey.
            _tasks.Add(new ProjectEncryptorTask(
                StringTable.TitleEncryptProject,
                true,
                StringTable.TitleEncryptProject,
                StringTable.StrEncryptProjectDescription, 
                new Uri("/MotionPerfectV3;component/Images/EncryptProject24.png", UriKind.RelativeOrAbsolute),
                TaskProjectEncryptWizard,
                null,
                true
                )
                );

            // This entry and the next use the short constructor form, with no boolean flags. No
            // run predicate is passed here.
            _tasks.Add(new ProjectEncryptorTask(
                    StringTable.TitleGenerateProjectKey, 
                    StringTable.StrGenerateProjectKeyDescription, 
                    new Uri("/MotionPerfectV3;component/Images/Key_icon24.png", UriKind.RelativeOrAbsolute),
                    TaskGenerateProjectKeyWizard));

            _tasks.Add(new ProjectEncryptorTask(
                        StringTable.TitleGenerateValidationKeys, 
                        StringTable.StrGenerateValidationKeysDescription, 
                        new Uri("/MotionPerfectV3;component/Images/MultiKey_icon24.png", UriKind.RelativeOrAbsolute),
                        TaskValidationKeysWizard));

            // This task is gated by CanRunTaskStoreUserSecurityCode, so the host can check the
            // connection state before offering it.
            _tasks.Add(new ProjectEncryptorTask(
                    StringTable.TitleStoreUserSecurityCode, 
                    StringTable.StrStoreSecurityCode, 
                    new Uri("/JalvadorSharedLibrary;component/Images/StoreKeyToController_24.png", UriKind.RelativeOrAbsolute),
                    TaskStoreUserSecurityCode,
                    CanRunTaskStoreUserSecurityCode));

            _tasks.Add(new ProjectEncryptorTask(
                StringTable.TitleProjectKey, 
                false,
                StringTable.TitleProjectKey, 
                StringTable.StrEnterControllerKeyDescription, 
                new Uri("/JalvadorSharedLibrary;component/Images/StoreKeyToController_24.png", UriKind.RelativeOrAbsolute),
                TaskEnterProjectKeyWizard,
                CanRunTaskEnterProjectKey,
                false
                )
                );
        }

        /// <summary>
        /// Each task is passed both as the component and as the third argument. Uninstall
        /// identifies the same registration by key and instance.
        /// </summary>
        public void Install(IComponentHost host)
        {
            foreach (IEncryptionTask task in _tasks)
            {
                host.InstallComponent("App.EncryptionTask", task, task);
            }
        }

        public void Uninstall(IComponentHost host)
        {
            foreach (IEncryptionTask task in _tasks)
            {
                host.UninstallComponent("App.EncryptionTask", task);
            }
        }

        /// <summary>
        /// The null check comes first, so ConnectionState is never read on a missing controller.
        /// For example, a null controller gives false, Connected or HalfConnected gives true, and
        /// any other state gives false.
        /// </summary>
        private static bool CanRunTaskStoreUserSecurityCode(IEncryptionContext context)
        {
            return context.MainWindow.Controller != null && 
                    (
                        context.MainWindow.Controller.ConnectionState == ConnectionState.Connected 
                        || context.MainWindow.Controller.ConnectionState == ConnectionState.HalfConnected
                    );
        }

        /// <summary>
        /// The dialog's result is discarded, so this returns false whether the wizard completes or
        /// throws.
        /// </summary>
        private static bool TaskStoreUserSecurityCode(IEncryptionContext context)
        {
            try
            {
                Window dlg = ProjectEncryptWizard.CreateStoreUserKeyWizard(context);
                context.MainWindow.ShowChildDialog(dlg);
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, context.MainWindow.Window, StringTable.StrError, ex.Message);
            }

            return false;
        }

        private static bool TaskProjectEncryptWizard(IEncryptionContext context)
        {
            try
            {
                Window wizard = ProjectEncryptWizard.CreateProjectEncryptWizard(context);
                // ShowChildDialog yields a nullable bool, and null is mapped to false. The caller
                // therefore sees true only when the dialog reports true.
                return context.MainWindow.ShowChildDialog(wizard) ?? false;
            }
            catch (Exception ex)
            {
                // The main window owns the error box. Returning false makes a failure
                // indistinguishable from a cancelled wizard for the caller.
                MPMessageBox.Show(MPMessageBox.Outlook.Error, context.MainWindow.Window, StringTable.StrError, ex.Message);
                return false;
            }
        }

        private static bool TaskGenerateProjectKeyWizard(IEncryptionContext context)
        {
            try
            {
                Window wizard = ProjectEncryptWizard.CreateProjectKeyGenerationWizard(context);
                return context.MainWindow.ShowChildDialog(wizard) ?? false;
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, context.MainWindow.Window, StringTable.StrError, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// As with TaskStoreUserSecurityCode, the dialog result is ignored and false is returned on
        /// every path.
        /// </summary>
        private static bool TaskValidationKeysWizard(IEncryptionContext context)
        {
            try
            {
                Window dlg = ProjectEncryptWizard.CreateValidationKeyGenerationWizard(context);
                context.MainWindow.ShowChildDialog(dlg);
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, context.MainWindow.Window, StringTable.StrError, ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Same test as CanRunTaskStoreUserSecurityCode: a non-null controller that is Connected or
        /// HalfConnected.
        /// </summary>
        private static bool CanRunTaskEnterProjectKey(IEncryptionContext context)
        {
            return context.MainWindow.Controller != null &&
                    (
                        context.MainWindow.Controller.ConnectionState == ConnectionState.Connected
                        || context.MainWindow.Controller.ConnectionState == ConnectionState.HalfConnected
                    );
        }

        private static bool TaskEnterProjectKeyWizard(IEncryptionContext context)
        {
            try
            {
                Window dlg = ProjectEncryptWizard.CreateEnterProjectKeyWizard(context);
                // A null dialog result maps to false, matching the other wizard handlers that
                // report success.
                return context.MainWindow.ShowChildDialog(dlg) ?? false;
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, context.MainWindow.Window, StringTable.StrError, ex.Message);
                return false;
            }
        }
    }
}
