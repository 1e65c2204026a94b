/*
 * Value converters and a style selector pick how each item in the project tree and each variable
 * is shown. Each converter checks its input against a fixed order of item types or variable flags
 * and returns a pack URI for an icon as soon as one matches. The style selector does the same for
 * styles, choosing one of two styles that are set from outside. None of these types keeps any
 * state apart from cached URIs and the two style properties, and none converts back to the source.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    #region converters with icons after items in project-tree
    /// <summary>
    /// Converter returning the icon of a project item based on its type,
    /// e.g. the program language and whether the program is protected
    /// </summary>
    public class ProgramTypeToIconConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is neither a file item nor a program gets null, meaning no icon. For a
        /// program the order of the checks decides the icon. Sub-program is tested first, then
        /// user-defined function block, and only then the program language.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            if (value is ProjectItemFile)
            {
                return new Uri("/JalvadorSharedLibrary;component/Images/WatchVariables_16.png", UriKind.RelativeOrAbsolute);
            }
            // The cast result p is used only for the sub-program and UDFB flags. The language
            // branches below test value again with "is".
            ProjectItemProgram p = value as ProjectItemProgram;
            if (p == null)
                return null;

            // A sub-program returns its cached icon whatever its language or protection. For
            // example, a protected FBD sub-program shows SubProgram.png, not
            // Program_FBD_Locked.png.
            if (p.IsSubProgram)
            {
                return _uriSubProgram;
            }

            if (p.IsUDFB)
            {
                return _uriUDFB;
            }

            // Each language branch returns one of two icons, the _Locked variant when IsProtected
            // is true.
            if (value is ProjectItemProgramFBD)
            {
                if (!(value as ProjectItemProgram).IsProtected)
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_FBD.png", UriKind.RelativeOrAbsolute);
                else
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_FBD_Locked.png", UriKind.RelativeOrAbsolute);
            }
            if (value is ProjectItemProgramIL)
            {
                if (!(value as ProjectItemProgram).IsProtected)
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_IL.png", UriKind.RelativeOrAbsolute);
                else
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_IL_Locked.png", UriKind.RelativeOrAbsolute);
            }
            if (value is ProjectItemProgramLD)
            {
                if (!(value as ProjectItemProgram).IsProtected)
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_LD.png", UriKind.RelativeOrAbsolute);
                else
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_LD_Locked.png", UriKind.RelativeOrAbsolute);
            }
            if (value is ProjectItemProgramSFC)
            {
                if (!(value as ProjectItemProgram).IsProtected)
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_SFC.png", UriKind.RelativeOrAbsolute);
                else
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_SFC_Locked.png", UriKind.RelativeOrAbsolute);
            }
            if (value is ProjectItemProgramST)
            {
                if (!(value as ProjectItemProgram).IsProtected)
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_ST.png", UriKind.RelativeOrAbsolute);
                else
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Program_ST_Locked.png", UriKind.RelativeOrAbsolute);
            }
            
            
            // A program of a language not listed above gets no icon.
            return null;
        }

        /// <summary>
        /// Icons are display-only, so conversion back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        // local members
        private Uri _uriSubProgram = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SubProgram.png", UriKind.RelativeOrAbsolute);
        /// <summary>
        /// These two URIs are built once per converter instance and reused on every call. The
        /// language icons are built anew on each call.
        /// </summary>
        private Uri _uriUDFB = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/UDFB.png", UriKind.RelativeOrAbsolute);
    }
    #endregion

    #region Variable icon converter
    public class VariableIconConverter : IValueConverter
    {
        /// <summary>
        /// The first matching flag wins, in this order: global, retain, input, output. Anything
        /// else gets the generic file icon, and only a non-variable gets null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ProjectItemVar v = value as ProjectItemVar;
            if (v == null)
                return null;    // no icon

            // A global variable shows the global icon even if it is also marked retain, input or
            // output.
            if(v.IsGlobal)
                return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/GlobalVariables.png", UriKind.RelativeOrAbsolute);

            // if it is INOUT, an In icon is also appropriate, so we put 
            // INOUT before IN.
            if (v.IsRetain)
                return new Uri("/JalvadorSharedLibrary;component/Images/SaveIcon.png", UriKind.RelativeOrAbsolute);

            // IsINOUT is only looked at for a variable already flagged as input. It then selects
            // the Mid icon over the In icon.
            if (v.IsInput)
            {
                if(v.IsINOUT)
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/VarComplexMid.png", UriKind.RelativeOrAbsolute);
                else
                    return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/VarComplexIn.png", UriKind.RelativeOrAbsolute);

            }

            if (v.IsOutput)
                return new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/VarComplexOut.png", UriKind.RelativeOrAbsolute);

            // default response
            return new Uri("/JalvadorSharedLibrary;component/Images/File.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Binding.DoNothing tells WPF to leave the source value unchanged when the target changes.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
    #endregion

    #region Program item style selector
    /// <summary>
    /// This class handles styles of items in the project tree. It can handle
    /// two styles, one for programs and one for files.
    /// </summary>
    public class ProgramItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// Both styles start as null until set, typically from XAML. A null property makes
        /// SelectStyle return null for that kind of item.
        /// </summary>
        public Style ProgramStyle
        {
            get;
            set;
        }
        public Style FileStyle
        {
            get;
            set;
        }

        /// <summary>
        /// The check uses the runtime type of the bound item, so program subclasses of every
        /// language get ProgramStyle.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is ProjectItemProgram)
            {
                return ProgramStyle;
            }
            
            if(item is ProjectItemFile)
            {
                return FileStyle;
            }

            // Items of any other type get no style from this selector.
            return null;
        }

    }
    #endregion
}
