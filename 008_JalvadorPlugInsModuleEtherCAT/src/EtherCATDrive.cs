/*
 * Specialises the EtherCAT slave for devices that have axes, creating one EtherCATAxis for each
 * described axis that matches an axis of the module's controller. Device.Create builds this class
 * whenever the slave description lists at least one axis.
 */
using System;
using System.Linq;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using static Jalvador.CommunicationsLibrary.IOSPACE;
using Jalvador.SharedLibrary;

using CO = Jalvador.CommunicationsLibrary.CO;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;
using System.Windows;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Exposes the module control as its controller through Control.
    /// </summary>
    class EtherCATDrive : EtherCATDevice, IIntelligentDrive
    {
        public IControllerModuleControl Control { get { return ModuleControl; } }

        public EtherCATDrive(EtherCATModuleControl moduleControl, DeviceInfo_t device) :
            base(moduleControl, device)
        {
            if (device.axes != null && device.axes.Length > 0)
            {
                // Inner join on axis number: a described axis with no controller axis of the same
                // Index gets no EtherCATAxis.
                foreach (var axisP in from axisDev in device.axes
                                      join axisCtrl in moduleControl.Module.Controller.Axes on axisDev.axis_no equals axisCtrl.Index
                                      select new
                                      {
                                          axisCtrl,
                                          axisDev
                                      })
                    {
                        // The new axis is not stored here; it receives this drive, the controller
                        // axis and the axis description.
                        new EtherCATAxis(this, axisP.axisCtrl, axisP.axisDev);
                    }
            }
        }


        /// <summary>
        /// Initialization succeeds only if the base does, which currently always returns true.
        /// </summary>
        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            if (!base.InitializeCore(remote, force, ref childrenNeedInit, context))
            {
                return false;
            }

            return true;
        }
    }
}
