/*
 * Represents a single axis of a drive in the plug-in's device tree, taking its identity and tool
 * window from the owning PanasonicRTEXDrive. ProductName and SerialNo are fetched lazily from the
 * drive the first time they are read and cached in the base class. When the fetch cannot complete
 * yet, the property is registered for a delayed update and null is returned meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    internal class PanasonicRTEXAxis : IntelligentAxisBase<PanasonicRTEXModuleControl, PanasonicRTEXDrive, PanasonicRTEXDrive, PanasonicRTEXAxis>
    {
        public override string ProductName
        {
            get
            {
                // Only a null cached name triggers a fetch, so each read retries until one
                // succeeds; after that the cached string is returned without touching the drive.
                if (base.ProductName == null)
                {
                    string val;
                    // App not running
                    if (Drive.AsyncFetchDriveInfo(0x010020, out val))
                    {
                        base.ProductName = val;
                    }
                    else
                    {
                        base.AddPropertyForDelayedUpdate("ProductName");
                    }
                }
                return base.ProductName;
            }
        }

        public override string SerialNo
        {
            get
            {
                // Same lazy pattern as ProductName, using a different drive info address.
                if (base.SerialNo == null)
                {
                    string val;
                    // App not running
                    if (Drive.AsyncFetchDriveInfo(0x010030, out val))
                    {
                        base.SerialNo = val;
                    }
                    else
                    {
                        base.AddPropertyForDelayedUpdate("SerialNo");
                    }
                }
                return base.SerialNo;
            }
        }

        public PanasonicRTEXAxis(PanasonicRTEXDrive drive)
            : base(drive, drive.Axis)
        {
            UriSmallImage = new Uri("/ModulePanasonicRTEX.MPV3PlugIn;component/Images/Motor_Unknown.png", UriKind.RelativeOrAbsolute);
            UriBigImage = new Uri("/ModulePanasonicRTEX.MPV3PlugIn;component/Images/Motor_Unknown_big.png", UriKind.RelativeOrAbsolute);
            ToolTip = PanasonicRTEXPlugIn.Instance.Resources["AxisToolTip"];
        }

        /// <summary>
        /// No axis-specific initialization is done; returning true reports success without changing
        /// childrenNeedInit.
        /// </summary>
        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            return true;
        }

        public override IEnumerable<connectorInfo_t> ConnectorsInfo
        {
            get
            {
                return null;
            }
        }

        public override void OpenToolWindow()
        {
            Drive.OpenToolWindow();
        }
    }
}
