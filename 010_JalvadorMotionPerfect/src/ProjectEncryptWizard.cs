/*
 * Static factory that assembles the wizard dialogs for the encryption workflows: storing a user
 * security code, generating validation keys, generating a project key, encrypting a project and
 * entering a project key. Each wizard comes from CreateDialog, which makes the shared
 * IEncryptionContext the DataContext so every page works on the same context. Pages then run in
 * the order they are added. Only the validation-key and project-key wizards attach a Finish
 * handler here, and only the project-key one sets a DialogResult from the context's state.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  public static class ProjectEncryptWizard
  {
    /// <summary>
    /// The default icon is used only when icon is null; each caller in this class passes its own
    /// Uri.
    /// </summary>
    private static WizardDialog CreateDialog(IEncryptionContext enc, string title, Uri icon)
    {
      WizardDialog wd = new WizardDialog();
      wd.DataContext = enc;
      wd.Title = title;
      wd.Icon = new BitmapImage((icon != null) ? icon : new Uri("pack://application:,,,/MotionPerfectV3;component/Images/ProjectEncryptor.PNG", UriKind.RelativeOrAbsolute));

      return wd;
    }

    public static Window CreateStoreUserKeyWizard(IEncryptionContext enc)
    {
      WizardDialog wd = CreateDialog(enc, LocalResources.StringTable.TitleStoreUserSecurityCode, new Uri("pack://application:,,,/JalvadorSharedLibrary;component/Images/StoreKeyToController_24.png", UriKind.RelativeOrAbsolute));

      // One help topic string is shared by both pages of this wizard.
      string helpTopic = "Project_Encryption_Storing_a_User_Secutirty_Code";

      // Both pages get isUserEncryptionPage true, so the wizard works on the user security code.
      wd.AddPage(new PageFEC(wd, isUserEncryptionPage: true, helpTopic: helpTopic));
      wd.AddPage(new PageStoreSecurityCode(wd, isUserEncryptionPage: true, helpTopic: helpTopic));

      return wd;
    }

    /// <summary>
    /// PageValidationKeys comes last, after the password, encryption-type and security-key pages.
    /// It produces no keys unless a password and the matching security code are set by then.
    /// </summary>
    public static Window CreateValidationKeyGenerationWizard(IEncryptionContext enc)
    {
      WizardDialog wd = CreateDialog(enc, LocalResources.StringTable.StrValidationKeys, new Uri("pack://application:,,,/MotionPerfectV3;component/Images/MultiKey_icon24.png", UriKind.RelativeOrAbsolute));

      string helpTopic = "Project_Encryption_Validation_Keys";
      wd.AddPage(new PageSetPassword(wd, LocalResources.StringTable.TitlePassword, LocalResources.StringTable.StrPasswordDescription, helpTopic));
      // The GenerateValidationKeys mode sets this page up for key generation instead of project
      // key work.
      wd.AddPage(new PageSelectEncryptionType(wd, PageSelectEncryptionType.PageMode.GenerateValidationKeys, helpTopic));
      wd.AddPage(new PageSecurityKey(wd, true, helpTopic));
      wd.AddPage(new PageValidationKeys(wd, helpTopic));

      // Finish only closes the window, with no DialogResult set.
      wd.Finish += (s, e) => wd.Close();

      return wd;
    }

    public static Window CreateProjectKeyGenerationWizard(IEncryptionContext enc)
    {
      WizardDialog wd = CreateDialog(enc, LocalResources.StringTable.StrControllerKey, new Uri("pack://application:,,,/MotionPerfectV3;component/Images/Key_icon24.png", UriKind.RelativeOrAbsolute));

      string helpTopic = "Project_Encryption_Generation_a_Project_Key";

      wd.AddPage(new PageSetPassword(wd, LocalResources.StringTable.TitlePassword, LocalResources.StringTable.StrPasswordDescription, helpTopic));
      wd.AddPage(new PageSelectEncryptionType(wd, helpTopic));
      wd.AddPage(new PageSecurityKey(wd, helpTopic));

      // DialogResult is true only when the context ends up with a non-empty ProjectKey, so the
      // caller can tell whether a key was produced.
      wd.Finish += (s, e) =>
      {
        wd.DialogResult = !string.IsNullOrEmpty(enc.ProjectKey);
        wd.Close();
      };

      return wd;
    }

    /// <summary>
    /// No Finish handler is attached, so finishing is left to the wizard's own handling.
    /// </summary>
    public static Window CreateProjectEncryptWizard(IEncryptionContext enc)
    {
      WizardDialog wd = CreateDialog(enc, LocalResources.StringTable.TitleProjectEncryptor, new Uri("pack://application:,,,/MotionPerfectV3;component/Images/EncryptProject24.png", UriKind.RelativeOrAbsolute));

      string helpTopic = "Project_Encryption_Encrypt_Project";

      wd.AddPage(new PageChooseProject(wd, helpTopic));
      wd.AddPage(new PageSetPassword(wd, LocalResources.StringTable.TitleProjectPassword, LocalResources.StringTable.StrEnterAPasswordForEncryptionDescription, helpTopic));
      wd.AddPage(new PageChooseTarget(wd, helpTopic));
      wd.AddPage(new PageEncryptionFinished(wd, helpTopic));

      return wd;
    }

    public static Window CreateEnterProjectKeyWizard(IEncryptionContext enc)
    {
      WizardDialog wd = CreateDialog(enc, LocalResources.StringTable.TitleProjectKey, new Uri("pack://application:,,,/JalvadorSharedLibrary;component/Images/StoreKeyToController_24.png", UriKind.RelativeOrAbsolute));

      string helpTopic = "Project_Encryption_Generation_a_Project_Key";
      // The SetProjectKey mode pairs this type page with PageSetProjectKey, which follows it.
      wd.AddPage(new PageSelectEncryptionType(wd, PageSelectEncryptionType.PageMode.SetProjectKey, helpTopic));
      wd.AddPage(new PageSetProjectKey(wd, true, helpTopic));

      return wd;
    }
  }
}
