namespace Jalvador.SharedLibrary
{
    /// <summary>The control of a module fitted to the controller, with the module it controls.</summary>
    public interface IControllerModuleControl : IModuleControl
    {
        ControllerModule Module { get; }
        bool CanModifySTARTUP { get; }
        IntelligentDriveModuleViewModel CreateViewModel();
    }
}
