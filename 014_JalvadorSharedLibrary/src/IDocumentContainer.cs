namespace Jalvador.SharedLibrary
{
    /// <summary>The docked window that holds one document control (implemented by the IDE's DocumentContainer).</summary>
    public interface IDocumentContainer
    {
        IMainWindow MainWindow { get; }
        IDocumentControl Content { get; set; }
        object DataContext { get; set; }
        bool CanClose { get; set; }
        /// <summary>The document is shown locked (read only).</summary>
        bool IsLocked { get; set; }
        void Install();
        void Activate();
        void Close();

        string Title { get; set; }
        bool IsActiveContent { get; }
        event System.EventHandler<System.ComponentModel.CancelEventArgs> Closing;
        event System.EventHandler Closed;
        event System.EventHandler ContentChanged;
        event System.EventHandler IsActiveContentChanged;
        void SetTitleBinding(System.Windows.Data.BindingBase binding);
    }
}
