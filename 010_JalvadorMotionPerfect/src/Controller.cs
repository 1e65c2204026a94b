/*
 * Part of the Controller class that handles memory card files, expansion modules, soft features
 * and the controller's identity and connection properties. Every memory card method first calls
 * SDCardSupportCheck. It then sends one or more FILE commands through CommandQueue on a worker
 * thread via CancelableOperation, with a fresh SimpleCommunicationsContext. A failed command
 * becomes an ApplicationException carrying the context's error string. DetectModules scans the
 * comms slots and hands the result to SetModules, which disposes the previous modules.
 * UpdateFeatures builds the feature list from StaticData once and then reads each feature's code.
 * StaticData must be set before any of these run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using XSD = Jalvador.SharedLibrary.XSD;
using StringTable = Jalvador.MotionPerfect.LocalResources.StringTable;

namespace Jalvador.MotionPerfect
{
	public partial class Controller : NotifyPropertyChangedBase, IController
	{
		private const int _defaultFirstAssignableAxis = 0;
		private const int _defaultMaxAxes = 8;
		private const int _stateTransitionCmdsTimeoutMS = 500;
		private const int _defaultInternalInCount = 8;
		private const int _defaultInternalIOCount = 16;
		private const int _defaultTotalLineCount = 1024;
		private const int _defaultInternalAInCount = 2;
		/// <summary>
		/// UpdateFeatures also uses this value as the minimum number of feature entries it creates.
		/// </summary>
		private const int _defaultInternalAInOffset = 32;
		private const string _29_dashes = "#############################";
		private const string _PRMBLK_INF = "#INVALID_INF";
		private const string _PRMBLK_NAN = "#INVALID_NAN";
		private const string _PRMBLK_SUB = "#INVALID_SUB";

		#region Public Modules

		// modules handling:
		public const string _mcFilesFolder = "MC_FILES";
		/// <summary>
		/// Reads StaticData.Memory, so StaticData must already be loaded. The memory card methods
		/// call this first, so an unsupported controller fails before any command is queued.
		/// </summary>
		public void SDCardSupportCheck()
		{
			if (!this.StaticData.Memory.SupportsSDMemoryCard)
			{
				throw new ApplicationException(StringTable.StrSDCardNotSupported);
			}
		}

		/// <summary>
		/// Sends the detect command on a worker thread and returns its out flag as the result. A
		/// failed command throws instead of returning false.
		/// </summary>
		public bool mcDetect()
		{
			SDCardSupportCheck();
			return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, bool>(
				delegate(SimpleCommunicationsContext oc)
				{
					bool bSDPresent;
					if (FILE.ExecuteDETECT(CommandQueue, out bSDPresent, oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
					return bSDPresent;
				},
				new SimpleCommunicationsContext(),
				_defaultUIDelay);
		}
		/// <summary>
		/// Returns the directory listing text exactly as the command delivers it. No parsing
		/// happens here.
		/// </summary>
		public string mcDir()
		{
			SDCardSupportCheck();
			return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, string>(
				delegate(SimpleCommunicationsContext oc)
				{
					string sDirectory;
					if (FILE.ExecuteDIR(CommandQueue, out sDirectory, oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
					return sDirectory;
				},
				new SimpleCommunicationsContext(),
				_defaultUIDelay);
		}
		/// <summary>
		/// Passed as the final argument of every memory card operation here. C# allows this
		/// constant to be used above its declaration.
		/// </summary>
		const int _defaultUIDelay = 500;
		/// <summary>
		/// Changes directory in pieces of at most 48 characters, each sent as its own CD command
		/// and relative to the previous one. For a 60-character path with its last separator before
		/// index 48 at index 30, the first CD gets characters 0–29. The 29 characters after the
		/// separator go in a second CD. A null or empty directory sends nothing.
		/// </summary>
		public void mcChDir(string directory)
		{
			SDCardSupportCheck();
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(delegate(SimpleCommunicationsContext oc)
			{
				string dirToChDirInto = directory;
				while (!string.IsNullOrEmpty(dirToChDirInto))
				{
					string displayDir;
					// divide the string into 48 long strings to make the controller happy
					if (dirToChDirInto.Length > 48)
					{
						// try to cut it cleanly
						int chopOff = 48;
						while (chopOff > 0 && dirToChDirInto[chopOff] != '\\' &&
						       dirToChDirInto[chopOff] != '/')
						    chopOff--;

						// Reaching index 0 means no separator in positions 1–48. A segment longer
						// than 48 characters cannot be sent, so the whole change fails, and any
						// earlier pieces have already been applied.
						if (chopOff == 0)
						{
							throw new ApplicationException
							  (StringTable.StrDirectoryNameTooLongWrongPath);
						}
						else
						{
							displayDir = dirToChDirInto.Substring(0, chopOff);
							// Skips the separator itself, so the next piece starts with the next
							// directory name.
							dirToChDirInto = dirToChDirInto.Substring(chopOff + 1);
						}
					}
					else
					{
						displayDir = dirToChDirInto;
						dirToChDirInto = null;
					}

					if (!FILE.ExecuteCD(CommandQueue, displayDir, oc))
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
				}
			},
				new SimpleCommunicationsContext(),
				_defaultUIDelay);
		}
		/// <summary>
		/// The captured local is filled inside the delegate and returned once ExecuteInThread
		/// returns. It stays empty if the delegate never assigns it.
		/// </summary>
		public string mcPwDir()
		{
			SDCardSupportCheck();
			string sPW = string.Empty;
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				delegate(SimpleCommunicationsContext oc)
				{
					if (FILE.ExecutePWD(CommandQueue, out sPW, oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
				},
			new SimpleCommunicationsContext(),
			_defaultUIDelay);
			return sPW;
		}
		/// <summary>
		/// The name goes to the MD command unchanged, without the 48-character splitting that
		/// mcChDir does.
		/// </summary>
		public void mcMkDir(string directory)
		{
			SDCardSupportCheck();
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				delegate(SimpleCommunicationsContext oc)
				{
					if (FILE.ExecuteMD(CommandQueue, directory, oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
				},
			new SimpleCommunicationsContext(),
			_defaultUIDelay);
		}
		public void mcRmDir(string directory)
		{
			SDCardSupportCheck();
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				delegate(SimpleCommunicationsContext oc)
				{
					if (FILE.ExecuteRD(CommandQueue, directory, oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
				},
			new SimpleCommunicationsContext(),
			_defaultUIDelay);
		}
		/// <summary>
		/// Deletes in the card's current directory. Callers such as RemoveTmpFile change directory
		/// first.
		/// </summary>
		public void mcRmFile(string file)
		{
			SDCardSupportCheck();
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				delegate(SimpleCommunicationsContext oc)
				{
				if (FILE.ExecuteDEL(CommandQueue, file, oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
				},
			new SimpleCommunicationsContext(),
			_defaultUIDelay);
		}
		/// <summary>
		/// Sends the save-project command with the directory string as given.
		/// </summary>
		public void mcSaveProject(string directory)
		{
			SDCardSupportCheck();
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				delegate(SimpleCommunicationsContext oc)
				{
					if (FILE.ExecuteSAVE_PROJECT(CommandQueue, directory, oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
				},
			new SimpleCommunicationsContext(),
			_defaultUIDelay);
		}
		public void mcSaveFile(string file)
		{
			SDCardSupportCheck();
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				delegate(SimpleCommunicationsContext oc)
				{
					if (FILE.ExecuteSAVE_PROGRAM(CommandQueue, file, oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
				},
			new SimpleCommunicationsContext(),
			_defaultUIDelay);
		}
		/// <summary>
		/// Loads a program file from the card into the controller with the load-program command.
		/// </summary>
		public void mcLoadFile(string file)
		{
			SDCardSupportCheck();
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				delegate(SimpleCommunicationsContext oc)
				{
					if (FILE.ExecuteLOAD_PROGRAM(CommandQueue, file, oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
				},
			new SimpleCommunicationsContext(),
			_defaultUIDelay);
		}
		public void mcLoadProject(string projectFile)
		{
			SDCardSupportCheck();
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				delegate(SimpleCommunicationsContext oc)
				{
					if (FILE.ExecuteLOAD_PROJECT(CommandQueue, projectFile,  oc) == false)
					{
						throw new ApplicationException(oc.Error.ErrorString);
					}
				},
			new SimpleCommunicationsContext(),
			_defaultUIDelay);
		}

		private const string _extTokenTable = "tokentable";
		private const string _extMCFILE = "mcfile";

		/// <summary>
		/// Replaced as a whole by SetModules after each successful scan. It is never edited in
		/// place here.
		/// </summary>
		private List<ControllerModule> _modules = new List<ControllerModule>();
		public IEnumerable<ControllerModule> Modules
		{
			get
			{
				return _modules;
			}
		}
		/// <summary>
		/// True only when static data is loaded, has comms bus data and reports external slots.
		/// HasModules further requires at least one detected module.
		/// </summary>
		public bool SupportsModules
		{
			get
			{
				return StaticData != null &&
				StaticData.CommsBus != null && StaticData.CommsBus.HasExternalSlots;
			}
		}
		public bool HasModules
		{
			get { return SupportsModules && _modules != null && _modules.Count > 0; }
		}
		/// <summary>
		/// Queries slot -1 and then slots 0 to CommsSlots-1, which is CommsSlots+1 queries. With 3
		/// slots the progress scale is 25, giving 0, 25, 50 and 75 percent. Any failed command
		/// throws before SetModules runs, so the previous module list stays in place.
		/// </summary>
		public void DetectModules(ICommunicationsContext context)
		{
			commsbusConfig_t commsbusInfo = StaticData != null ? StaticData.CommsBus : null;
			if (commsbusInfo == null)
			{
				throw new ApplicationException(StringTable.StrControllersConfigurationDataNotLoaded);
			}
			bool hasCommsBusSupport = commsbusInfo.HasCommsBusParameter;
			List<ControllerModule> newModules = new List<ControllerModule>();

			IProgressIndicator prg = CancelableOperation.Progress;
			prg.LogMessage(StringTable.StrScanningModules);
			using (var helper = new SimpleProgressHelper(prg, true))
			{
				int nCommsSlots = commsbusInfo.CommsSlots;
				// Adding one accounts for the extra query of slot -1.
				double progressScale = 100.0 / (nCommsSlots + 1);

				int nFirstSlotType = -1;
				for (int nSlotID = -1; nSlotID < nCommsSlots; nSlotID++)
				{
					int nType = 0;

					// Uses nSlotID+1 so that slot -1 reports 0 percent.
					prg.Percentage = (nSlotID + 1) * progressScale;
					if (COMMSTYPE.Execute(
						CommandQueue,
						nSlotID,
						out nType,
						context) == false)
					{
						throw new ApplicationException(string.Format
							(StringTable.StrCOMMSTYPEError, context.Error.ErrorString));
					}

					// interpret type:
					if (nType == 0)
					{
						// No parameter or no module attached to the slot
						continue;
					}

					// Check for a type that has already appeared.
					// This happens when we're dealing with "theslots" HC1, 9513 or CDHD
					if (nSlotID == -1)
					{
						// A slot that reports the same type as slot -1 is treated as a repeat and
						// skipped. If slot -1 reports type 0, nFirstSlotType stays -1 and nothing
						// is filtered.
						nFirstSlotType = nType;
					}
					else if (nFirstSlotType == nType)
					{
						continue;
					}

					// Remains -1 when the comms bus parameter is not supported, since the position
					// query is then never sent.
					int nPosition = -1;
					if (hasCommsBusSupport)
					{
						if (COMMSPOSITION.Execute(
							CommandQueue,
							nSlotID,
							out nPosition,
							context) == false)
						{
							throw new ApplicationException(string.Format
								(StringTable.StrCOMMSPOSITIONError, context.Error.ErrorString));
						}
					}

					string sVersionFPGA = GetVersionFPGAString(
						nSlotID,
						context);

					ControllerModule m = new ControllerModule(
						this,
						nType,
						sVersionFPGA,
						nSlotID,
						nPosition);
					newModules.Add(m);
				}
			}

			SetModules(newModules);
		}

		/// <summary>
		/// Disposes and clears the old modules before adopting the new list, then notifies both
		/// Modules and HasModules. The reference check stops a call with the current list from
		/// disposing the modules it is about to keep.
		/// </summary>
		private void SetModules(List<ControllerModule> newModules)
		{
			if (_modules != newModules)
			{
				if (_modules != null)
				{
					foreach (var item in _modules)
					{
						item.Dispose();
					}
					_modules.Clear();
				}
				_modules = newModules;
				NotifyPropertyChanged("Modules");
				NotifyPropertyChanged("HasModules");
			}
		}
		#endregion
		#region Features/security codes

		public List<Feature> Features
		{
			get
			{
				return _features;
			}
		}
		/// <summary>
		/// Raises SecurityCode only when the value actually differs.
		/// </summary>
		public string SecurityCode
		{
			get
			{
				return _securityCode;
			}
			private set
			{
				if (value != _securityCode)
				{
					_securityCode = value;
					NotifyPropertyChanged("SecurityCode");
				}
			}
		}
		/// <summary>
		/// Does nothing without soft feature data. Otherwise it builds _features once, only while
		/// the list is empty, and on every call reads each entry's code from the controller.
		/// </summary>
		public void UpdateFeatures()
		{
			if (StaticData == null || StaticData.Features == null)
			{
				return;
			}
			softFeaturesConfig_t featureData = StaticData.Features;
			if (featureData.HasSoftFeatures == false || featureData.SoftFeatures == null)
			{
				return;
			}
			softFeature_t[] softFetures = featureData.SoftFeatures;

			// With 5 definitions this gives 32 entries, numbered 0 to 31. Definitions numbered at
			// or above this count get no entry.
			int maxFeatures = Math.Max(_defaultInternalAInOffset, softFetures.Length);
			if (_features.Count == 0)
			{
				for (int n = 0; n < maxFeatures; n++)
				{
					softFeature_t feature = softFetures.FirstOrDefault(s => s.Number == n);

					// A number with no definition, or a definition with an empty description, gets
					// a name formatted from its number.
					string name = (feature != null && !string.IsNullOrEmpty(feature.Description)) ?
											feature.Description : string.Format(StringTable.MsgFeature_0_, n);

					_features.Add(
						new Feature()
						{
							IsUnknown = feature == null,
							Number = n,
							Name = name,
							ProductCode = feature != null ?
															feature.ProductCode : null,
							IsVisible = feature != null ? feature.IsVisible : true
						});
				}

				int[] noCodeNeeded = featureData.NoCodeFeatures;
				if (noCodeNeeded != null && noCodeNeeded.Length > 0)
				{
					for (int n = 0; n < noCodeNeeded.Length; n++)
					{
						// Features that need no code are listed by number. A number that matches
						// nothing is ignored.
						Feature f = _features.FirstOrDefault(x => x.Number == noCodeNeeded[n]);
						if (f != null)
						{
							f.NoCodeNeeded = true;
						}
					}
				}
			}
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
				delegate(SimpleCommunicationsContext oc)
				{
					// The loop index is used as the feature number. This relies on the entries
					// built above being numbered 0 to Count-1.
					for (int featureNumber = 0; featureNumber < _features.Count; featureNumber++)
					{
						string featureCode;
						if (FEATURE_ENABLE.ExecuteGetFeatureCode(
							CommandQueue,
							featureNumber,
							out featureCode,
							oc) == false)
						{
							// Error number 2012 skips that feature and carries on with the next
							// one. Any other error aborts the whole refresh.
							if (oc.Error.ErrorNumber != 2012)
							{
								throw new ApplicationException(oc.Error.ErrorString);
							}
						}
						else
						{
							Feature featureToUpdate = _features.FirstOrDefault(x => x.Number == featureNumber);
							if (featureToUpdate.IsUnknown && featureNumber > _features.Count)
							{
								// Not known and not visible; don't display it but still remember
								// the enabled code:
								_features.Add(
									new Feature()
									{
										IsUnknown = true,
										Number = featureNumber,
										Name = StringTable.StrUnknown,
										IsEnabled = true,
										EnabledCode = featureCode,
										EnabledCodeCanBeSet = true,
										IsVisible = false
									});
							}
							else
							{
								// Entries reached here take the code the controller returned.
								featureToUpdate.UpdateWithEnableCode(
									featureCode,
									true);
							}
						}
					}
				},
				new SimpleCommunicationsContext(),
				200);
		}

		/// <summary>
		/// Only sends the code to the controller and does not touch _features. Calling
		/// UpdateFeatures afterwards brings the list up to date.
		/// </summary>
		public void EnableFeature(int featureNumber, string featureCode)
		{
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(delegate(SimpleCommunicationsContext oc)
			{
				CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgManagingFeature_0_, featureNumber));

				bool ok = FEATURE_ENABLE.ExecuteSetFeatureCode(CommandQueue, featureNumber,featureCode,oc);
				if (ok == false)
				{
					throw new ApplicationException(oc.Error.ErrorString);
				}
			},
			new SimpleCommunicationsContext(),
			200);
		}
		#endregion
		#region IController implementation
		public IMainWindow MainWindow
		{
			get { return SolutionItem.MainWindow; }
		}
		IParamBlockHandler IController.ParamBlockHandler
		{
			get { return this.ParamBlockHandler; }
		}
		ITokenTable IController.TokenTable
		{
			get { return this.TokenTable; }
		}
		IEnumerable<IAxis> IController.Axes
		{
			get { return Axes; }
		}
		IEnumerable<IProjectItemRemoteState> IController.RemoteStates
		{
			// Builds a lazily cast view of RemoteStates each time the property is read.
			get { return RemoteStates.Cast<IProjectItemRemoteState>(); }
		}
		#endregion
		#region internal logic
		bool _supportsDateAndTime;
		bool _supportsFPGAProgramming;
		public ControllerSystemVariables SysVars { get; private set; }

		internal const string _nameProjectData = "PROJECT_DATA";

		bool _isModifiedMC_CONFIG;

		AxisInfoFetcher _axisInfoFetcher;
		AxisInfoFetcher.Locker _axisInfoFetcherLockerForPeriodicUpdate;

		public PeriodicAsyncUpdater PeriodicUpdater { get; private set; }
		/// <summary>
		/// Returns null when no object is stored under the name.
		/// </summary>
		public object GetAttachedObject(string name)
		{
			object result;
			_attatchedObjects.TryGetValue(name, out result);
			return result;
		}
		/// <summary>
		/// Passing null removes an existing entry, so a later GetAttachedObject returns null. A
		/// non-null object replaces any previous one.
		/// </summary>
		public void SetAttachedObject(string name, object obj)
		{
			if (obj == null && _attatchedObjects.ContainsKey(name))
			{
				_attatchedObjects.Remove(name);
				return;
			}
			_attatchedObjects[name] = obj;
		}

		bool _isSDCardPresent;
		/// <summary>
		/// On a change it refreshes the memory card program list before raising the notification,
		/// so handlers see the updated list.
		/// </summary>
		public bool IsSDCardPresent
		{
			get { return _isSDCardPresent; }
			private set
			{
				if (_isSDCardPresent != value)
				{
					_isSDCardPresent = value;

					UpdateControllerProgramList(StorageMask.sdcardStorage);
					NotifyPropertyChanged("IsSDCardPresent");
				}
			}

		}
		/// <summary>
		/// For memory card storage it requires both support and a present card. It changes to the
		/// MC_FILES folder through mcChDir, which runs its own CancelableOperation inside this one,
		/// and then deletes the item. Internal storage is cleared with the NEW command. Any other
		/// storage value does nothing.
		/// </summary>
		public void RemoveTmpFile(string itemName, ProgramStorage_t storage)
		{
			CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(delegate(SimpleCommunicationsContext oc)
			{
				CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgRemovingProgramX, itemName));

				if (storage == ProgramStorage_t.sdcardStorage)
				{
					if (StaticData.Memory.SupportsSDMemoryCard && IsSDCardPresent)
					{
						mcChDir("\\" + Controller._mcFilesFolder);
						if (!FILE.ExecuteDEL(CommandQueue, itemName, oc))
						{
							// The message carries the item name rather than the controller's error
							// string.
							throw new ApplicationException(string.Format(StringTable.StrFailedToRemoveItem_0_, itemName));
						}
					}
					else
					{
						throw new ApplicationException(StringTable.ErrNoSDCardPresent);
					}
				}
				else if (storage == ProgramStorage_t.internalStorage)
				{
					if (!NEW.Execute(CommandQueue, itemName, oc))
					{
						throw new ApplicationException(string.Format(StringTable.StrFailedToRemoveItem_0_, itemName));
					}
				}
			},
			new SimpleCommunicationsContext(),
			100);
		}

		#endregion
		#region IController impl
		public SolutionItem SolutionItem { get; private set; }
		XSD.controllerStaticData_t _staticData;
		public XSD.controllerStaticData_t StaticData
		{
			get { return _staticData; }
			// Notifies on every assignment, even when the same object is assigned again.
			set
			{

				_staticData = value; NotifyPropertyChanged("StaticData");
			}
		}

		string _productName;
		int _productId;
		string _productNumber;
		string _officialVersion;
		double _firmwareVersion;
		bool _isLocked;
		string _versionFPGA;
		string _serialNumber;

		/// <summary>
		/// Notifies on every set, unlike ProductId and ProductNumber, which notify only on change.
		/// </summary>
		public string ProductName
		{
			get { return _productName; }
			private set { _productName = value; NotifyPropertyChanged("ProductName"); }
		}
		public int ProductId
		{
			get { return _productId; }
			private set
			{
				if (_productId != value)
				{
					_productId = value;
					NotifyPropertyChanged("ProductId");
				}
			}
		}
		public string ProductNumber
		{
			get { return _productNumber; }
			set
			{
				if (_productNumber != value)
				{
					_productNumber = value;
					NotifyPropertyChanged("ProductNumber");
				}
			}
		}
		public string OfficialVersion
		{
			get { return _officialVersion; }
			private set { _officialVersion = value; NotifyPropertyChanged("OfficialVersion"); }
		}
		/// <summary>
		/// Has no setter, so a change to _firmwareVersion raises no notification through this
		/// property.
		/// </summary>
		public double FirmwareVersion
		{
			get { return _firmwareVersion; }
		}
		public bool IsLocked
		{
			get { return _isLocked; }
			private set { _isLocked = value; NotifyPropertyChanged("IsLocked"); }
		}

		public string VersionFPGA
		{
			get { return _versionFPGA; }
			private set { _versionFPGA = value; NotifyPropertyChanged("VersionFPGA"); }
		}
		public string SerialNumber
		{
			get { return _serialNumber; }
			private set { _serialNumber = value; NotifyPropertyChanged("SerialNumber"); }
		}

		public string ControllerKey { get; private set; }
		public PROJECT_ENCRYPTION.KeyType_t ControllerKeyType { get; private set; } = PROJECT_ENCRYPTION.KeyType_t.NoKey;
		/// <summary>
		/// Null only while ConnectionSettings has never been assigned, because the setter never
		/// stores null.
		/// </summary>
		public string ConnectionInfo
		{
			get
			{
				if (_connectionSettings == null)
				{
					return null;
				}
				return _connectionSettings.Description;
			}
		}

		private ConnectionSettings _connectionSettings;
		/// <summary>
		/// A null assignment stores ConnectionSettingsVoid.Instance instead. Each assignment sets
		/// _displayVersionWarning and notifies ConnectionInfo as well, since that value is derived
		/// from the settings.
		/// </summary>
		public ConnectionSettings ConnectionSettings
		{
			get
			{
				return _connectionSettings;
			}
			set
			{
				if (value != null)
				{
					this._connectionSettings = value;
				}
				else
				{
					_connectionSettings = ConnectionSettingsVoid.Instance;
				}
				_displayVersionWarning = true;
				NotifyPropertyChanged("ConnectionSettings");
				NotifyPropertyChanged("ConnectionInfo");
			}
		}

		private int _realIN;
		private int _realIO;
		private int _realAIN;
		private int _realAOUT;
		/// <summary>
		/// RealIN, RealIO, RealAIN and RealAOUT each raise their notification only when the value
		/// changes.
		/// </summary>
		public int RealIN
		{
			get { return _realIN; }
			set
			{
				if (_realIN != value)
				{
					_realIN = value;
					NotifyPropertyChanged("RealIN");
				}
			}
		}
		// public member
		public int RealIO
		{
			get { return _realIO; }
			set
			{
				if (_realIO != value)
				{
					_realIO = value;
					NotifyPropertyChanged("RealIO");
				}
			}
		}

		public int RealAIN
		{
			get { return _realAIN; }
			set
			{
				if (_realAIN != value)
				{
					_realAIN = value;
					NotifyPropertyChanged("RealAIN");
				}
			}
		}
		public int RealAOUT
		{
			get { return _realAOUT; }
			set
			{
				if (_realAOUT != value)
				{
					_realAOUT = value;
					NotifyPropertyChanged("RealAOUT");
				}
			}
		}

		public ParamBlockHandler ParamBlockHandler { get; private set; }
		public TokenTable TokenTable { get; private set; }
		/// <summary>
		/// Every command in this class goes through this queue, so _conn must exist before any of
		/// them runs.
		/// </summary>
		public CommandQueue CommandQueue
		{
			get { return _conn.CommandQueue; }
		}
		/// <summary>
		/// Forwards to the connection's cancel flag in both directions.
		/// </summary>
		public bool ConnectionCancel
		{
			get { return _conn.Cancel; }
			set { _conn.Cancel = value; }
		}
		public IEnumerable<IAxis> Axes
		{
			get { return _axes; }
		}
		public IEnumerable<IIOLine> DigitalIOLines
		{
			get { return _digitalIOLines; }
		}
		public IEnumerable<IIOLine> AnalogueIOLines
		{
			get { return _analogueIOLines; }
		}

		Channel9Parser _channel9Parser;
		List<RemoteStateBase> _unknownRemoteStates;
		public ObservableCollectionEx<RemoteStateBase> RemoteStates { get; private set; }
		public IEnumerable<RemoteStateBase> UnknownRemoteStates
		{
			get { return _unknownRemoteStates; }
		}
		public TimeInterpolator TimeInterpolator { get; private set; }
		public bool SupportsDateAndTime
		{
			get { return _supportsDateAndTime; }
			private set
			{
				_supportsDateAndTime = value;
				NotifyPropertyChanged("SupportsDateAndTime");
			}
		}

		public bool SupportsFPGAProgramming
		{
			get { return _supportsFPGAProgramming; }
			set
			{
				if (_supportsFPGAProgramming != value)
				{
					_supportsFPGAProgramming = value;
					NotifyPropertyChanged("SupportsFPGAProgramming");
				}
			}
		}
		public ChangesDepth ConnectionChangesDepth { get; private set; }

		/// <summary>
		/// The private setter allows only this class to clear the flag. Outside code can only raise
		/// it, through SetIsModifiedMC_CONFIG.
		/// </summary>
		public bool IsModifiedMC_CONFIG
		{
			get { return _isModifiedMC_CONFIG; }
			private set
			{
				if (_isModifiedMC_CONFIG != value)
				{
					_isModifiedMC_CONFIG = value;
					NotifyPropertyChanged("IsModifiedMC_CONFIG");
				}
			}
		}
		public void SetIsModifiedMC_CONFIG()
		{
			IsModifiedMC_CONFIG = true;
		}
		#endregion
		bool _isConnected;
		bool _isInChannelMode;
		bool _isSyncronized;

		public event EventHandler<COMPILEStateEventArgs> COMPILEStateChanged;
		bool _controllerFilesChanged;
		bool _currentlyCheckingForControllerFileChanges;
		private IEnumerable<ControllerCommsParameters> _commInterfaces;

		public event OnConnectionStateChange ConnectionStateChanged;
		public event OnConnectionStateChange AfterConnectionStateChanged;

		public event ProgramStateChangedHandler ProgramStateChanged;
		public event EventHandler CommsChanged;
		public event EventHandler ControllerTypeListChanged;
		public event BreakpointEventDelegate BreakpointHit;
		bool _hasProgramsRunning;
	}
}
