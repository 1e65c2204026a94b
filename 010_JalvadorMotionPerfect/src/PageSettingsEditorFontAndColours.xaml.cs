/*
 * Settings page for the program editor's fonts and colours, with a preview editor showing demo
 * code. Colour edits go through a customization layer over the shared colour scheme, while font
 * choices live on the preview editor itself. Saving copies both back to persistent storage and
 * notifies scheme listeners, reloading discards edits, and resetting restores defaults.
 */
using System.Windows;
using System.Windows.Media;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for PageSettingsEditor_FontAndColours.xaml
  /// </summary>
  public partial class PageSettingsEditor_FontAndColours : PageSettingsBase, System.ComponentModel.INotifyPropertyChanged
  {
    public EditorColorSchemeCustomization CustomizedColors { get; private set; }

    public PageSettingsEditor_FontAndColours()
    {
      TreePath = LocalResources.StringTable.TitleProgramEditorFontsAndColors;
      InitializeComponent();
      // Edits are made on this wrapper and reach the shared scheme instance through ApplyChanges
      // in SaveValues.
      CustomizedColors = new EditorColorSchemeCustomization(EditorColorScheme.Instance);
      // Setting the page as DataContext lets XAML bindings reach CustomizedColors.
      DataContext = this;
      __fontsComboBox.ItemsSource = EnumSystemFonts.FixedPitchFonts;
      __Editor.FontSize = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontSize;
      __Editor.FontFamily = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontFamily;
      __Editor.FontStyle = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontStyle;
      __Editor.FontWeight = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontWeight;

      // The demo code is coloured through the customization, so the preview shows colour edits
      // before they are saved.
      __Editor.LoadDemoCode(ProgramType_t.basic, CustomizedColors);
    }

    #region INotifyPropertyChanged Support
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    protected void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
    #endregion
    public override void SaveValues()
    {
      // Changes must be applied to the shared scheme before SaveScheme, otherwise the saved scheme
      // would not include them.
      CustomizedColors.ApplyChanges();//#MPBUG061

      EditorColorScheme.Instance.SaveScheme();

      Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontSize = __Editor.FontSize;
      Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontFamily = __Editor.FontFamily;
      Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontStyle = __Editor.FontStyle;
      Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontWeight = __Editor.FontWeight;

      Jalvador.MotionPerfect.Properties.EditorSettings.Default.Save();

      // Raised last, after both colours and fonts are stored, so listeners see the saved values.
      EditorColorScheme.Instance.RaiseSchemeChanged(this);
    }

    public override void ReloadValues()
    {
      CustomizedColors.Reload();
      Jalvador.MotionPerfect.Properties.EditorSettings.Default.Reload();
      __Editor.FontSize = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontSize;
      __Editor.FontFamily = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontFamily;
      __Editor.FontStyle = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontStyle;
      __Editor.FontWeight = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontWeight;
      // Unlike the constructor, reloading also restores the sidebar and line-number flags on the
      // preview.
      __Editor.ShowLineFeatures = Jalvador.MotionPerfect.Properties.EditorSettings.Default.ShowSidebar;
      __Editor.ShowLineNumbers = Jalvador.MotionPerfect.Properties.EditorSettings.Default.ShowLineNumbers;
    }

    public override void ResetValues()
    {
      // Defaults are loaded into the shared scheme first so that the customization reloads from
      // them; the change is announced at once rather than on save.
      EditorColorScheme.Instance.LoadDefaults();
      CustomizedColors.Reload();
      Jalvador.MotionPerfect.Properties.EditorSettings.Default.Reset();
      __Editor.FontSize = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontSize;
      __Editor.FontFamily = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontFamily;
      __Editor.FontStyle = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontStyle;
      __Editor.FontWeight = Jalvador.MotionPerfect.Properties.EditorSettings.Default.FontWeight;
      __Editor.ShowLineFeatures = Jalvador.MotionPerfect.Properties.EditorSettings.Default.ShowSidebar;
      __Editor.ShowLineNumbers = Jalvador.MotionPerfect.Properties.EditorSettings.Default.ShowLineNumbers;
      EditorColorScheme.Instance.RaiseSchemeChanged(this);
    }
  }
}
