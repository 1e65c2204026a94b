namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An axis driven by a device of a fieldbus module: a part of its drive, and one of the
    /// module's axes.
    /// </summary>
    public abstract class IntelligentAxisBase<TModuleControl, TDevice, TDrive, TAxis> : IntelligentDeviceBase<TModuleControl, TDevice, TAxis>
        where TModuleControl : ControllerModuleControlBase<TDevice, TAxis>
        where TDevice : IntelligentDeviceBase<TModuleControl, TDevice, TAxis>
        where TDrive : TDevice
        where TAxis : class, IModuleControl
    {
        protected IntelligentAxisBase(TDrive drive, IAxis axis)
            : base(drive.ModuleControl, drive)
        {
            Drive = drive;
            Axis = axis;
            drive.AddChild(this);
            drive.ModuleControl.AddAxis(this as TAxis);
        }

        public TDrive Drive { get; private set; }

        public IAxis Axis { get; private set; }
    }
}
