using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Threading;
using System.Globalization;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Helper class for dealing with the localisation of the MP3 Application.
    /// </summary>
    public static class LocalisationHelper {
        /// <summary>
        /// Always listed first among the available cultures, and used when no culture name is
        /// given.
        /// </summary>
        public const string DefaultCulture = "en-GB";

        /// <summary>
        /// Simple Class for managing Cultures and provide Display Names and 
        /// English Names for them.
        /// </summary>
        public class CultureInfoEx
        {
            #region Properties
            
            /// <summary>
            /// The .NET Base Culture (i.e. de, en, zh-CHS)
            /// </summary>
            public CultureInfo NeutralCultureInfo { get; private set; }

            /// <summary>
            /// The .NET Culture-Service (i.e. zh-CN, zh-SG)
            /// </summary>
            public CultureInfo SpecificCultureInfo { get; private set; }

            /// <summary>
            /// Gets Identifier for the Cultures
            /// </summary>
            public string Id { get; private set; }


            private string _displayName;
            /// <summary>
            /// Gets the Display for the Language in it's Native Language (i.e. Deutsch, English, 简体中文, 繁體中文, ...)
            /// </summary>
            public string DisplayName
            {
                get
                {
                    // Names passed in the constructor take precedence. Otherwise the native name
                    // of the neutral parent is title-cased on first use; for example, "deutsch"
                    // becomes "Deutsch".
                    if (string.IsNullOrWhiteSpace(this._displayName))
                    {
                        this._displayName = this.NeutralCultureInfo.TextInfo.ToTitleCase(this.NeutralCultureInfo.NativeName);
                    }
                    return this._displayName;
                }
            }


            private string _englishName;
            /// <summary>
            /// Gets the language's name in English (i.e. German, English, Chinese (Simplified), Chinese (Traditional), ...)
            /// </summary>
            public string EnglishName
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(this._englishName))
                    {
                        this._englishName = this.NeutralCultureInfo.EnglishName;
                    }

                    return this._englishName;
                }
            }
            #endregion


            #region Constructors
            
            /// <summary>
            /// Create a new CultureInfoEx Instance (merging .NET CultureInfo and additional meta info)
            /// </summary>
            /// <param name="id">the identifier of the culture</param>
            /// <param name="cultureName">the name of the specific .NET culture</param>
            /// <param name="displayName">the Language's name in the target language</param>
            /// <param name="englishName">the Language's name in English</param>
            public CultureInfoEx(string id, string cultureName, string displayName = null, string englishName = null)
            {
                this.Id = id;
			    // Throws for an unknown culture name. The neutral culture is the parent; for
			    // example, zh-CN gives zh-CHS.
			    this.SpecificCultureInfo = CultureInfo.GetCultureInfo(cultureName);
		        this.NeutralCultureInfo = this.SpecificCultureInfo.Parent;
			    
			    this._displayName = displayName;
    			this._englishName = englishName;
            }
            public CultureInfoEx(CultureInfo ci)
            {
                this.Id = ci.Name;
                this.SpecificCultureInfo = ci;
                this.NeutralCultureInfo = ci.Parent;
            }
            #endregion
        }


        #region Constructors, Destructor and Fields
        
        /// <summary>
        /// stores the current culture at program-start
        /// </summary>
        public static CultureInfo OriginalCulture { get; private set; }


        private static readonly List<CultureInfoEx> s_AvailableCultures;
        private static readonly List<CultureInfoEx> s_KnownCultures;


        static LocalisationHelper()
        {
		    s_AvailableCultures = new List<CultureInfoEx>();
			s_KnownCultures = new List<CultureInfoEx>();

            // add known cultures
            LocalisationHelper.OriginalCulture = Thread.CurrentThread.CurrentCulture;

            CultureInfoEx cultureEN = new CultureInfoEx(DefaultCulture, DefaultCulture);
            s_KnownCultures.Add(cultureEN);
            s_KnownCultures.Add(new CultureInfoEx("zh-CHS", "zh-CN", LocalResources.StringTable.StrChineseSimplifiedNative, LocalResources.StringTable.StrChineseSimplifiedEnglish));
            s_KnownCultures.Add(new CultureInfoEx("zh-CHT", "zh-TW", LocalResources.StringTable.StrChineseTraditionalNative, LocalResources.StringTable.StrChineseTraditionalEnglish));


            s_AvailableCultures.Add(cultureEN);

            Assembly asm = Assembly.GetAssembly(typeof(LocalisationHelper));
            string directory = System.IO.Path.GetDirectoryName(asm.Location);

            // Add any additional cultures found in sub folders
            foreach (string dir in Directory.GetDirectories(directory)) {
			    CultureInfo ci;
				string dirName;
				
                try {
                    dirName = Path.GetFileName(dir);
                    ci = CultureInfo.GetCultureInfo(dirName); 
                } catch (ArgumentException) {
                    continue;
                }
                
                try {
                    asm.GetSatelliteAssembly(ci);
                    
                    var cultureEx = GetKnownCulture(ci);
                    
                    // not in list, so add it at the end
                    if (cultureEx == null && !ci.IsNeutralCulture)
                    {
                        cultureEx = new CultureInfoEx(ci);
                    }
                    
                    if ( cultureEx != null && !s_AvailableCultures.Contains(cultureEx))
                    	s_AvailableCultures.Add(cultureEx);
                    
                } catch (FileNotFoundException) {
                }
             }
        }


        private static CultureInfoEx GetKnownCulture(CultureInfo ci)
        {
            bool isNeutral = ci.IsNeutralCulture;
            int lcid = ci.LCID;
            if (!isNeutral)
            {
                // A specific culture is matched by its own LCID and a neutral one by its parent's
                // LCID, so either "zh-CN" or "zh-CHS" finds the same entry.
                return s_KnownCultures.FirstOrDefault(ciex => ciex.SpecificCultureInfo.LCID == lcid);
            }
            else
            {
                return s_KnownCultures.FirstOrDefault(ciex => ciex.NeutralCultureInfo.LCID == lcid);
            }
        }


        public static IEnumerable<CultureInfoEx> AvailableCultures
        {
            get
            {
                return s_AvailableCultures;
            }
        }
        #endregion


        /// <summary>
        /// changes the current UICulture for the thead and sets the
        /// FrameworkElement.LanguageProperty to XmlLanguage.GetLanguage() for
        /// the specified culture.
        /// </summary>
        /// <param name="cultureName">culture's name</param>
        public static void SetCurrentCulture(String cultureName)
        {
            if (string.IsNullOrEmpty(cultureName)) {
                cultureName = DefaultCulture;
            }


            // change Thread Culture
            CultureInfo ci_New = Thread.CurrentThread.CurrentCulture;
            if (!string.IsNullOrEmpty(cultureName))
            {
                // Matched against Id without regard to case. If no entry matches, the current
                // thread culture is kept and also becomes the UI culture.
                CultureInfoEx cultureEx = s_AvailableCultures.FirstOrDefault(ciex_ => cultureName.Equals(ciex_.Id, StringComparison.InvariantCultureIgnoreCase));
                if (cultureEx != null)
                {
                    try
                    {
                        ci_New = Thread.CurrentThread.CurrentCulture = cultureEx.SpecificCultureInfo;
                    }
                    catch (Exception) { }
                }
            }
            Thread.CurrentThread.CurrentUICulture = ci_New;

            // change UI (Language-Property)
            XmlLanguage lang = XmlLanguage.GetLanguage(ci_New.IetfLanguageTag);
            // OverrideMetadata on FrameworkElement is allowed only once per type and throws if
            // called a second time, so this method can effectively run only once per process.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(lang));
        }
    }
}
