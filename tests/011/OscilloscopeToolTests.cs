/*
 * Tests the oscilloscope tool's model classes without a controller or a view: trace files, the
 * settings export, context index ranges, recent parameters and SCOPE source formatting.
 * FakeController answers IController through a RealProxy from a dictionary of property values.
 * Scope builds ParamsInfos with a given flat list, provides the default parameter set and makes
 * temporary file names. Each test class here that creates traces calls Scope.Warm from its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.OscilloscopeTool;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Xunit;
using static Jalvador.PlugIns.OscilloscopeTool.ScopeView;

namespace Jalvador.Tests.P011
{
    /// <summary>
    /// The controller as the oscilloscope reads it: the properties named in Values answer, every other
    /// member gives its type's default (a proxy, so the fake follows IController as it grows).
    /// </summary>
    class FakeController : RealProxy
    {
        /// <summary>
        /// Keys are property names without the "get_" prefix, for example "StaticData".
        /// </summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        /// <summary>
        /// Passing IController to the base lets GetTransparentProxy return an object that can be
        /// cast to that interface.
        /// </summary>
        public FakeController() : base(typeof(IController)) { }

        /// <summary>
        /// The two I/O line lists may be null, and a null stored under its key is returned as null
        /// because the key is still found.
        /// </summary>
        public static IController Create(controllerStaticData_t staticData, IEnumerable<IIOLine> digital = null, IEnumerable<IIOLine> analogue = null)
        {
            var fake = new FakeController();
            fake.Values["StaticData"] = staticData;
            fake.Values["DigitalIOLines"] = digital;
            fake.Values["AnalogueIOLines"] = analogue;
            // Every member call on the returned proxy arrives at Invoke below.
            return (IController)fake.GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object value;
            // Only a getter whose name after "get_" is a key in Values answers from the
            // dictionary, so get_StaticData returns the stored data. Any other call gets its
            // return type's default: 0 for an int getter, and null for a reference type or for
            // void.
            if (!method.Name.StartsWith("get_") || !Values.TryGetValue(method.Name.Substring(4), out value))
                value = method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            // The ReturnMessage carries no out arguments, so a method with out or ref parameters
            // gets no values back for them.
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }

    static class Scope
    {
        /// <summary>
        /// ParamsInfos with the given parameters in its flat list. Its constructor asks 014's
        /// FeaturesHelper, whose firmware feature list 014 does not embed yet, so the list is filled here.
        /// </summary>
        public static ParamsInfos Params(params ParamInfoBase[] infos)
        {
            // No constructor runs, so _flatList is the only field given a value, and every other
            // field keeps its default.
            var pi = (ParamsInfos)FormatterServices.GetUninitializedObject(typeof(ParamsInfos));
            typeof(ParamsInfos).GetField("_flatList", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(pi, infos.ToList());
            return pi;
        }

        public static ParamsInfos Default()
        {
            // With no axis names given, FormatForSCOPE still accepts the indices 0 and 2, as the
            // trace tests show.
            var axes = new IValueAndName[0];
            // DPOS comes first, and the unknown-parameter test expects a reset trace to take that
            // name.
            return Params(new ParamInfoSystemVariableWithModifier("DPOS", "Axis", "AXIS", axes),
                          new ParamInfoSystemVariableWithModifier("MPOS", "Axis", "AXIS", axes),
                          new ParamInfoDigitalInput(axes),
                          new ParamInfoSystemVariable("SCOPE_POS"));
        }

        /// <summary>
        /// Mono has no WPF, so it cannot load ScopeView (a FrameworkElement). It resolves the nested
        /// ScopeView.ScopeTrace when first met as an instruction's operand, but not when first met in a
        /// method signature; test classes using traces call this from their constructor first.
        /// </summary>
        public static object Warm()
        {
            // The method returns object, so ScopeTrace appears only in the method body and not in
            // the method's signature.
            return new ScopeView.ScopeTrace();
        }

        public static string TempFile(string extension)
        {
            // The extension is passed without its dot, and the GUID keeps concurrent test files
            // apart.
            return Path.Combine(Path.GetTempPath(), "p011_" + Guid.NewGuid().ToString("N") + "." + extension);
        }
    }

    public class TraceFileTests
    {
        public TraceFileTests()
        {
            Scope.Warm();
        }

        [Fact]
        public void SavedTraceLoadsBackWithItsSettingsAndSamples()
        {
            var ti = new TraceInfo(new ScopeTrace(), Scope.Default());
            // The name is given in lower case, and the loaded trace reports "MPOS", the spelling
            // used in Scope.Default.
            ti.ParamName = "mpos";
            ti.ContextIndex = 2;
            // A trace saved in the Freeze state loads back as Frozen and reports IsFrozen.
            ti.State = TraceState.Freeze;
            ti.Trace.Range = 0.5;
            ti.Trace.Offset = 1.25;
            // Two blocks of three samples: the first (1, 2, null) is pushed into history before
            // the second is set. The loaded trace lists all six values while Count reports 3.
            ti.Trace.SamplesPerBlock = 3;
            ti.Trace.SamplesPerSecond = 1000;
            ti.Trace.NumBuffered = 2;
            // The null sample has to survive the round trip as null, not as 0.
            ti.Trace.SetRange(new double?[] { 1, 2, null }, 0, 3);
            ti.Trace.PushValuesToHistory();
            ti.Trace.SetRange(new double?[] { 4, 5.5, 6 }, 0, 3);

            string file = Scope.TempFile("mpv3ot");
            try
            {
                ti.SaveTrace(file);
                var loaded = new TraceInfo(new ScopeTrace(), Scope.Default());
                loaded.LoadTrace(file);

                Assert.Equal("MPOS", loaded.ParamName);
                Assert.Equal(2, loaded.ContextIndex);
                Assert.Equal(TraceState.Frozen, loaded.State);
                Assert.True(loaded.Trace.IsFrozen);
                Assert.Equal(0.5, loaded.Trace.Range);
                Assert.Equal(1.25, loaded.Trace.Offset);
                // The saved SamplesPerSecond of 1000 makes the loaded trace time based.
                Assert.True(loaded.Trace.IsTimeBasedTrace);
                Assert.Equal(2, loaded.Trace.NumBuffered);
                Assert.Equal(new double?[] { 1, 2, null, 4, 5.5, 6 }, loaded.Trace.ToArray());
                Assert.Equal(3, loaded.Trace.Count);
                Assert.True(loaded.IsConfigured);
                Assert.Equal("MPOS AXIS(2)", loaded.ParamInfo.FormatForSCOPE(loaded.ContextIndex));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The three files are a wrong root element, a file without ParamName or Values, and a file
        /// with neither Range nor the other settings. Each must throw ApplicationException and
        /// change neither the trace's name nor its single value 7.
        /// </summary>
        [Theory]
        [InlineData("<Other><Values /></Other>")]
        [InlineData("<TraceInfo><State>Normal</State></TraceInfo>")]
        [InlineData("<TraceInfo><State>Normal</State><ParamName>DPOS</ParamName><Values><Value>1</Value></Values></TraceInfo>")]
        public void BadTraceFileThrowsAndLeavesTheTrace(string content)
        {
            var ti = new TraceInfo(new ScopeTrace(), Scope.Default());
            ti.ParamName = "MPOS";
            ti.Trace.SetRange(new double?[] { 7 }, 0, 1);
            string file = Scope.TempFile("mpv3ot");
            try
            {
                File.WriteAllText(file, content);
                Assert.Throws<ApplicationException>(() => ti.LoadTrace(file));
                Assert.Equal("MPOS", ti.ParamName);
                Assert.Equal(new double?[] { 7 }, ti.Trace.ToArray());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UnknownParameterInFileResetsTheTrace()
        {
            var ti = new TraceInfo(new ScopeTrace(), Scope.Default());
            ti.ParamName = "MPOS";
            ti.State = TraceState.Normal;
            string file = Scope.TempFile("mpv3ot");
            try
            {
                // Unlike the third bad file, this one has every setting element, so it loads. The
                // unknown name NOSUCH resets the trace to DPOS, Off and hidden, with no context
                // index, instead of throwing.
                File.WriteAllText(file, "<TraceInfo><State>Normal</State><ParamName>NOSUCH</ParamName><ContextIndex /><Range>2</Range>" +
                    "<Offset>0</Offset><AutoCentre>false</AutoCentre><SamplesPerBlock>1</SamplesPerBlock><SamplesPerSecond>0</SamplesPerSecond>" +
                    "<Values><Value>1</Value></Values></TraceInfo>");
                ti.LoadTrace(file);
                Assert.Equal("DPOS", ti.ParamName);
                Assert.Equal(TraceState.Off, ti.State);
                Assert.False(ti.Trace.IsVisible);
                Assert.Null(ti.ContextIndex);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    public class ScopeSettingsFileTests
    {
        public ScopeSettingsFileTests()
        {
            Scope.Warm();
        }

        [Fact]
        public void SettingsExportedToAnMpv3osFileImportBack()
        {
            // The parts the tool's ToXml writes into its ScopeSettings element.
            var table = new ScopeTableInfo { TableSize = 1000 };
            table.SamplesPerDivision = 50;
            table.IsAutoSamplesDataRangeStartAddress = false;
            table.SamplesDataRangeStartAddress = 100;
            // Block range 1 with start 10, step 3 and count 4 spans 10, 13, 16 and 19, which is
            // why the read-back expects an EndAddress of 19.
            table.BlockDataRanges[1].StartAddress = 10;
            table.BlockDataRanges[1].Step = 3;
            table.BlockDataRanges[1].Count = 4;
            var viewer = new ViewerSettings { NumRecentParamNames = 7 };
            // One trace colour is changed, so the comparison of all colours below tells the new
            // value from the defaults.
            viewer.TraceColors[2] = System.Drawing.Color.FromArgb(255, 1, 2, 3);
            // One colour is added to the defaults, and the read-back expects five cursor colours.
            viewer.CursorColors.AddDefaultColor();
            var trace = new TraceInfo(new ScopeTrace(), Scope.Default()) { ParamName = "DPOS", ContextIndex = 0, State = TraceState.Automatic };
            trace.Trace.Range = 20;

            // The element is laid out the way the tool's ScopeSettings element is: Config holding
            // the table settings, then the viewer settings, then TraceInfos holding the trace.
            var xe = new XElement("ScopeSettings", new XElement("Config", table.ToXML()), viewer.ToXML(),
                new XElement("TraceInfos", trace.ToXML()));
            string file = Scope.TempFile("mpv3os");
            try
            {
                xe.Save(file);
                XElement read;
                // The file is read back with DTD processing prohibited and no XmlResolver.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(file, readerSettings))
                    read = XElement.Load(reader);

                // TableSize is set before FromXML, as it was on the table that was exported.
                var table2 = new ScopeTableInfo { TableSize = 1000 };
                table2.FromXML(read.Element("Config").Element("ScopeTableInfo"));
                Assert.Equal(50, table2.SamplesPerDivision);
                Assert.False(table2.IsAutoSamplesDataRangeStartAddress);
                Assert.Equal(100, table2.SamplesDataRangeStartAddress);
                Assert.Equal(4, table2.BlockDataRanges.Count);
                Assert.Equal(new[] { 10, 3, 4, 19 }, new[] { table2.BlockDataRanges[1].StartAddress, table2.BlockDataRanges[1].Step, table2.BlockDataRanges[1].Count, table2.BlockDataRanges[1].EndAddress });

                var viewer2 = new ViewerSettings();
                // The viewer reads from the ScopeSettings root itself, not from a child element.
                viewer2.FromXML(read);
                Assert.Equal(7, viewer2.NumRecentParamNames);
                Assert.Equal(viewer.TraceColors.ToArray(), viewer2.TraceColors.ToArray());
                Assert.Equal(5, viewer2.CursorColors.Count);

                var trace2 = new TraceInfo(new ScopeTrace(), Scope.Default());
                trace2.FromXML(read.Element("TraceInfos").Element("TraceInfo"));
                Assert.Equal("DPOS", trace2.ParamName);
                Assert.Equal(0, trace2.ContextIndex);
                Assert.Equal(TraceState.Automatic, trace2.State);
                // A trace saved in the Automatic state loads back with AutoRange on and keeps its
                // Range of 20.
                Assert.True(trace2.Trace.AutoRange);
                Assert.Equal(20, trace2.Trace.Range);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// NullableContextIndex decides when it is present, and an empty value means no index even
        /// beside ContextIndex 3. Without it, ContextIndex is used, and -1 there means no index.
        /// </summary>
        [Theory]
        [InlineData("<TraceInfo ParamName='DPOS' ContextIndex='3' NullableContextIndex='' />", null)]
        [InlineData("<TraceInfo ParamName='DPOS' ContextIndex='3' />", 3)]
        [InlineData("<TraceInfo ParamName='DPOS' ContextIndex='-1' />", null)]
        public void NullableContextIndexWinsOverTheOlderAttribute(string xml, int? expected)
        {
            var ti = new TraceInfo(new ScopeTrace(), Scope.Default());
            ti.FromXML(XElement.Parse(xml));
            Assert.Equal(expected, ti.ContextIndex);
        }
    }

    public class ContextIndexRangesTests
    {
        /// <summary>
        /// Only the axis, process, comms slot and I/O counts are set; the other sections stay null.
        /// </summary>
        static controllerStaticData_t StaticData()
        {
            return new controllerStaticData_t
            {
                Axes = new axesConfig_t { MaxAxes = 3 },
                Programs = new programsConfig_t { MaxProcesses = 2 },
                CommsBus = new commsbusConfig_t { CommsSlots = 4 },
                IO = new ioConfig_t
                {
                    Digital = new ioConfig_t.Digital_t { TotalChannels = 16 },
                    Analogue = new ioConfig_t.Analogue_t { TotalChannels = 2 },
                },
            };
        }

        static int[] Values(IList<IValueAndName> list)
        {
            return list.Select(v => v.Value).ToArray();
        }

        [Fact]
        public void RangesComeFromTheStaticDataWithoutLiveObjects()
        {
            // The fake controller has static data only; the digital and analogue line lists are
            // null.
            using (var cir = new ContextIndexRanges(FakeController.Create(StaticData())))
            {
                // Axis and process indices count from 0 to the maximum minus one: 3 axes give 0,
                // 1, 2 and 2 processes give 0, 1.
                Assert.Equal(new[] { 0, 1, 2 }, Values(cir._AxisIndices));
                Assert.Equal(new[] { 0, 1 }, Values(cir._ProcIndices));
                // 4 comms slots give five entries, -1 and then 0 to 3, and the ports take the same
                // shape.
                Assert.Equal(5, cir._SlotIndices.Count);
                Assert.Equal(5, cir._PortIndices.Count);
                // 16 digital channels give 16 input indices but only 8 output indices, 8 to 15.
                Assert.Equal(16, cir._IN_Indices.Count);
                Assert.Equal(8, cir._OUT_Indices.Count);
                Assert.Equal(new[] { 0, 1 }, Values(cir._AIN_Indices));
                Assert.Equal(new[] { "0", "1" }, cir._AOUT_Indices.Select(v => v.Name));

                // The TABLE indices are rebuilt for each block count: 3 gives 0, 1, 2, and 1
                // afterwards leaves only 0.
                cir.UpdateBlockValues(3);
                Assert.Equal(new[] { 0, 1, 2 }, Values(cir._TABLE_Indices));
                cir.UpdateBlockValues(1);
                Assert.Equal(new[] { 0 }, Values(cir._TABLE_Indices));
            }
        }

        [Fact]
        public void OutputsSlotsAndPortsStartAtTheirOffsets()
        {
            using (var cir = new ContextIndexRanges(FakeController.Create(StaticData())))
            {
                // Outputs start at 8 on this data, and slots and ports start at -1 before 0.
                Assert.Equal(new[] { 8, 9, 10, 11, 12, 13, 14, 15 }, Values(cir._OUT_Indices));
                Assert.Equal(new[] { -1, 0, 1, 2, 3 }, Values(cir._SlotIndices));
                Assert.Equal(new[] { -1, 0, 1, 2, 3 }, Values(cir._PortIndices));
            }
        }
    }

    public class ParamsInfosTests
    {
        [Fact]
        public void RecentParametersKeepNameOrderAndDropTheOldest()
        {
            var root = new ParamsInfos.TreeParamItem(null);
            // The name is added as "axis", and the children list shows it as "Axis".
            root.Add("axis").Add("DPOS");
            // A maximum of 2 recent entries means the third AddToRecent drops one of the earlier
            // two.
            root.MaxRecent = 2;
            root.AddToRecent("MPOS", 0);
            root.AddToRecent("DPOS", 0);
            root.AddToRecent("AIN", 0);
            // Each insert ages the leaves before it: MPOS and DPOS are both one step old, and the
            // later of the two in name order is dropped.
            Assert.Equal(new[] { "Axis", "AIN", "DPOS" }, root.Children.Select(c => c.Name));

            var xe = new XElement("ScopeSettings");
            root.OnToXML(xe);
            var other = new ParamsInfos.TreeParamItem(null);
            other.Add("Axis").Add("DPOS");
            other.AddToRecent("VR", 0);
            // Loading replaces the second tree's recent entries: the VR added before OnFromXML is
            // gone afterwards, and the children match the first tree.
            other.OnFromXML(xe);
            Assert.Equal(new[] { "Axis", "AIN", "DPOS" }, other.Children.Select(c => c.Name));
        }

        [Fact]
        public void ParametersFormatTheirScopeSource()
        {
            var none = new IValueAndName[0];
            // The flag picks the form: true gives the bracketed AIN(5) and false the joined AIN5,
            // while AINBI is joined even with true.
            Assert.Equal("AINBI2", new ParamInfoAnalogueInputChannel("AINBI", true, none).FormatForSCOPE(2));
            Assert.Equal("AIN(5)", new ParamInfoAnalogueInputChannel("AIN", true, none).FormatForSCOPE(5));
            Assert.Equal("AIN5", new ParamInfoAnalogueInputChannel("AIN", false, none).FormatForSCOPE(5));
            Assert.Equal("AOUT(4)", new ParamInfoAnalogueOutputChannel(true, none).FormatForSCOPE(4));
            Assert.Equal("READ_OP(9)", new ParamInfoDigitalOutput(none).FormatForSCOPE(9));
            // TABLE takes square brackets, and a null index for it throws ArgumentNullException
            // instead of producing a source.
            Assert.Equal("TABLE[3]", new ParamInfoTABLE(none).FormatForSCOPE(3));
            Assert.Equal("SCOPE_POS", new ParamInfoSystemVariable("SCOPE_POS").FormatForSCOPE(null));
            Assert.Throws<ArgumentNullException>(() => new ParamInfoTABLE(none).FormatForSCOPE(null));
        }

        [Fact]
        public void DigitalInputsBelow32AreReadAsWordsAndSplitIntoBits()
        {
            var input = new ParamInfoDigitalInput(new IValueAndName[0]);
            // Inputs below 32 are grouped 16 to a word, so 3 falls in INPUTS0 and 18 in INPUTS1,
            // while 40 is read on its own as IN(40).
            Assert.Equal("INPUTS0", input.FormatForSCOPE(3));
            Assert.Equal("INPUTS1", input.FormatForSCOPE(18));
            Assert.Equal("IN(40)", input.FormatForSCOPE(40));

            // For input 18 the kept bit is 18 - 16 = 2: 4 (binary 100) gives 1, 3 (binary 011)
            // gives 0, 0xFFFF gives 1, and null stays null.
            var data = new double?[] { 4, 3, null, 0xFFFF };
            input.ProcessValues(data, 18);
            Assert.Equal(new double?[] { 1, 0, null, 1 }, data);
        }
    }
}
