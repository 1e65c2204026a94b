namespace Jalvador.SharedLibrary.XSD {
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class baseController_t {
        
        private string nameField;
        
        private bool nameFieldSpecified;
        
        private int iDField;
        
        private bool iDFieldSpecified;
        
        private int productNumberField;
        
        private bool productNumberFieldSpecified;
        
        private bool hasFPGAVersionField;
        
        private bool hasFPGAVersionFieldSpecified;
        
        private bool supportsFPGAProgrammingField;
        
        private bool supportsFPGAProgrammingFieldSpecified;
        
        private bool hasRTCField;
        
        private bool hasRTCFieldSpecified;
        
        private axesConfig_t axesField;
        
        private bool axesFieldSpecified;
        
        private programsConfig_t programsField;
        
        private bool programsFieldSpecified;
        
        private commsbusConfig_t commsBusField;
        
        private bool commsBusFieldSpecified;
        
        private ioConfig_t iOField;
        
        private bool iOFieldSpecified;
        
        private memoryConfig_t memoryField;
        
        private bool memoryFieldSpecified;
        
        private softFeaturesConfig_t featuresField;
        
        private bool featuresFieldSpecified;
        
        private systemSoftwareConfig_t systemSoftwareField;
        
        private bool systemSoftwareFieldSpecified;
        
        private driveSupportConfig_t driveSupportField;
        
        private bool driveSupportFieldSpecified;
        
        private geometry_t geometryField;
        
        private bool geometryFieldSpecified;
        
        private iec61131FunctionConfig_t iEC61131Field;
        
        private bool iEC61131FieldSpecified;

        public baseController_t() {
            this.hasFPGAVersionField = false;
            this.hasRTCField = false;
        }

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NameSpecified {
            get {
                return this.nameFieldSpecified;
            }
            set {
                this.nameFieldSpecified = value;
            }
        }

        public int ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IDSpecified {
            get {
                return this.iDFieldSpecified;
            }
            set {
                this.iDFieldSpecified = value;
            }
        }

        public int ProductNumber {
            get {
                return this.productNumberField;
            }
            set {
                this.productNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProductNumberSpecified {
            get {
                return this.productNumberFieldSpecified;
            }
            set {
                this.productNumberFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HasFPGAVersion {
            get {
                return this.hasFPGAVersionField;
            }
            set {
                this.hasFPGAVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasFPGAVersionSpecified {
            get {
                return this.hasFPGAVersionFieldSpecified;
            }
            set {
                this.hasFPGAVersionFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SupportsFPGAProgramming {
            get {
                return this.supportsFPGAProgrammingField;
            }
            set {
                this.supportsFPGAProgrammingField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportsFPGAProgrammingSpecified {
            get {
                return this.supportsFPGAProgrammingFieldSpecified;
            }
            set {
                this.supportsFPGAProgrammingFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HasRTC {
            get {
                return this.hasRTCField;
            }
            set {
                this.hasRTCField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasRTCSpecified {
            get {
                return this.hasRTCFieldSpecified;
            }
            set {
                this.hasRTCFieldSpecified = value;
            }
        }

        public axesConfig_t Axes {
            get {
                return this.axesField;
            }
            set {
                this.axesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AxesSpecified {
            get {
                return this.axesFieldSpecified;
            }
            set {
                this.axesFieldSpecified = value;
            }
        }

        public programsConfig_t Programs {
            get {
                return this.programsField;
            }
            set {
                this.programsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProgramsSpecified {
            get {
                return this.programsFieldSpecified;
            }
            set {
                this.programsFieldSpecified = value;
            }
        }

        public commsbusConfig_t CommsBus {
            get {
                return this.commsBusField;
            }
            set {
                this.commsBusField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CommsBusSpecified {
            get {
                return this.commsBusFieldSpecified;
            }
            set {
                this.commsBusFieldSpecified = value;
            }
        }

        public ioConfig_t IO {
            get {
                return this.iOField;
            }
            set {
                this.iOField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IOSpecified {
            get {
                return this.iOFieldSpecified;
            }
            set {
                this.iOFieldSpecified = value;
            }
        }

        public memoryConfig_t Memory {
            get {
                return this.memoryField;
            }
            set {
                this.memoryField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MemorySpecified {
            get {
                return this.memoryFieldSpecified;
            }
            set {
                this.memoryFieldSpecified = value;
            }
        }

        public softFeaturesConfig_t Features {
            get {
                return this.featuresField;
            }
            set {
                this.featuresField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FeaturesSpecified {
            get {
                return this.featuresFieldSpecified;
            }
            set {
                this.featuresFieldSpecified = value;
            }
        }

        public systemSoftwareConfig_t SystemSoftware {
            get {
                return this.systemSoftwareField;
            }
            set {
                this.systemSoftwareField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SystemSoftwareSpecified {
            get {
                return this.systemSoftwareFieldSpecified;
            }
            set {
                this.systemSoftwareFieldSpecified = value;
            }
        }

        public driveSupportConfig_t DriveSupport {
            get {
                return this.driveSupportField;
            }
            set {
                this.driveSupportField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DriveSupportSpecified {
            get {
                return this.driveSupportFieldSpecified;
            }
            set {
                this.driveSupportFieldSpecified = value;
            }
        }

        public geometry_t Geometry {
            get {
                return this.geometryField;
            }
            set {
                this.geometryField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GeometrySpecified {
            get {
                return this.geometryFieldSpecified;
            }
            set {
                this.geometryFieldSpecified = value;
            }
        }

        public iec61131FunctionConfig_t IEC61131 {
            get {
                return this.iEC61131Field;
            }
            set {
                this.iEC61131Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IEC61131Specified {
            get {
                return this.iEC61131FieldSpecified;
            }
            set {
                this.iEC61131FieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class axesConfig_t {
        
        private int maxAxesField;
        
        private bool maxAxesFieldSpecified;
        
        private int firstAssignableAxisField;
        
        private bool firstAssignableAxisFieldSpecified;

        public axesConfig_t() {
            this.firstAssignableAxisField = 0;
        }

        public int MaxAxes {
            get {
                return this.maxAxesField;
            }
            set {
                this.maxAxesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxAxesSpecified {
            get {
                return this.maxAxesFieldSpecified;
            }
            set {
                this.maxAxesFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(0)]
        public int FirstAssignableAxis {
            get {
                return this.firstAssignableAxisField;
            }
            set {
                this.firstAssignableAxisField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstAssignableAxisSpecified {
            get {
                return this.firstAssignableAxisFieldSpecified;
            }
            set {
                this.firstAssignableAxisFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class driveSupportConfig_t {
        
        private bool usesOnBoardCANField;
        
        private bool usesOnBoardCANFieldSpecified;
        
        private bool hasDriveMonitorField;
        
        private bool hasDriveMonitorFieldSpecified;
        
        private bool usesLowLevelSLMCommandsField;
        
        private bool usesLowLevelSLMCommandsFieldSpecified;

        public driveSupportConfig_t() {
            this.usesOnBoardCANField = false;
            this.hasDriveMonitorField = false;
            this.usesLowLevelSLMCommandsField = false;
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UsesOnBoardCAN {
            get {
                return this.usesOnBoardCANField;
            }
            set {
                this.usesOnBoardCANField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UsesOnBoardCANSpecified {
            get {
                return this.usesOnBoardCANFieldSpecified;
            }
            set {
                this.usesOnBoardCANFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HasDriveMonitor {
            get {
                return this.hasDriveMonitorField;
            }
            set {
                this.hasDriveMonitorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasDriveMonitorSpecified {
            get {
                return this.hasDriveMonitorFieldSpecified;
            }
            set {
                this.hasDriveMonitorFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UsesLowLevelSLMCommands {
            get {
                return this.usesLowLevelSLMCommandsField;
            }
            set {
                this.usesLowLevelSLMCommandsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UsesLowLevelSLMCommandsSpecified {
            get {
                return this.usesLowLevelSLMCommandsFieldSpecified;
            }
            set {
                this.usesLowLevelSLMCommandsFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class commsParameters_t {
        
        private object itemField;

        [System.Xml.Serialization.XmlElementAttribute("PCI", typeof(pciParameters_t))]
        [System.Xml.Serialization.XmlElementAttribute("USB", typeof(usbParameters_t))]
        [System.Xml.Serialization.XmlElementAttribute("Ethernet", typeof(ethernetParameters_t))]
        [System.Xml.Serialization.XmlElementAttribute("Serial", typeof(serialParameters_t))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class pciParameters_t {
        
        private int boardNumberField;
        
        private bool boardNumberFieldSpecified;

        public pciParameters_t() {
            this.boardNumberField = 0;
        }

        [System.ComponentModel.DefaultValueAttribute(0)]
        public int BoardNumber {
            get {
                return this.boardNumberField;
            }
            set {
                this.boardNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BoardNumberSpecified {
            get {
                return this.boardNumberFieldSpecified;
            }
            set {
                this.boardNumberFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class usbParameters_t {
        
        private int sequenceNumberField;
        
        private bool sequenceNumberFieldSpecified;

        public usbParameters_t() {
            this.sequenceNumberField = 0;
        }

        [System.ComponentModel.DefaultValueAttribute(0)]
        public int SequenceNumber {
            get {
                return this.sequenceNumberField;
            }
            set {
                this.sequenceNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SequenceNumberSpecified {
            get {
                return this.sequenceNumberFieldSpecified;
            }
            set {
                this.sequenceNumberFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class ethernetParameters_t {
        
        private string iPAddressField;
        
        private bool iPAddressFieldSpecified;
        
        private string subnetMaskField;
        
        private bool subnetMaskFieldSpecified;
        
        private string defaultGatewayField;
        
        private bool defaultGatewayFieldSpecified;
        
        private int mPLinkPortField;
        
        private bool mPLinkPortFieldSpecified;
        
        private int tokenLinkPortField;
        
        private bool tokenLinkPortFieldSpecified;
        
        private int modbusTcpPortField;
        
        private bool modbusTcpPortFieldSpecified;
        
        private modbusTcpMode_t modbusTcpModeField;
        
        private bool modbusTcpModeFieldSpecified;
        
        private dataArea_t dataConfigurationField;
        
        private bool dataConfigurationFieldSpecified;

        public ethernetParameters_t() {
            this.iPAddressField = "192.168.0.250";
            this.subnetMaskField = "255.255.255.0";
            this.defaultGatewayField = "192.168.0.225";
            this.mPLinkPortField = 23;
            this.tokenLinkPortField = 3240;
            this.modbusTcpPortField = 502;
        }

        [System.ComponentModel.DefaultValueAttribute("192.168.0.250")]
        public string IPAddress {
            get {
                return this.iPAddressField;
            }
            set {
                this.iPAddressField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IPAddressSpecified {
            get {
                return this.iPAddressFieldSpecified;
            }
            set {
                this.iPAddressFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute("255.255.255.0")]
        public string SubnetMask {
            get {
                return this.subnetMaskField;
            }
            set {
                this.subnetMaskField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SubnetMaskSpecified {
            get {
                return this.subnetMaskFieldSpecified;
            }
            set {
                this.subnetMaskFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute("192.168.0.225")]
        public string DefaultGateway {
            get {
                return this.defaultGatewayField;
            }
            set {
                this.defaultGatewayField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultGatewaySpecified {
            get {
                return this.defaultGatewayFieldSpecified;
            }
            set {
                this.defaultGatewayFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(23)]
        public int MPLinkPort {
            get {
                return this.mPLinkPortField;
            }
            set {
                this.mPLinkPortField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MPLinkPortSpecified {
            get {
                return this.mPLinkPortFieldSpecified;
            }
            set {
                this.mPLinkPortFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(3240)]
        public int TokenLinkPort {
            get {
                return this.tokenLinkPortField;
            }
            set {
                this.tokenLinkPortField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TokenLinkPortSpecified {
            get {
                return this.tokenLinkPortFieldSpecified;
            }
            set {
                this.tokenLinkPortFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(502)]
        public int ModbusTcpPort {
            get {
                return this.modbusTcpPortField;
            }
            set {
                this.modbusTcpPortField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ModbusTcpPortSpecified {
            get {
                return this.modbusTcpPortFieldSpecified;
            }
            set {
                this.modbusTcpPortFieldSpecified = value;
            }
        }

        public modbusTcpMode_t ModbusTcpMode {
            get {
                return this.modbusTcpModeField;
            }
            set {
                this.modbusTcpModeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ModbusTcpModeSpecified {
            get {
                return this.modbusTcpModeFieldSpecified;
            }
            set {
                this.modbusTcpModeFieldSpecified = value;
            }
        }

        public dataArea_t DataConfiguration {
            get {
                return this.dataConfigurationField;
            }
            set {
                this.dataConfigurationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataConfigurationSpecified {
            get {
                return this.dataConfigurationFieldSpecified;
            }
            set {
                this.dataConfigurationFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class serialParameters_t {
        
        private serialBaudeRate_t speedField;
        
        private bool speedFieldSpecified;
        
        private serialDataBits_t dataBitsField;
        
        private bool dataBitsFieldSpecified;
        
        private serialParity_t parityField;
        
        private bool parityFieldSpecified;
        
        private serialStopBits_t stopBitsField;
        
        private bool stopBitsFieldSpecified;
        
        private int portNumberField;
        
        private bool portNumberFieldSpecified;
        
        private serialPortMode_t operatingModeField;
        
        private bool operatingModeFieldSpecified;
        
        private serialPortMode_t[] allowedPortModesField;
        
        private bool allowedPortModesFieldSpecified;
        
        private dataArea_t modbusTargetField;
        
        private bool modbusTargetFieldSpecified;
        
        private int timeout_msField;
        
        private bool timeout_msFieldSpecified;
        
        private serialLine_t lineTypeField;
        
        private bool lineTypeFieldSpecified;

        public serialParameters_t() {
            this.dataBitsField = serialDataBits_t._8;
        }

        public serialBaudeRate_t Speed {
            get {
                return this.speedField;
            }
            set {
                this.speedField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SpeedSpecified {
            get {
                return this.speedFieldSpecified;
            }
            set {
                this.speedFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(serialDataBits_t._8)]
        public serialDataBits_t DataBits {
            get {
                return this.dataBitsField;
            }
            set {
                this.dataBitsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataBitsSpecified {
            get {
                return this.dataBitsFieldSpecified;
            }
            set {
                this.dataBitsFieldSpecified = value;
            }
        }

        public serialParity_t Parity {
            get {
                return this.parityField;
            }
            set {
                this.parityField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParitySpecified {
            get {
                return this.parityFieldSpecified;
            }
            set {
                this.parityFieldSpecified = value;
            }
        }

        public serialStopBits_t StopBits {
            get {
                return this.stopBitsField;
            }
            set {
                this.stopBitsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StopBitsSpecified {
            get {
                return this.stopBitsFieldSpecified;
            }
            set {
                this.stopBitsFieldSpecified = value;
            }
        }

        public int PortNumber {
            get {
                return this.portNumberField;
            }
            set {
                this.portNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PortNumberSpecified {
            get {
                return this.portNumberFieldSpecified;
            }
            set {
                this.portNumberFieldSpecified = value;
            }
        }

        public serialPortMode_t OperatingMode {
            get {
                return this.operatingModeField;
            }
            set {
                this.operatingModeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OperatingModeSpecified {
            get {
                return this.operatingModeFieldSpecified;
            }
            set {
                this.operatingModeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("SerialPortMode", IsNullable=false)]
        public serialPortMode_t[] AllowedPortModes {
            get {
                return this.allowedPortModesField;
            }
            set {
                this.allowedPortModesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowedPortModesSpecified {
            get {
                return this.allowedPortModesFieldSpecified;
            }
            set {
                this.allowedPortModesFieldSpecified = value;
            }
        }

        public dataArea_t ModbusTarget {
            get {
                return this.modbusTargetField;
            }
            set {
                this.modbusTargetField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ModbusTargetSpecified {
            get {
                return this.modbusTargetFieldSpecified;
            }
            set {
                this.modbusTargetFieldSpecified = value;
            }
        }

        public int Timeout_ms {
            get {
                return this.timeout_msField;
            }
            set {
                this.timeout_msField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Timeout_msSpecified {
            get {
                return this.timeout_msFieldSpecified;
            }
            set {
                this.timeout_msFieldSpecified = value;
            }
        }

        public serialLine_t LineType {
            get {
                return this.lineTypeField;
            }
            set {
                this.lineTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LineTypeSpecified {
            get {
                return this.lineTypeFieldSpecified;
            }
            set {
                this.lineTypeFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class commsInterface_t {
        
        private string nameField;
        
        private bool nameFieldSpecified;
        
        private commsLink_t typeField;
        
        private bool typeFieldSpecified;
        
        private bool supportedField;
        
        private bool supportedFieldSpecified;
        
        private int commsSlotField;
        
        private bool commsSlotFieldSpecified;
        
        private commsParameters_t defaultParametersField;
        
        private bool defaultParametersFieldSpecified;

        public commsInterface_t() {
            this.supportedField = true;
            this.commsSlotField = -1;
        }

        [ParameterRepository.KeyAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NameSpecified {
            get {
                return this.nameFieldSpecified;
            }
            set {
                this.nameFieldSpecified = value;
            }
        }

        public commsLink_t Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeSpecified {
            get {
                return this.typeFieldSpecified;
            }
            set {
                this.typeFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool Supported {
            get {
                return this.supportedField;
            }
            set {
                this.supportedField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportedSpecified {
            get {
                return this.supportedFieldSpecified;
            }
            set {
                this.supportedFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int CommsSlot {
            get {
                return this.commsSlotField;
            }
            set {
                this.commsSlotField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CommsSlotSpecified {
            get {
                return this.commsSlotFieldSpecified;
            }
            set {
                this.commsSlotFieldSpecified = value;
            }
        }

        public commsParameters_t DefaultParameters {
            get {
                return this.defaultParametersField;
            }
            set {
                this.defaultParametersField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultParametersSpecified {
            get {
                return this.defaultParametersFieldSpecified;
            }
            set {
                this.defaultParametersFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class systemSoftwareConfig_t {
        
        private bool allowCancelDuringLoadSystemField;
        
        private bool allowCancelDuringLoadSystemFieldSpecified;
        
        private commsInterface_t[] sysLoadInterfacesField;
        
        private bool sysLoadInterfacesFieldSpecified;
        
        private string systemFileExtensionField;
        
        private bool systemFileExtensionFieldSpecified;
        
        private string systemFilePrefixField;
        
        private bool systemFilePrefixFieldSpecified;
        
        private servoPeriodRestriction_t downloadAtServoPeriodField;
        
        private bool downloadAtServoPeriodFieldSpecified;
        
        private double minimumSupportedVersionField;
        
        private bool minimumSupportedVersionFieldSpecified;

        public systemSoftwareConfig_t() {
            this.allowCancelDuringLoadSystemField = true;
            this.downloadAtServoPeriodField = servoPeriodRestriction_t.All;
            this.minimumSupportedVersionField = 2.0177;
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AllowCancelDuringLoadSystem {
            get {
                return this.allowCancelDuringLoadSystemField;
            }
            set {
                this.allowCancelDuringLoadSystemField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowCancelDuringLoadSystemSpecified {
            get {
                return this.allowCancelDuringLoadSystemFieldSpecified;
            }
            set {
                this.allowCancelDuringLoadSystemFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Interface", IsNullable=false)]
        public commsInterface_t[] SysLoadInterfaces {
            get {
                return this.sysLoadInterfacesField;
            }
            set {
                this.sysLoadInterfacesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SysLoadInterfacesSpecified {
            get {
                return this.sysLoadInterfacesFieldSpecified;
            }
            set {
                this.sysLoadInterfacesFieldSpecified = value;
            }
        }

        public string SystemFileExtension {
            get {
                return this.systemFileExtensionField;
            }
            set {
                this.systemFileExtensionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SystemFileExtensionSpecified {
            get {
                return this.systemFileExtensionFieldSpecified;
            }
            set {
                this.systemFileExtensionFieldSpecified = value;
            }
        }

        public string SystemFilePrefix {
            get {
                return this.systemFilePrefixField;
            }
            set {
                this.systemFilePrefixField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SystemFilePrefixSpecified {
            get {
                return this.systemFilePrefixFieldSpecified;
            }
            set {
                this.systemFilePrefixFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(servoPeriodRestriction_t.All)]
        public servoPeriodRestriction_t DownloadAtServoPeriod {
            get {
                return this.downloadAtServoPeriodField;
            }
            set {
                this.downloadAtServoPeriodField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DownloadAtServoPeriodSpecified {
            get {
                return this.downloadAtServoPeriodFieldSpecified;
            }
            set {
                this.downloadAtServoPeriodFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(2.0177)]
        public double MinimumSupportedVersion {
            get {
                return this.minimumSupportedVersionField;
            }
            set {
                this.minimumSupportedVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinimumSupportedVersionSpecified {
            get {
                return this.minimumSupportedVersionFieldSpecified;
            }
            set {
                this.minimumSupportedVersionFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class softFeature_t {
        
        private int numberField;
        
        private bool numberFieldSpecified;
        
        private string descriptionField;
        
        private bool descriptionFieldSpecified;
        
        private string productCodeField;
        
        private bool productCodeFieldSpecified;
        
        private bool isVisibleField;
        
        private bool isVisibleFieldSpecified;

        public softFeature_t() {
            this.isVisibleField = true;
        }

        [ParameterRepository.KeyAttribute()]
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberSpecified {
            get {
                return this.numberFieldSpecified;
            }
            set {
                this.numberFieldSpecified = value;
            }
        }

        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DescriptionSpecified {
            get {
                return this.descriptionFieldSpecified;
            }
            set {
                this.descriptionFieldSpecified = value;
            }
        }

        public string ProductCode {
            get {
                return this.productCodeField;
            }
            set {
                this.productCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProductCodeSpecified {
            get {
                return this.productCodeFieldSpecified;
            }
            set {
                this.productCodeFieldSpecified = value;
            }
        }

        public bool IsVisible {
            get {
                return this.isVisibleField;
            }
            set {
                this.isVisibleField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsVisibleSpecified {
            get {
                return this.isVisibleFieldSpecified;
            }
            set {
                this.isVisibleFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class softFeaturesConfig_t {
        
        private bool hasSoftFeaturesField;
        
        private bool hasSoftFeaturesFieldSpecified;
        
        private int[] noCodeFeaturesField;
        
        private bool noCodeFeaturesFieldSpecified;
        
        private softFeature_t[] softFeaturesField;
        
        private bool softFeaturesFieldSpecified;

        public softFeaturesConfig_t() {
            this.hasSoftFeaturesField = false;
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HasSoftFeatures {
            get {
                return this.hasSoftFeaturesField;
            }
            set {
                this.hasSoftFeaturesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasSoftFeaturesSpecified {
            get {
                return this.hasSoftFeaturesFieldSpecified;
            }
            set {
                this.hasSoftFeaturesFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Number", IsNullable=false)]
        public int[] NoCodeFeatures {
            get {
                return this.noCodeFeaturesField;
            }
            set {
                this.noCodeFeaturesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoCodeFeaturesSpecified {
            get {
                return this.noCodeFeaturesFieldSpecified;
            }
            set {
                this.noCodeFeaturesFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("SoftFeature", IsNullable=false)]
        public softFeature_t[] SoftFeatures {
            get {
                return this.softFeaturesField;
            }
            set {
                this.softFeaturesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SoftFeaturesSpecified {
            get {
                return this.softFeaturesFieldSpecified;
            }
            set {
                this.softFeaturesFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class memoryConfig_t {
        
        private bool hasBB_RAMField;
        
        private bool hasBB_RAMFieldSpecified;
        
        private bool supportsSDMemoryCardField;
        
        private bool supportsSDMemoryCardFieldSpecified;
        
        private int maxVRsField;
        
        private bool maxVRsFieldSpecified;
        
        private uint maxTableEntriesField;
        
        private bool maxTableEntriesFieldSpecified;
        
        private bool hasAutoEPROMField;
        
        private bool hasAutoEPROMFieldSpecified;

        public memoryConfig_t() {
            this.hasBB_RAMField = true;
            this.supportsSDMemoryCardField = false;
            this.maxVRsField = 1024;
            this.maxTableEntriesField = 160000;
            this.hasAutoEPROMField = false;
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool HasBB_RAM {
            get {
                return this.hasBB_RAMField;
            }
            set {
                this.hasBB_RAMField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasBB_RAMSpecified {
            get {
                return this.hasBB_RAMFieldSpecified;
            }
            set {
                this.hasBB_RAMFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SupportsSDMemoryCard {
            get {
                return this.supportsSDMemoryCardField;
            }
            set {
                this.supportsSDMemoryCardField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportsSDMemoryCardSpecified {
            get {
                return this.supportsSDMemoryCardFieldSpecified;
            }
            set {
                this.supportsSDMemoryCardFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(1024)]
        public int MaxVRs {
            get {
                return this.maxVRsField;
            }
            set {
                this.maxVRsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxVRsSpecified {
            get {
                return this.maxVRsFieldSpecified;
            }
            set {
                this.maxVRsFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "160000")]
        public uint MaxTableEntries {
            get {
                return this.maxTableEntriesField;
            }
            set {
                this.maxTableEntriesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxTableEntriesSpecified {
            get {
                return this.maxTableEntriesFieldSpecified;
            }
            set {
                this.maxTableEntriesFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HasAutoEPROM {
            get {
                return this.hasAutoEPROMField;
            }
            set {
                this.hasAutoEPROMField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasAutoEPROMSpecified {
            get {
                return this.hasAutoEPROMFieldSpecified;
            }
            set {
                this.hasAutoEPROMFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class ioConfig_t {
        
        private Analogue_t analogueField;
        
        private bool analogueFieldSpecified;
        
        private Digital_t digitalField;
        
        private bool digitalFieldSpecified;
        
        private bool supportsCANopenIOField;
        
        private bool supportsCANopenIOFieldSpecified;

        public ioConfig_t() {
            this.supportsCANopenIOField = true;
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool SupportsCANopenIO {
            get {
                return this.supportsCANopenIOField;
            }
            set {
                this.supportsCANopenIOField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportsCANopenIOSpecified {
            get {
                return this.supportsCANopenIOFieldSpecified;
            }
            set {
                this.supportsCANopenIOFieldSpecified = value;
            }
        }

        public Analogue_t Analogue {
            get {
                return this.analogueField;
            }
            set {
                this.analogueField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnalogueSpecified {
            get {
                return this.analogueFieldSpecified;
            }
            set {
                this.analogueFieldSpecified = value;
            }
        }

        public Digital_t Digital {
            get {
                return this.digitalField;
            }
            set {
                this.digitalField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DigitalSpecified {
            get {
                return this.digitalFieldSpecified;
            }
            set {
                this.digitalFieldSpecified = value;
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="triomotion:controllers:commonData")]
        public partial class Analogue_t {
            
            private int totalChannelsField;
            
            private bool totalChannelsFieldSpecified;
            
            private int builtInInputsField;
            
            private bool builtInInputsFieldSpecified;
            
            private analogueInput_t builtInInputTypeField;
            
            private bool builtInInputTypeFieldSpecified;
            
            private analogueInput_t externalInputTypeField;
            
            private bool externalInputTypeFieldSpecified;

            public Analogue_t() {
                this.totalChannelsField = 36;
                this.builtInInputsField = 0;
                this.builtInInputTypeField = analogueInput_t.None;
                this.externalInputTypeField = analogueInput_t.None;
            }

            [System.ComponentModel.DefaultValueAttribute(36)]
            public int TotalChannels {
                get {
                    return this.totalChannelsField;
                }
                set {
                    this.totalChannelsField = value;
                }
            }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool TotalChannelsSpecified {
                get {
                    return this.totalChannelsFieldSpecified;
                }
                set {
                    this.totalChannelsFieldSpecified = value;
                }
            }

            [System.ComponentModel.DefaultValueAttribute(0)]
            public int BuiltInInputs {
                get {
                    return this.builtInInputsField;
                }
                set {
                    this.builtInInputsField = value;
                }
            }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool BuiltInInputsSpecified {
                get {
                    return this.builtInInputsFieldSpecified;
                }
                set {
                    this.builtInInputsFieldSpecified = value;
                }
            }

            [System.ComponentModel.DefaultValueAttribute(analogueInput_t.None)]
            public analogueInput_t BuiltInInputType {
                get {
                    return this.builtInInputTypeField;
                }
                set {
                    this.builtInInputTypeField = value;
                }
            }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool BuiltInInputTypeSpecified {
                get {
                    return this.builtInInputTypeFieldSpecified;
                }
                set {
                    this.builtInInputTypeFieldSpecified = value;
                }
            }

            [System.ComponentModel.DefaultValueAttribute(analogueInput_t.None)]
            public analogueInput_t ExternalInputType {
                get {
                    return this.externalInputTypeField;
                }
                set {
                    this.externalInputTypeField = value;
                }
            }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool ExternalInputTypeSpecified {
                get {
                    return this.externalInputTypeFieldSpecified;
                }
                set {
                    this.externalInputTypeFieldSpecified = value;
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="triomotion:controllers:commonData")]
        public partial class Digital_t {
            
            private int totalChannelsField;
            
            private bool totalChannelsFieldSpecified;
            
            private int firstExternalChannelField;
            
            private bool firstExternalChannelFieldSpecified;
            
            private int numBanksToFetchAtOnceField;
            
            private bool numBanksToFetchAtOnceFieldSpecified;
            
            private digitalIOConfiguration_t configurationField;
            
            private bool configurationFieldSpecified;
            
            private extraDigitalIOConfiguration_t extraConfigurationField;
            
            private bool extraConfigurationFieldSpecified;

            public Digital_t() {
                this.totalChannelsField = 1024;
                this.firstExternalChannelField = 16;
                this.numBanksToFetchAtOnceField = 4;
                this.configurationField = digitalIOConfiguration_t.Normal;
                this.extraConfigurationField = extraDigitalIOConfiguration_t.Linked;
            }

            [System.ComponentModel.DefaultValueAttribute(1024)]
            public int TotalChannels {
                get {
                    return this.totalChannelsField;
                }
                set {
                    this.totalChannelsField = value;
                }
            }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool TotalChannelsSpecified {
                get {
                    return this.totalChannelsFieldSpecified;
                }
                set {
                    this.totalChannelsFieldSpecified = value;
                }
            }

            [System.ComponentModel.DefaultValueAttribute(16)]
            public int FirstExternalChannel {
                get {
                    return this.firstExternalChannelField;
                }
                set {
                    this.firstExternalChannelField = value;
                }
            }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool FirstExternalChannelSpecified {
                get {
                    return this.firstExternalChannelFieldSpecified;
                }
                set {
                    this.firstExternalChannelFieldSpecified = value;
                }
            }

            [System.ComponentModel.DefaultValueAttribute(4)]
            public int NumBanksToFetchAtOnce {
                get {
                    return this.numBanksToFetchAtOnceField;
                }
                set {
                    this.numBanksToFetchAtOnceField = value;
                }
            }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool NumBanksToFetchAtOnceSpecified {
                get {
                    return this.numBanksToFetchAtOnceFieldSpecified;
                }
                set {
                    this.numBanksToFetchAtOnceFieldSpecified = value;
                }
            }

            [System.ComponentModel.DefaultValueAttribute(digitalIOConfiguration_t.Normal)]
            public digitalIOConfiguration_t Configuration {
                get {
                    return this.configurationField;
                }
                set {
                    this.configurationField = value;
                }
            }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool ConfigurationSpecified {
                get {
                    return this.configurationFieldSpecified;
                }
                set {
                    this.configurationFieldSpecified = value;
                }
            }

            [System.ComponentModel.DefaultValueAttribute(extraDigitalIOConfiguration_t.Linked)]
            public extraDigitalIOConfiguration_t ExtraConfiguration {
                get {
                    return this.extraConfigurationField;
                }
                set {
                    this.extraConfigurationField = value;
                }
            }

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool ExtraConfigurationSpecified {
                get {
                    return this.extraConfigurationFieldSpecified;
                }
                set {
                    this.extraConfigurationFieldSpecified = value;
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class commsbusConfig_t {
        
        private int commsSlotsField;
        
        private bool commsSlotsFieldSpecified;
        
        private bool hasCommsBusParameterField;
        
        private bool hasCommsBusParameterFieldSpecified;
        
        private bool hasExternalSlotsField;
        
        private bool hasExternalSlotsFieldSpecified;
        
        private int commsBussesField;
        
        private bool commsBussesFieldSpecified;

        public commsbusConfig_t() {
            this.commsSlotsField = 0;
            this.hasCommsBusParameterField = false;
            this.hasExternalSlotsField = false;
            this.commsBussesField = 1;
        }

        [System.ComponentModel.DefaultValueAttribute(0)]
        public int CommsSlots {
            get {
                return this.commsSlotsField;
            }
            set {
                this.commsSlotsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CommsSlotsSpecified {
            get {
                return this.commsSlotsFieldSpecified;
            }
            set {
                this.commsSlotsFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HasCommsBusParameter {
            get {
                return this.hasCommsBusParameterField;
            }
            set {
                this.hasCommsBusParameterField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasCommsBusParameterSpecified {
            get {
                return this.hasCommsBusParameterFieldSpecified;
            }
            set {
                this.hasCommsBusParameterFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HasExternalSlots {
            get {
                return this.hasExternalSlotsField;
            }
            set {
                this.hasExternalSlotsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasExternalSlotsSpecified {
            get {
                return this.hasExternalSlotsFieldSpecified;
            }
            set {
                this.hasExternalSlotsFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(1)]
        public int CommsBusses {
            get {
                return this.commsBussesField;
            }
            set {
                this.commsBussesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CommsBussesSpecified {
            get {
                return this.commsBussesFieldSpecified;
            }
            set {
                this.commsBussesFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class programsConfig_t {
        
        private int maxProgramsField;
        
        private bool maxProgramsFieldSpecified;
        
        private int maxProcessesField;
        
        private bool maxProcessesFieldSpecified;
        
        private int firstProcessIndexField;
        
        private bool firstProcessIndexFieldSpecified;
        
        private bool supportsGCodesField;
        
        private bool supportsGCodesFieldSpecified;
        
        private bool supportsIEC_61131Field;
        
        private bool supportsIEC_61131FieldSpecified;
        
        private bool canFastLoadProjectField;
        
        private bool canFastLoadProjectFieldSpecified;
        
        private bool canEditWhenProgramsRunningField;
        
        private bool canEditWhenProgramsRunningFieldSpecified;
        
        private int maxProgramNameLengthField;
        
        private bool maxProgramNameLengthFieldSpecified;
        
        private int maxVariableNameLengthField;
        
        private bool maxVariableNameLengthFieldSpecified;
        
        private int maxCharsPerLineField;
        
        private bool maxCharsPerLineFieldSpecified;

        public programsConfig_t() {
            this.firstProcessIndexField = 0;
            this.supportsGCodesField = false;
            this.supportsIEC_61131Field = false;
            this.canFastLoadProjectField = true;
            this.canEditWhenProgramsRunningField = false;
            this.maxProgramNameLengthField = 15;
            this.maxVariableNameLengthField = 32;
            this.maxCharsPerLineField = 120;
        }

        public int MaxPrograms {
            get {
                return this.maxProgramsField;
            }
            set {
                this.maxProgramsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxProgramsSpecified {
            get {
                return this.maxProgramsFieldSpecified;
            }
            set {
                this.maxProgramsFieldSpecified = value;
            }
        }

        public int MaxProcesses {
            get {
                return this.maxProcessesField;
            }
            set {
                this.maxProcessesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxProcessesSpecified {
            get {
                return this.maxProcessesFieldSpecified;
            }
            set {
                this.maxProcessesFieldSpecified = value;
            }
        }

        public int FirstProcessIndex {
            get {
                return this.firstProcessIndexField;
            }
            set {
                this.firstProcessIndexField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstProcessIndexSpecified {
            get {
                return this.firstProcessIndexFieldSpecified;
            }
            set {
                this.firstProcessIndexFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SupportsGCodes {
            get {
                return this.supportsGCodesField;
            }
            set {
                this.supportsGCodesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportsGCodesSpecified {
            get {
                return this.supportsGCodesFieldSpecified;
            }
            set {
                this.supportsGCodesFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SupportsIEC_61131 {
            get {
                return this.supportsIEC_61131Field;
            }
            set {
                this.supportsIEC_61131Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SupportsIEC_61131Specified {
            get {
                return this.supportsIEC_61131FieldSpecified;
            }
            set {
                this.supportsIEC_61131FieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CanFastLoadProject {
            get {
                return this.canFastLoadProjectField;
            }
            set {
                this.canFastLoadProjectField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CanFastLoadProjectSpecified {
            get {
                return this.canFastLoadProjectFieldSpecified;
            }
            set {
                this.canFastLoadProjectFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CanEditWhenProgramsRunning {
            get {
                return this.canEditWhenProgramsRunningField;
            }
            set {
                this.canEditWhenProgramsRunningField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CanEditWhenProgramsRunningSpecified {
            get {
                return this.canEditWhenProgramsRunningFieldSpecified;
            }
            set {
                this.canEditWhenProgramsRunningFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(15)]
        public int MaxProgramNameLength {
            get {
                return this.maxProgramNameLengthField;
            }
            set {
                this.maxProgramNameLengthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxProgramNameLengthSpecified {
            get {
                return this.maxProgramNameLengthFieldSpecified;
            }
            set {
                this.maxProgramNameLengthFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(32)]
        public int MaxVariableNameLength {
            get {
                return this.maxVariableNameLengthField;
            }
            set {
                this.maxVariableNameLengthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxVariableNameLengthSpecified {
            get {
                return this.maxVariableNameLengthFieldSpecified;
            }
            set {
                this.maxVariableNameLengthFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(120)]
        public int MaxCharsPerLine {
            get {
                return this.maxCharsPerLineField;
            }
            set {
                this.maxCharsPerLineField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxCharsPerLineSpecified {
            get {
                return this.maxCharsPerLineFieldSpecified;
            }
            set {
                this.maxCharsPerLineFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class communicationsConfig_t {
        
        private commsInterface_t[] builtInInterfacesField;
        
        private bool builtInInterfacesFieldSpecified;
        
        private int ethernetTCP_ACKTimeout_msField;
        
        private bool ethernetTCP_ACKTimeout_msFieldSpecified;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Interface", IsNullable=false)]
        public commsInterface_t[] BuiltInInterfaces {
            get {
                return this.builtInInterfacesField;
            }
            set {
                this.builtInInterfacesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BuiltInInterfacesSpecified {
            get {
                return this.builtInInterfacesFieldSpecified;
            }
            set {
                this.builtInInterfacesFieldSpecified = value;
            }
        }

        public int EthernetTCP_ACKTimeout_ms {
            get {
                return this.ethernetTCP_ACKTimeout_msField;
            }
            set {
                this.ethernetTCP_ACKTimeout_msField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EthernetTCP_ACKTimeout_msSpecified {
            get {
                return this.ethernetTCP_ACKTimeout_msFieldSpecified;
            }
            set {
                this.ethernetTCP_ACKTimeout_msFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class iec61131Function_t {
        
        private string nameField;
        
        private bool nameFieldSpecified;
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NameSpecified {
            get {
                return this.nameFieldSpecified;
            }
            set {
                this.nameFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    public partial class iec61131FunctionConfig_t {
        
        private iec61131Function_t[] functionsField;

        [System.Xml.Serialization.XmlArrayItemAttribute("Function", IsNullable=false)]
        public iec61131Function_t[] Functions {
            get {
                return this.functionsField;
            }
            set {
                this.functionsField = value;
            }
        }
    }
}
