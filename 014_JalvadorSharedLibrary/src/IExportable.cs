namespace Jalvador.SharedLibrary
{
    /// <summary>An item whose content can be written to a file of the user's choice.</summary>
    public interface IExportable
    {
        void SaveToFile(string fileName);
    }
}
