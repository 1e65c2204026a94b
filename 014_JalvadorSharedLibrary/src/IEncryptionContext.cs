using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The state of the project encryption wizard that its pages bind to (implemented by the IDE's
    /// ProjectEncryptor): the main window, the security codes with their validation errors, the
    /// feature enable code, and help.
    /// </summary>
    public interface IEncryptionContext : INotifyPropertyChanged
    {
        IMainWindow MainWindow { get; }
        string OemSecurityCode { get; set; }
        string OemSecurityCodeError { get; }
        string UserSecurityCode { get; set; }
        string UserSecurityCodeError { get; }
        string FeatureEnableCode { get; set; }

        void LaunchHelp(string helpTopic);

        string SourceProjectPath { get; set; }
        IProject SourceProject { get; }
        string DestinationProjectPath { get; set; }
        FolderCleanupMode FolderCleanupMode { get; set; }
        ProjectEncryptionType EncryptionType { get; set; }
        string EncryptionGroup { get; set; }
        DataFieldMode EncryptionGroupMode { get; set; }
        string EncryptionGroupError { get; }
        string Password { get; set; }
        int MinPasswordLength { get; }
        string ProjectKey { get; }

        string ValidateProject(IProject project);
        void EncryptProject();
        void RegisterProjectItemEventHandler(PropertyChangedEventHandler handler);
        void UnregisterProjectItemEventHandler(PropertyChangedEventHandler handler);
    }
}
