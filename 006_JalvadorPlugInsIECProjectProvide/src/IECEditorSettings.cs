/*
 * Moves editor fonts and colors between the persisted EditorSettings values and numbered GDI slots
 * of the native editors. ApplyEditorSettings pushes settings out in a fixed order: font names and
 * point sizes, then colors parsed from stored integer strings, then the LD maximum font size. It
 * then asks every IEC project to refresh its editors. ReadEditorSettings pulls the same color
 * slots back and stores them as strings, so the two methods form a round trip for colors only. A
 * per-thread flag stops ApplyEditorSettings from re-entering itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public static class IECEditorSettings
    {
        static IECEditorSettings()
        {
        }

        /// <summary>
        /// Converts a size in Pixels to Points
        /// </summary>
        /// <param name="pixSize">Size in Pixels</param>
        /// <returns>Size in Points</returns>
        private static double PixToPt(double pixSize)
        {
            //Find a Source for Transform
            PresentationSource source = null;
            // Only the first entry of PresentationSource.CurrentSources is taken, and it serves
            // only to tell whether any WPF presentation source exists yet.
            System.Collections.IEnumerator sources = PresentationSource.CurrentSources.GetEnumerator();
            if (sources != null && sources.MoveNext())
            {
                //PlugIn UI sources
                source = sources.Current as PresentationSource;
            }

            // The source isn't used for a transform. Whenever any source exists, the size is
            // scaled by the fixed 72/96 ratio, so 16 px gives 72*16/96 = 12 pt. With no source the
            // value comes back unchanged, so 16 stays 16.
            if (source != null)
            {
                return 72.0 * pixSize / 96.0;
            }
            else return pixSize;
        }

        /// <summary>
        /// Re-entrancy guard. Because the field is ThreadStatic, each thread has its own copy, so
        /// it blocks only nested calls made on the same thread while an apply is running.
        /// </summary>
        [ThreadStatic]
        private static bool s_isApplyingSettings = false;

        /// <summary>
        /// Call this to updates the editor with the changed settings
        /// </summary>
        public static void ApplyEditorSettings()
        {
            // A nested call returns at once without applying anything.
            if (s_isApplyingSettings) return;

            // The flag is reset in finally, so an exception does not leave it set and block every
            // later call on this thread. One example is a FormatException from int.Parse on a
            // stored color that isn't a decimal integer.
            try
            {
                s_isApplyingSettings = true;

                // An empty font name skips every font slot below, but the colors and the LD
                // maximum size are still applied.
                string fontName = EditorSettings.Default.FontFamily.ToString();
                string fontNameUi = string.Empty;
                double fontSize = (double)EditorSettings.Default.FontSize;
                double fontSize_ui = 0.0;

                // The LD maximum size is converted before the font block and applied near the end,
                // whether or not a font name is set.
                double fontSizeLDMax = PixToPt(EditorSettings.Default.Font_LD_Max);

                // A new WPF Control is created only to read the default UI font family and size.
                // These feed the menu, find and status slots instead of the editor font.
                Control control = new Control();
                fontNameUi = control.FontFamily.ToString();
                fontSize_ui = control.FontSize;
                
                if (!string.IsNullOrEmpty(fontName))
                {
                    //
                    // To set the text format for the code editors or menu.
                    //
                    double fSizeInPt = PixToPt(fontSize);
                    // Both sizes are truncated when cast to int below, so 13 px becomes 9.75 pt
                    // and is passed as 9.
                    double fSizeElementsInPt = PixToPt(fontSize_ui);

                    // ST + LD Editor
                    GDI.SetFontName(50, fontName);
                    GDI.SetFontSize(50, (int) fSizeInPt);
                    GDI.GetFontSize(50);

                    // SFC Editor
                    GDI.SetFontName(51, fontName);
                    GDI.SetFontSize(51, (int)fSizeInPt);

                    // Compiler/Output window
                    GDI.SetFontName(52, fontName);
                    GDI.SetFontSize(52, (int)fSizeInPt);
                    // Compiler/Output window (bold font)
                    GDI.SetFontName(54, fontName);
                    GDI.SetFontSize(54, (int) fSizeInPt);

                    // MenuElements
                    GDI.SetFontName(56, fontNameUi);
                    GDI.SetFontSize(56, (int)fSizeElementsInPt);
                    // MenuElements (bold font)
                    GDI.SetFontName(53, fontNameUi);
                    GDI.SetFontSize(53, (int)fSizeElementsInPt);
                    // Find in Files/Replace in Files
                    GDI.SetFontName(55, fontNameUi);
                    GDI.SetFontSize(55, (int)fSizeElementsInPt);
                    // Find in Files/Replace in Files (bold font)
                    GDI.SetFontName(57, fontNameUi);
                    GDI.SetFontSize(57, (int)fSizeElementsInPt);
                    // Search Status
                    GDI.SetFontName(58, fontNameUi);
                    GDI.SetFontSize(58, (int)fSizeElementsInPt);
                }

                // Each stored color string must parse as a decimal int. ReadEditorSettings reads
                // these same slot numbers back and writes the GetColor results with ToString, so
                // the values round-trip.
                GDI.SetColor(1, int.Parse(EditorSettings.Default.Color_Normal));
                GDI.SetColor(9, int.Parse(EditorSettings.Default.Color_Comments));
                GDI.SetColor(22, int.Parse(EditorSettings.Default.Color_TrueState));
                GDI.SetColor(23, int.Parse(EditorSettings.Default.Color_FalseState));
                GDI.SetColor(28, int.Parse(EditorSettings.Default.Color_Keywords));
                GDI.SetColor(29, int.Parse(EditorSettings.Default.Color_Constants));
                GDI.SetColor(30, int.Parse(EditorSettings.Default.Color_ST_Default));

                GDI.SetColor(24, int.Parse(EditorSettings.Default.Color_FBD_Background));
                GDI.SetColor(104, int.Parse(EditorSettings.Default.Color_FBD_ArcTypeError));

                GDI.SetColor(2, int.Parse(EditorSettings.Default.Color_LD_Background));
                GDI.SetColor(6, int.Parse(EditorSettings.Default.Color_LD_GridLines));
                GDI.SetColor(10, int.Parse(EditorSettings.Default.Color_LD_LeftMargin));
                GDI.SetColor(4, int.Parse(EditorSettings.Default.Color_LD_Selection));
                GDI.SetColor(3, int.Parse(EditorSettings.Default.Color_SFC_Background));
                GDI.SetColor(5, int.Parse(EditorSettings.Default.Color_SFC_Selection));
                GDI.SetColor(7, int.Parse(EditorSettings.Default.Color_SFC_GridLines));
                GDI.SetColor(34, int.Parse(EditorSettings.Default.Color_SFC_Step));
                GDI.SetColor(35, int.Parse(EditorSettings.Default.Color_SFC_Trans));
                GDI.SetColor(36, int.Parse(EditorSettings.Default.Color_SFC_Locked));

                GDI.SetColor(25, int.Parse(EditorSettings.Default.Color_ST_Margin));
                GDI.SetColor(26, int.Parse(EditorSettings.Default.Color_ST_Background));
                GDI.SetColor(31, int.Parse(EditorSettings.Default.Color_ST_Selection));
                GDI.SetColor(32, int.Parse(EditorSettings.Default.Color_ST_SelectionBackground));

                // Uses the size converted at the top, truncated to int like the other font sizes.
                GDI.SetFontSize(59, (int)fontSizeLDMax); //IEC_DLG_FONT_LD_MAX = 59

                // This runs only after every slot has been set, so each project's editors refresh
                // with the complete new set of values.
                foreach (IECProject item in IECControllerItemFactory.IECItems)
                {
                    item.UpdateEditors();
                }
            }
            finally
            {
                s_isApplyingSettings = false;
            }
        }

        /// <summary>
        /// Retrieves all settings from the editor and write them to the settings-Class
        /// </summary>
        public static void ReadEditorSettings()
        {
            // Only colors are read back; the font names and sizes set by ApplyEditorSettings are
            // not copied into the settings. Colors are stored as decimal strings so that
            // ApplyEditorSettings can int.Parse them.
            EditorSettings.Default.Color_Normal = GDI.GetColor(1).ToString();
            EditorSettings.Default.Color_Comments = GDI.GetColor(9).ToString();
            EditorSettings.Default.Color_TrueState = GDI.GetColor(22).ToString();
            EditorSettings.Default.Color_FalseState = GDI.GetColor(23).ToString();
            EditorSettings.Default.Color_Keywords = GDI.GetColor(28).ToString();
            EditorSettings.Default.Color_Constants = GDI.GetColor(29).ToString();

            EditorSettings.Default.Color_FBD_Background = GDI.GetColor(24).ToString();
            EditorSettings.Default.Color_FBD_ArcTypeError = GDI.GetColor(104).ToString();

            EditorSettings.Default.Color_LD_Background = GDI.GetColor(2).ToString();
            EditorSettings.Default.Color_LD_Selection = GDI.GetColor(4).ToString();
            EditorSettings.Default.Color_LD_GridLines = GDI.GetColor(6).ToString();
            EditorSettings.Default.Color_LD_LeftMargin = GDI.GetColor(10).ToString();

            EditorSettings.Default.Color_SFC_Background = GDI.GetColor(3).ToString();
            EditorSettings.Default.Color_SFC_Selection = GDI.GetColor(5).ToString();
            EditorSettings.Default.Color_SFC_GridLines = GDI.GetColor(7).ToString();
            EditorSettings.Default.Color_SFC_Step = GDI.GetColor(34).ToString();
            EditorSettings.Default.Color_SFC_Trans = GDI.GetColor(35).ToString();
            EditorSettings.Default.Color_SFC_Locked = GDI.GetColor(36).ToString();

            EditorSettings.Default.Color_ST_Default = GDI.GetColor(30).ToString();
            EditorSettings.Default.Color_ST_Margin = GDI.GetColor(25).ToString();
            EditorSettings.Default.Color_ST_Background = GDI.GetColor(26).ToString();
            EditorSettings.Default.Color_ST_Selection = GDI.GetColor(31).ToString();
            EditorSettings.Default.Color_ST_SelectionBackground = GDI.GetColor(32).ToString();
        }
    }
}
