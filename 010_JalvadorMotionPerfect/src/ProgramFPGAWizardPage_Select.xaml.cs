/*
 * Wizard page that lists the FPGA images stored on the controller and preselects one, the first
 * time it is activated after a reset. Filling goes through the dispatcher so it runs after
 * activation returns. It drops any open connection, connects the controller, enumerates the images
 * and then stores them in the shared wizard context. The program and version read from the
 * controller feed the FPGAVersion text, which is refreshed when filling ends, even after an error.
 */
using System.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for ProgramFPGAWizardPage_Select.xaml
	/// </summary>
	public partial class ProgramFPGAWizardPage_Select : WizardPageBase
	{
		/// <summary>
		/// Program and version of the FPGA currently on the controller, decoded in FillVersions;
		/// both stay 0 unless images were enumerated.
		/// </summary>
		int _fpgaProgram = 0;
		int _fpgaVersion = 0;

		public ProgramFPGAContext Context { get { return Wizard.DataContext as ProgramFPGAContext; } }

		public ProgramFPGAWizardPage_Select(WizardDialog dlg)
			: base(StringTable.StrSelect, StringTable.StrSelectFPGADescription, dlg)
		{
			DataContext = this;
			InitializeComponent();
		}

		public ProgramFPGAWizardPage_Select()
		{
			DataContext = this;
			InitializeComponent();
		}

		/// <summary>
		/// Cleared by OnResetPage and set at the end of FillVersions, even after an error, so later
		/// activations do not reload.
		/// </summary>
		bool _versionsFilled = false;
		public override void OnResetPage()
		{
			base.OnResetPage();
			_versionsFilled = false;
		}

		public override void OnActivatePage()
		{
			base.OnActivatePage();
			if (!_versionsFilled) Dispatcher.BeginInvoke(new Action(FillVersions));
		}

		void FillVersions()
		{
			// Cleared first so that a failure leaves the context with no stale images or
			// selection.
			Context.Versions = null;
			Context.SelectedImage = null;
			Controller controller = Context.Controller;
			ControllerConnection connection = Context.Connection;
			try
			{
				if (connection.IsConnected)
				{
					CancelableOperation.ExecuteInThread(
						disconect =>
						{
							connection.Disconnect();
						},
						new SimpleCommunicationsContext(), 500);
				}
				if (!controller.IsConnected)
				{
					CancelableOperation.ExecuteInThread(
						connect =>
						{
							controller.IsConnected = true;
						},
						new SimpleCommunicationsContext(), 500);
				}

				IEnumerable<FPGA_PROGRAM.FPGAImage_t> images = null;
				CancelableOperation.ExecuteInThread(
					getImages =>
					{
						FPGA_PROGRAM.ExecuteEnumImages(controller.CommandQueue, out images, getImages);
					},
					new SimpleCommunicationsContext(), 500);

				FPGA_PROGRAM.FPGAImage_t selectedImg = null;
				if (images != null)
				{
					int currentFpgaVersion = ProgramFPGAWizard.ControllerFPGAVersion(controller);
					// Bits 8 to 14 hold the program and the low byte holds the version; for 0x0305
					// that gives program 3, version 5.
					int currentProgram = (currentFpgaVersion >> 8) & 0x7F;
					int currentVersion = currentFpgaVersion & 0xFF;
					_fpgaProgram = currentProgram;
					_fpgaVersion = currentVersion;

					// Prefere current FPGA program and latest version of theat program
					// Else, take the first image available
					foreach (FPGA_PROGRAM.FPGAImage_t img in images)
					{
						if (img.Program == currentProgram)
						{
							if (selectedImg == null || img.Version > selectedImg.Version)
							{
								selectedImg = img;
							}
						}
					}
					// No image matches the current program, so fall back to the first one, or to
					// null when the list is empty.
					if (selectedImg == null) selectedImg = images.FirstOrDefault();
				}
				Context.Versions = images;
				Context.SelectedImage = selectedImg;
			}
			catch (Exception ex)
			{
				Wizard.ReportError(ex.Message, StringTable.TitleProgramFPGA);
			}
			_versionsFilled = true;
			NotifyPropertyChanged("FPGAVersion");
		}

		public string FPGAVersion
		{
			get { return String.Format(StringTable.StrFPGAVariantFormatShort, _fpgaProgram, _fpgaVersion); }
		}
	}
}
