/*
 * Edits the "Axis Parameters" section of the shared standard-section proxy. Existing section lines
 * are parsed into an AxesDump, which preselects the axes in the grid and supplies the parameter
 * names. The parameter list can be changed to any writable AXIS-modified system variables.
 * GenerateCode reads the current values from the controller in a cancelable operation and writes
 * one dump per in-use axis into the proxy. RemoveCode empties the section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

using Jalvador.SharedLibrary;


using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.StartupProgram
{
	using AxesDump = Jalvador.MotionPerfect.StartupProgram.Generators.AxesDump;
	using DumpHelper = Jalvador.MotionPerfect.StartupProgram.Generators.DumpHelper;

	/// <summary>
	/// Interaction logic for StartupProgram_AxesPanel.xaml
	/// </summary>
	public partial class StartupProgram_AxesPanel : UserControl, IStartupProgramModifier
	{
		private const string SectionName = "Axis Parameters";

		private Controller _controller;
		private AxesDump _axesDump;
		private StartupProgramStandardSectionProxy _proxy;

		internal StartupProgram_AxesPanel(Controller c, StartupProgramStandardSectionProxy proxy)
		{
			_proxy = proxy;
			_axesDump = new AxesDump(proxy.GetSectionContent(SectionName));
			// The dialog reads this flag to pre-check this tab when the program already contains
			// axis code.
			HasExistingCode = _axesDump.HasContent;

			_controller = c;

			InitializeComponent();

			__dgAxisSelectionControl.InitAxes(c, _axesDump.Axes);
		}

		public List<string> AxisParams
		{
			get
			{
				return _axesDump.Parameters;
			}

			set
			{
				_axesDump.Parameters = value;
			}
		}

		private void Button_AxesParametersClick(object sender, RoutedEventArgs e)
		{
			// A token is kept only if its modifier set contains every bit of the AXIS mask and the
			// token is writable.
			uint axisTokentableModifier = _controller.TokenTable.GetModifierMask("AXIS");

			List<TokenSystemVariable_t> axisParamList = new List<TokenSystemVariable_t>(_controller.TokenTable.FilterTokens<TokenSystemVariable_t>(t => (t._modifierSet & axisTokentableModifier) == axisTokentableModifier && t._isWritable));

			int matchedExistingSelection = 0;

			var list = new List<AxisParameterSelect.Parameter>();

			foreach (var ap in axisParamList)
			{
				// The current selection is matched case-insensitively; a null AxisParams means no
				// token is selected.
				bool isSelected = AxisParams != null && AxisParams.Any(n => string.Equals(n, ap._name, StringComparison.InvariantCultureIgnoreCase));
				if (isSelected)
				{
					matchedExistingSelection++;
				}

				list.Add(
					new AxisParameterSelect.Parameter(ap._name, isSelected)
				);
			}

			// When the current selection matches no listed token (including when it is empty or
			// null), the default names are preselected; these are compared case-sensitively.
			if (matchedExistingSelection == 0)
			{
				// if we've not matched against the existing program, use the default set...
				foreach (var name in AxesDump.DefaultParameters)
				{
					var p = list.FirstOrDefault(p2 => p2.Name == name);
					if (p != null)
					{
						p.IsSelected = true;
					}
				}
			}

			var wnd = new AxisParameterSelect(list);
			wnd.Owner = Window.GetWindow(this);
			var ret = _controller.MainWindow.ShowChildDialog(wnd);

			// Only a true result replaces the selection; cancelling keeps the previous list.
			if (ret == true)
			{
				AxisParams = wnd.SelectedNames;
			}
		}

		public bool HasExistingCode { get; private set; }

		public bool CanGenerateCode
		{
			get
			{
				return true; // the tab is disabled if it isn't available
			}
		}

		public void GenerateCode(Window uiParent, Controller c)
		{
			List<string> lines = new List<string>();

			// Grid edits are committed first, so that AxesInUse reflects them.
			__dgAxisSelectionControl.ApplyChanges();

			var axes = __dgAxisSelectionControl.AxesInUse;
			// With no axes in use, lines stays empty and the section is set to empty content, so
			// it is left out of the proxy's generated code.
			if (axes != null && axes.Length > 0)
			{
				double[][] valuesAxes = null;

				// valuesAxes is indexed first by position in axes, then by position in AxisParams;
				// e.g. valuesAxes[1][0] holds the first parameter of the second axis.
				CancelableOperation.ExecuteInThread((oc) =>
				{
					CancelableOperation.Progress.LogMessage(StringTable.StrReadingValues);

					var pbr = new ParamBlockReader(_controller);
					pbr.ReadAxesParameters(axes, AxisParams.ToArray(), out valuesAxes, oc);
				}
				, new SimpleCommunicationsContext());

				// The missing-values warning is shown at most once per generation; declining it
				// throws OperationCanceledException, which ends the dialog's OK handling before
				// SaveChanges.
				bool setWarningDisabled = false;
				int first = 0;
				int count = AxisParams.Count;

				foreach (var axis in axes)
				{
					if (!setWarningDisabled)
					{
						for (int a = 0; a < count; a++)
						{
							if (double.IsNaN(valuesAxes[first][a]))
							{
								if (!DumpHelper.WarnAboutMissingValues(Window.GetWindow(this)))
								{
									throw new OperationCanceledException();
								}

								setWarningDisabled = true;
								break;
							}
						}
					}

					AxesDump.DumpAxis(lines.Add, axis, AxisParams, valuesAxes[first]);

					first = first + 1;
				}
			}

			_proxy.SetSectionContent(SectionName, lines);
		}

		public void RemoveCode()
		{
			// Null content clears the section's lines while keeping the section entry.
			_proxy.SetSectionContent(SectionName, null);
		}

		public Control UIPanel
		{
			get
			{
				return this;
			}
		}

		public string UITitle
		{
			get
			{
				return StringTable.StrAxes;
			}
		}
	}
}
