/*
 * Shows the analogue and digital IO of one intelligent device, narrowed down to the lines that
 * device claims. Two nested contexts reuse the controller's AnalogIOContext and DigitalIOContext,
 * but their GetLines overrides pass the base set of controller lines through the current device's
 * GetDeviceIO. InitFromDevice sets the device first, raises the change and then reinitialises both
 * contexts, so GetLines already sees the new device. SyncUpdate does nothing while no device is
 * set.
 */
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The analogue and digital IO of one intelligent device: the controller's IO lines that the
    /// device owns, shown and updated like the controller's own IO.
    /// </summary>
    public class IntelligentDeviceIOContext : NotifyPropertyChangedBase
    {
        private class DeviceAnalogIOContext : AnalogIOContext
        {
            private readonly IntelligentDeviceIOContext _owner;

            public DeviceAnalogIOContext(IntelligentDeviceIOContext owner, IController controller, AsyncActionHelper asyncHelper)
                : base(controller, asyncHelper)
            {
                _owner = owner;
            }

            protected override IEnumerable<IIOLine> GetLines()
            {
                // With no device this returns null instead of the controller's full set, so a
                // cleared context shows none of the controller's own lines; otherwise the device
                // picks its lines out of base.GetLines().
                return _owner.Device == null ? null : _owner.Device.GetDeviceIO(base.GetLines());
            }
        }

        private class DeviceDigitalIOContext : DigitalIOContext
        {
            private readonly IntelligentDeviceIOContext _owner;

            public DeviceDigitalIOContext(IntelligentDeviceIOContext owner, IController controller, AsyncActionHelper asyncHelper)
                : base(controller, asyncHelper)
            {
                _owner = owner;
            }

            protected override IEnumerable<IIOLine> GetLines()
            {
                return _owner.Device == null ? null : _owner.Device.GetDeviceIO(base.GetLines());
            }
        }

        public IntelligentDeviceIOContext(IController controller, AsyncActionHelper asyncHelper)
        {
            // Each nested context keeps a reference back to this owner, so it reads Device when
            // lines are fetched rather than a value captured here.
            Analog = new DeviceAnalogIOContext(this, controller, asyncHelper);
            Digital = new DeviceDigitalIOContext(this, controller, asyncHelper);
        }

        public AnalogIOContext Analog { get; private set; }
        public DigitalIOContext Digital { get; private set; }
        public IIntelligentIODevice Device { get; private set; }

        /// <summary>Shows the lines of the given device.</summary>
        public void InitFromDevice(IIntelligentIODevice device)
        {
            // Device must be set before the InitLines calls below, because both GetLines overrides
            // read it.
            Device = device;
            NotifyPropertyChanged("Device");
            Analog.InitLines();
            Digital.InitLines();
        }

        /// <summary>Shows no lines.</summary>
        public void Clear()
        {
            InitFromDevice(null);
        }

        public void SyncUpdate(ICommunicationsContext context)
        {
            // Skips updating both contexts while no device is shown, for example after Clear.
            if (Device == null)
                return;
            Analog.SyncUpdate(context);
            Digital.SyncUpdate(context);
        }
    }
}
