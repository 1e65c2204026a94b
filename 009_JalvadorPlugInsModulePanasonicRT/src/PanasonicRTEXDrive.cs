/*
 * Represents one RTEX drive attached to an axis of the Panasonic RTEX module. The static
 * constructor loads shared drive descriptions and an A5N parameter tree once from XML files.
 * InitializeCore then reads the drive type and status from the controller, picks the matching
 * description, parameter tree, series name and images, and stores the drive address. Product name,
 * serial number and FPGA version are read lazily through AsyncFetchDriveInfo when first requested,
 * and property changes are announced by change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System.IO;

using static Jalvador.CommunicationsLibrary.IOSPACE;
using Jalvador.SharedLibrary.XSD;
using System.Collections.Concurrent;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
	#region PanasonicRTEXDrive

	/// <summary>
	/// Drive used by ModulePanasonicRTEX.
	/// This class provides an interface to a RTEX drive.
	/// It manages/abstracts the RTEX axis associated with the drive.
	/// </summary>
	internal class PanasonicRTEXDrive : IntelligentDeviceBase<PanasonicRTEXModuleControl, PanasonicRTEXDrive, PanasonicRTEXAxis>, IIntelligentDrive, IIntelligentIODevice
	{
		#region Data Members

		/// <summary>
		/// These are shared by every instance and filled by the static constructor; each instance's
		/// DriveData is assigned from one of them.
		/// </summary>
		internal static driveData_t _A4NData, _A5NData, _UnknownData;
		/// <summary>
		/// Only A5N drives get a parameter tree; A4N and unknown drives get none.
		/// </summary>
		internal static deviceParamTree_t _A5NParamTrees;

		#endregion Data Members

		#region Constructors

		/// <summary>
		/// PanasonicRTEXDrive only constructor.
		/// </summary>
		/// <param name="moduleControl">Module control that owns the drive.</param>
		/// <param name="axis">Axis associated with the drive.</param>
		public PanasonicRTEXDrive(PanasonicRTEXModuleControl moduleControl, IAxis axis)
			: base(moduleControl)
		{
			Axis = axis;

			new PanasonicRTEXAxis(this);

			// Until InitializeCore identifies the drive, it starts as Unknown, with the generic
			// description, no parameter tree and the Unknown images.
			DriveData = _UnknownData;
			ParamTrees = null;
			Type = DriveType.Unknown;

			UriSmallImage = CreateImageUri("Unknown", false);
			UriBigImage = CreateImageUri("Unknown", true);

			ToolTip = PanasonicRTEXPlugIn.Instance.Resources["DriveToolTip"];
		}

		/// <summary>
		/// Builds a resource path under the plug-in's Images folder; baseType "A5N" with big true
		/// gives RTEXDriveA5N_big.png, and with big false gives RTEXDriveA5N.png.
		/// </summary>
		private Uri CreateImageUri(string baseType, bool big)
		{
			return new Uri("/ModulePanasonicRTEX.MPV3PlugIn;component/Images/RTEXDrive" + baseType + (big ? "_big.png" : ".png"), UriKind.RelativeOrAbsolute);
		}

		#endregion Constructors

		#region Properties

		public IAxis Axis { get; private set; }

		private driveData_t _driveData;

		public driveData_t DriveData
		{
			get
			{
				return _driveData;
			}

			private set
			{
				// Notifies only on an actual change, and also names the properties that depend on
				// the description, such as ConnectorsInfo.
				if (_driveData != value)
				{
					_driveData = value;
					NotifyPropertyChanged("DriveData");
					NotifyPropertyChanged("DeviceData");
					NotifyPropertyChanged("ConnectorsInfo");
				}
			}
		}

		private deviceParamTree_t _paramTrees;

		public deviceParamTree_t ParamTrees
		{
			get
			{
				return _paramTrees;
			}

			private set
			{
				if (_paramTrees != value)
				{
					_paramTrees = value;
					NotifyPropertyChanged("ParamTrees");
				}
			}
		}

		/// <summary>
		/// The numeric values match the DRIVE_TYPE value read in InitializeCore, so the switch
		/// there compares against them directly.
		/// </summary>
		public enum DriveType
		{
			A4N = 4,
			A5N = 5,
			Unknown = -1
		}

		private DriveType _type = DriveType.Unknown;

		public DriveType Type
		{
			get
			{
				return _type;
			}

			private set
			{
				if (_type != value)
				{
					_type = value;
					NotifyPropertyChanged("Type");
				}
			}
		}
		/// <summary>
		/// Read from the drive on first access and cached in the base property. If the fetch fails,
		/// for example before initialization, the name goes to AddPropertyForDelayedUpdate and null
		/// is returned, so a later read tries again.
		/// </summary>
		public override string ProductName
		{
			get
			{
				if (base.ProductName == null)
				{
					string sProductName;
					if (AsyncFetchDriveInfo(0x10120, out sProductName))
					{
						base.ProductName = sProductName;
					}
					else
					{
						AddPropertyForDelayedUpdate("ProductName");
					}
				}

				return base.ProductName;
			}
		}

		/// <summary>
		/// Uses the same lazy fetch as ProductName, with its own info id.
		/// </summary>
		public override string SerialNo
		{
			get
			{
				if (base.SerialNo == null)
				{
					string sSerialNo;
					if (AsyncFetchDriveInfo(0x10130, out sSerialNo))
					{
						base.SerialNo = sSerialNo;
					}
					else
					{
						AddPropertyForDelayedUpdate("SerialNo");
					}
				}

				return base.SerialNo;
			}
		}

		private string _FPGAVer;

		/// <summary>
		/// The value is cached in _FPGAVer, and a successful fetch goes through the private setter
		/// so a change notification is raised.
		/// </summary>
		public string FPGAVer
		{
			get
			{
				if (_FPGAVer == null)
				{
					string sFPGAVer;
					if (AsyncFetchDriveInfo(0x10140, out sFPGAVer))
					{
						FPGAVer = sFPGAVer;
					}
					else
					{
						AddPropertyForDelayedUpdate("FPGAVer");
					}
				}

				return _FPGAVer;
			}

			private set
			{
				if (_FPGAVer != value)
				{
					_FPGAVer = value;
					NotifyPropertyChanged("FPGAVer");
				}
			}
		}

		#endregion Properties

		/// <summary>
		/// The A5N description must be read before its parameter list is added to the A5N tree as
		/// the "All" entry.
		/// </summary>
		static PanasonicRTEXDrive()
		{
			try
			{
				driveDataHelper.Read<driveData_t>(Path.Combine("DriveData", "PanasonicRTEX", "PanasonicUnknown.xml"), out _UnknownData);
				driveDataHelper.Read<driveData_t>(Path.Combine("DriveData", "PanasonicRTEX", "PanasonicA4N.xml"), out _A4NData);
				driveDataHelper.Read<driveData_t>(Path.Combine("DriveData", "PanasonicRTEX", "PanasonicA5N.xml"), out _A5NData);
				deviceParamTree_t.Read(Path.Combine("DriveData", "PanasonicRTEX", "ParameterTreeA5N.xml"), out _A5NParamTrees);
				_A5NParamTrees.AddNewEntry("All", _A5NData.parameters);
			}
			catch (Exception)
			{
			}
		}

		#region Flags references

		/// <summary>
		/// This is the bit layout of the 32-bit drive status. The low five bits hold the address,
		/// bits 5-6 and 8-14 are echo fields, bits 7 and 15 are single flags, and the upper 16 bits
		/// are individual state and input flags.
		/// </summary>
		[Flags]
		public enum StatusFlags:uint
		{
			MAC_Mask = 0b00000000_00000000_00000000_00011111,
			UC_Echo_Mask = 0b00000000_00000000_00000000_01100000,
			CommandResponse = 0b00000000_00000000_00000000_10000000,
			CC_Echo_Mask = 0b00000000_00000000_01111111_00000000,
			CmdError = 0b00000000_00000000_10000000_00000000,
			BitFlags_Mask = 0b11111111_11111111_00000000_00000000,
			InPosition = 0b00000000_00000001_00000000_00000000,
			// HomingComplete alias: PSET completed
			HomingComplete = 0b00000000_00000100_00000000_00000000,
			TorqueLimited = 0b00000000_00001000_00000000_00000000,
			DriveWarning = 0b00000000_00010000_00000000_00000000,
			DriveAlarm = 0b00000000_00100000_00000000_00000000,
			ServoReady = 0b00000000_01000000_00000000_00000000,
			ServoActive = 0b00000000_10000000_00000000_00000000,
			CCWL_CWL = 0b00000001_00000000_00000000_00000000,
			CWL_CCWL = 0b00000010_00000000_00000000_00000000,
			HOME = 0b00000100_00000000_00000000_00000000,
			EX_IN1 = 0b00001000_00000000_00000000_00000000,
			EX_IN2 = 0b00010000_00000000_00000000_00000000,
			EX_IN3 = 0b00100000_00000000_00000000_00000000,
			EX_IN4_Servo = 0b01000000_00000000_00000000_00000000,
			EmergencyStop = 0b10000000_00000000_00000000_00000000,
		};

		#endregion Flags references

		#region IIntelligentIODevice
		/// <summary>
		/// Claims a line only if its bank is an RTEXBank whose axis equals this drive's axis index;
		/// any other bank type, or a drive without an axis, gives false.
		/// </summary>
		public bool OwnsIOLine(IIOLine line)
		{
			var bank = line.Bank as RTEXBank;
			return (bank != null) && (Axis != null) && (bank.axis == Axis.Index);
		}
		#endregion IIntelligentIODevice

		#region Utility

		/// <summary>
		/// Returns null when no description or no geometry is loaded.
		/// </summary>
		public override IEnumerable<connectorInfo_t> ConnectorsInfo
		{
			get
			{
				if (DriveData != null
				&& DriveData.geometry != null)
				{
					return DriveData.geometry.Connectors;
				}

				return null;
			}
		}

		#region Drive Info

		/// <summary>
		/// Returns false without contacting the controller unless IsInitialized is exactly true.
		/// DRIVE_READ runs through CancelableOperation.ExecuteWithResultInThread, and its text is
		/// captured in strResult; only on success is it cut to its first line. Command errors and
		/// exceptions are logged and return false with result left null.
		/// </summary>
		public bool AsyncFetchDriveInfo(int infoId, out string result)
		{
			result = null;
			bool bRes = false;

			try
			{
				if (IsInitialized != true)
				{
					return false;
				}

				string strResult = null;

				bRes = CancelableOperation.ExecuteWithResultInThread<TimeoutCommunicationsContext, bool>((oc) =>
				{
					bool bRes2 = DRIVE_READ.Execute(
						ModuleControl.Module.Controller.CommandQueue,
						infoId,
						this.Axis.Index,
						0,
						out strResult,
						oc
					);

					if (!bRes2)
					{
						Logger.LogMessage(LogMessageType.Error, Jalvador.PlugIns.ModulePanasonicRTEX.Properties.Localizable.StrErrorFetchingRTEXDriveInfo + oc.Error.ErrorString);
						return false;
					}

					return true;
				}, new TimeoutCommunicationsContext(1000), 2000);

				if (!bRes)
				{
					return false;
				}

				result = GetInfoPart(strResult);
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, Jalvador.PlugIns.ModulePanasonicRTEX.Properties.Localizable.StrErrorFetchingRTEXDriveInfo + ex.Message);
				bRes = false;
			}

			return bRes;
		}

		/// <summary>
		/// Keeps the text before the first carriage return, so "ABC\r\nX" gives "ABC". A value
		/// without '\r' is returned whole, and null or empty is returned unchanged.
		/// </summary>
		private static string GetInfoPart(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			var arr = value.Split('\r');
			return arr[0];
		}

		#endregion Drive Info

		#endregion Utility

		#region IModuleControl

		/// <summary>
		/// The tool window's reference name is derived from this drive's axis index.
		/// </summary>
		public override void OpenToolWindow()
		{
			IMainWindow main = MPSingletons.MainWindow;
			int iIndex = this.Axis.Index;
			string refName = PanasonicRTEXDriveControl.Factory.CreateRefName(iIndex);
			main.OpenToolWindow(refName);
		}

		private HashSet<string> _failedPropertyNames = new HashSet<string>();

		/// <summary>
		/// Reads DRIVE_TYPE and then DRIVE_STATUS for this axis. If either read fails or either
		/// number does not parse, it returns false before the type, description or address change.
		/// </summary>
		protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
		{
			CommandQueue commands = this.ModuleControl.Module.Controller.CommandQueue;
			int index = Axis.Index;
			string strValue;

			if (!AxisManipulate.ExecuteGet(commands, "DRIVE_TYPE", index, 0, out strValue, context))
			{
				return false;
			}
			int subType;
			if (!int.TryParse(strValue, out subType))
			{
				return false;
			}

			if (!AxisManipulate.ExecuteGet(commands, "DRIVE_STATUS", index, 0, out strValue, context))
			{
				return false;
			}
			long status;
			if (!long.TryParse(strValue, out status))
			{
				return false;
			}
			// The address is the low five bits of the status (MAC_Mask); for example, status
			// 0x00430005 gives address 5.
			Address = ((uint)status) & 0x1F;

			var type = subType;

			// A type of 5 selects A5N with its parameter tree, 4 selects A4N with no tree, and any
			// other value falls back to Unknown.
			switch (type)
			{
				case (int)DriveType.A5N:
					DriveData = _A5NData;
					ParamTrees = _A5NParamTrees;
					Type = DriveType.A5N;
					break;
				case (int)DriveType.A4N:
					DriveData = _A4NData;
					ParamTrees = null;
					Type = DriveType.A4N;
					break;
				default:
					DriveData = _UnknownData;
					ParamTrees = null;
					Type = DriveType.Unknown;
					break;
			}

			// Series is the enum name (A5N, A4N or Unknown), which also picks the image file
			// names.
			Series = Type.ToString();
			this.UriSmallImage = CreateImageUri(Series, false);
			this.UriBigImage = CreateImageUri(Series, true);

			return true;
		}

		#endregion IModuleControl
	}

	#endregion PanasonicRTEXDrive
}
