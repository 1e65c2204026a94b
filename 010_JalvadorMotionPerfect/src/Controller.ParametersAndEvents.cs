/*
 * Reads the connected controller's production number, firmware version and static parameter data,
 * and rebuilds the digital and analogue I/O line lists from that data plus values queried over the
 * command queue. GetModelAndVersionInfo sets StaticData and _firmwareVersion, which InitIOLines
 * then reads; when StaticData or its IO section is null, InitIOLines falls back to the class's
 * default counts. ClearControllerParameters resets this state for a disconnected controller. The
 * event handlers relay communications events: raw traffic goes to diagnostics, compile results go
 * to remote program states, and file-state notifications feed a flag pair that queues a project
 * check on the main window dispatcher once no programs are running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Sid.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.ProjectCheck;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using ConnectionState = Jalvador.SharedLibrary.ConnectionState;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// This class represents a controller that the PC communicates with.
	/// </summary>
	public partial class Controller : NotifyPropertyChangedBase, IController
	{
		private void GetModelAndVersionInfo(ICommunicationsContext context)
		{
			// The CONTROL system variable holds the production number, which encodes both the lock
			// state and the product id.
			SystemVariable.Info_t prodnum = new SystemVariable.Info_t("CONTROL");
			// Without a production number nothing else can be identified, so a failed read aborts
			// the whole connection step with an exception.
			if (!SystemVariable.ExecuteGet(CommandQueue, prodnum, null, 0, context))
			{
				throw new ApplicationException(StringTable.ErrFailedToGetControllerType);
			}

			// int.Parse throws on a non-integer reply. Example: a reply of 1264 gives IsLocked
			// true and ProductId 264, while 264 gives IsLocked false and the same ProductId.
			int prodnumInt = int.Parse(prodnum.value, CultureInfo.InvariantCulture);
			IsLocked = prodnumInt > 1000;	// Controllers with production numbers over 1000 are lock protected. 
			ProductId = prodnumInt % 1000;

			double version;
			SystemVariable.Info_t versionInfo = new SystemVariable.Info_t("VERSION");
			// Either a failed read or a reply that does not parse throws. The allowed styles
			// accept whitespace, a sign and a decimal point, but not exponents or group
			// separators.
			if (!SystemVariable.ExecuteGet(CommandQueue, versionInfo, null, context) ||
				!double.TryParse(versionInfo.value,
					NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
					CultureInfo.InvariantCulture, out version))
			{
				throw new ApplicationException("Failed to get controller firmware version");
			}
			_firmwareVersion = version;
			// Adding 0.00001 before the four-decimal format lifts values stored just under a
			// rounding boundary. For example, 2.01995 held as 2.0199499... would print as 2.0199,
			// but after the addition it prints as 2.0200.
			OfficialVersion = String.Format(CultureInfo.InvariantCulture, "{0:F4}", version + 0.00001);

			try
			{
				controllerStaticData_t loadedStaticData;
				// Parameters are looked up by product id and numeric firmware version, so both
				// must be set before this call.
				SharedLibrary.ParameterRepository.LoadControllerParameters(this.ProductId, this._firmwareVersion, out loadedStaticData);
				this.StaticData = loadedStaticData;
			}
			catch (Exception exc)
			{
				// When loading fails, a blank object carrying only the ID is used instead.
				// StaticData is then non-null but its SystemSoftware and IO are unset, so the
				// version check below is skipped and InitIOLines uses its defaults.
				controllerStaticData_t lStaticData = new controllerStaticData_t();
				lStaticData.ID = this.ProductId;
				this.StaticData = lStaticData;
				Logger.LogMessage(LogMessageType.Warning, exc.Message);
			}

			// IsVersionSupported dereferences SystemSoftware, so the check only runs when the
			// loaded data includes it.
			if (this.StaticData != null && this.StaticData.SystemSoftware != null)
			{
				if (!IsVersionSupported(_firmwareVersion))
				{
					MainWindow mw = this.SolutionItem.MainWindow;
					string versionConflictMessage = string.Format(StringTable.StrSystemSoftware_0_NotCompatible, OfficialVersion, this.StaticData.SystemSoftware.MinimumSupportedVersion.ToString(CultureInfo.InvariantCulture));
					// The dialog text joins the conflict message with a proceed question. If the
					// user answers anything other than Yes, the lambda throws with the conflict
					// message.
					if (_displayVersionWarning) {
						mw.ExecuteInUIContext(() => {
							string completeMessage = versionConflictMessage + "\n" + StringTable.StrDoYouWantToProceed;
							TaskDialogResult res = MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw, StringTable.TitleSystemSoftwareNotCompatible, completeMessage, TaskDialogButton.YesNo, TaskDialogResult.No);
							if (res != TaskDialogResult.Yes)
								throw new Exception(versionConflictMessage);
						});
						// Clearing the flag means later calls skip the dialog while it stays
						// false, but they still log the warning below.
						_displayVersionWarning = false;
					}
					Logger.LogMessage(LogMessageType.Warning, versionConflictMessage);
				}
			}
		}

		/// <summary>
		/// Returns every controller-derived value to its empty state. With StaticData null and
		/// _firmwareVersion 0, a following InitIOLines or GetModelAndVersionInfo starts from
		/// defaults rather than stale data.
		/// </summary>
		private void ClearControllerParameters()
		{
			this.ProductId = 0;
			this.ProductNumber = null;
			SupportsDateAndTime = false;
			SupportsFPGAProgramming = false;
			IsLocked = false;
			this.StaticData = null;
			this.Features.Clear();

			OfficialVersion = string.Empty;
			this._firmwareVersion = 0.0;
			VersionFPGA = string.Empty;
			SerialNumber = string.Empty;
			this.RemoteStates.Clear();
			this._unknownRemoteStates.Clear();
			this._digitalIOLines.Clear();
			this._analogueIOLines.Clear();
			this.ProductName = string.Empty;

			// The token table and remote project data are reset rather than replaced, so existing
			// references to them stay valid.
			this.TokenTable.Reset();
			RemoteProjectData.Reset();

			// Passing null to SetModules and nulling the interfaces drops all module and interface
			// data for the disconnected controller.
			this.SetModules(null);
			this.ControllerCommInterfaces = null;
		}

		private bool IsVersionSupported(double version)
		{
			// The comparison is inclusive: a firmware version equal to MinimumSupportedVersion is
			// supported.
			return version >= StaticData.SystemSoftware.MinimumSupportedVersion;
		}

		private void UpdateTokenTable(ICommunicationsContext context)
		{
			// fetched separates a table read from the cache from one just fetched, so only a
			// freshly fetched table is written back to the cache.
			bool fetched = false;
			string tokenTableRaw = null;
			string cacheFilename = CacheFileHelper.GetCacheFileName(_extTokenTable);

			// When caching is enabled, a non-empty cached file avoids querying the controller at
			// all.
			if (SharedLibrary.Properties.SharedLibSettings.Default.CacheStaticControllerData)
				tokenTableRaw = CacheFileHelper.LoadAllTextFromFile(cacheFilename);

			if (string.IsNullOrEmpty(tokenTableRaw)) 
			{
				IProgressIndicator pi = CancelableOperation.Progress;
				pi.LogMessage(StringTable.MsgFetchingTOKENTABLE);
				using (new SimpleProgressHelper(pi, true, true, 0)) 
				{
					// A failed fetch is only logged. tokenTableRaw then stays null or empty and
					// the table is reset below.
					if (!TOKENTABLE.ExecuteGetRaw(this.CommandQueue, out tokenTableRaw, context))
					{
						Logger.LogMessage(LogMessageType.Error, StringTable.ErrFetchTOKENTABLE);
					}
				}
				// This is set even when the fetch failed, but saving also needs a non-empty table,
				// so an empty result is never cached.
				fetched = true;
			}

			if (string.IsNullOrEmpty(tokenTableRaw)) 
			{
				this.TokenTable.Reset();
			} 
			else 
			{
				this.TokenTable.Set(tokenTableRaw);

				if (fetched && SharedLibrary.Properties.SharedLibSettings.Default.CacheStaticControllerData)
					CacheFileHelper.SaveAllTextToFile(cacheFilename, tokenTableRaw);
			}
		}

		/// <summary>
		/// Update the emulation of AXIS arrays. Must be used after connecting to a controller after axis info has been deserialized
		/// from session data or when the axis data has changed due to remote program write
		/// </summary>
		public void UpdateAxes(ICommunicationsContext context)
		{
			this._axisInfoFetcher.UpdateAxes(true, context);
		}

		private void UpdateAxesErrorFlag()
		{
			// MotionError is a bitmask with bit n set when the axis whose Index is n is in error.
			// For example, a value of 5 (binary 101) marks axes 0 and 2 and clears all the others.
			ulong motionError = SysVars.MotionError;
			foreach (Axis axis in _axes)
			{
				ulong axisError = 1ul << axis.Index;
				axis.IsInError = (motionError & axisError) != 0;
			}
		}

		/// <summary>
		/// Forces an update of the IOLines
		/// </summary>
		public void UpdateIOLines(ICommunicationsContext context)
		{
			// Passing true saves the line descriptions before the lists are rebuilt and restores
			// them afterwards, so user text survives a refresh.
			this.InitIOLines(true, context);
		}

		private void InitIOLines(bool saveDescriptions, ICommunicationsContext context)
		{
			// Descriptions must be serialized before PopulateIOLines clears the line collections,
			// and are deserialized only after both lists are rebuilt.
			if (saveDescriptions)
				this.SerializeRemoteProjectData();

			ioConfig_t.Digital_t digitalConfig = this.StaticData == null || this.StaticData.IO == null ? null : this.StaticData.IO.Digital;
			const int builtInLineCount = _defaultInternalInCount;
			// FirstExternalChannel marks where external digital channels begin, and TotalChannels
			// is the full channel count including virtual lines. Without a digital config, class
			// defaults are used for both.
			int externalIOCount = digitalConfig == null ? _defaultInternalIOCount : digitalConfig.FirstExternalChannel;
			int virtualIOCount = digitalConfig == null ? _defaultTotalLineCount : digitalConfig.TotalChannels;
			int realLineCount = builtInLineCount;
			int realIOCount = externalIOCount;
			SystemVariable.Info_t realLineCountInfo = new SystemVariable.Info_t("NIN");
			// Int32.TryParse sets its out value to 0 on failure, so the fallback assignment below
			// is needed to restore the built-in count.
			if (!SystemVariable.ExecuteGet(this.CommandQueue, realLineCountInfo, null, 0, context) ||
				!Int32.TryParse(realLineCountInfo.value, out realLineCount))
			{
				Logger.LogMessage(LogMessageType.Error, StringTable.StrUnableToGetNumberOfRealIOLines);
				realLineCount = builtInLineCount;
			}
			RealIN = realLineCount;
			SystemVariable.Info_t realIOCountInfo = new SystemVariable.Info_t("NIO");
			// The output count uses the same pattern: TryParse leaves 0 on failure, so the
			// external count is restored.
			if (!SystemVariable.ExecuteGet(this.CommandQueue, realIOCountInfo, null, 0, context) ||
				!Int32.TryParse(realIOCountInfo.value, out realIOCount))
			{
				Logger.LogMessage(LogMessageType.Error, StringTable.StrUnableToGetNumberOfRealIOLines);
				realIOCount = externalIOCount;
			}
			RealIO = realIOCount;
			
			IOSPACE.IOSPACE_MAP iomap = null;
			IOSPACE.IOSPACE_MAP aiomap = null;

			// Get I/O info
			if (FeaturesHelper.IsFeatureSupported("IOMAP_Supported", _firmwareVersion))
			{
				if (!FeaturesHelper.IsFeatureSupported("IOMAP_HasParam", _firmwareVersion) || 
					!IOSPACE.Execute(this.CommandQueue, 2, out iomap, out aiomap, context))
				{
					if (!IOSPACE.Execute(this.CommandQueue, out iomap, out aiomap, context))
					{
						Logger.LogMessage(LogMessageType.Warning, StringTable.StrFailedToFetchIOMAP);
					}
				}
			}

			// The fallback layout is contiguous. For example, with built-in 8, external start 16,
			// NIN 24, NIO 16 and total 256: inputs are built-in 0-7, built-in 8-15, unknown 16-23
			// and virtual 24-255; outputs are reserved 0-7, built-in 8-15 and virtual 16-255.
			if (iomap == null)
			{
				// Create a IOSPACE Map the old way (where banks are contiguous)
				iomap = new IOSPACE.IOSPACE_MAP();
				List<IOSPACE.Bank> inBanks = new List<IOSPACE.Bank>();
				List<IOSPACE.Bank> outBanks = new List<IOSPACE.Bank>();
				inBanks.Add(new IOSPACE.BuiltInBank(IOSPACE.Direction.Input, true, 0, builtInLineCount));
				// The output side of the first builtInLineCount channels is a reserved bank, so
				// those indices have distinct input and output banks.
				outBanks.Add(new IOSPACE.ReservedBank(IOSPACE.Direction.Output, true, 0, builtInLineCount));
				inBanks.Add(new IOSPACE.BuiltInBank(IOSPACE.Direction.Input, true, builtInLineCount, externalIOCount - builtInLineCount));
				outBanks.Add(new IOSPACE.BuiltInBank(IOSPACE.Direction.Output, true, builtInLineCount, externalIOCount - builtInLineCount));
				// Unknown banks cover real lines reported beyond the configured external start;
				// none are added when the controller reports no more than that.
				if (realLineCount > externalIOCount)
				{
					inBanks.Add(new IOSPACE.UnknownBank(IOSPACE.Direction.Input, true, externalIOCount, realLineCount - externalIOCount));
				}
				if (realIOCount > externalIOCount)
				{
					outBanks.Add(new IOSPACE.UnknownBank(IOSPACE.Direction.Output, true, externalIOCount, realIOCount - externalIOCount));
				}
				inBanks.Add(new IOSPACE.VirtualBank(IOSPACE.Direction.Input, true, realLineCount, virtualIOCount - realLineCount));
				outBanks.Add(new IOSPACE.VirtualBank(IOSPACE.Direction.Output, true, realIOCount, virtualIOCount - realIOCount));
				iomap.Populate(inBanks, outBanks, true);
			}

			// Create the aiomap
			ioConfig_t.Analogue_t analogueConfig = this.StaticData == null || this.StaticData.IO == null ? null : this.StaticData.IO.Analogue;
			// Without an analogue config, the default built-in input count is used both as the
			// fallback for N_ANA_IN and as the size of the built-in bank.
			int builtInAiChans = analogueConfig == null ? _defaultInternalAInCount : analogueConfig.BuiltInInputs;
			const int defaultAInOffset = _defaultInternalAInOffset;

			int realAInCount = builtInAiChans;
			SystemVariable.Info_t realInCountInfo = new SystemVariable.Info_t("N_ANA_IN");
			if (!SystemVariable.ExecuteGet(this.CommandQueue, realInCountInfo, null, 0, context) ||
				!Int32.TryParse(realInCountInfo.value, out realAInCount))
			{
				Logger.LogMessage(LogMessageType.Error, StringTable.ErrGetAnalogueInputNum);
				realAInCount = builtInAiChans;
			}
			RealAIN = realAInCount;
			// External analogue inputs are the real count beyond the built-in ones, clamped at
			// zero. For example, 10 real and 8 built-in give 2 external, while 4 real and 8
			// built-in give 0.
			int externalAiChans = Math.Max(realAInCount - builtInAiChans, 0);

			// Unlike the inputs, analogue outputs have no static-data fallback: a failed query or
			// parse gives zero outputs.
			int realAOutCount = 0;
			SystemVariable.Info_t realOutCountInfo = new SystemVariable.Info_t("N_ANA_OUT");
			if (!SystemVariable.ExecuteGet(this.CommandQueue, realOutCountInfo, null, 0, context) ||
				!Int32.TryParse(realOutCountInfo.value, out realAOutCount))
			{
				Logger.LogMessage(LogMessageType.Error, StringTable.ErrGetAnalogueOutputNum);
				realAOutCount = 0;
			}
			RealAOUT = realAOutCount;

			// In the fallback analogue map, external inputs occupy indices from 0 and built-in
			// inputs start at defaultAInOffset. An output bank is created only when outputs exist;
			// otherwise null is passed to Populate for the outputs.
			if (aiomap == null)
			{
				// A missing analogue config is treated as 12-bit unipolar for both built-in and
				// external inputs.
				IOSPACE.AnalogueInfo builtInPolarityResolution = GetPolarityAndNumBits(analogueConfig == null ? analogueInput_t.Unipolar12Bit : analogueConfig.BuiltInInputType);
				IOSPACE.AnalogueInfo externalPolarityResolution = GetPolarityAndNumBits(analogueConfig == null ? analogueInput_t.Unipolar12Bit : analogueConfig.ExternalInputType);

				// Create a IOSPACE_MAP the old way (where banks are contiguous)
				aiomap = new IOSPACE.IOSPACE_MAP();
				List<IOSPACE.Bank> inBanks = new List<IOSPACE.Bank>();
				List<IOSPACE.Bank> outBanks = null;

				if (externalAiChans > 0)
					inBanks.Add(new IOSPACE.UnknownBank(IOSPACE.Direction.Input, false, 0, externalAiChans) { analogueInfo = externalPolarityResolution });
				inBanks.Add(new IOSPACE.BuiltInBank(IOSPACE.Direction.Input, false, defaultAInOffset, builtInAiChans) { analogueInfo = builtInPolarityResolution });
				if (realAOutCount > 0)
				{
					outBanks = new List<IOSPACE.Bank>();
					outBanks.Add(new IOSPACE.UnknownBank(IOSPACE.Direction.Output, false, 0, realAOutCount) { analogueInfo = externalPolarityResolution });
				}
				aiomap.Populate(inBanks, outBanks, false);
			}

			// Both collections are rebuilt from scratch; a null map leaves its collection empty.
			PopulateIOLines(iomap, this._digitalIOLines);
			PopulateIOLines(aiomap, this._analogueIOLines);

			if (saveDescriptions)
				this.DeserializeRemoteProjectData();

			// The change event is raised after descriptions are restored, so listeners see the
			// final lines.
			this.RaiseIOLinesChanged();
		}

		private static IOSPACE.AnalogueInfo GetPolarityAndNumBits(analogueInput_t analogueInputType)
		{
			// Each case yields a bit count of 10 or 12 plus a bipolar flag, and passes 0 as the
			// third argument. Stepper types map like the 12-bit types of the same polarity.
			switch (analogueInputType)
			{
				case analogueInput_t.Unipolar10Bit:
					return new IOSPACE.AnalogueInfo(10, false, 0);
				case analogueInput_t.Unipolar12Bit:
					return new IOSPACE.AnalogueInfo(12, false, 0);
				case analogueInput_t.PositiveOnlyStepper12Bit:
					// The stepper types use 12 as their bit count.
					return new IOSPACE.AnalogueInfo(12, false, 0);
				case analogueInput_t.Bipolar10Bit:
					return new IOSPACE.AnalogueInfo(10, true, 0);
				case analogueInput_t.Bipolar12Bit:
					return new IOSPACE.AnalogueInfo(12, true, 0);
				case analogueInput_t.PositiveAndNegativeStepper12Bit:
					return new IOSPACE.AnalogueInfo(12, true, 0);
				default:		// Assume 12 bit postive only
					return new IOSPACE.AnalogueInfo(12, false, 0);
			}
		}

		private static void PopulateIOLines(IOSPACE.IOSPACE_MAP iomap, ObservableCollectionEx<IOLine> lines)
		{
			// Clearing first means a null map produces an empty list rather than keeping stale
			// lines.
			lines.Clear();
			if (iomap != null)
			{
				foreach (IOSPACE.Segment seg in iomap.Segments)
				{
					// Each index in a segment yields an input line and an output line. When a
					// single bank object serves both directions, only one line is added for that
					// index.
					for (int idx = seg.start, end = seg.start + seg.length; idx < end; idx++)
					{
						IOSPACE.Bank inputBank = seg.inputBank;
						if (inputBank != null)
							lines.Add(new IOLine(idx, inputBank));
						IOSPACE.Bank outputBank = seg.outputBank;
						if (outputBank != null && outputBank != inputBank)
							lines.Add(new IOLine(idx, outputBank));
					}
				}
				// Segments may arrive out of order, so the final list is sorted by channel index.
				ObservableCollectionExtensions.Sort(lines, new Comparison<IOLine>((l1, l2) => l1.Index.CompareTo(l2.Index)));
			}
		}

		/// <summary>
		/// Converts controller double-based input into double class
		/// </summary>
		/// <param name="strValue">a double or one of the controller's special value markers</param>
		/// <returns>double</returns>
		public static double StringToDouble(string strValue)
		{
			// The controller's special markers are mapped before numeric parsing: the dash and NaN
			// markers give NaN, the INF marker gives positive infinity, and the SUB marker gives
			// 0.
			switch (strValue)
			{
				case _29_dashes:
				case _PRMBLK_NAN:
					return double.NaN;
				case _PRMBLK_INF:
					return double.PositiveInfinity;
				case _PRMBLK_SUB:
					return 0;
			}
			double res;
			// Anything else that fails to parse becomes NaN instead of throwing. The invariant
			// culture means "1.5" parses, while "1,5" fails and yields NaN.
			return double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out res) ? res : double.NaN;
		}

		/// <summary>
		/// Converts controller integer input into int class
		/// </summary>
		/// <param name="strValue">a float formatted number or an integer</param>
		/// <returns>int</returns>
		public static int StringToInt(string strValue)
		{
			/* check for valid numeric */
			return int.Parse(strValue,
				NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | 
				NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
				NumberFormatInfo.InvariantInfo);
		}
		/// <summary>
		/// Converts controller integer input into uint class
		/// </summary>
		/// <param name="strValue">a float formatted number or an positive integer</param>
		/// <returns>uint</returns>
		public static uint StringToUint(string strValue)
		{
			// AllowDecimalPoint lets "5.0" parse as 5, but nonzero fractional digits such as "5.5"
			// throw OverflowException. No sign is allowed, so "-1" throws FormatException.
			return uint.Parse(strValue,
				NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
				NumberFormatInfo.InvariantInfo);
		}
		
		/// <summary>
		/// Events: catches communication class events that::
		///			Allow track/jump in communications 
		///			Manage content refreshing between connect/disconnect
		/// handles simple events that allow signalling between classes
		/// </summary>
		public CommEvents Events 
		{
			// The event hub belongs to the connection object, so subscribers attach to the
			// connection's events rather than to this controller.
			get { return this._conn.Events; }
		}

		/// <summary>
		/// The message text is built inside a lambda, so formatting and control-character
		/// conversion happen only when the logger evaluates it. Traffic from PC to controller is
		/// tagged Tx, and everything else Rx.
		/// </summary>
		private void OnControllerRawData(object sender, JalvadorEventArgs e)
		{
			// To improve performance, only log ASCII enriched text messages
			DiagnosticEventsLogger.Instance.AsyncAddEvent(NativeDiagnosticsEvents.IDDiagCommsTransmitReceive,
				() => String.Format("{0}: {1}", e.eventDirection == ChannelDirection_t.PcToController ? "Tx" : "Rx",
					ASCIIControlCharsConverter.Convert(e.eventString)));
		}

		private void OnControllerReconnectStart(object sender, JalvadorEventArgs e)
		{
			// The settings are copied to a local so the null check and the call use the same
			// instance.
			var cs = this.ConnectionSettings;
			if (cs != null)
				cs.PrepareCommsPort();
		}

		private void OnMPEStateChanged(object sender, MPEStateEventArgs e)
		{
			// This only acts when the MPE state turns off while channel mode is on. The connection
			// leaves channel mode immediately, with a TimeoutCommunicationsContext of 100.
			if (!e.State && this.IsInChannelMode)
			{
				this._conn.EnableChannelMode(false, false, true, new TimeoutCommunicationsContext(100));
				MainWindow mw = this.SolutionItem.MainWindow;
				// The UI flag and the warning run later on the main window dispatcher. A failure
				// in the IsInChannelMode setter is logged, and the warning is still shown.
				mw.Dispatcher.BeginInvoke((Action)(() =>
				{
					try
					{
						this.IsInChannelMode = false;
					}
					catch (Exception exc)
					{
						Logger.LogMessage(LogMessageType.Error, exc.Message);
					}
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw, StringTable.TitleEnteringDirectMode, StringTable.MsgUnexpectedExecutionOfMPE0CommandDetected);
				}));
			}
		}

		private void OnCOMPILEStateChanged(object sender, COMPILEStateEventArgs e)
		{
			// Only program remote states carry a compiled size; other remote state types or
			// unknown names skip the update but still forward the event.
			var file = FindRemoteStateByName(e.ProgramName) as ProgramRemoteState;
			if (file != null) 
			{
				file.CompiledSize = e.CompiledSize;
			}
			// Copying the delegate to a local first avoids a race where the last subscriber
			// detaches between the null check and the call.
			EventHandler<COMPILEStateEventArgs> eh = this.CompileStateChanged;
			if (eh != null)
				eh(this, e);
		}

		public event EventHandler<COMPILEStateEventArgs> CompileStateChanged;

		private void OnControllerFileStateChanged(object sender, ControllerFileStateEventArgs e)
		{
			// File notifications are ignored until the controller is synchronized.
			if (!this._isSyncronized)
				return;

			ControllerFileStateEventArgs.State fileState = e.FileState;
			ProgramStorage_t fileStorage = e.FileStorage;
			string fileName = e.FileName;
			if (fileStorage == ProgramStorage_t.internalStorage) 
			{
				// Internal-storage names are matched against _mcFilesPath; names that do not match
				// are ignored, and the "name" group becomes the lookup key.
				Match m = _mcFilesPath.Match(fileName);
				if (!m.Success) 
					return;
				fileName = m.Groups["name"].Value;
			}

			RemoteStateBase remoteState = null;
			switch (fileState) 
			{
				case ControllerFileStateEventArgs.State.Opened:
					remoteState = this.FindRemoteStateByName(fileName);
					// An unknown file, or one whose storage differs, counts as a controller file
					// change. A known file is locked against editing until its Closed notification
					// arrives.
					if (remoteState == null || remoteState.Storage != fileStorage)
					{
						SetControllerFilesChangedFlag();
					}
					else
					{
						remoteState.IsEditable = false;
					}
					break;
				case ControllerFileStateEventArgs.State.Changed:
					SetControllerFilesChangedFlag();
					break;
				case ControllerFileStateEventArgs.State.Closed:
					remoteState = this.FindRemoteStateByName(fileName);
					if (remoteState != null)
						remoteState.IsEditable = true;
					break;
			}
			// A processing attempt follows every handled notification, including Closed, so a
			// change deferred while programs ran can be acted on.
			AsyncProcessControllerFilesChanges();
		}

		private void SetControllerFilesChangedFlag() 
		{
			// A change is recorded only while programs run, or when
			// AsyncProcessControllerFilesChanges deferred one earlier because programs were
			// running. In the second case the deferral flag is consumed. With no programs running
			// and no deferral pending, this call records nothing.
			if (!_controllerFilesChanged && (HasProgramsRunning || _controllerFileChangeAfterAllProgramsStopedNotRecorded)) 
			{
				if (!HasProgramsRunning)
					_controllerFileChangeAfterAllProgramsStopedNotRecorded = false;
				_controllerFilesChanged = true;
			}
		}

		private void AsyncProcessControllerFilesChanges()
		{
			// While programs run, processing is deferred by setting the pending flag, which
			// SetControllerFilesChangedFlag later turns into a recorded change.
			if (HasProgramsRunning) 
			{
				_controllerFileChangeAfterAllProgramsStopedNotRecorded = true;
				return;
			}

			if (this._controllerFilesChanged) 
			{
				// The flag is cleared before queuing, so repeated notifications do not queue
				// duplicate checks for the same change.
				this._controllerFilesChanged = false;
				if (IsSynchronized) 
				{
					MainWindow mw = this.SolutionItem.MainWindow;
					mw.Dispatcher.BeginInvoke((Action)(() =>
						{
							// This guard stops a second queued check from starting while one is
							// still in progress.
							if (_currentlyCheckingForControllerFileChanges)
								return;

							_currentlyCheckingForControllerFileChanges = true;
							// The default is true, so an exception during the check still marks
							// the session dirty in the finally block.
							bool needsSessionSave = true;
							try 
							{
								ProjectCheckItem pci = new ProjectCheckItem();
								pci.Build(this, mw.Project);
								// A dialog appears only when at least one program check has an
								// action other than Ignore. When every check is Ignore, the
								// session is left clean.
								if (pci.ProgChecks.Any(pc => pc.Action != ProjectItemSyncAction.Ignore)) 
								{
									TaskDialog td = new TaskDialog();
									TaskDialogWindow tdw = td.TaskDialogWindow;
									tdw.ShowInTaskbar = false;
									MPMessageBox.SetOutlook(td, MPMessageBox.Outlook.Question);
									td.Header = StringTable.StrFilesOnControllerChanged;
									td.TaskDialogButton = TaskDialogButton.None;
									var pcia = new ControllerFilesChangedAction(tdw);
									td.Content = pcia;
									td.Show();

									if (pcia.SynchronizeImmediately) 
									{
										Project project = mw.Project;
										if (project != null && project.IsProject)
											needsSessionSave = !(mw.ProjectSynchronize(project, ProjectCreateMethod.SyncExisting) == OperationResult.OK);
									}
								} 
								else 
								{
									needsSessionSave = false;
								}
							} 
							catch (Exception exception) 
							{
								Logger.LogMessage(LogMessageType.Error, exception.Message);
							} 
							finally 
							{
								// The finally block runs on both success and failure, so the dirty
								// mark is applied and the guard is released even after an
								// exception.
								if (needsSessionSave)
									mw.SetConnectionState(ConnectionState.DirtySession);
								_currentlyCheckingForControllerFileChanges = false;
							}

						}));
				}
			}
		}

		private void OnSysVarsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Only MotionError changes refresh the per-axis error flags; other SysVars
				// properties are ignored here.
				case "MotionError":
					UpdateAxesErrorFlag();
					break;
			}
		}

		public void SetWDOG(bool enabled, ICommunicationsContext context)
		{
			SystemVariable.Info_t watchdog = new SystemVariable.Info_t("WDOG");
			// The watchdog is written as "1" or "0". A failed write throws with the variable name.
			watchdog.value = enabled ? "1" : "0";
			if (!SystemVariable.ExecuteSet(this.CommandQueue, watchdog, context))
				throw new ApplicationException(String.Format(StringTable.ErrSetValueX, watchdog.name));
			// SysVars is refreshed right after the write, so cached values reflect the new
			// watchdog state.
			this.SysVars.ImmediateUpdate(context);
		}
	}
}
