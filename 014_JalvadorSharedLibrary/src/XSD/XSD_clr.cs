/*
 * Declares the enumerations XmlSerializer uses for values in the schema namespaces named by each
 * XmlType attribute. A member's XML text is its C# name unless an XmlEnum attribute supplies other
 * text, which carries labels that cannot be identifiers, such as 1200, 250us or RS-485, 4 wire.
 * Members without an explicit value count up from zero in declaration order, so reordering them
 * changes their integers but not their XML text. Explicit values match the label numbers for baud
 * rate, data bits and stop bits. In serialLine_t they do not: RS_232 is 3 after 0 and 1.
 */
namespace Jalvador.SharedLibrary.XSD
{
    using System.Xml.Serialization;


    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:axisData")]
    [System.SerializableAttribute()]
    public enum axisOperatingMode_t
    {
        
        /// <remarks/>
        Default,
        
        /// <remarks/>
        Position,
        
        /// <remarks/>
        Speed,
        
        /// <remarks/>
        Torque,
        
        /// <remarks/>
        Open,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:axisData")]
    [System.SerializableAttribute()]
    public enum axisSelect_t
    {
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        Local,
        
        /// <remarks/>
        CANDrive,
        
        /// <remarks/>
        CANopenDrive,
        
        /// <remarks/>
        SLMDrive,
        
        /// <remarks/>
        PLMDrive,
        
        /// <remarks/>
        SercosDrive,
        
        /// <remarks/>
        MechatrolinkDrive,
        
        /// <remarks/>
        RTEXDrive,
        
        /// <remarks/>
        RTEXDriveNA,
        
        /// <remarks/>
        EtherCATDrive,
        
        /// <remarks/>
        G5Drive,
    }

    /// <summary>
    /// Determines the controller's communication link to an attached PC.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum commsLink_t
    {
        /// <summary>
        /// Ethernet is zero and so the default for an unset field of this type. XML holds the
        /// member name, so renaming a member changes the text written. Text that matches no member
        /// makes XmlSerializer throw when it reads.
        /// </summary>
        Ethernet,
        /// <summary>
        /// Serial is one and USB two, numbered only by their order here.
        /// </summary>
        Serial,
        USB,
        /// <summary>
        /// PCI is three; inserting a member above it would shift its integer value but not its XML
        /// name.
        /// </summary>
        PCI,
    }

    /// <summary>
    /// For Internal access bit setting
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum dataArea_t
    {
        
        /// <remarks/>
        VR,
        
        /// <remarks/>
        TABLE,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
    [System.SerializableAttribute()]
    public enum deviceParameterType_t
    {
        
        /// <remarks/>
        parameter,
        
        /// <remarks/>
        monitor,
    }

    /// <summary>
    /// No XmlEnum attributes appear here, so underscored names such as IO_Linked are written to XML
    /// exactly as spelled. Normal, being zero, is the default.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum digitalIOConfiguration_t
    {
        
        /// <remarks/>
        Normal,
        
        /// <remarks/>
        IO_Linked,
        
        /// <remarks/>
        IO_Split,
        
        /// <remarks/>
        In,
        
        /// <remarks/>
        Out,
    }


    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
    [System.SerializableAttribute()]
    public enum driveType_t
    {
        
        /// <remarks/>
        RTEX,
        
        /// <remarks/>
        SERCOS,
        
        /// <remarks/>
        EtherCAT,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum extraDigitalIOConfiguration_t
    {
        
        /// <remarks/>
        Linked,
        
        /// <remarks/>
        Separated,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
    [System.SerializableAttribute()]
    public enum imageSize_t
    {
        
        /// <remarks/>
        verysmall,
        
        /// <remarks/>
        small,
        
        /// <remarks/>
        medium,
        
        /// <remarks/>
        large,
        
        /// <remarks/>
        extralarge,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum modbusTcpMode_t
    {
        
        /// <remarks/>
        Integer,
        
        /// <remarks/>
        Float,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
    [System.SerializableAttribute()]
    public enum paramDataType_t
    {
        
        /// <summary>
        /// The @ prefix escapes C# keywords, so these members are named bool, byte and so on, and
        /// those plain names are their XML text. bool is zero and therefore the value of
        /// default(paramDataType_t).
        /// </summary>
        @bool,
        
        /// <remarks/>
        @byte,
        
        /// <remarks/>
        @sbyte,
        
        /// <remarks/>
        @short,
        
        /// <remarks/>
        @ushort,
        
        /// <summary>
        /// int is 5, counted from bool at 0 through byte, sbyte, short and ushort; the numbers
        /// follow declaration order, not data size.
        /// </summary>
        @int,
        
        /// <remarks/>
        @uint,
        
        /// <summary>
        /// long is 7 and ulong 8; adding a member anywhere above them moves both numbers.
        /// </summary>
        @long,
        
        /// <remarks/>
        @ulong,
        
        /// <summary>
        /// string is 9, between the integer kinds at 1 to 8 and float, so no single numeric range
        /// selects every numeric kind without also catching string.
        /// </summary>
        @string,
        
        /// <summary>
        /// float is 10, numbered after string because it is declared after it.
        /// </summary>
        @float,
        
        /// <summary>
        /// double is 11, the last kind before the list kinds.
        /// </summary>
        @double,
        
        /// <summary>
        /// intList is 12, the first of the list kinds.
        /// </summary>
        intList,
        
        /// <summary>
        /// stringList is 13.
        /// </summary>
        stringList,

        /// <summary>
        /// enumList is 14, and bitfield after it is 15.
        /// </summary>
        enumList,

        /// <remarks>A set of bit flags (read and written as an integer).</remarks>
        bitfield,

        /// <summary>
        /// unknown is set to minus one, outside the 0 to 15 run, so it does not shift any other
        /// member. An unset field still reads as bool, not unknown, because bool holds zero.
        /// </summary>
        unknown=-1

    }

    /// <summary>
    /// all is zero, so an unset field of this type reads as all rather than none; read is 1, write
    /// 2 and none 3.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:driveparams:unified")]
    [System.SerializableAttribute()]
    public enum readWriteAccess_t
    {
        
        /// <remarks/>
        all,
        
        /// <remarks/>
        read,
        
        /// <remarks/>
        write,
        
        /// <remarks/>
        none,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum serialBaudeRate_t
    {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1200")]
        _1200=1200,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("2400")]
        _2400=2400,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("4800")]
        _4800=4800,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("9600")]
        _9600=9600,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("19200")]
        _19200=19200,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("38400")]
        _38400=38400,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum serialDataBits_t
    {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("7")]
        _7=7,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("8")]
        _8=8,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum serialLine_t
    {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("RS-485, 4 wire")]
        RS_485_4_wire,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("RS-485, 2 wire")]
        RS_485_2_wire,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("RS-232")]
        RS_232=3,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum serialParity_t
    {
        
        /// <remarks/>
        none,
        
        /// <remarks/>
        odd,
        
        /// <remarks/>
        even,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum serialPortMode_t
    {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("No handshake")]
        No_handshake,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("XON/XOFF handshake")]
        XON_XOFF_handshake,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Break ON")]
        Break_On,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Break OFF")]
        Break_Off,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("MODBUS 16 bit Int")]
        MODBUS_16_bit_Int,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Hostlink Slave")]
        Hostlink_Slave,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Hostlink Master")]
        Hostlink_Master,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("MODBUS 32 bit IEEE float")]
        MODBUS_32_bit_IEEE_float,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Jalvador REMOTE")]
        Jalvador_REMOTE,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("MODBUS 32 bit int")]
        MODBUS_32_bit_int,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum serialStopBits_t
    {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        _1=1,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("2")]
        _2=2,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum servoPeriodRestriction_t
    {
        
        /// <remarks/>
        All,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("250us")]
        Item250us,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("500us")]
        Item500us,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("1ms")]
        Item1ms,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("2ms")]
        Item2ms,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum analogueInput_t
    {
        
        /// <remarks/>

        None,
        /// <remarks/>
        Unipolar10Bit,
        
        /// <remarks/>
        Bipolar10Bit,
        
        /// <remarks/>
        Unipolar12Bit ,
        
        /// <remarks/>
        Bipolar12Bit,
        
        /// <remarks/>
        Unipolar16Bit,
        
        /// <remarks/>
        Bipolar16Bit,

        /// <remarks/>
        PositiveOnlyStepper12Bit,

        /// <remarks/>
        PositiveAndNegativeStepper12Bit,
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="triomotion:controllers:commonData")]
    [System.SerializableAttribute()]
    public enum analogueInputGroup_t
    {
        
        /// <remarks/>
        None,

        /// <remarks/>
        Base,
        
        /// <remarks/>
        Daughter,
        
        /// <remarks/>
        External,
    }
}
