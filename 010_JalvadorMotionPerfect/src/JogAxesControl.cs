namespace Jalvador.MotionPerfect
{
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.IOSPACE;
using static Jalvador.CommunicationsLibrary.PRMBLK;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.AsyncActionHelper;
using Jalvador.SharedLibrary.XSD;

using StringTable = Jalvador.MotionPerfect.LocalResources.StringTable;

/// <summary>
/// Interaction logic for JogAxesControl.xaml
/// </summary>
public partial class JogAxesControl : UserControl, IToolControl
{
	// Static.
	private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 520, fheight = 480 };
	private static ToolFactory<JogAxesControl> _factory = new ToolFactory<JogAxesControl>(_defaultPosition);
	public static ToolFactory<JogAxesControl> Factory { get { return _factory; } }
	public ITool Tool { get { return _tool; } }

	// Per instance.
	private JogAxesControl.MyTool _tool;
	public IInputElement DefaultFocusedElement { get { return null; } }

	/// <summary>
	/// Initializes a new instance of the <see cref="JogAxesControl"/> class.
	/// </summary>
	public JogAxesControl()
	{
		// The tool is created before InitializeComponent because the XAML binds to Tool while it
		// loads.
		_tool = new JogAxesControl.MyTool(this);
		InitializeComponent();
	}

	/// <summary>
	/// Called when the select axes link or button is clicked.
	/// </summary>
	/// <param name="sender">The object which sent the event.</param>
	/// <param name="e">The event arguments.</param>
	private void SelectAxes_Click(object sender, RoutedEventArgs e)
	{
		_tool.SelectAxes();
	}

	/// <summary>
	/// Sets the warning message.
	/// </summary>
	/// <param name="message">The message to set.</param>
	private void SetWarningMessage(string message)
	{
		UIExtensions.ExecuteInUIContext(__Warnings, () => { __Warnings.Text = message; });
	}

	/// <summary>
	/// Called when one of the Jog Axes combo boxes loses focus.
	/// </summary>
	/// <param name="sender">The object which sent the event.</param>
	/// <param name="e">The event arguments.</param>
	private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
	{
		ComboBox cb = sender as ComboBox;

		if (cb != null)
		{
			BindingExpression be = BindingOperations.GetBindingExpression(cb, ComboBox.TextProperty);
			// The ComboBox Text bindings use UpdateSourceTrigger=Explicit, so an edited input is
			// pushed to the source only when focus leaves.
			if (be != null) { be.UpdateSource(); }
		}
	}

	/// <summary>
	/// This is the tool with everything tacked onto it.
	/// </summary>
	internal class MyTool : ToolWithPeriodicUpdate<JogAxesControl>
	{
		// Constants.
		private const long _idlePeriodicUpdateMS = 500;
		private const long _joggingPeriodicUpdateMS = 100;
		/// <summary>
		/// These are the parameters allocated per axis in _blockJog. GetParamInfo calls below must
		/// name one of them.
		/// </summary>
		private static string[] _paramsArray = new string[] { "JOGSPEED", "FWD_JOG", "REV_JOG", "SERVO", "ACCEL", "DECEL", "DPOS", "MTYPE" };
		private const int _numIOIndices = 64;

		// Saved.
		private const string _keyAxesInUse = "AxesInUse";
		private const string _keyAxisIndex = "Index";
		private int[] _axesInUse;

		// Non-saved.
		private IParamBlock _blockJog;
		private List<IIOLine> _inputIndices = new List<IIOLine>();
		private ObservableCollectionEx<JogAxisInfo> _jogAxesInfo = new ObservableCollectionEx<JogAxisInfo>();
		private object _lockJogAxesInfo = new object();
		private StringBuilder _warningMessage = new StringBuilder();

		/// <summary>
		/// Initializes a new instance of the <see cref="MyTool"/> class.
		/// </summary>
		/// <param name="control">The control.</param>
		internal MyTool(JogAxesControl control)
			: base(control, JogAxesControl._factory)
		{
			this.Title = StringTable.TitleJogAxes;
			PeriodicUpdateRateMS = _idlePeriodicUpdateMS;
		}

		/// <summary>
		/// Called when we get woken up.
		/// </summary>
		protected override void OnWakeUp()
		{
			base.OnWakeUp();
			// The block is allocated on the communications thread. Until that runs, updates and
			// jogs return early.
			AsyncHelper.AddAction(_woken, 1);
			InitAxesInfo();
		}

		/// <summary>
		/// Called when we go to sleep.
		/// </summary>
		protected override void OnHibernate()
		{
			base.OnHibernate();

			// Clear under the same lock the update loop uses to take its snapshot.
			lock (_lockJogAxesInfo) { _jogAxesInfo.Clear(); }

			// Release on the communications thread. The check is made when the action runs, not
			// when it is queued.
			AsyncHelper.AddAction((ICommunicationsContext context) =>
			{
				if (_blockJog != null) { _blockJog.ReleaseBlock(context); }
			}, 1);
		}


		/// <summary>
		/// Called when the block gets reset by something else, e.g., a direct Win32 command, or by another MP session.
		/// </summary>
		/// <remarks>This also applies to handling the PRMINF notifications.</remarks>
		/// <param name="block">The block.</param>
		private void OnBlockReset(IParamBlock block)
		{
			// Unsubscribe first so a reset block never calls back into this tool again. Only clear
			// _blockJog if it is the reset block, so a newer block allocated since then is kept.
			block.BlockReset -= OnBlockReset;
			if (block == _blockJog) { _blockJog = null; }
		}

		/// <summary>
		/// Streams the object details to the provided XmlWriter.
		/// </summary>
		/// <param name="xeContent">The xml node to add our attributes to.</param>
		/// <returns>true if written, false otherwise.</returns>
		protected override bool ToXml(XElement xeContent)
		{
			bool result = base.ToXml(xeContent);

			// Nothing is written when no axes are chosen, and the base result is returned
			// unchanged.
			if (_axesInUse != null && _axesInUse.Length > 0)
			{
				xeContent.Add(new XElement(_keyAxesInUse, _axesInUse.Select(index => new XElement(_keyAxisIndex, index))));
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Loads our settings.
		/// </summary>
		/// <param name="xeToolContent">An xml element containing any previously saved settings to restore.</param>
		protected override void FromXML(XElement xeToolContent)
		{
			base.FromXML(xeToolContent);

			// Bad saved settings are ignored, leaving the tool with no axes chosen.
			try
			{
				XElement xeAxesInUse = xeToolContent.Element(_keyAxesInUse);
				if (xeAxesInUse != null)
				{
					// Entries that are missing or unparsable become -1 and are dropped, as are
					// duplicates. For example, 3, x, 3, 1 loads as { 3, 1 }.
					AxesInUse = xeAxesInUse.Elements(_keyAxisIndex).Select(xeAxisIndex => xeAxisIndex.GetValueOrDefault<int>(-1)).Where(axisIndex => axisIndex >= 0).Distinct().ToArray();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Called to initiate an async update of the content of this tool.
		/// </summary>
		/// <param name="fullUpdate">true if a FULL update should be performed, false to update only changed.</param>
		public override void AsyncUpdate(bool fullUpdate)
		{
			// Both the full and the partial request queue only a changed-value read without IO
			// state.
			AsyncHelper.AddAction<bool, bool>(UpdateAxesInfo, false, false, -1);
		}
		/// <summary>
		/// Gets or sets the axes we wish to jog
		/// </summary>
		/// <value>The array of axes we screen for 'in use', or null/none.</value>
		public int[] AxesInUse
		{
			get { return _axesInUse; }
			private set
			{
				// This compares references, so any newly built array, even one with the same
				// content, raises notifications.
				if (_axesInUse == value) { return; }
				_axesInUse = value;
				NotifyPropertyChanged(_keyAxesInUse);
				NotifyPropertyChanged("HasAxesInUse");
			}
		}
		/// <summary>
		/// Gets a value indicating whether this instance has axes in use.
		/// </summary>
		/// <value><c>true</c> if [has axes in use]; otherwise, <c>false</c>.</value>
		public bool HasAxesInUse { get { return _axesInUse != null && _axesInUse.Length > 0; } }
		/// <summary>
		/// Gets the list of eligible input indices.
		/// </summary>
		/// <value>The list of eligible input indices.</value>
		public IEnumerable<IIOLine> InputIndices { get { return _inputIndices; } }
		/// <summary>
		/// Gets the axes information.
		/// </summary>
		/// <value>The axes information.</value>
		public ObservableCollectionEx<JogAxisInfo> JogAxesInfo { get { return _jogAxesInfo; } }
		/// <summary>
		/// Selects the axes via a dialog.
		/// </summary>
		internal void SelectAxes()
		{
			IController controller = Controller;

			AxisEnableWindow window = new AxisEnableWindow(controller, _axesInUse);
			// Only an accepted dialog replaces the axes and rebuilds the rows. Cancel leaves
			// everything as it was.
			if (controller.MainWindow.ShowChildDialog(window) == true)
			{
				AxesInUse = window.AxesInUse;
				InitAxesInfo();
			}
		}
		/// <summary>
		/// Initializes the input indices.
		/// </summary>
		private void InitInputIndices()
		{
			_inputIndices.Clear();

			IController controller = Controller;

			// Entry -1 is placed first to represent "no input" in the combo boxes.
			_inputIndices.Add(new IOLine(-1, new ReservedBank(Direction.Input, true, -1, 1)));

			IEnumerable<IIOLine> digitalIOLines = controller.DigitalIOLines;
			if (digitalIOLines != null)
			{
				foreach (IIOLine line in digitalIOLines)
				{
					if (line.Bank.direction == Direction.Input) { _inputIndices.Add(line); }
				}
				// Sort by line index so the list runs in numeric order whatever order the banks
				// report.
				_inputIndices.Sort((l1, l2) => l1.Index - l2.Index);
			}
			else
			{
				// Without reported IO lines, use the static channel count, defaulting to 8 * 8 *
				// 16 = 1024. Lines 8 to count-1 are offered, e.g. 1016 lines for 1024, because
				// inputs 0 to 7 cannot be jogged.
				int totalDigital = (controller.StaticData.IO != null && controller.StaticData.IO.Digital != null) ? controller.StaticData.IO.Digital.TotalChannels : (8 * 8 * 16);
				UnknownBank bank = new UnknownBank(Direction.Input, true, 8, totalDigital - 8);
				for (int index = 8; index < totalDigital; index++) { _inputIndices.Add(new IOLine(index, bank)); }
			}
		}

		/// <summary>
		/// Initializes the axes information.
		/// </summary>
		private void InitAxesInfo()
		{
			InitInputIndices();

			lock (_lockJogAxesInfo)
			{
				_jogAxesInfo.Clear();

				if (HasAxesInUse)
				{
					IAxis[] axes = Controller.Axes.ToArray();
					foreach (int index in _axesInUse)
					{
						// Saved indices are used directly as positions in the controller's axis
						// list. Indices the controller does not have are skipped.
						if (index < 0 || index >= axes.Length) { continue; }
						JogAxisInfo jai = new JogAxisInfo(this, axes[index]);
						_jogAxesInfo.Add(jai);
					}
				}
			}

			// After rebuilding, read everything and put each assigned input's output into its on
			// state.
			AsyncHelper.AddAction<bool, bool>(UpdateAxesInfo, true, true);
		}

		/// <summary>
		/// Updates the axes information.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="updateAll">true to update all.</param>
		/// <param name="updateIOState">if set to <c>true</c> [update io state].</param>
		private void UpdateAxesInfo(ICommunicationsContext context, bool updateAll, bool updateIOState)
		{
			// The block is allocated asynchronously by _woken and is cleared on reset. Until it
			// exists there is nothing to read, so periodic updates do nothing.
			if (_blockJog == null) { return; }

			JogAxisInfo[] jais;
			// Copy the collection under the lock, then read the controller outside it. The UI
			// thread can then Clear or rebuild the list during slow communication without
			// colliding with this loop.
			lock (_lockJogAxesInfo) { jais = _jogAxesInfo.ToArray(); }

			if (jais != null && jais.Length > 0)
			{
				foreach (JogAxisInfo jai in jais)
				{
					// Stop between axes once the action is cancelled, so the remaining axes are
					// not read.
					if (context.Cancel) { break; }
					UpdateAxisInfo(context, updateAll, updateIOState, jai);
				}
			}
		}

		/// <summary>
		/// Updates the axis information.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="updateAll">true to update all.</param>
		/// <param name="updateIOState">if set to <c>true</c> [update io state].</param>
		/// <param name="jai">The jai.</param>
		private void UpdateAxisInfo(ICommunicationsContext context, bool updateAll, bool updateIOState, JogAxisInfo jai)
		{
			int ax = jai.Axis.Index;

			_blockJog.UpdateValues(updateAll, context, ax);

			ParamInfo pi = _blockJog.GetParamInfo("DPOS", ax);
			double position;
			if (pi.Changed)
			{
				// If parsing fails, TryParse leaves position at 0, and that 0 is what gets
				// displayed.
				if (!double.TryParse(pi.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out position)) { Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.MsgIncorrectValueForATYPEReceivedForAxis_0_, ax)); }
				jai.Position = position;
			}

			pi = _blockJog.GetParamInfo("JOGSPEED", ax);
			double speed;
			if (pi.Changed)
			{
				if (!double.TryParse(pi.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out speed))
				{
					speed = 0;
					Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.StrIncorrectValueForJOGSPEEDReceivedForAxis_0_, ax));
				}
				jai.SetSpeedFromController(speed);
			}
			pi = _blockJog.GetParamInfo("FWD_JOG", ax);
			int fwdInput;
			if (pi.Changed)
			{
				// AllowDecimalPoint lets values such as "12.0" parse. Any nonzero fraction still
				// fails and is treated as -1 (no input).
				if (!int.TryParse(pi.Value, NumberStyles.Integer | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out fwdInput))
				{
					Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.StrIncorrectValueForFWD_JOGReceivedForAxis_0_, ax));
					fwdInput = -1;
				}
				jai.SetInput(fwdInput, true, false);
			}
			pi = _blockJog.GetParamInfo("REV_JOG", ax);
			if (pi.Changed)
			{
				int revInput;
				if (!int.TryParse(pi.Value, NumberStyles.Integer | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out revInput))
				{
					Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.MsgIncorrectValueForREV_JOGReceivedForAxis_0_, ax));
					revInput = -1;
				}
				jai.SetInput(revInput, false, false);
			}

			if (updateIOState)
			{
				CommandQueue cq = Controller.CommandQueue;
				int ios = jai.ForwardInput;
				// Hold each assigned jog input's output on, the idle state. Inputs below 0 mean
				// none is assigned.
				if (ios >= 0 && !OP.Execute(cq, ios, true, context)) { Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.MsgFailedToSetFWD_JOGOutput_0_ForAxis_1_, ios, ax)); }
				ios = jai.ReverseInput;
				if (ios >= 0 && !OP.Execute(cq, ios, true, context)) { Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.MsgFailedToSetREV_JOGOutput_0_ForAxis_1_, ios, ax)); }
			}
		}

		/// <summary>
		/// Jogs the axis.
		/// </summary>
		/// <param name="jai">The jog axis information.</param>
		/// <param name="start">if set to <c>true</c> then start jog operation.</param>
		/// <param name="forward">if set to <c>true</c> then bump the axis forward else bump reverse.</param>
		internal void JogAxis(JogAxisInfo jai, bool start, bool forward)
		{
			if (_blockJog == null) { return; }

			AsyncHelper.AddAction((context) =>
			{
				int ios = forward ? jai.ForwardInput : jai.ReverseInput;

				try
				{
					int ax = jai.Axis.Index;
					// The builder is a field shared by every queued jog action. It is reset here,
					// and each start rebuilds it from scratch.
					_warningMessage.Length = 0;
					CommandQueue cq = Controller.CommandQueue;

					if (start)
					{
						if (jai.Axis.Type != HardwareType.VIRTUAL)
						{
							SystemVariable.Info_t wdog = new SystemVariable.Info_t("WDOG");
							if (!SystemVariable.ExecuteGet(cq, wdog, null, 0, context)) { throw new ApplicationException(); }

							int wdogValue;
							if (!int.TryParse(wdog.value, out wdogValue) || wdogValue == 0)
							{
								_warningMessage.Append('\n');
								_warningMessage.Append(StringTable.MsgDrivesAreNotEnabled);
							}
						}

						// Refresh every parameter for this axis first, so the ACCEL, DECEL and
						// MTYPE checks below use current values, not the last periodic read.
						UpdateAxisInfo(context, true, false, jai);

						ParamInfo piAccel = _blockJog.GetParamInfo("ACCEL", ax);
						double accel = 0;
						if (!double.TryParse(piAccel.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out accel) || accel == 0)
						{
							_warningMessage.Append('\n');
							_warningMessage.Append(StringTable.MsgDemandAccelerationIs0);
						}

						ParamInfo piDecel = _blockJog.GetParamInfo("DECEL", ax);
						double decel = 0;
						if (!double.TryParse(piDecel.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out decel) || decel == 0)
						{
							_warningMessage.Append('\n');
							_warningMessage.Append(StringTable.MsgDemandDecelerationIs0);
						}

						ParamInfo piMType = _blockJog.GetParamInfo("MTYPE", ax);
						int mType;
						// Only MTYPE values 0, 14 and 15 are accepted. Any other value, or one
						// that does not parse, is reported as a move in progress and blocks the
						// jog.
						if (!int.TryParse(piMType.Value, NumberStyles.Integer | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out mType) || (mType != 0 && mType != 14 && mType != 15))
						{
							_warningMessage.Append('\n');
							_warningMessage.Append(StringTable.MsgMoveInProgress);
						}

						// This also catches ios of -1, meaning no input is assigned. Inputs 0 to 7
						// cannot be driven by firing an output, so the jog is refused.
						if (ios < 8)
						{
							_warningMessage.Append('\n');
							_warningMessage.Append(StringTable.MsgCannotSetThisInputByFiringAnOutput);
						}

						// Each failed check above added one line to the message. The jog starts
						// only when none failed; otherwise all the reasons are shown together.
						if (_warningMessage.Length == 0)
						{
							// Order matters: FAST_JOG and JOGSPEED are set before the output goes
							// off, so the jog starts at the displayed speed. Driving the output
							// off (false) starts the jog, and driving it back on in the stop
							// branch ends it.
							if (!AxisManipulate.ExecuteSet(cq, "FAST_JOG", ax, "-1", context)) { throw new ApplicationException(); }
							if (!AxisManipulate.ExecuteSet(cq, "JOGSPEED", ax, jai.Speed.ToString(CultureInfo.InvariantCulture), context)) { throw new ApplicationException(); }
							if (!OP.Execute(cq, ios, false, context)) { throw new ApplicationException(); }

							jai.IsJogging = true;
							_control.SetWarningMessage(string.Format(StringTable.Msg_0_JogSetOnAxis_1_, forward ? StringTable.StrForward : StringTable.StrReverse, ax));
							// Poll faster while jogging so the position display keeps up. The stop
							// branch restores the idle rate.
							PeriodicUpdateRateMS = _joggingPeriodicUpdateMS;
						}
						else { _control.SetWarningMessage(string.Format(StringTable.MsgErrorSetting_0_JogOnAxis_1_2_, forward ? StringTable.StrForward : StringTable.StrReverse, ax, _warningMessage.ToString())); }
					}
					else if (jai.IsJogging)
					{
						// Set the output back on, which ends the jog started above.
						if (!OP.Execute(cq, ios, true, context)) { throw new ApplicationException(); }

						// Clear IsJogging only once the stop is sent, so a later release can send
						// it again if the output command fails.
						jai.IsJogging = false;
						_control.SetWarningMessage(null);
						UpdateAxisInfo(context, false, false, jai);

						PeriodicUpdateRateMS = _idlePeriodicUpdateMS;
					}
				}
				catch (ApplicationException)
				{
					Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
				}
			}
			);
		}

		/// <summary>
		/// Sets the jog speed.
		/// </summary>
		/// <param name="jai">The jog axis information.</param>
		/// <param name="jogSpeed">The jog speed.</param>
		internal void SetJogSpeed(JogAxisInfo jai, double jogSpeed)
		{
			AsyncHelper.AddAction(context =>
			{
				if (!AxisManipulate.ExecuteSet(Controller.CommandQueue, "JOGSPEED", jai.Axis.Index, jogSpeed.ToString(CultureInfo.InvariantCulture), context))
				{
					Logger.LogMessage(LogMessageType.Warning, context.Error.ErrorString);
					// The write failed, so reread the axis. The display then returns to the
					// controller's actual JOGSPEED instead of the rejected value.
					UpdateAxisInfo(context, true, false, jai);
				}
			});
		}

		/// <summary>
		/// Sets the jog input.
		/// </summary>
		/// <param name="jai">The jai.</param>
		/// <param name="forward">if set to <c>true</c> [forward].</param>
		internal void SetJogInput(JogAxisInfo jai, bool forward)
		{
			AsyncHelper.AddAction<bool>((context, forward_) =>
			{
				IController controller = Controller;

				try
				{
					CommandQueue cq = controller.CommandQueue;
					int ios = forward_ ? jai.ForwardInput : jai.ReverseInput;
					int ax = jai.Axis.Index;
					// Set the newly chosen input's output on first, so assigning it does not start
					// a jog. A value of -1 (none) skips that step but is still written below.
					if (ios >= 0 && !OP.Execute(cq, ios, true, context))
					{
						Logger.LogMessage(LogMessageType.Warning, string.Format(forward ? StringTable.MsgFailedToSetFWD_JOGOutput_0_ForAxis_1_ : StringTable.MsgFailedToSetREV_JOGOutput_0_ForAxis_1_, ios, ax));
						throw new ApplicationException();
					}
					if (!AxisManipulate.ExecuteSet(cq, forward ? "FWD_JOG" : "REV_JOG", ax, ios.ToString(), context)) { throw new ApplicationException(); }
				}
				catch (ApplicationException)
				{
					Logger.LogMessage(LogMessageType.Warning, context.Error.ErrorString);
					// Reread the axis so the combo box shows the input the controller actually
					// holds.
					UpdateAxisInfo(context, true, false, jai);
				}
			}, forward);
		}

		// ############ PRIVATE ############

		/// <summary>
		/// Called when we get woken up.
		/// </summary>
		/// <param name="context">The context.</param>
		private void _woken(ICommunicationsContext context)
		{
			IParamBlockHandler pbh = Controller.ParamBlockHandler;
			_blockJog = pbh.AllocateBlock(new ItemsList_t(BlockType_t.Axis, _paramsArray), context);
			_blockJog.BlockReset += OnBlockReset;
		}
	}
}
}
