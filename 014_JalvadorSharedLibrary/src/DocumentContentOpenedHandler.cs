namespace Jalvador.SharedLibrary
{
    /// <summary>Raised by the main window when a document control has been opened (woken) for some content.</summary>
    public delegate void DocumentContentOpenedHandler(IMainWindow sender, IDocumentControl documentControl);
}
