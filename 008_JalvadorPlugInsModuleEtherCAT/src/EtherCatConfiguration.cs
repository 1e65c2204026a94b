using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.ComponentModel;

using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Container for all configuration parameters of a node/drive
	/// </summary>
	/// <remarks>The parameters here are not bound to a context. Whenever needed,
	/// a context is bound to a copy of the parameters</remarks>
	public class ConfigurationBulk:
		NotifyPropertyChangedBase                               ///< allow to notify changes
	{
		/// <summary>
		/// Connection to the controller 
		/// </summary>
		protected readonly IController                          _controller;
		/// <summary>
		/// Vendor ID of the EtherCAT device assigned to the node/drive
		/// </summary>
		protected readonly uint?                                _vendorId;
		/// <summary>
		/// Product ID of the EtherCAT device assoiated with the node/drive
		/// </summary>
		protected readonly uint?                                _productId;
		/// <summary>
		/// Flag if the configuration of the node/drive was modified
		/// </summary>
		private Boolean                                         _isModified  = false;

        /// <summary>
        /// Enumerate the drive profiles availalbe. The first element is the NOT SET value.
        /// </summary>
        protected IEnumerable<TypedMCConfigParameter<int>.ParameterValue> GetDriveProfilesEnumValues(Boolean skipUnSetValue)
        {
            List<TypedMCConfigParameter<int>.ParameterValue>                values           = new List<TypedMCConfigParameter<int>.ParameterValue>();

            if (false == skipUnSetValue)
            {
                values.Add(TypedMCConfigParameter<int>.NotSetValue);
            }

            // Profiles are listed only when both IDs are known. Otherwise the result is only the
            // NOT SET value, or an empty array when skipUnSetValue is true.
            if      ((null != _vendorId) && (null != _productId))
            {
                StringBuilder                                               description;
                Boolean                                                     doComma;

                foreach (ProfileInfo_t ce in EtherCATStaticData.GetProfiles(_vendorId.Value, _productId.Value, null))
                {
                    description = new StringBuilder();
                    description.Append(Properties.Localizable.StrRxPDO_);

                    // doComma marks the first entry of the list, which gets no " |" separator. Two
                    // entries give text like "<RxPDO prefix> A | B".
                    doComma     = true;
                    foreach (PDOEntry_t ct in (ce.RxPDOEntries))
                    {
                        if   (doComma) doComma = false;
                        else           description.Append(" |");

                        description.Append(" ");
                        // The enum type is taken from the runtime value. For an undefined value
                        // GetName returns null, and appending null to a StringBuilder adds
                        // nothing, leaving only the leading space.
                        description.Append(Enum.GetName((ct.Type).GetType(), ct.Type));
                    }

                    // Rx and Tx entries are shown on two lines of the same description.
                    description.Append("\r\n");
                    description.Append(Properties.Localizable.StrTxPDO_);

                    doComma     = true;
                    foreach (PDOEntry_t ct in (ce.TxPDOEntries))
                    {
                        if (doComma) doComma = false;
                        else         description.Append(" |");

                        description.Append(" ");
                        description.Append(Enum.GetName((ct.Type).GetType(), ct.Type));
                    }

                    // The profile number is both the stored value and its display text; the PDO
                    // listing goes into the description.
                    values.Add(new TypedMCConfigParameter<int>.ParameterValue(ce.ProfileNo, ce.ProfileNo.ToString(), description.ToString()));
                }
            }

            // A new array is returned on each call, so callers never share or change the internal
            // list.
            return (values.ToArray());
        }

        /// <summary>
        /// Flag if there are any profiles found for associated device
        /// </summary>
        protected Boolean HasProfileValues
        {
            get
            {
                if      ((null != _vendorId) && (null != _productId))
                {
                    // GetProfiles is queried again on each read, and Count() runs through the
                    // whole sequence.
                    return (EtherCATStaticData.GetProfiles(_vendorId.Value, _productId.Value, null).Count() > 0);
                }

                return (false);
            }
        }
		/// <summary>
		/// Flag if the configuration of the node/drive was modified
		/// </summary>
        public Boolean IsModified
        {
            get
            {
                return (_isModified);
            }
            set
            {
                // The event is raised only on a real change, so setting the same value twice
                // notifies once.
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged("IsModified");
                }
            }
        }
		/// <summary>
		/// Get the parameters associated to the node/drive
		/// </summary>
        public IEnumerable<ITypedMCConfigParameter> Parameters
        {
            get { return (_parameters); }
        }
        private List<ITypedMCConfigParameter> _parameters       = new List<ITypedMCConfigParameter>();


		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="controller">Connection to the controller</param>
		/// <param name="vendorId">Vendor ID of the EtherCAT device assigned to the node/drive</param>
		/// <param name="productId">Product ID of the EtherCAT device assoiated with the node/drive</param>
		protected
			ConfigurationBulk(IController controller, uint? vendorId, uint? productId)
		{
			// The IDs must be stored before any derived constructor body runs, because the value
			// providers and HasProfileValues are used from those bodies.
			_vendorId       = vendorId;
			_productId      = productId;
			_controller     = controller;
		}
        /// <summary>
        /// Enumerate default values
        /// </summary>
        /// <param name="skipUnSetValues">If <b>true</b> no NOT SET value will be returned</param>
        /// <returns>Parameter values</returns>
        protected IEnumerable<TypedMCConfigParameter<int>.ParameterValue> GetDefaultEnumValues(Boolean skipUnSetValues)
        {
            // With skipUnSetValues true the result is empty, which leaves these parameters with no
            // choices to offer.
            if (skipUnSetValues)
                return(new TypedMCConfigParameter<int>.ParameterValue[] {});

            return(new TypedMCConfigParameter<int>.ParameterValue[] { TypedMCConfigParameter<int>.NotSetValue });
        }


		/// <summary>
		/// Add a parameter to the node/drive's configuration
		/// </summary>
		/// <param name="parameter">Node/drive parameter associated to the node/drive</param>
		protected void AddParameter(ITypedMCConfigParameter parameter)
		{
			// The handler is attached before the parameter is added and is never detached, so
			// every parameter added keeps this bulk referenced.
			parameter.PropertyChanged += new PropertyChangedEventHandler(OnParameterPropertyChanged);
			_parameters.Add(parameter);
		}

		/// <summary>
		/// Bind the parameters of the node/drive to a given context
		/// </summary>
		/// <param name="context">Context to be used to write the parameters to</param>
		public void BindToContext(IMCConfigParameterEditor context)
		{
			// Parameters are not bound to a context by default; this binds each one in the order
			// it was added.
			foreach (ITypedMCConfigParameter p in _parameters)
			{
				p.BindToContext(context);
			}
		}
		
		/// <summary>
		/// Read the parameter values stored in the controller for the start-up configuration and
		/// assign them to the node/drive's configuration parameters
		/// </summary>
		/// <param name="context">Context to be used to write the values to</param>
		public void ReadStartupConfiguration(IMCConfigParameterEditor context)
		{
			foreach (ITypedMCConfigParameter p in _parameters)
			{
				p.ReadStartupValue(context);
			}
		}

		/// <summary>
		/// Write the parameter values stored in the parameters of this node/drive to the start-up configuration
		/// in the controller
		/// </summary>
		/// <param name="context">Context to be used to write the values to</param>
		public void ApplyStartupConfiguration(IMCConfigParameterEditor context)
		{
			foreach (ITypedMCConfigParameter p in _parameters)
			{
				p.ApplyStartupValue(context);
			}
		}

		/// <summary>
		/// Read the parameter values stored in the controller for the current configuration of the node/drive and
		/// assign them to the node/drive's configuration parameters
		/// </summary>
		/// <param name="context">Context to be used to write the values to</param>
		public void ReadCurrentConfiguration(IMCConfigParameterEditor context)
		{
			foreach (ITypedMCConfigParameter p in _parameters)
			{
				p.ReadCurrentValue(context);
			}
		}

		/// <summary>
		/// Write the parameter values stored in the parameters of this node/drive to the controller
		/// </summary>
		/// <param name="context">Context to be used to write the values to</param>
		public void ApplyCurrentConfiguration(IMCConfigParameterEditor context)
		{
			foreach (ITypedMCConfigParameter p in _parameters)
			{
				p.ApplyCurrentValue(context);
			}
		}

		/// <summary>
		/// Clear all parameter values of the node/drive
		/// </summary>
		public void Clear()
		{
			foreach (ITypedMCConfigParameter p in _parameters)
			{
				p.Clear();
			}
		}

		/// <summary>
		/// This handler is executed when ever any property of a parameter was modified
		/// </summary>
		/// <param name="sender">Parameter object reporting a property change</param>
		/// <param name="e">Property change details</param>
		private void OnParameterPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			// A change of IsSet can change HasConfiguration, which is computed and has no change
			// event of its own.
			if (e.PropertyName == "IsSet")
			{
				NotifyPropertyChanged("HasConfiguration");
			}

			if (e.PropertyName == "Value")
			{
                // Only Value changes mark the configuration as modified. Nothing here resets the
                // flag; that is up to whoever sets IsModified to false.
                IsModified = true;
			}
		}

		/// <summary>
		/// Flag that tells if any of the parameters of this node/drive is set
		/// </summary>
		public Boolean HasConfiguration
		{
			get
			{
				foreach (ITypedMCConfigParameter p in _parameters)
				{
					// The loop stops at the first parameter that is set. An empty list gives
					// false.
					if (p.IsSet) return (true);
				}

				return (false);
			}
		}

		/// <summary>
		/// Indexer to get a configuration parameter by its name
		/// </summary>
		/// <param name="parameterName">Name of the parameter to return</param>
		/// <returns>Parameter or <b>null</b> if the parameter is not contained in the configuration</returns>
		public ITypedMCConfigParameter this[string parameterName]
		{
			get
			{
				foreach (ITypedMCConfigParameter p in _parameters)
				{
					// The first parameter that matches is returned, so when several match, the
					// order in which they were added decides.
					if (p.Match(parameterName)) return (p);
				}

				// Callers must handle null for names that are not in this configuration.
				return (null);
			}
		}
	}

	public class AxisConfigurationBulk:ConfigurationBulk
	{
		private int                 _axis;
#region Readonly properties
		/// <summary>
		/// Get the axis number
		/// </summary>
		public int Axis
		{
			get { return (_axis);  }
		}
#endregion
        /// <summary>
        /// List of all drive modes, used for parameter DRIVE_MODE [..]
        /// </summary>
        private TypedMCConfigParameter<int>.ParameterValue[]            _allValues = { TypedMCConfigParameter<int>.NotSetValue,
                                                                                       new TypedMCConfigParameter<int>.ParameterValue(0, Properties.Localizable.StrUndefined),
                                                                                       new TypedMCConfigParameter<int>.ParameterValue(1, Properties.Localizable.StrPosition),
                                                                                       new TypedMCConfigParameter<int>.ParameterValue(2, Properties.Localizable.StrSpeed),
                                                                                       new TypedMCConfigParameter<int>.ParameterValue(3, Properties.Localizable.StrTorque),
                                                                                       new TypedMCConfigParameter<int>.ParameterValue(4, Properties.Localizable.StrOpenSpeed),
                                                                                       new TypedMCConfigParameter<int>.ParameterValue(5, Properties.Localizable.StrEncoderIn) };



		/// <summary>
		/// Class constructor
		/// </summary>
		public 
			AxisConfigurationBulk(int axis, IController controller, uint? vendorId, uint? productId):
				base(controller, vendorId, productId)
		{
			_axis              = axis;

			AddParameter(new TypedMCConfigParameter_IntegerWithModifier("DRIVE_MODE",    "AXIS", axis, -1, new TypedMCConfigParameter<int>.ParameterValuesProvider(EnumDriveModes), false, true));
            // HasProfileValues is evaluated once, here, so this flag reflects the profiles known
            // for the IDs at construction time and does not follow later changes. It works only
            // because the base constructor has already stored the vendor and product IDs.
            AddParameter(new TypedMCConfigParameter_IntegerWithModifier("DRIVE_PROFILE", "AXIS", axis, -1, new TypedMCConfigParameter<int>.ParameterValuesProvider(GetDriveProfilesEnumValues), false, HasProfileValues));
		}

        /// <summary>
        /// Enumerate the drive modes for the EDIT control for DRIVE_MODE [..]
        /// </summary>
        /// <param name="skipUnSetValue">If <b>true</b> do not return the NOT SET value</param>
        /// <returns>Parameter values</returns>
        private IEnumerable<TypedMCConfigParameter<int>.ParameterValue> EnumDriveModes(Boolean skipUnSetValue)
        {
            // When the NOT SET value is wanted, the shared array itself is returned, not a copy.
            if   (false == skipUnSetValue)
                return(_allValues);

            // Skipping one element relies on NotSet being the first entry of _allValues; keep it
            // first when editing that list.
            return (_allValues.Skip(1));
        }

		/// <summary>
		/// Analyze the passed parameter to find out if it is one of the axis associated parameters
		/// </summary>
		/// <param name="context">MotionControllerInfo the configuration belongs to</param>
		/// <param name="parameter">IMCConfigParameter to analyze</param>
		/// <param name="axis">Return value for the axis number</param>
		/// <returns><b>true</b> if the parameter is one of the axis' parameters, otherwise <b>false</b></returns>
        public static
			Boolean RecognizeParameter(IMCConfigParameterEditor context, IMCConfigParameter parameter, out int axis)
		{
			// -1 is the value returned for a parameter whose name is not recognised.
			axis    = -1;
			String[] scanParams = { "DRIVE_MODE", "DRIVE_PROFILE"};

			// Names are compared ignoring case, so "drive_mode" is recognised too.
			if  (scanParams.FirstOrDefault(p => (0 == string.Compare(parameter.Name, p, true))) != null)
			{
				// The axis number comes only from the modifier. A matching name without a modifier
				// is not taken as an axis parameter.
				if (null == parameter.Modifier)
					return (false);

				// On a failed parse TryParse sets axis to 0, so after a false result the out value
				// is not always -1.
				if (false == int.TryParse(parameter.Modifier.Value, out axis))
					return (false);

				return (true);
			}

			return (false);
		}
	}
    
    public class DeviceConfigurationBulk : ConfigurationBulk
    {
        int                 _slot;
        int                 _slave;
#region Readonly properties
		/// <summary>
		/// Get the EtherCAT slot the device is plugged-in
		/// </summary>
		public int Slot
		{
			get { return (_slot);  }
		}
		/// <summary>
		/// Get the EtherCAT slave the device is plugged-in
		/// </summary>
		public int Slave
		{
			get { return (_slave);  }
		}
#endregion

		/// <summary>
		/// Class constructor
		/// </summary>
		public
			DeviceConfigurationBulk(int slot, int slave, IController controller, uint? vendorId, uint? productId)
			:
				base(controller, vendorId, productId)
		{
			_slot               = slot;
			_slave              = slave;

			AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_INDEX",      slot, slave, -1, new TypedMCConfigParameter<int>.ParameterValuesProvider(GetDefaultEnumValues),       false, false)); // Readonly
			AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_AXIS",       slot, slave, -1, new TypedMCConfigParameter<int>.ParameterValuesProvider(GetAxesEnumValues),          false, true));
			AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_AXIS_COUNT", slot, slave, -1, new TypedMCConfigParameter<int>.ParameterValuesProvider(GetDefaultEnumValues),       false, false)); // Readonly
			AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_IO",         slot, slave, -1, new TypedMCConfigParameter<int>.ParameterValuesProvider(GetDefaultEnumValues),       false, false)); // Readonly
            // The same rule as for DRIVE_PROFILE applies: HasProfileValues is read once, at
            // construction, after the base constructor has stored the IDs.
            AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_PROFILE",    slot, slave, -1, new TypedMCConfigParameter<int>.ParameterValuesProvider(GetDriveProfilesEnumValues), false, HasProfileValues));
		}

		/// <summary>
		/// Enumerate all axes on the current device. The first element is the NOT SET value.
		/// </summary>
		protected IEnumerable<TypedMCConfigParameter<int>.ParameterValue> GetAxesEnumValues(Boolean skipUnSetValue)
		{
			List<TypedMCConfigParameter<int>.ParameterValue>                values           = new List<TypedMCConfigParameter<int>.ParameterValue>();

			if (false == skipUnSetValue)
			{
				values.Add(TypedMCConfigParameter<int>.NotSetValue);
			}

			// The axes offered are FirstAssignableAxis up to FirstAssignableAxis + MaxAxes - 1.
			// With a first axis of 1 and MaxAxes of 4 this gives 1, 2, 3, 4, and MaxAxes of 0
			// gives none. The cast throws InvalidCastException if StaticData is not a
			// baseController_t.
			for (int i = _controller.StaticData.Axes.FirstAssignableAxis; i < _controller.StaticData.Axes.FirstAssignableAxis + _controller.StaticData.Axes.MaxAxes; i++)
			{
				values.Add(new TypedMCConfigParameter<int>.ParameterValue(i));
			}

			// Unlike the profile list, the list itself is returned here, not an array copy.
			return (values);
		}

		/// <summary>
		/// Analyze the passed parameter to find out if it is one of the slot and slave number associated with the parameter
		/// </summary>
		/// <param name="context">MotionControllerInfo the configuration belongs to</param>
		/// <param name="parameter">IMCConfigParameter to analyze</param>
		/// <param name="slot">Return value for the slot number</param>
		/// <param name="slave">Return value for the slave number</param>
		/// <returns><b>true</b> if the parameter is one of the device's parameters, otherwise <b>false</b></returns>
        public static
			Boolean RecognizeParameter(IMCConfigParameterEditor context, IMCConfigParameter parameter, out int slot, out int slave)
		{
			slot        = -1;
			slave       = -1;
			String[]    scanParams = {  "NODE_INDEX", "NODE_AXIS", "NODE_AXIS_COUNT", "NODE_IO", "NODE_PROFILE"};

			IEnumerable<String> indexers = null;
			String              name = String.Empty;

			// The name and the array indexers are both taken from the context's parsing. A
			// parameter that cannot be parsed as an array is never a device parameter.
			if (!context.ParseParameterArrayIndexers(parameter, out name, out indexers))
			{
				return (false);
			}
					
			// The match is on the bare name without indexers, ignoring case.
			if  (scanParams.FirstOrDefault(p => (0 == string.Compare(name, p, true))) != null)
			{
				// At least two indexers are needed; any beyond the second are ignored. Indexers
				// "2" and "5" give slot 2 and slave 5.
				if (indexers.Count() < 2)
					return (false);

				// As with TryParse in general, a failed parse leaves slot or slave at 0, not -1.
				if (!int.TryParse(indexers.ElementAt(0), out slot))
					return (false);

				if (!int.TryParse(indexers.ElementAt(1), out slave))
					return (false);

				return (true);
			}

			return (false);
		}
    }

	/// <summary>
	/// Configuration of a node/drive together with the devices it is associated with
	/// </summary>
	public class EtherCatConfiguration
	{
		/// <summary>
		/// Device associated with the node/drive
		/// </summary>
		private IIntelligentDevice                              _device;
		/// <summary>
		/// Start-up configuration of the node/drive
		/// </summary>
		private ConfigurationBulk                               _startupConfiguration;
		/// <summary>
		/// Current configuration of the node/drive
		/// </summary>
		private ConfigurationBulk                               _currentConfiguration;
		/// <summary>
		/// EtherCAT device associated with the node/drive
		/// </summary>
		private IIntelligentDevice                              _etherCATdevice;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="device">Device associated with the node/drive</param>
		/// <param name="startupConfiguration">Start-up configuration of the node/drive</param>
		/// <param name="currentConfiguration">Current configuration of the node/drive</param>
		/// <param name="etherCATdevice">EtherCAT device associated with the node/drive</param>
		public
			EtherCatConfiguration(IIntelligentDevice device, ConfigurationBulk startupConfiguration, ConfigurationBulk currentConfiguration, IIntelligentDevice etherCATdevice)
		{
			_device                 = device;
			_etherCATdevice         = etherCATdevice;
			// currentConfiguration may be null; the three-argument constructor passes null.
			_startupConfiguration   = startupConfiguration;
			_currentConfiguration   = currentConfiguration;
		}

		/// <summary>
		/// Class constructor without a current configuration
		/// </summary>
		/// <param name="device">Device associated with the node/drive</param>
		/// <param name="startupConfiguration">Start-up configuration of the node/drive</param>
		/// <param name="etherCATdevice">EtherCAT device associated with the node/drive</param>
		public
			EtherCatConfiguration(IIntelligentDevice device, ConfigurationBulk startupConfiguration, IIntelligentDevice etherCATdevice)
			:
				this(device, startupConfiguration, null, etherCATdevice)
		{
		}

		/// <summary>
		/// Class constructor for a configuration without associated devices
		/// </summary>
		/// <param name="configuration">Start-up configuration of the node/drive</param>
		public
			EtherCatConfiguration(ConfigurationBulk configuration)
		{
			// No devices and no current configuration are set here, so Device and
			// CurrentConfiguration return null and EtherCATDeviceName returns "n.a.".
			_startupConfiguration   = configuration;
		}

		/// <summary>
		/// Small image of the associated device or <b>null</b> if there is no device
		/// </summary>
		public Uri DeviceIcon
		{
			get
			{
				// Without a device there is no image; callers get null, not an empty Uri.
				if (null == _device)
					return (null);

				return (_device.UriSmallImage);
			}
		}

		/// <summary>
		/// Flag if a device is associated with the node/drive
		/// </summary>
		public Boolean IsDevicePresent
		{
			get { return (null != _device); }
		}

		/// <summary>
		/// Product name of the EtherCAT device or "n.a." if there is none
		/// </summary>
		public String EtherCATDeviceName
		{
			get
			{
				// This fixed text is shown in place of a product name when no EtherCAT device is
				// associated.
				if (null == _etherCATdevice)
					return ("n.a.");

				return (_etherCATdevice.ProductName);
			}
		}

		/// <summary>
		/// Start-up configuration of the node/drive
		/// </summary>
		public ConfigurationBulk StartupConfiguration
		{
			get { return (_startupConfiguration); }
		}

		/// <summary>
		/// Current configuration of the node/drive
		/// </summary>
		public ConfigurationBulk CurrentConfiguration
		{
			get { return (_currentConfiguration); }
		}

		/// <summary>
		/// Device associated with the node/drive
		/// </summary>
		public IIntelligentDevice Device
		{
			get { return (_device); }
		}
	}
}
