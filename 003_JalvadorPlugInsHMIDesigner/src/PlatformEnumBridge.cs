using i = Jalvador.CommunicationsLibrary.HMI_SERVER;
using t = Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Maps HmiPlatform to TGDLib Platform. Any value other than WindowsDesktop or WindowsCE becomes
    /// WindowsCE.
    /// </summary>
    public static class PlatformEnumBridge
    {
        public static t.Platform ToHmiEnum(this i.HmiPlatform value)
        {
            // Must come from TgdLib namespace
            if(value == i.HmiPlatform.WindowsDesktop) { return t.Platform.WindowsDesktop; }
            else if(value == i.HmiPlatform.WindowsCE) { return t.Platform.WindowsCE; }
            return t.Platform.WindowsCE;
        }
    }
}
