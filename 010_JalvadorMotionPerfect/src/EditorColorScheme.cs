/*
 * Holds the editor's syntax colours as named groups. Each group is a ColorSet built from an
 * embedded .xshd resource and then overlaid with a per-user file Editor.{ID}.xshd in the
 * application data folder. Overlays never add colours: they overwrite the values of colours the
 * defaults already define, mutating the existing HighlightingColor objects so holders of those
 * objects see the change. SaveScheme writes each group back to its user file, ReloadScheme
 * re-reads those files, and LoadDefaults reapplies the embedded defaults. The static Instance is
 * created when the type is first used and starts with only the Common group; further groups arrive
 * through AddGroup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalvador.MotionPerfect
{
    public class EditorColorScheme
    {
        public EditorColorScheme()
        {
            Groups = new Dictionary<string, ColorSet>();
        
            // Create a group for the things that are the same everywhere
            ColorSet commonColors = new ColorSet(LocalResources.StringTable.StrCommon, 
                                                      s_GroupID_Common,
                                                      null,
                                                      new Uri("/MotionPerfectV3;component/ApplicationSettings/Editor.xshd", UriKind.RelativeOrAbsolute));


            // The Common group passes null colours, so ColorSet loads its entries from the
            // embedded Editor.xshd. The user file is then applied on top, and a missing or
            // unreadable file leaves the defaults as they are.
            commonColors.Customize(GetEditorColorSchemePathName(commonColors.ID));
            Groups[commonColors.ID] = commonColors;
        }

        /// <summary>
        /// Builds the per-user file path from the group ID, for example ID "Common" gives &lt;app
        /// data folder&gt;\Editor.Common.xshd. The constructor, AddGroup, SaveScheme and
        /// ReloadScheme all use this same name.
        /// </summary>
        private static string GetEditorColorSchemePathName(string name)
        {
            return string.Format("{0}\\Editor.{1}.xshd", Jalvador.SharedLibrary.AppFolders.s_AppDataAbsFolder, name);
        }

        #region ColorSet

        /// <summary>
        /// One named group of highlighting colours keyed by colour name, remembering the resource
        /// it was first loaded from so LoadDefaults can restore it.
        /// </summary>
        public class ColorSet
        {
            public Uri Defaults { get; private set; }
            public Dictionary<string, HighlightingColor> Colors { get; private set; }
            public string UIName { get; private set; }
            public string ID { get; private set; }
            public ColorSet(string uiName, string groupID, IEnumerable<HighlightingColor> colors, Uri defaults)
            {
                this.UIName = uiName;
                this.ID = groupID;
                this.Defaults = defaults;

                Colors = new Dictionary<string, HighlightingColor>();

                // Explicit colours take precedence, and the defaults resource is read only when
                // none are passed. A null colour list with no defaults gives an empty group.
                if (colors == null && Defaults != null)
                {
                    colors = EditorColorScheme.LoadXshdColors(defaults);
                }

                if (colors != null)
                {
                    foreach (HighlightingColor c in colors)
                    {
                        // Keyed by name, so a later colour with a duplicate name replaces the
                        // earlier one.
                        Colors[c.Name] = c;
                    }
                }
            }
            public void LoadDefaults()
            {
                if (Defaults != null)
                {
                    // Goes through Customize rather than rebuilding the dictionary, so the same
                    // HighlightingColor objects are kept and only their values are reset.
                    this.Customize(LoadXshdColors(Defaults));
                }
            }
            public HighlightingColor GetColor(string name)
            {
                HighlightingColor c = null;
                Colors.TryGetValue(name, out c);
                return c; 
            }

            /// <summary>
            /// Updates entries in place and skips names not already in the group, so an overlay
            /// cannot add new colours. Background, foreground, font style and font weight are all
            /// copied, including null values from the overlay.
            /// </summary>
            internal void Customize(IEnumerable<HighlightingColor> customization)
            {
                if (customization == null) return;
                foreach (HighlightingColor c in customization)
                {
                    HighlightingColor c0;
                    if (Colors.TryGetValue(c.Name, out c0))
                    {
                        c0.Background = c.Background;
                        c0.Foreground = c.Foreground;
                        c0.FontStyle = c.FontStyle;
                        c0.FontWeight = c.FontWeight;
                    }
                }
            }
            public void Customize(string customizationFile)
            {
                var colors = EditorColorScheme.LoadXshdColors(customizationFile);
                Customize(colors);
            }
        }
        #endregion

        #region Color utilities

        /// <summary>
        /// Any failure, such as a missing file or malformed XML, yields null instead of an
        /// exception; Customize treats null as nothing to apply.
        /// </summary>
        public static IEnumerable<HighlightingColor> LoadXshdColors(string xshdFile)
        {
            try
            {
                using (XmlReader reader = new XmlTextReader(xshdFile) { XmlResolver = null })
                {
                    IHighlightingDefinition xshd = HighlightingLoader.Load(reader, null);
                    return xshd != null ? xshd.NamedHighlightingColors : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same as the file overload but reads an application resource. A resource that cannot be
        /// opened also ends up as null.
        /// </summary>
        public static IEnumerable<HighlightingColor> LoadXshdColors(Uri resourceUri)
        {
            try
            {
                using (Stream resourceStream = Application.GetResourceStream(resourceUri).Stream)
                {
                    using (XmlReader reader = new XmlTextReader(resourceStream))
                    {
                        IHighlightingDefinition xshd = HighlightingLoader.Load(reader, null);
                        return xshd != null ? xshd.NamedHighlightingColors : null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Public interface

        /// <summary>
        /// A group ID already present is ignored, so the first registration wins and later
        /// arguments are dropped. A new group gets the user's overlay file applied before it is
        /// stored.
        /// </summary>
        public void AddGroup(string groupName, string groupID, IEnumerable<HighlightingColor> colors, Uri defaults)
        {
            if(Groups.ContainsKey(groupID))
            {
                return;
            }

            ColorSet g = new ColorSet(groupName, groupID, colors, defaults);

            g.Customize(GetEditorColorSchemePathName(g.ID));

            Groups[groupID] = g;
        }

        #region IO interface

        public void SaveScheme()
        {
            // Save the current color scheme to xshd files
            // This allows for customization of the color scheme
            // and persistence of the modified scheme beetween 
            // program starts.
            foreach(KeyValuePair<string, ColorSet> entry in Groups)
            {
                // Each group goes to its own file, which FileMode.Create overwrites. A write
                // failure is swallowed per group, so the remaining groups are still saved.
                try
                {
                    using (FileStream fs = new FileStream(GetEditorColorSchemePathName(entry.Key), FileMode.Create, FileAccess.Write))
                    {

                        using (XmlTextWriter sw = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
                        {
                            sw.Formatting = Formatting.Indented;
                            sw.Indentation = 4;

                            sw.WriteStartDocument();
                            sw.WriteStartElement("SyntaxDefinition");
                            sw.WriteAttributeString("name", "MotionPerfect");
                            sw.WriteAttributeString("xmlns", "http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008");


                            foreach (HighlightingColor c in entry.Value.Colors.Values)
                            {
                                SaveAsXml(sw, c);
                            }

                            // The document closes with an empty RuleSet; only the Color elements
                            // carry data.
                            sw.WriteStartElement("RuleSet");
                            sw.WriteEndElement();
                            sw.WriteEndElement();
                            sw.WriteEndDocument();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Re-reading only overlays what the files contain. A missing file leaves the current
        /// values, so this does not fall back to the defaults.
        /// </summary>
        public void ReloadScheme()
        {
            foreach (KeyValuePair<string, ColorSet> entry in Groups)
            {
                entry.Value.Customize(GetEditorColorSchemePathName(entry.Key));
            }

        }

        /// <summary>
        /// Writes only the name and the two colours, and writes a colour only when its brush
        /// resolves to a fixed Color, in WPF's #AARRGGBB text form. Font style and weight are not
        /// written.
        /// </summary>
        private void SaveAsXml(XmlTextWriter sw, HighlightingColor c)
        {
            sw.WriteStartElement("Color");
            sw.WriteAttributeString("name", c.Name);
            if (c.Foreground != null)
            {
                var fgColor = c.Foreground.GetColor(null);
                if (fgColor.HasValue)
                {
                    sw.WriteAttributeString("foreground", c.Foreground.GetColor(null).ToString());
                }
            }

            if (c.Background != null)
            {
                var bgColor = c.Background.GetColor(null);
                if (bgColor.HasValue)
                {
                    sw.WriteAttributeString("background", c.Background.GetColor(null).ToString());
                }
            }
            sw.WriteEndElement();
        }
        #endregion

        #endregion

        public void LoadDefaults()
        {
            foreach (ColorSet g in Groups.Values)
            {
                g.LoadDefaults();
            }
        }

        /// <summary>
        /// Returns null when either the group ID or the colour name is unknown.
        /// </summary>
        public HighlightingColor GetColor(string groupName, string colorName)
        {
            ColorSet g = null;
            if (Groups.TryGetValue(groupName, out g))
            {
                return g.GetColor(colorName);    
            }
            return null;
        }

        /// <summary>
        /// Gets the Instance.
        /// </summary>
        public static EditorColorScheme Instance
        {
            get { return _instance; }
        }

        public event EventHandler SchemeChanged;
        /// <summary>
        /// No method of this class raises the event itself; callers signal a changed scheme by
        /// calling this with their own sender.
        /// </summary>
        public void RaiseSchemeChanged(object sender)
        {
            if(SchemeChanged != null)
            {
                SchemeChanged(sender, new EventArgs());
            }
        }

        public Dictionary<string, ColorSet> Groups { get; private set; }
        
        /// <summary>
        /// These IDs serve as dictionary keys. Colour IDs must match the Color names in the xshd
        /// files for GetColor to find them.
        /// </summary>
        public static readonly string s_GroupID_Common = "Common";
        public static readonly string s_ColorID_Text = "Text";
        public static readonly string s_ColorID_Background = "Background";

        public static readonly string s_ColorID_Breakpoint = "Breakpoint";
        public static readonly string s_ColorID_CompileErrorLine = "CompileErrorLine";
        public static readonly string s_ColorID_RuntimeErrorLine = "RuntimeErrorLine";
        public static readonly string s_ColorID_DebugStep = "DebugStep";
        public static readonly string s_ColorID_UnappliedChanges = "UnappliedChanges";

        /// <summary>
        /// Created eagerly at type initialisation, so the Common group and its user file are loaded
        /// on first access to the class. Static initialisers run in text order, so this stays after
        /// the IDs above, which the constructor uses.
        /// </summary>
        private static EditorColorScheme _instance = new EditorColorScheme();
    }
}
