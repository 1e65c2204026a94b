namespace Jalvador.SharedLibrary
{
    /// <summary>A drive among a module's devices (its parent, initialization and state come from IModuleControl).</summary>
    public interface IIntelligentDrive : IModuleControl
    {
    }
}
