/*
 * Builds a dialog with one tab per requested startup-program section and applies the chosen tabs
 * when OK is clicked. Each tab wraps an IStartupProgramModifier panel. The Axes, TABLE and VR
 * panels share one StartupProgramStandardSectionProxy, which is built from the helper's "Standard
 * Section" lines. The Ethernet and serial panels are added only when the controller reports a
 * matching comm interface. On OK, every modifier must report CanGenerateCode and the overwrite
 * must be confirmed; then each tab generates or removes its code, the proxy text is written back
 * to the standard section, and changes are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.CommunicationsLibrary;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.StartupProgram
{
	/// <summary>
	/// Interaction logic for StartupProgramGenerationDlg.xaml
	/// </summary>
	public partial class StartupProgramGenerationDlg : Window
	{
		private const string StandardSectionName = "Standard Section";

		/// <summary>
		/// Values are OR-combined bit flags; All is 0xFF, which sets every defined bit and also
		/// some unused ones.
		/// </summary>
		[Flags]
		public enum Section
		{
			Unknown		= 0,
			Axes		= 0x0001,
			VR			= 0x0002,
			TABLE		= 0x0004,
			Ethernet	= 0x0008,
			SerialPort1	= 0x0010,
			SerialPort2	= 0x0020,
			All			= 0xFF,
		}

		/// <summary>
		/// Wraps a modifier with a bindable Generate flag for the tab control; it raises a change
		/// notification only when the value actually changes.
		/// </summary>
		private class TabData : NotifyPropertyChangedBase
		{
			public IStartupProgramModifier Modifier { get; private set; }

			private bool _generate;
			public bool Generate
			{
				get
				{
					return _generate;
				}
				
				set
				{
					if (_generate != value)
					{
						_generate = value;
						NotifyPropertyChanged("Generate");
					}
				}
			}

			public TabData(IStartupProgramModifier modifier)
			{
				Modifier = modifier;
			}
		}

		private List<TabData> _modifiers = new List<TabData>();
		private StartupProgramEditHelper _speh;
		private StartupProgramStandardSectionProxy _standardSectionProxy;

		public StartupProgramGenerationDlg(MainWindow mw, StartupProgramEditHelper speh, Section sections)
		{
			_speh = speh;

			// Generate starts true when a specific subset is requested and false for All, and the
			// loop further down turns on any tab whose modifier already has code; e.g. with
			// sections = All, a tab starts checked only if its section exists in the program.
			if ((sections & Section.Axes) != 0)
			{
				// The proxy is passed by ref and created only on the first call, so the TABLE and
				// VR panels get the same instance and all their edits are written back once, on
				// OK.
				CreateStartupProgramStandardSectionProxy(ref _standardSectionProxy, speh);
				var p = new StartupProgram_AxesPanel(mw.Controller, _standardSectionProxy);
				_modifiers.Add(new TabData(p) { Generate = (sections != Section.All) });
			}

			if ((sections & Section.TABLE) != 0)
			{
				CreateStartupProgramStandardSectionProxy(ref _standardSectionProxy, speh);
				var p = new StartupProgram_TABLEPanel(mw.Controller, _standardSectionProxy);
				_modifiers.Add(new TabData(p) { Generate = (sections != Section.All) });
			}

			if ((sections & Section.VR) != 0)
			{
				CreateStartupProgramStandardSectionProxy(ref _standardSectionProxy, speh);
				var p = new StartupProgram_VRPanel(mw.Controller, _standardSectionProxy);
				_modifiers.Add(new TabData(p) { Generate = (sections != Section.All) });
			}

			if ((sections & Section.Ethernet) != 0)
			{
				// Refreshes the interface list before each lookup; if no Ethernet entry is found,
				// no tab is added.
				mw.Controller.EnumCommInterfaces(false);
				var ethernetParams = (ControllerCommsParameters_Ethernet)mw.Controller.ControllerCommInterfaces.FirstOrDefault(x => (x is ControllerCommsParameters_Ethernet) );

                // if we're able to do this, it is likely we're using ethernet.
				if (ethernetParams != null)
				{
					var panel = new StartupProgram_EthernetSettingsPanel(ethernetParams, speh);
					panel.ReadCodeFrom(speh);
					_modifiers.Add(new TabData(panel) { Generate = (sections != Section.All) });
				}
			}

			if ((sections & Section.SerialPort1) != 0)
			{
				mw.Controller.EnumCommInterfaces(false);
				// Picks the serial interface whose current port number is 1; if there is none, the
				// section is silently skipped.
				var port_params = (ControllerCommsParameters_Serial)mw.Controller.ControllerCommInterfaces.FirstOrDefault(x => (x is ControllerCommsParameters_Serial) && (((ControllerCommsParameters_Serial)x).Current.PortNumber == 1));

				// if we're able to do this, it is likely we're using this interface.
				if (port_params != null)
				{
					var panel = new StartupProgram_SerialSettingsPanel(port_params, speh);
					_modifiers.Add(new TabData(panel) { Generate = (sections != Section.All) });
				}
			}

			if ((sections & Section.SerialPort2) != 0)
			{
				mw.Controller.EnumCommInterfaces(false);
				var port_params = (ControllerCommsParameters_Serial)mw.Controller.ControllerCommInterfaces.FirstOrDefault(x => (x is ControllerCommsParameters_Serial) && (((ControllerCommsParameters_Serial)x).Current.PortNumber == 2));

				// if we're able to do this, it is likely we're using this interface.
				if (port_params != null)
				{
					var panel = new StartupProgram_SerialSettingsPanel(port_params, speh);
					_modifiers.Add(new TabData(panel) { Generate = (sections != Section.All) });
				}
			}


			foreach (var tabData in _modifiers)
			{
				tabData.Generate |= tabData.Modifier.HasExistingCode;
			}

			// Hiding the minimize and maximize buttons waits for Loaded, when the window exists on
			// screen.
			this.Loaded += delegate(object sender, RoutedEventArgs args) { WindowExtensions.HideMinimizeAndMaximizeButtons(this); };

			this.DataContext = this;

			InitializeComponent();

			// The tab control exists only after InitializeComponent, so the items are bound here.
			__tabControl.ItemsSource = _modifiers;
		}

		/// <summary>
		/// Leaves an existing proxy untouched, so the standard section lines are read only once per
		/// dialog.
		/// </summary>
		private void CreateStartupProgramStandardSectionProxy(ref StartupProgramStandardSectionProxy proxy, StartupProgramEditHelper speh)
		{
			if (proxy == null)
			{
				var lines = speh.GetSectionContent(StandardSectionName);
				proxy = new StartupProgramStandardSectionProxy(lines);
			}
		}

		private void Button_OkClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// The first modifier that cannot generate is selected so the user sees the problem
				// tab, and the click ends before anything is changed.
				foreach (var tabData in _modifiers)
				{
					if (!tabData.Modifier.CanGenerateCode)
					{
						__tabControl.SelectedItem = tabData;
						return;
					}
				}

				// If the user declines the overwrite, nothing is generated, removed or saved.
				if (!_speh.ConfirmProgramOverwite(this))
				{
					return;
				}

				// Unchecked tabs actively remove their code, so an unchecked section is cleared
				// from the program rather than left as it was.
				foreach (var tabData in _modifiers)
				{
					if (tabData.Generate)
					{
						tabData.Modifier.GenerateCode(this, _speh.Controller);
					}
					else
					{
						tabData.Modifier.RemoveCode();
					}
				}

				// The proxy is null when none of Axes, TABLE or VR was requested, and the standard
				// section is then left as it was.
				if (_standardSectionProxy != null)
				{
					_speh.SetSectionContent(StandardSectionName, _standardSectionProxy.GetCode());
				}

				_speh.SaveChanges();

				// Setting DialogResult closes the dialog with success only after the save has
				// completed.
				this.DialogResult = true;
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// Any other exception is shown as an error and the dialog stays open; a
				// cancellation, such as declining a missing-values warning, is caught above and
				// also leaves it open, but without a message.
				MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, ex.Message);
			}
		}
	}
}
