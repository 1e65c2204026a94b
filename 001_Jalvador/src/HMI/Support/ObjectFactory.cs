/*
 * Turns a string property value into an object of the property's type, choosing the conversion
 * from the type's full name. Unsupported types, failed image loads and failed enum parses give
 * null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;

namespace Jalvador.HMI.Support
{
    public class ObjectFactory
    {
        public enum Platform
        {
            CE,
            XP
        };

        public static object CreateObjectFromString(string z_PropValueStr, PropertyInfo z_PropInfo, Platform z_Platform, SharedPollingData z_PollingData)
        {
            object oValue = null;

            switch (z_PropInfo.PropertyType.FullName)
            {
                case "System.Int32":
                    // Parse failures for the numeric and Boolean types are not caught here and
                    // reach the caller.
                    oValue = int.Parse(z_PropValueStr);
                    break;
                case "System.Boolean":
                    oValue = Boolean.Parse(z_PropValueStr);
                    break;
                case "System.Double":
                    oValue = Double.Parse(z_PropValueStr);
                    break;
                case "System.String":
                    oValue = z_PropValueStr;
                    break;
                case "System.Drawing.Color":
                    oValue = Utilities.ParseColor(z_PropValueStr);
                    break;
                case "System.Drawing.Font":
                    oValue = Utilities.getFontFromString(z_PropValueStr, z_PollingData.m_VerticalDpi);
                    break;
                case "System.Drawing.Image":
                    try
                    {
                        // The image path is relative to the HMI directory in the polling data.
                        string sImagePath = Path.Combine(z_PollingData.m_HMIDir, z_PropValueStr);
                        using (FileStream fs = new FileStream(sImagePath, FileMode.Open))
                        {
                            using (Bitmap bmpFromStream = new Bitmap(fs))
                            {
                                // Copying into a new Bitmap lets the file stream and the
                                // stream-backed bitmap be closed; GDI+ needs a stream-backed
                                // bitmap's stream to stay open.
                                oValue = new Bitmap(bmpFromStream);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        JalvadorLogger.WriteLine("Unable to open image" + z_PropValueStr + "\nException " + e);
                    }
                    break;
                
                default:
                    break;
            }

            // Enum property types have varied full names, so they are handled after the switch.
            // The parse is case-sensitive, and a FormatException from it is logged, leaving null.
            if (oValue == null)
            {                //Enum types cannot be determined from a switch.
                Type myType = z_PropInfo.PropertyType;
                if (myType.IsEnum)
                {
                    try
                    {
                        oValue = Enum.Parse(myType, z_PropValueStr, false);
                    }
                    catch (FormatException)
                    {
                        JalvadorLogger.WriteLine("Unable to parse value {0} as type {1}", z_PropValueStr, z_PropInfo.PropertyType.FullName);
                    }
                }
            }
            return oValue;
        }
    }
}
