/*
 * Settings page for the terminal. It fills a font list with fixed-pitch system fonts, shows sample
 * text from an embedded resource in a preview, and hands save, reload and reset to
 * TerminalSettings.Default.
 */
using System.Windows.Controls;

using Jalvador.SharedLibrary;


using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettings_Terminal.xaml
    /// </summary>
    public partial class PageSettings_Terminal : PageSettingsBase
    {
        public PageSettings_Terminal()
        {
            TreePath = LocalResources.StringTable.TitleTerminal;
            InitializeComponent();

            __fontsComboBox.ItemsSource = EnumSystemFonts.FixedPitchFonts;
            
            var sampleTextUri = new System.Uri("/MotionPerfectV3;component/ApplicationSettings/TerminalSampleText.txt", System.UriKind.RelativeOrAbsolute);
           
            // Both the resource stream and its reader are disposed once the whole sample text has
            // been read into the preview.
            using(var stream = System.Windows.Application.GetResourceStream(sampleTextUri).Stream)
            {
                using(var reader = new System.IO.StreamReader(stream))
                {
                    __Preview.Text = reader.ReadToEnd();
                }
            };
        }
        
        public override void SaveValues() 
        {
            TerminalSettings.Default.Save();
        }
        
        public override void ReloadValues()
        {
            TerminalSettings.Default.Reload();
        }

        public override void ResetValues() 
        {
            TerminalSettings.Default.Reset();
        }

      private void MaxCharsTextBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         // The guard skips updates until __Preview has been created.
         if(__Preview != null)
         {
            int maxchars = TerminalSettings.Default.MaxCharsPerLine;
            // Only text that parses as an integer changes the preview, so "80" sets 80 columns,
            // while text such as "abc" leaves the previous column count.
            if(int.TryParse(((TextBox)sender).Text, out maxchars))
            {
               __Preview.TerminalColumns = maxchars;
            }
         }
      }
    }
}
