/*
 * Holds an EtherCAT device location as slot, device address and axis index, and packs them into
 * one 32-bit value used as a key.
 */
namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public class EtherCATDeviceAddress
    {
        public int slotIndex, axisIndex;
        public uint deviceAddress;

        public uint CombinedAddress
        {
            get
            {
                // Bits 0–15 hold the device address, bits 16–23 the slot and bits 24–31 the axis.
                // For example, slot 1, device 0x1001 and axis -1 pack to 0xFF011001.
                return (deviceAddress & 0xFFFF) | (uint)(slotIndex << 16 & 0x00FF0000) | (uint)(axisIndex << 24 & unchecked((int)0xFF000000));
            }
            set
            {
                deviceAddress = value & 0xFFFF;
                // The sbyte casts sign-extend, so a stored 0xFF decodes back to -1.
                slotIndex = (sbyte)((value >> 16) & 0xFF);
                axisIndex = (sbyte)((value >> 24) & 0xFF);
            }
        }

        public EtherCATDeviceAddress(uint combinedAddress)
        {
            CombinedAddress = combinedAddress;
        }

        public EtherCATDeviceAddress(int slotIndex, uint deviceAddress, int axisIndex)
        {
            this.slotIndex = slotIndex;
            this.deviceAddress = deviceAddress;
            this.axisIndex = axisIndex;
        }
    }
}
