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
    }
}
