/*
 * Declares an assembly-internal delegate that passes one string, named line, to its target and
 * gets no result back.
 */
using System.Windows;
using System.Windows.Forms;
using System.Xml.XPath;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.PlugIns.IECProjectProvider.Windows;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    internal delegate void LogLineCallback(string line);
}
