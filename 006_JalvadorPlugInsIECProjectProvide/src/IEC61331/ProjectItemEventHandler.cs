using System.Windows;
using System.Windows.Forms;
using System.Xml.XPath;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.PlugIns.IECProjectProvider.Windows;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// Defines a delegate that is used to handle events raised by a project item.
    /// </summary>
    /// <param name="sender">
    /// The project item which raised the event.
    /// </param>
    /// <param name="args">
    /// The event data.
    /// </param>
    public delegate void ProjectItemEventHandler(IECItem sender, ProjectItemEventArgs args);
}
