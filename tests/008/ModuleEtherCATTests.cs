/*
 * Tests the EtherCAT plug-in. The CoE info cache round-trips through XML and answers lookups. The
 * CoEInfo file and the vendors-and-products catalogue deserialize through validating readers built
 * from embedded schemas. MC_CONFIG parameters are recognised through host interfaces faked with a
 * RealProxy whose calls go to handlers looked up by method name. The built-in diagnostic script
 * runs against fake controller functions that log every request, and further tests cover
 * cancelling it and the script language's functions, loops and collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ScriptEngine;
using Jalvador.SharedLibrary.XSD;
using Xunit;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;

namespace Jalvador.Tests.P008
{
    /// <summary>A stand-in for an interface the host implements: calls go to the handlers given by name.</summary>
    internal class InterfaceFake<T> : RealProxy
    {
        /// <summary>
        /// Keyed by method name: property getters appear as "get_Name", "get_Value" and so on.
        /// </summary>
        public readonly Dictionary<string, Func<object[], object>> Handlers = new Dictionary<string, Func<object[], object>>();

        public InterfaceFake() : base(typeof(T)) { }

        public T Object { get { return (T)GetTransparentProxy(); } }

        /// <summary>
        /// An unhandled call, or a handler returning null, gives null. For a value-typed return it
        /// gives that type's default, so casting the result does not fail. The args array is passed
        /// back as the out arguments, so a handler that assigns into it sets the method's out
        /// parameters.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var args = call.Args;
            Func<object[], object> handler;
            object result = Handlers.TryGetValue(call.MethodName, out handler) ? handler(args) : null;
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            if (result == null && returnType.IsValueType && returnType != typeof(void))
                result = Activator.CreateInstance(returnType);
            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }
    }

    public class CoEInfoCacheTests
    {
        [Fact]
        public void InfoServiceCacheRoundTripsAndAnswersFromIt()
        {
            var service = new EtherCAT_CoE_InfoService(null);
            // An empty cache has nothing to save, so ToXml gives null rather than an empty
            // element.
            Assert.Null(service.ToXml());

            service.FromXml(XElement.Parse(
                "<CoE_InfoService><ObjectInfos><ObjectInfo Index='24640' ObjType='7' DataType='6' Name='Controlword' /><ObjectInfo Index='1' /></ObjectInfos>" +
                "<EntryInfos><EntryInfo Index='24640' SubIndex='0' DataType='6' Data='Controlword' Access='63' BitLength='16' /></EntryInfos></CoE_InfoService>"));

            var copy = new EtherCAT_CoE_InfoService(null);
            copy.FromXml(service.ToXml());
            // 0x6040 is 24640, the Index written in the XML. The lookup works on the copy rebuilt
            // from ToXml, which shows the cache survives the round trip.
            ObjectInfo oi = copy.GetObjectInfo(0x6040);
            EntryInfo ei = copy.GetEntryInfo(0x6040, 0);
            Assert.Equal("Controlword", oi.Name);
            Assert.Equal(CO.DataType.Uint16, oi.DataType);
            // The Access attribute 63 is expected to read back as R_All | W_All.
            Assert.Equal(Access.R_All | Access.W_All, ei.Access);
            Assert.Equal(16u, ei.BitLength);
            // The object without its required attributes was left out.
            Assert.Single(copy.ToXml().Element("ObjectInfos").Elements());
        }

        /// <summary>
        /// Any validation warning or error is thrown. Resources whose names start with the shared
        /// library's namespace are loaded from that assembly, and all others from the plug-in's.
        /// </summary>
        private static XmlReaderSettings Schemas(params string[] resources)
        {
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.ValidationEventHandler += (o, e) => { throw e.Exception; };
            foreach (var resource in resources)
            {
                var assembly = resource.StartsWith("Jalvador.SharedLibrary.") ? typeof(geometry_t).Assembly : typeof(Vendors_t).Assembly;
                using (var stream = assembly.GetManifestResourceStream(resource))
                    settings.Schemas.Add(XmlSchema.Read(stream, null));
            }
            return settings;
        }

        /// <summary>
        /// The serializer reads through the validating reader, so a document that breaks the schema
        /// fails inside Deserialize.
        /// </summary>
        private static T Read<T>(string xml, XmlReaderSettings settings)
        {
            using (var reader = XmlReader.Create(new StringReader(xml), settings))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        [Fact]
        public void CoEInfoFileMatchesItsSchemaBothWays()
        {
            var settings = Schemas("Jalvador.PlugIns.ModuleEtherCAT.XMLData.DriveData.EtherCAT.CoEInfo.xsd");
            // Gives one Object_t with an index only and one with an index and a subindex, so both
            // forms are written and read back.
            var info = new CoEInfo_t
            {
                ObjectInfos = new[] { new ObjectInfo_t { Index = 0x2000, SubIndex = 1, DataType = 4, Access = 7, AccessSpecified = true, Name = "Gain" } },
                Categories = new[] { new Category_t { Name = "Drive", IsSelected = true, Objects = new[] { new Object_t(0x6040), new Object_t(0x6041, 2) } } },
            };
            var text = new StringWriter();
            new XmlSerializer(typeof(CoEInfo_t)).Serialize(text, info);

            var back = Read<CoEInfo_t>(text.ToString(), settings);
            Assert.Equal(info.ObjectInfos[0].Name, back.ObjectInfos[0].Name);
            // xUnit compares the arrays element by element, using Category_t's own equality.
            Assert.Equal(info.Categories, back.Categories);
            Assert.True(back.Categories[0].IsSelected);

            // An object without its index is refused.
            Assert.ThrowsAny<Exception>(() => Read<CoEInfo_t>(
                "<CoEInfo xmlns='belladex:device:ethercat:coeinfo'><Categories><Category Name='X'><Objects><Object SubIndex='1' /></Objects></Category></Categories></CoEInfo>", settings));
        }

        [Fact]
        public void DeviceCatalogueValidatesAndGivesTheDefaultTemplates()
        {
            var settings = Schemas("Jalvador.SharedLibrary.XMLData.RefSchemas.DiagramData.xsd", "Jalvador.PlugIns.ModuleEtherCAT.XMLData.DriveData.EtherCAT.VendorsAndProducts.xsd");
            // The catalogue is read from the XMLData folder beside the plug-in assembly, and image
            // paths are resolved against the same folder.
            string folder = Path.GetDirectoryName(typeof(Vendors_t).Assembly.Location);
            var vendors = Read<Vendors_t>(File.ReadAllText(Path.Combine(folder, "XMLData", "DriveData", "EtherCAT", "VendorsAndProducts.xml")), settings);
            // Vendor 0 holds the default templates. Each template's small image must exist under
            // Images/Hardware.
            var templates = vendors.Vendors.Single(v => v.ID == 0).Templates;
            Assert.Equal(new[] { "DefaultDevice", "DefaultDrive", "DefaultAxis" }, templates.Select(t => t.ID).ToArray());
            Assert.All(templates, t => Assert.True(File.Exists(Path.Combine(folder, "Images", "Hardware", t.SmallImagePath))));

            // A vendor's own template with products and diagram geometry.
            var one = Read<Vendors_t>(
                "<Vendors xmlns='belladex:device:ethercat:vendors_and_products'><Vendor ID='1337' Name='V'><Template ID='T'><Series>S</Series>" +
                "<Products><Product ID='8704' /></Products><Geometry><Parts xmlns='belladex:diagramData'><Part><X>1</X><Y>2</Y></Part></Parts></Geometry>" +
                "</Template></Vendor></Vendors>", settings);
            // Product IDs are unsigned; the Geometry part comes from the diagram data schema's
            // namespace.
            Assert.Equal(8704u, one.Vendors[0].Templates[0].Products[0].ID);
            Assert.Equal(2.0, one.Vendors[0].Templates[0].Geometry.Parts[0].Y);
        }
    }

    public class MCConfigParameterTests
    {
        /// <summary>
        /// A fake parameter with the given name. Without a modifier its Modifier getter gives null.
        /// </summary>
        private static IMCConfigParameter Parameter(string name, string modifier)
        {
            var p = new InterfaceFake<IMCConfigParameter>();
            p.Handlers["get_Name"] = a => name;
            if (modifier != null)
            {
                var m = new InterfaceFake<IMCConfigModifier>();
                m.Handlers["get_Value"] = a => modifier;
                p.Handlers["get_Modifier"] = a => m.Object;
            }
            return p.Object;
        }

        [Fact]
        public void AxisParametersAreRecognisedByNameAndAxisModifier()
        {
            int axis;
            // The name is matched without regard to case, and the axis number comes from the
            // modifier's text.
            Assert.True(AxisConfigurationBulk.RecognizeParameter(null, Parameter("drive_mode", "3"), out axis));
            Assert.Equal(3, axis);
            Assert.True(AxisConfigurationBulk.RecognizeParameter(null, Parameter("DRIVE_PROFILE", "12"), out axis));
            Assert.Equal(12, axis);
            // With no modifier, a modifier that is not a number, or a name that is not an axis
            // parameter, the parameter is not recognised. After an unrecognised name the axis is
            // -1.
            Assert.False(AxisConfigurationBulk.RecognizeParameter(null, Parameter("DRIVE_MODE", null), out axis));
            Assert.False(AxisConfigurationBulk.RecognizeParameter(null, Parameter("DRIVE_MODE", "X"), out axis));
            Assert.False(AxisConfigurationBulk.RecognizeParameter(null, Parameter("SERVO_PERIOD", "1"), out axis));
            Assert.Equal(-1, axis);
        }

        [Fact]
        public void NodeParametersTakeSlotAndSlaveFromTheirIndexers()
        {
            // The MC_CONFIG editor splits "NODE_AXIS(1,4)" into its name and indexers.
            var context = new InterfaceFake<IMCConfigParameterEditor>();
            // a[1] and a[2] are the editor method's out parameters; the proxy passes them back.
            // For "node_axis(1,4)" this gives "node_axis" and the list ["1", "4"].
            context.Handlers["ParseParameterArrayIndexers"] = a =>
            {
                string text = ((IMCConfigParameter)a[0]).Name;
                int open = text.IndexOf('(');
                if (open < 0)
                    return false;
                a[1] = text.Substring(0, open);
                a[2] = text.Substring(open + 1).TrimEnd(')').Split(',').ToList();
                return true;
            };

            int slot, slave;
            // Slot and slave are the first two indexers; the lower-case name is accepted.
            Assert.True(DeviceConfigurationBulk.RecognizeParameter(context.Object, Parameter("node_axis(1,4)", null), out slot, out slave));
            Assert.Equal(new[] { 1, 4 }, new[] { slot, slave });
            Assert.True(DeviceConfigurationBulk.RecognizeParameter(context.Object, Parameter("NODE_PROFILE(0,0,7)", null), out slot, out slave));
            // Rejected: only one indexer, an indexer that is not a number, a name that is not a
            // node parameter, and a name with no indexers (the fake editor returns false).
            Assert.False(DeviceConfigurationBulk.RecognizeParameter(context.Object, Parameter("NODE_IO(2)", null), out slot, out slave));
            Assert.False(DeviceConfigurationBulk.RecognizeParameter(context.Object, Parameter("NODE_IO(a,1)", null), out slot, out slave));
            Assert.False(DeviceConfigurationBulk.RecognizeParameter(context.Object, Parameter("AXIS_ENABLE(1,1)", null), out slot, out slave));
            Assert.False(DeviceConfigurationBulk.RecognizeParameter(context.Object, Parameter("NODE_IO", null), out slot, out slave));
        }
    }

    public class DiagnosticScriptTests
    {
        /// <summary>
        /// The built-in script is an embedded resource of the plug-in assembly, parsed under its
        /// file name.
        /// </summary>
        private static Script BuiltInScript()
        {
            using (var stream = typeof(Vendors_t).Assembly.GetManifestResourceStream("Jalvador.PlugIns.ModuleEtherCAT.EtherCATDiagnosticInfoScript.mpv3_scr"))
            using (var reader = new StreamReader(stream))
                return Script.Parse(reader.ReadToEnd(), "EtherCATDiagnosticInfoScript.mpv3_scr");
        }

        /// <summary>
        /// Stands in for one device's variables as the script engine takes them. The three flags
        /// pick which areas are dumped, and a null revision is expected to print as "n/a".
        /// </summary>
        private static Dictionary<string, object> Device(bool esc, bool sii, bool mdp)
        {
            return new Dictionary<string, object>
            {
                { "slot", 0 }, { "position", 1u }, { "address", 1001u }, { "alias", 0u },
                { "vendor_id", (uint?)0x539 }, { "product_id", (uint?)0x2200 }, { "revision", (uint?)null },
                { "name", "Drive X" }, { "serial_no", "123" },
                { "dump_esc", esc }, { "dump_sii", sii }, { "dump_mdp", mdp },
            };
        }

        [Fact]
        public void BuiltInScriptReportsTheSelectedAreas()
        {
            var commands = new List<string>();
            // Records each controller function as "$XX(args)" so the test can count and match the
            // requests.
            Func<int, object[], string[]> ethercat = (function, args) =>
            {
                commands.Add(string.Format("${0:X2}({1})", function, string.Join(",", args)));
                // The controller answers SII words with their address; the state query fails.
                if (function == 0x61) return new[] { args[2].ToString() };
                if (function == 0x75) return null;
                return new[] { "1" };
            };
            var reads = new List<string>();
            // Gives "Drive X" for object 0x1008 and 7 for every other object, recording slot,
            // address, index:subindex and type.
            Func<int, uint, uint, uint, CO.DataType, object> coRead = (slot, address, index, sub, type) =>
            {
                reads.Add(string.Format("{0},{1},{2:X4}:{3},{4}", slot, address, index, sub, type));
                return index == 0x1008 ? "Drive X" : (object)7L;
            };
            var progress = new List<double>();
            // This device's share of the progress starts at 50 and spans 25, so every report must
            // fall between 50 and 75.
            var pe = new ProgressEstimator(progress.Add, 50, 25);

            string report = EtherCATDiagnosticInfoScriptEngine.Execute(BuiltInScript(), Device(true, true, true), ethercat, coRead, pe, null);

            Assert.Contains("==== EtherCAT device 1 on slot 0 ====", report);
            Assert.Contains("Vendor ID: $00000539", report);
            Assert.Contains("Revision: n/a", report);
            Assert.Contains("State: n/a", report);
            // Each SII word comes back as its own address, so the dump line for address 8 lists
            // 0008 to 000F in order.
            Assert.Contains("$0008: 0008 0009 000A 000B 000C 000D 000E 000F", report);
            Assert.Contains("$1008:0 Device name: Drive X", report);
            Assert.Contains("$02(0,1,-1)", commands);
            Assert.Contains("$61(0,1,63,2,-1)", commands);
            Assert.Equal(4 + 64, commands.Count);
            Assert.Equal("0,1001,1018:4,Uint32", reads.Last());
            // Progress stays within the device's share and ends at its top.
            Assert.All(progress, p => Assert.InRange(p, 50, 75));
            Assert.Equal(75, progress.Last());

            // With no area selected only the device header is reported and nothing is asked.
            commands.Clear();
            reads.Clear();
            // No progress estimator is given; the run must work without one.
            report = EtherCATDiagnosticInfoScriptEngine.Execute(BuiltInScript(), Device(false, false, false), ethercat, coRead, null, null);
            Assert.Empty(commands);
            Assert.Empty(reads);
            Assert.DoesNotContain("-- ", report);
        }

        [Fact]
        public void CancelEndsTheReportWithTheCancelMessage()
        {
            var oc = new SimpleCommunicationsContext();
            int calls = 0;
            Func<int, object[], string[]> ethercat = (function, args) =>
            {
                // The third call sets Cancel, and the engine must stop there, which the call count
                // checks.
                if (++calls == 3) oc.Cancel = true;
                return new[] { "0" };
            };
            // Only the SII area is selected, and no CoE reader is given.
            string report = EtherCATDiagnosticInfoScriptEngine.Execute(BuiltInScript(), Device(false, true, false), ethercat, null, null, oc);
            Assert.Equal(3, calls);
            Assert.EndsWith(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrScriptExecutionCancelled + Environment.NewLine, report);
        }

        [Fact]
        public void ScriptLanguageRunsFunctionsLoopsAndCollections()
        {
            // sum(1, 2, 3) uses the version with any number of arguments (6), while sum(4) picks
            // the one-argument overload (40). The loop skips i = 2 and stops at i = 5, leaving
            // "134". int("$1F") is 31, and 31 | 0x100 is 287.
            var script = Script.Parse(@"
                function sum(...) { var s = 0; for (var v in args) s += v; return s; }
                function sum(a) { return a * 10; }
                var list = [1, 2, 3], i = 0, text = """";
                while (true) { i += 1; if (i == 2) continue; if (i > 4) break; text += str(i); }
                for (var k = 0; k < len(list); k += 1) list[k] = list[k] * list[k];
                println(sum(1, 2, 3), "" "", sum(4), "" "", text, "" "", list, "" "", hex(255, 4), "" "", int(""$1F"") | 0x100, "" "", 7 / 2.0, "" "", ""ab""[1]);
                ", "test");
            var context = new ScriptContext();
            script.Execute(context);
            // println joins its arguments with nothing in between (the spaces are passed as
            // arguments) and ends the line with Environment.NewLine.
            Assert.Equal("6 40 134 [1, 4, 9] 00FF 287 3.5 b" + Environment.NewLine, context.Output.ToString());
        }
    }
}
