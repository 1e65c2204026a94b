using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.PlugIns.ModulePanasonicRTEX;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace Jalvador.Tests.P009
{
    /// <summary>
    /// The drive data the RTEX drives load (DriveData\PanasonicRTEX beside the shared library), read the
    /// way ParameterRepository reads it (XmlSerializer), and the parameter values built on it.
    /// </summary>
    public class DriveDataTests
    {
        private static readonly string _folder = Path.Combine(
            Path.GetDirectoryName(typeof(ParamValue).Assembly.Location), "XMLData", "DriveData", "PanasonicRTEX");

        private static T Read<T>(string file)
        {
            using (XmlReader reader = XmlReader.Create(Path.Combine(_folder, file)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        [Fact]
        public void DriveFilesGiveParametersAddressedAsTheStartupProgramStoresThem()
        {
            driveData_t a5n = Read<driveData_t>("PanasonicA5N.xml");
            var regular = a5n.parameters.Where(p => p.type == deviceParameterType_t.parameter).Select(p => new ParamValue(p)).ToArray();
            Assert.True(regular.Length > 0);
            Assert.Contains(a5n.parameters, p => p.type == deviceParameterType_t.monitor);
            // the STARTUP section keys a parameter as class * 256 + index
            var gain = regular.Single(p => p.Info.group == 1 && p.Info.number == 1);
            Assert.Equal(1u * 256 + 1, gain._valueAddress);
            Assert.Equal("270", gain.DefaultValue);
            gain.Value = "300";
            Assert.False(gain.IsValueDefault);
            gain.Value = "270";
            Assert.True(gain.IsValueDefault);

            // A4N lines are written without a class, so every A4N parameter must be of class 0
            driveData_t a4n = Read<driveData_t>("PanasonicA4N.xml");
            Assert.All(a4n.parameters.Where(p => p.type == deviceParameterType_t.parameter), p => Assert.Equal(0u, p.group));
            Assert.Empty(Read<driveData_t>("PanasonicUnknown.xml").parameters);
        }

        [Fact]
        public void ParameterTreeNamesOnlyA5NParameters()
        {
            driveData_t a5n = Read<driveData_t>("PanasonicA5N.xml");
            deviceParamTree_t tree = Read<deviceParamTree_t>("ParameterTreeA5N.xml");
            var known = a5n.parameters.Select(p => new deviceParamRef_t { group = p.group, number = p.number, index = p.index }).ToList();
            var refs = tree.entries.SelectMany(e => e.@params).ToArray();
            Assert.NotEmpty(refs);
            Assert.All(refs, r => Assert.Contains(r, known));
        }
    }

    /// <summary>
    /// The template the STARTUP program editor appends to the "Panasonic RTEX Section" it writes.
    /// </summary>
    public class StartupTemplateTests
    {
        private static string ReadTemplate()
        {
            // Application.GetResourceStream reads the pack URI .../component/STARTUPProgramTemplateV2.txt from here
            var assembly = typeof(ParamValue).Assembly;
            using (Stream resources = assembly.GetManifestResourceStream("ModulePanasonicRTEX.MPV3PlugIn.g.resources"))
            using (var reader = new ResourceReader(resources))
            {
                foreach (DictionaryEntry entry in reader)
                    if ((string)entry.Key == "startupprogramtemplatev2.txt")
                        using (var text = new StreamReader((Stream)entry.Value))
                            return text.ReadToEnd();
            }
            return null;
        }

        [Fact]
        public void TemplateHoldsTheSubroutinesTheDriveLinesCallAndNoDriveLines()
        {
            string template = ReadTemplate();
            Assert.NotNull(template);
            string[] lines = template.Split('\n');
            // each parameter line ends ":GOSUB do_param:IF wr_err THEN GOTO end_axis_N", each drive "GOSUB store_to_eprom"
            Assert.Contains(lines, l => l.Trim() == "do_param:");
            Assert.Contains(lines, l => l.Trim() == "store_to_eprom:");
            // the subroutines are jumped over when the program runs on past the drive blocks
            string first = lines.Select(l => l.Trim()).First(l => l.Length > 0 && !l.StartsWith("'"));
            Match jump = Regex.Match(first, @"^GOTO (\w+)$");
            Assert.True(jump.Success);
            Assert.Equal(jump.Groups[1].Value + ":", lines.Select(l => l.Trim()).Last(l => l.Length > 0));
            // lines the editor would read back as drives or parameters when it parses the section again
            Assert.DoesNotContain(lines, l => Regex.IsMatch(l, @"^\s*(naxis|class|index)\s*=", RegexOptions.IgnoreCase));
        }
    }
}
