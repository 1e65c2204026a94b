using System;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Xunit;

namespace Jalvador.Tests.P010
{
    /// <summary>
    /// Pieces of the IDE's start-up that load under Mono: the file extensions the native item descriptors
    /// ask for when App() registers NativeProjectItemFactory, and the connection settings read back from
    /// the solution file.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void EachNativeItemTypeHasItsFileExtension()
        {
            // The types of NativeProjectItemFactory's descriptors, whose type initialiser asks for each extension.
            foreach (var type in new[] { ProgramType_t.basic, ProgramType_t.encryptedBasic, ProgramType_t.textFile,
                                         ProgramType_t.mcConfig, ProgramType_t.tempFile })
                Assert.Equal(type, Program.GetProgramTypeFromExtension(Program.GetFileExtension(type)));
            Assert.Equal(".tmp", Program.GetFileExtension(ProgramType_t.tempFile));
        }

        [Fact]
        public void AMissingConnectionSettingIsReportedByName()
        {
            var ex = Assert.Throws<ApplicationException>(() => ConnectionSettings.CreateFromXml(
                XElement.Parse("<Connection Type=\"Ethernet\" Port=\"23\" RemotePort=\"3240\" />")));
            Assert.Contains("'IP'", ex.Message);
        }
    }
}
