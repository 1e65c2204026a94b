using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Picks the cell template from the runtime type of the row item: group, variable or variable
    /// sub-element.
    /// </summary>
    public class VariableEditorCellTemplateSelector: DataTemplateSelector
    {
        /// <summary>
        /// Gets / sets variables group template.
        /// </summary>
        public DataTemplate GroupTemplate { get; set; }

        /// <summary>
        /// Gets / sets variable template.
        /// </summary>
        public DataTemplate VariableTemplate { get; set; }

        /// <summary>
        /// Gets / sets variable sub-element template.
        /// </summary>
        public DataTemplate VariableSubElementTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // The checks run in this order, so an item that matches more than one type gets the
            // first matching template.
            if(item is ProjectItemGroup)
                return GroupTemplate;

            if(item is ProjectItemVar)
                return VariableTemplate;

            if(item is VariableTreeNode)
                return VariableSubElementTemplate;

            // Any other item gets null, which leaves WPF to use its default template.
            return null;
        }
    } //end of VariableEditorCellTemplateSelector class

    /// <summary>
    /// Maps a variable group to an icon Uri. The global and retain groups are recognised by
    /// reference; other groups are recognised by the structure flag or by a program with the same
    /// name.
    /// </summary>
    public class GroupImageConverter: IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Executed when a group is converted to an image.
        /// </summary>
        /// <param name="value">An IEC 61131 group.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object returnImage = null;

            ProjectItemGroup group = value as ProjectItemGroup;
            if (group != null)
            {
                // Compared by reference with the project's own global and retain groups before
                // IsStructure is checked, so those two groups always get their own icons.
                if(group == group.IECProject.GlobalVariables)
                    returnImage = _uriTask;
                else if(group == group.IECProject.RetainVariables)
                    returnImage = _uriRetain;
                else if (group.IsStructure)
                    returnImage = _uriStructure;
                else
                {
                    // A program group is found by display name. If no program matches, or the
                    // program converter returns null, the general file icon is used.
                    ProjectItemProgram program = group.IECProject.FindProgram(group.DisplayName);
                    if (program != null)
                    {
                        returnImage = _programIconConverter.Convert(program, targetType, parameter, culture);
                    }
                    if (returnImage == null)
                        returnImage = _uriGeneral;
                }//else is definitely another program
            }
            else
                returnImage = _uriUnknown;

            return returnImage;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }

        #endregion
        
        private Uri _uriUnknown = new Uri("/JalvadorSharedLibrary;component/Images/Tick_NOK.png", UriKind.RelativeOrAbsolute);
        private Uri _uriTask = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/GlobalVariables.png", UriKind.RelativeOrAbsolute);
        private Uri _uriRetain = new Uri ("/JalvadorSharedLibrary;component/Images/SaveIcon.png", UriKind.RelativeOrAbsolute);
        private Uri _uriGeneral = new Uri("/JalvadorSharedLibrary;component/Images/File.png", UriKind.RelativeOrAbsolute);
        private Uri _uriStructure = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Structure.png", UriKind.RelativeOrAbsolute);
        
        private ProgramTypeToIconConverter _programIconConverter = new ProgramTypeToIconConverter();
    } //ena of group image icon converter class


    /// <summary>
    /// Caches one BitmapImage per image Uri. Because this is a singleton, every binding that uses
    /// it shares the cache, and entries are never removed.
    /// </summary>
    public class BindingImageConverter : Singleton<BindingImageConverter>, IValueConverter
    {
        #region IValueConverter Members
        
        /// <summary>
        /// Executed when a binding object is converted to an image.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            VariableBinding binding = value as VariableBinding;
            // A binding of type None shows no image.
            if ((binding == null) || (binding.VariableBindingType == BindingType.None) )
                return null;

            if (_images.ContainsKey(binding.Image))
                return _images[binding.Image];

            // The assignment expression stores the new bitmap and returns it, so later calls for
            // the same Uri reuse it.
            return _images[binding.Image] = new System.Windows.Media.Imaging.BitmapImage(binding.Image);
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }

        #endregion

        Dictionary<System.Uri, System.Windows.Media.Imaging.BitmapImage> _images = new Dictionary<System.Uri, System.Windows.Media.Imaging.BitmapImage>();
    }//end of binding image converter class


    public class IsBindingSetConverter : Singleton<IsBindingSetConverter>, IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// returns true if the binding is not set to NONE.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False for null, for values that are not bindings, and for bindings of type None.
            return (value is VariableBinding) && ((value as VariableBinding).VariableBindingType != BindingType.None);
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }

        #endregion
    }//end of the class


    public class BindingToTextConverter : Singleton<BindingToTextConverter>, IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a binding to text with an additional parameter.
        /// </summary>
        /// <param name="value">A binding object.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Optional string parameter returned when the binding is not set.</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // When the parameter is a string, it is the text shown for an unset binding; any other
            // parameter gives an empty string.
            string returnValue = string.Empty;
            if(parameter is string)
                returnValue =  parameter as string;

            VariableBinding binding = value as VariableBinding;
            if(binding == null || binding.VariableBindingType == BindingType.None)
                return returnValue; //return the parameter or an empty string

            return binding.ToString();
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }

        #endregion
    }// end of the class

    /// <summary>
    /// Provides a data object which is understandable by the variable editor
    /// </summary>
    public static class VariableDataObject
    {
        /// <summary>
        /// creates a data object
        /// </summary>
        /// <returns></returns>
        static public System.Windows.IDataObject CreateVariableDataObject(ProjectItemVar var)
        {
            if (var == null) return null;
            
            // The payload is "ID:Name" for global or retain variables and "ID:Group/Name" for
            // others. For example, ID 12 in group Main named Speed gives "12:Main/Speed", which is
            // 13 ASCII bytes plus the trailing zero. The ASCII encoder turns non-ASCII characters
            // into '?', so such names are not read back unchanged.
            string data = (var.IsGlobal || var.IsRetain) ? 
                string.Format("{0}:{1}", var.ItemID, var.DisplayName) :
                string.Format("{0}:{1}/{2}", var.ItemID, var.Group.DisplayName, var.DisplayName);

			//convert string data into binary. Char is 16bit unicode char and isn't usable, so instead ASCII is used.
            byte[] conv = System.Text.Encoding.ASCII.GetBytes(data);

			//Create a byte array and put here the string data and a '\0', so that
			//the conversion routines can identify the end of the string.
            byte[] outByte = new byte[conv.Length + 1];
            conv.CopyTo(outByte, 0);
			//marking end
            outByte[outByte.Length - 1] = 0; 

            // The payload is stored as a MemoryStream under the custom format name, which
            // SerializedVarFromDropData reads back.
            return new System.Windows.DataObject(ObjectTypeDescriptor, new System.IO.MemoryStream(outByte));
        }

        /// <summary>
        /// extracts the information needed for IEC communication about the dropped variable and its destination
        /// </summary>
        /// <param name="data">source data object</param>
        /// <param name="varName">Name of the variable.</param>
        /// <param name="varGroup">Name of the group.</param>
        /// <param name="varID">Variables' ID</param>
        /// <returns>false when the data are not a variable stream or are corrupted</returns>
        static public bool SerializedVarFromDropData(System.Windows.IDataObject data, out string varName, out string varGroup, out uint varID)
        {
            // The outputs are reset first, so they hold empty values whenever false is returned.
            varName = string.Empty;
            varGroup = string.Empty;
            varID = 0;

         
            // Only data stored as a Stream under this format is accepted; anything else returns
            // false.
            if (data.GetData(VariableDataObject.ObjectTypeDescriptor) is System.IO.Stream)
            {
                System.IO.Stream stream = data.GetData(VariableDataObject.ObjectTypeDescriptor) as System.IO.Stream;
                // Rewinds so the whole payload is read even if the stream position was moved by an
                // earlier read.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                System.IO.StreamReader streamRead = new System.IO.StreamReader(stream);

                string content = streamRead.ReadToEnd();

                if (!string.IsNullOrEmpty(content))
                {
                    // Removes whitespace and the terminating zero written by
                    // CreateVariableDataObject.
                    content = content.Trim().Trim(new char[] {'\0'});  // clean "special" chars from the string

                    // Only the first two colon-separated parts are used, so text after a second
                    // colon is dropped. A non-numeric ID returns false.
                    string[] contents = content.Split(new char [] {':'});		//items are separated by colons
                    uint id;
                    if ((contents.Count() > 1) && uint.TryParse(contents[0].Trim(), out id))
                    {
                        varID = id;
                        string s = contents[1].Trim();
                        int spliti = s.IndexOf('/');
                        // Without a slash the variable is global or retain, and varGroup stays
                        // empty.
                        if (spliti < 0)
                        {
                            varName = s;
                        }
                        else
                        {
                            // Splits at the first slash only, so "Main/Speed" gives varGroup
                            // "Main" and varName "Speed".
                            varGroup = s.Substring(0, spliti);
                            if (spliti < s.Length)
                            {
                                varName = s.Substring(spliti + 1);
                            }
                        }
                        // Returns true once the ID parses, even if the name part is empty.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// constant identifying drop items format
        /// </summary>
        public const string ObjectTypeDescriptor = "CF_K5DBEDIT";
    } // end of the static VariableDataObject
} //end of the namespace
