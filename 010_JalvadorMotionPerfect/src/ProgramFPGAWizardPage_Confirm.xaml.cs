/*
 * Confirmation step before programming: it only sets its title and description and relabels the
 * Next button with the reprogram text, because the page after it starts programming as soon as it
 * is activated.
 */
using Jalvador.SharedLibrary;
using System.Windows.Controls;
using System.Windows;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProgramFPGAWizardPage_Confirm.xaml
    /// </summary>
    public partial class ProgramFPGAWizardPage_Confirm : WizardPageBase
    {
        #region Constructor
		public ProgramFPGAWizardPage_Confirm(WizardDialog dlg)
            : base(LocalResources.StringTable.StrConfirm,
                   LocalResources.StringTable.StrConfirmFPGADescription, dlg)
        {
            InitializeComponent();
        }
		#endregion
		
		#region Wizard Integration
		public override string NextButtonText
		{
			get
			{
				return LocalResources.StringTable.StrReProgram;
			}
		}

		#endregion
    }
}
