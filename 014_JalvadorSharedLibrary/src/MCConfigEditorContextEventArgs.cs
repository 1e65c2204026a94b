namespace Jalvador.SharedLibrary
{
    /// <summary>The parameter an MC_CONFIG editor context added or removed.</summary>
    public class MCConfigEditorContextEventArgs : System.EventArgs
    {
        public MCConfigEditorContextEventArgs(IMCConfigParameter parameter)
        {
            Parameter = parameter;
        }

        public IMCConfigParameter Parameter { get; private set; }
    }
}
