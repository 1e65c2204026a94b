/*
 * Final wizard page that, on Finish, asks the user to confirm and then applies every editor's
 * changes to the STARTUP programs. It takes over the wizard's Finish event and button captions
 * only while it is the active page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using MessageBox = Jalvador.SharedLibrary.MPMessageBox;
using MessageBoxButton = Sid.Windows.Controls.TaskDialogButton;
using MessageBoxResult = Sid.Windows.Controls.TaskDialogResult;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ModifyStartupProgramWizardPage_FinalConfirm.xaml
    /// </summary>
    public partial class ModifyStartupProgramWizardPage_FinalConfirm : WizardPageBase
    {
        private ModifyStartupProgramWizard.DrivesContext _drivesContext;

        public ModifyStartupProgramWizardPage_FinalConfirm(WizardDialog wd, ModifyStartupProgramWizard.DrivesContext dc)
            : base(LocalResources.StringTable.StrModifySTARTUPProgram, LocalResources.StringTable.StrWriteTheSelectedParameterValues___, wd)
        {
            DataContext = _drivesContext = dc;
            InitializeComponent();
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            // This subscription is paired with the removal in OnDeactivatePage, so OnFinish cannot
            // run from other pages or be attached twice across repeated visits.
            Wizard.Finish += OnFinish;
            FinishButtonText = LocalResources.StringTable.StrModify;
            CloseButtonText = LocalResources.StringTable.StrExit;
        }

        public override void OnDeactivatePage()
        {
            base.OnDeactivatePage();
            Wizard.Finish -= OnFinish;
            FinishButtonText = DefaultFinishButtonText;
            // Both button captions revert to their defaults when leaving this page.
            CloseButtonText = DefaultCloseButtonText;
        }

        private void OnFinish(object sender, EventArgs e)
        {
            var mr = MessageBox.Show(
                MessageBox.Outlook.Question, Wizard, LocalResources.StringTable.StrModifySTARTUPProgram,
                LocalResources.StringTable.StrPressOKToModifySTARTUPProgram___, MessageBoxButton.OKCancel,
                MessageBoxResult.OK);
            // Any answer other than OK applies nothing and leaves DialogResult unset.
            if (mr != MessageBoxResult.OK) return;
            _drivesContext.ApplyAllChanges();
            // DialogResult is set only after ApplyAllChanges returns; once it is true,
            // DrivesContext.OnCancel skips its discard warning.
            Wizard.DialogResult = true;
        }
    }
}
