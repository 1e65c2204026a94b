namespace Jalvador.SharedLibrary
{
    /// <summary>A factory a plug-in registers with the host on initialization and unregisters on disposal.</summary>
    public interface IFactoryBase
    {
        void Register();
        void Unregister();
    }
}
