/*
 * Language page whose title always includes the English word: " (Language)" is appended unless the
 * localized title already equals "Language" ignoring case. After loading and on reload,
 * ResetIfUnknown falls back to "en-GB" when the stored culture is blank or matches no list entry.
 */
using System;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for PageSettings_Language.xaml
	/// </summary>
	public partial class PageSettings_Language
	{
		public PageSettings_Language()
		{
			TreePath = LocalResources.StringTable.TitleLanguage.Equals("Language", StringComparison.CurrentCultureIgnoreCase)
                           ? LocalResources.StringTable.TitleLanguage
                           : LocalResources.StringTable.TitleLanguage + " (Language)";
			InitializeComponent();

            ResetIfUnknown();
		}

        public override void ReloadValues()
        {
            ResetIfUnknown();
        }

        private void ResetIfUnknown()
        {
            // A null SelectedItem means the stored culture matched no entry in the language list;
            // this check needs __languages, so it runs only after InitializeComponent.
            if (__languages.SelectedItem == null
                || string.IsNullOrWhiteSpace(Properties.Settings.Default.SelectedCulture))
            {
                Properties.Settings.Default.SelectedCulture = "en-GB";
            }
        }
	}
}
