/*
 * Drive value tied to a device parameter description, exposing its name and reset requirement,
 * while the address comes from the subclass.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    public class ParamDriveValue : DriveValue
    {
        public ParamDriveValue(deviceParameter_t info, uint valueIndex)
            : base(valueIndex)
        {
            // Info is set only here, so after a successful construction Name and
            // ChangeRequiresReset always have a description to read.
            if (info == null) throw new ArgumentNullException("info");

            Info = info;
        }

        public string Name
        {
            get
            {
                if (Info != null)
                    return Info.name;

                return null;
            }
        }

        public bool ChangeRequiresReset { get { return Info.requiresReset; } }

        public deviceParameter_t Info { get; private set; }
    }
}
