using i = Jalvador.CommunicationsLibrary.HMI_SERVER;
using t = Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Maps HmiPlatform to TGDLib Platform. Any value other than PIETAPC or SIGMAPC becomes
    /// eSIGMAPC.
    /// </summary>
    public static class PlatformEnumBridge
    {
        public static t.Platform ToHmiEnum(this i.HmiPlatform value)
        {
            // Must come from TgdLib namespace
            if(value == i.HmiPlatform.eHMI_PIETAPC) { return t.Platform.ePIETAPC; }
            else if(value == i.HmiPlatform.eHMI_SIGMAPC) { return t.Platform.eSIGMAPC; }
            return t.Platform.eSIGMAPC;
        }
    }
}
