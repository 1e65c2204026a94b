namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base of the item, tool and UI factories: Register and Unregister hand over to the overrides.
    /// </summary>
    public abstract class FactoryBase : IFactoryBase
    {
        public void Register()
        {
            OnRegister();
        }

        public void Unregister()
        {
            OnUnregister();
        }

        protected virtual void OnRegister()
        {
        }

        protected virtual void OnUnregister()
        {
        }
    }
}
