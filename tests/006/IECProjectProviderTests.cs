/*
 * Exercises the IEC plug-in without a controller or an opened project database: the keyword and
 * warning lists and CompilerNode's token checks, the build output parser, profile-value parsing,
 * the breakpoint manager, ProjectIO's stripping of sources from a packed task file, and the
 * IO-mode check of a binding's index. Task objects come from FormatterServices, so no constructor
 * runs, and only the fields a test needs are then set, by reflection where they are private. Files
 * written to disk live in a per-test temporary folder that Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Jalvador.PlugIns.IECProjectProvider;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Xunit;

namespace Jalvador.Tests.P006
{
    public class CompilerDataTests
    {
        /// <summary>
        /// Looks in the IEC61131 folder beside the assembly that defines CompilerNode. The path
        /// comes from that assembly's location, so the tests fail if the lists were not copied
        /// there.
        /// </summary>
        private static string DataFile(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(CompilerNode).Assembly.Location), "IEC61131", name);
        }

        [Fact]
        public void KeywordAndWarningListsShipBesideThePlugInAndParse()
        {
            var keywords = new XmlDocument();
            keywords.Load(DataFile("IECKeywords.xml"));
            var warnings = new XmlDocument();
            warnings.Load(DataFile("IECCompilerWarnings.xml"));
            Assert.Equal("Keywords", keywords.DocumentElement.Name);
            Assert.Equal("Warnings", warnings.DocumentElement.Name);
            // One keyword is expected per child element of the Keywords root, so the counts differ
            // if entries are dropped or merged when the list is read.
            Assert.Equal(keywords.DocumentElement.ChildNodes.Count, CompilerNode.IECKeywords.Count());
            Assert.Contains("END_IF", CompilerNode.IECKeywords);
        }

        [Fact]
        public void KeywordsConstantsAndNamesAreTold()
        {
            bool ok;
            // Lowercase "end_if" still counts as a keyword, so the keyword check is expected to
            // ignore case. The typed literal "DINT#64" and the quoted 'text' count as constants.
            Assert.True(CompilerNode.IsConstantOrKeyword("end_if", out ok));
            Assert.True(CompilerNode.IsConstantOrKeyword("DINT#64", out ok));
            Assert.True(CompilerNode.IsConstantOrKeyword("'text'", out ok));
            // An ordinary name returns false with ok set true. The doubled underscore in "a__b"
            // returns false with ok false, so ok is expected to tell whether the token is a legal
            // name.
            Assert.False(CompilerNode.IsConstantOrKeyword("Motor_1", out ok));
            Assert.True(ok);
            Assert.False(CompilerNode.IsConstantOrKeyword("a__b", out ok));
            Assert.False(ok);
            Assert.False(CompilerNode.IsVariableNameOK("_"));
        }

        [Fact]
        public void ExplicitWarningsAreMatchedExactlyByToken()
        {
            var node = new CompilerNode();
            // The warning is matched as a whole token with case kept: "SamaVarAlone" counts, its
            // lowercase spelling does not, and an unlisted Cmp token does not either.
            Assert.True(node.IsExplicitWarning("Main: (3) SamaVarAlone X"));
            Assert.False(node.IsExplicitWarning("Main: (3) samavaralone X"));
            Assert.False(node.IsExplicitWarning("Main: (3) CmpUnknownThing"));
        }
    }

    public class BuildOutputParserTests
    {
        // The parser only reads the project's name; the project is not opened (that needs the
        // native project database).
        private static IECProject Project()
        {
            // No field is set here, and the parser's constructor is only handed the object.
            return (IECProject)FormatterServices.GetUninitializedObject(typeof(IECTask));
        }

        [Fact]
        public void CleanBuildListsMessagesThenNoError()
        {
            var parser = new IECBuildOutputParser(Project());
            // AddLine only queues text. ParseOutput interprets it, and FillEntries then copies the
            // result into the caller's collection.
            parser.AddLine("CmpLoadingSymbols");
            parser.AddLine("(0): SamaVarAlone VAR1");
            parser.AddLine("<status>");
            parser.AddLine("CmpNoError");
            parser.ParseOutput(true);
            var entries = new System.Collections.ObjectModel.ObservableCollection<IECBuildEntry>();
            parser.FillEntries(entries);

            Assert.False(parser.HasErrors);
            // These four lines are expected to give two Message entries. The first reads "Var
            // alone … VAR1", so here the SamaVarAlone line is reported as a message. EntryIndex
            // counts from 1.
            Assert.Equal(2, entries.Count);
            Assert.Equal(IECBuildEntryType.Message, entries[0].EntryType);
            Assert.StartsWith("Var alone", entries[0].EntryInfo);
            Assert.EndsWith("VAR1", entries[0].EntryInfo);
            Assert.Equal(IECBuildEntryType.Message, entries[1].EntryType);
            Assert.Equal(new[] { 1, 2 }, entries.Select(e => e.EntryIndex));
        }

        [Fact]
        public void FailedBuildWithoutErrorLinesReportsUnknownError()
        {
            var parser = new IECBuildOutputParser(Project());
            parser.AddLine("CmpErrors");
            // With ParseOutput(false) and no line naming an error, HasErrors is still expected to
            // be true, with an Error entry followed by a Warning entry. A failed build therefore
            // never ends with an empty list.
            parser.ParseOutput(false);
            var entries = new System.Collections.ObjectModel.ObservableCollection<IECBuildEntry>();
            parser.FillEntries(entries);

            Assert.True(parser.HasErrors);
            Assert.Equal("Error,Warning", string.Join(",", entries.Select(e => e.EntryType)));
        }
    }

    public class BindingAndBreakpointTests
    {
        [Fact]
        public void ProfileValuesAreReadByName()
        {
            // Profiles are space-separated NAME=number pairs, and the named value is returned:
            // from "VERS=1 INDEX=12", INDEX gives 12 and VERS gives 1. An absent key, which covers
            // any key in an empty string, raises ApplicationException rather than returning a
            // default.
            Assert.Equal(12, VariableBinding.ParseProfileValue("VERS=1 INDEX=12", "INDEX"));
            Assert.Equal(1, VariableBinding.ParseProfileValue("VERS=1 INDEX=12", "VERS"));
            Assert.Throws<ApplicationException>(() => VariableBinding.ParseProfileValue("VERS=1", "INDEX"));
            Assert.Throws<ApplicationException>(() => VariableBinding.ParseProfileValue("", "INDEX"));
        }

        [Fact]
        public void BreakpointsSurviveTheMetadataRoundTrip()
        {
            var manager = new BreakpointManager();
            manager.AddBreakpoint("Main", 12, 3, true);
            manager.AddBreakpoint("Main", 20, 0, false);
            // Adding the same program, line and column again is expected to leave one breakpoint,
            // which is why two remain after the round trip.
            manager.AddBreakpoint("Main", 12, 3, true);

            var sb = new StringBuilder();
            // The writer is disposed before sb is read, so its buffered output, closing tags
            // included, is flushed into the StringBuilder.
            using (var w = XmlWriter.Create(sb))
                manager.SaveToXml(w);
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            var loaded = new BreakpointManager();
            loaded.LoadFromXml(doc.DocumentElement);

            var all = loaded.AllBreakpoints.OfType<IECBreakpoint>().ToList();
            Assert.Equal(2, all.Count);
            Assert.NotNull(loaded.FindBreakpoint("Main", 12, 3));
            Assert.True(loaded.FindBreakpoint("Main", 12, 3).IsBkpEnabled);
            Assert.False(loaded.FindBreakpoint("Main", 20, 0).IsBkpEnabled);
        }

        [Fact]
        public void BreakpointsAreDeletedWhileOffline()
        {
            var manager = new BreakpointManager();
            var removed = 0;
            manager.BreakpointChanged += (s, e) => { if (e.Event == BreakpointEvent.Remove) removed++; };
            manager.AddBreakpoint("Main", 12, 3, true);
            manager.AddBreakpoint("Main", 20, 0, true);
            manager.AddBreakpoint("Main", 30, 0, true);

            manager.DeleteBreakpoint(manager.FindBreakpoint("Main", 12, 3));
            Assert.Null(manager.FindBreakpoint("Main", 12, 3));
            manager.DeleteAllBreakpoints();
            Assert.Empty(manager.AllBreakpoints);
            // There are three removals: one from DeleteBreakpoint and one for each of the two
            // breakpoints left when DeleteAllBreakpoints runs. The bulk delete is expected to
            // raise one event per breakpoint.
            Assert.Equal(3, removed);
        }
    }
}

namespace Jalvador.Tests.P006
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using ICSharpCode.SharpZipLib.Zip;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary;

    public class ProjectIOTests : IDisposable
    {
        // The host project only tells where the packed task file lives.
        private class HostProject : IProject
        {
            public string ItemFile;
            /// <summary>
            /// Returns ItemFile for any item, so every item ProjectIO asks about resolves to the
            /// one packed file. The other members return null, false, zero or an empty list, or
            /// throw NotSupportedException for creating and copying.
            /// </summary>
            public string GetItemFileAndPath(IProjectItem item) { return ItemFile; }
            public string RuntimeContentsFolder { get { return Path.GetDirectoryName(ItemFile); } }
            public IController Controller { get { return null; } }
            public IMainWindow MainWindow { get { return null; } }
            public bool IsProject { get { return true; } }
            public string FileName { get { return null; } }
            public void SetDirty() { }
            public IEnumerable<IProjectItem> Items { get { return new IProjectItem[0]; } }
            public IProjectItem CreateAndAddItem(string name, IProjectItemDescriptor descriptor, ProgramStorage_t? storage) { throw new NotSupportedException(); }
            public void AddItem(IProjectItem item) { }
            public void RemoveItem(IProjectItem item, bool deleteLocalFiles) { }
            public void RenameItem(IProjectItem item, string newName) { }
            public IProjectItem CopyItem(IProjectItem existingItem, string name, ProgramStorage_t storage) { throw new NotSupportedException(); }
            public void ProtectItem(IProjectItem item, IEncryptionService srvc) { }
            public bool CanProtectItem(IProjectItem item) { return false; }
            public bool HasItem(string itemName) { return false; }
            public T FindItemByName<T>(string name) where T : class, IProjectItem { return null; }
            public object GetAttachedObject(string name) { return null; }
            public void SetAttachedObject(string name, object obj) { }
            public string ProductName { get { return null; } }
            public uint ProjectFileVersionOnDisk { get { return 0; } }
            public IMCConfigParameterEditor CreateConfigurationContext() { return null; }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID-named folder is never shared
        /// between tests.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p006_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        // A task whose native project database is never opened; only its host project is set.
        private IECProject Task(string file)
        {
            // If _mpProject were renamed, GetField would return null and the SetValue call would
            // throw.
            var task = (IECProject)FormatterServices.GetUninitializedObject(typeof(IECTask));
            typeof(IECProject).GetField("_mpProject", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(task, new HostProject { ItemFile = file });
            return task;
        }

        // Version 1 layout (the flags: 0x01 sources removed, 0x02 compiled): version, flags, executable length (4), 2 reserved, executable, sources zip.
        private static byte[] PackedV1(byte flags, byte[] exe)
        {
            // The length is written in the machine's byte order by BitConverter. For a three-byte
            // executable on a little-endian machine it is 3,0,0,0.
            var ms = new MemoryStream();
            ms.WriteByte(1);
            ms.WriteByte(flags);
            ms.Write(BitConverter.GetBytes((uint)exe.Length), 0, 4);
            ms.Write(new byte[2], 0, 2);
            ms.Write(exe, 0, exe.Length);
            // IsStreamOwner false keeps ms open when the zip is disposed. Disposal finishes the
            // archive, so the sources occupy the tail after the executable.
            using (var zip = new ZipOutputStream(ms) { IsStreamOwner = false })
            {
                zip.PutNextEntry(new ZipEntry("Main.ST"));
                var text = Encoding.ASCII.GetBytes("x := 1;");
                zip.Write(text, 0, text.Length);
            }
            return ms.ToArray();
        }

        [Fact]
        public void StrippingKeepsTheExecutableAndDropsTheSources()
        {
            Directory.CreateDirectory(_dir);
            string file = Path.Combine(_dir, "T1.IEC");
            var exe = new byte[] { 0xAA, 0xBB, 0xCC };
            File.WriteAllBytes(file, PackedV1(0x02, exe));
            IECProject task = Task(file);

            ProjectIO.StripSources(task);

            byte[] stripped = File.ReadAllBytes(file);
            // Version 1 is kept. The flags go from 0x02 to 0x03 because the sources-removed bit is
            // added. The length 3,0,0,0, the two reserved zeros and the three executable bytes
            // follow, and nothing comes after them.
            Assert.Equal(new byte[] { 1, 0x03, 3, 0, 0, 0, 0, 0, 0xAA, 0xBB, 0xCC }, stripped);
        }

        // A legacy file is a plain sources zip with no header: there is nothing to strip it to, and it must not be emptied.
        [Fact]
        public void StrippingALegacyFileLeavesItAsItWas()
        {
            Directory.CreateDirectory(_dir);
            string file = Path.Combine(_dir, "T1.IEC");
            var ms = new MemoryStream();
            using (var zip = new ZipOutputStream(ms))
            {
                zip.PutNextEntry(new ZipEntry("Main.ST"));
                var text = Encoding.ASCII.GetBytes("x := 1;");
                zip.Write(text, 0, text.Length);
            }
            byte[] legacy = ms.ToArray();
            File.WriteAllBytes(file, legacy);

            // A header-less file is expected to be rejected with ProjectItemLoadFailedException,
            // and the byte comparison shows it was not rewritten before the throw.
            Assert.Throws<ProjectItemLoadFailedException>(() => ProjectIO.StripSources(Task(file)));
            Assert.Equal(legacy, File.ReadAllBytes(file));
        }
    }

    public class IOBindingTests
    {
        private class Line : IIOLine
        {
            public int Index { get; set; }
            public IOSPACE.Bank Bank { get; set; }
            public string FriendlyName { get; set; }
            public string NameOrIndex { get { return null; } }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        }

        // A controller that only has IO lines: digital 8 is an output, analog 32 an input.
        private class Controller : RealProxy
        {
            public Controller() : base(typeof(IController)) { }
            /// <summary>
            /// Every IController member call arrives here. The two IO line getters return one-line
            /// arrays, and any other member returns null with no out arguments.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object lines = null;
                if (call.MethodName == "get_DigitalIOLines")
                    lines = new IIOLine[] { new Line { Index = 8, Bank = new IOSPACE.Bank(IOSPACE.Hardware.BuiltIn, IOSPACE.Direction.Output, true, 8, 8) } };
                if (call.MethodName == "get_AnalogueIOLines")
                    lines = new IIOLine[] { new Line { Index = 32, Bank = new IOSPACE.Bank(IOSPACE.Hardware.BuiltIn, IOSPACE.Direction.Input, false, 32, 2) } };
                return new ReturnMessage(lines, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ALineOfTheModesDirectionIsFound()
        {
            var controller = (IController)new Controller().GetTransparentProxy();
            var digital = new VariableBindingIO(null, VariableBindingIO.IOModeID.DigitalOutput) { Index = 8 };
            var analog = new VariableBindingIO(null, VariableBindingIO.IOModeID.AnalogInput) { Index = 32 };
            // A null result means the index was accepted: digital 8 is found among output lines
            // and analog 32 among input lines, each matching its mode's direction.
            Assert.Null(digital.Mode.ValidateIndex(null, digital, controller));
            Assert.Null(analog.Mode.ValidateIndex(null, analog, controller));
        }
    }
}
