/*
 * Opens the force-value dialog for a runtime variable at the mouse cursor. The code first asks the
 * runtime object whether forcing is allowed, then reads the variable's type descriptor from the
 * database and rejects types that carry none of three flag bits. It then converts the cursor
 * position from screen pixels to WPF logical units to place the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using System.Windows.Input;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;
using System.Linq;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public partial class VariableValueWindow : Window
    {
        public static void EditVariableValue(IRuntimeObject runtimeObject, IECProject project)
        {
            // Uses the current value as the test candidate. When forcing is refused, the method
            // returns silently and shows no message.
            if (!runtimeObject.CanForceRuntimeValue(runtimeObject.RuntimeValue, project))
            {
                return;
            }

            uint typeDesc = 0;
            uint typeId = Internal.DBSrv.FindType(project.DbClient, project.ProjectID, runtimeObject.VariableType);
            // typeDesc starts at 0, so if GetTypeDesc leaves it unwritten, the type is rejected
            // below.
            Internal.DBSrv.GetTypeDesc(project.DbClient, project.ProjectID, typeId, ref typeDesc);
            // These are the same three bits that VariableTemplate tests. A type that gets no
            // template there is refused here with an error box.
            if ((typeDesc & (0x00000001 | 0x00000100 | 0x00000200)) == 0)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, project.MainWindow.Window,
                    Localizable.StrCanNotEditValue, Localizable.StrCanNotEditValueLong);
                return;
            }

            VariableValueWindow window = new VariableValueWindow(runtimeObject, project);
            System.Drawing.Point point = System.Windows.Forms.Cursor.Position;
            // Cursor.Position is in device pixels, while Window.Left and Window.Top take logical
            // units.
            var pos = PixelsToLogicalUnits(new System.Windows.Point(point.X, point.Y));
            window.Left = pos.X;
            window.Top = pos.Y;
            project.MainWindow.ShowChildDialog(window);
        }

        //convert a point from pixels to logical units
        //see http://msdn.microsoft.com/en-us/library/ms754808.aspx
        static Point PixelsToLogicalUnits(Point pt)
        {
            // find the virtual screen with the mouse in it
            PresentationSource ps = null;
            // Only the first registered presentation source is used. At 144 DPI its transform
            // scales by 96/144, so pixel (300,150) becomes (200,100). With no source, the pixels
            // are returned unchanged.
            System.Collections.IEnumerator enumerator = PresentationSource.CurrentSources.GetEnumerator();
            if (enumerator != null && enumerator.MoveNext())
                ps = enumerator.Current as PresentationSource;
            if (ps != null)
            {
                // use the returned VirtualScreen instance to trans-
                // form the supplied device coordinates to logical
                // coordinates
                return ps.CompositionTarget.TransformFromDevice.Transform(pt);
            }
            return pt;
        }
    }
}
