/*
 * Gives each kind of communication module a fixed integer code: zero for no board, then an
 * unbroken run from 20 to 93 in which unassigned codes still have placeholder members.
 */
namespace Jalvador.SharedLibrary
{
    public enum KnownModuleIDs
    {
        /// <summary>
        /// Zero is the only member below 20, so casting any number from 1 to 19 gives an unnamed
        /// value whose ToString is just the digits.
        /// </summary>
        eNoCommsBoard = 0,
        /// <summary>
        /// From here the codes rise by one with no gaps up to 93, so a range test of 20 to 93
        /// matches every nonzero member.
        /// </summary>
        eCANComms = 20,
        eUSBComms = 21,
        eSLMComms = 22,
        eProfiBusComms = 23,
        eSercosComms = 24,
        eEthernetComms = 25,
        eDAC4Comms = 26,
        eDAC8Comms = 27,
        eAnalogue8Comms = 28,
        eEnhancedCANComms = 29,
        eEthernetIPComms = 30,
        eMCXMechatrolink16Comms = 31,
        eMCXSercosComms = 32,
        eMCXFlexAxisComms = 33,
        eMCXProfibusComms = 34,
        eMCXDeviceNetComms = 35,
        eMCXMechatrolink4Comms = 36,
        ePanasonicRTEXComms = 37,
        eMCXCANopenComms = 38,
        eInternalAxisComms = 39,
        eFlexAxis4Comms = 40,
        eFlexAxis8Comms = 41,
        eEtherCATComms = 42,
        eSLMComms2 = 43,
        eFlexSSI8Comms = 44,
        eFlexAxis16Comms = 45,
        /// <summary>
        /// Placeholders fill 46 to 48 and 50 to 61, with 49 between them, so every code in the run
        /// maps to a named member.
        /// </summary>
        eUnallocatedComms46 = 46,
        eUnallocatedComms47 = 47,
        eUnallocatedComms48 = 48,
        ePSwitch48Comms = 49,
        eUnallocatedComms50 = 50,
        eUnallocatedComms51 = 51,
        eUnallocatedComms52 = 52,
        eUnallocatedComms53 = 53,
        eUnallocatedComms54 = 54,
        eUnallocatedComms55 = 55,
        eUnallocatedComms56 = 56,
        eUnallocatedComms57 = 57,
        eUnallocatedComms58 = 58,
        eUnallocatedComms59 = 59,
        eUnallocatedComms60 = 60,
        eUnallocatedComms61 = 61,
        /// <summary>
        /// Codes 62 through 93 use the AnyBUS prefix; from 74 upward the names carry only their
        /// number.
        /// </summary>
        eAnyBUSModuleEmpty = 62,
        eAnyBUSModuleRS232 = 63,
        eAnyBUSModuleRS422 = 64,
        eAnyBUSModuleUSB = 65,
        eAnyBUSModuleEthernetIP = 66,
        eAnyBUSModuleBluetooth = 67,
        eAnyBUSModuleZigbee = 68,
        eAnyBUSModuleWLAN = 69,
        eAnyBUSModuleRS485 = 70,
        eAnyBUSModuleProfibus = 71,
        eAnyBUSModuleCCLink = 72,
        eAnyBUSModuleDeviceNet = 73,
        eAnyBUSModule74 = 74,
        eAnyBUSModule75 = 75,
        eAnyBUSModule76 = 76,
        eAnyBUSModule77 = 77,
        eAnyBUSModule78 = 78,
        eAnyBUSModule79 = 79,
        eAnyBUSModule80 = 80,
        eAnyBUSModule81 = 81,
        eAnyBUSModule82 = 82,
        eAnyBUSModule83 = 83,
        eAnyBUSModule84 = 84,
        eAnyBUSModule85 = 85,
        eAnyBUSModule86 = 86,
        eAnyBUSModule87 = 87,
        eAnyBUSModule88 = 88,
        eAnyBUSModule89 = 89,
        eAnyBUSModule90 = 90,
        eAnyBUSModule91 = 91,
        eAnyBUSModule92 = 92,
        eAnyBUSModule93 = 93,
    }
}
