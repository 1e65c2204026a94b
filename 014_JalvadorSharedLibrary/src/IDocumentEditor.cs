namespace Jalvador.SharedLibrary
{
    /// <summary>A document control that edits a file and can save its unsaved changes.</summary>
    public interface IDocumentEditor
    {
        bool IsModified { get; }
        /// <summary>Returns false when the save failed; messageOnError shows the failure to the user.</summary>
        bool SaveDocument(bool messageOnError);
    }
}
