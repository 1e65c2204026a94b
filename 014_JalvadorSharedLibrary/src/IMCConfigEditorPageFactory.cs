namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// This interface is used for machine configuration editor page extensions.
    /// Instances of this type are created in runtime by using MEF.
    /// </summary>
    public interface IMCConfigEditorPageFactory
    {
        /// <summary>
        /// Each call builds a new page for one editor instance.
        /// </summary>
        IMCConfigEditorPage CreatePage();
    }
}
