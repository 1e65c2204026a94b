/*
 * Helpers build designer objects without running their constructors, which reach WPF types.
 * Fake<T> answers interface calls from a table of lambdas keyed by method name, and
 * Uninitialized<T> allocates an object and fills only the named fields. Design combines both into
 * a DesignItem with the fields its loading and saving methods read. The tests then check version
 * rules, page search, the validator's token grouping, that a saved design is what the panel's TGM
 * reader loads, and how the TGDConverter treats unknown properties. Files go to a per-instance
 * temp folder that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Xunit;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.Tests.P003
{
	/// <summary>
	/// The designer's logic that runs without WPF: client version checks, find in pages, the
	/// binding validator's rules and the converter of unrecognised page content. The IDE's
	/// project and controller are interfaces; the tests answer the few members used.
	/// </summary>
	public class HMIDesignerTests : IDisposable
	{
		readonly string _folder = Path.Combine(Path.GetTempPath(), "p003_" + Guid.NewGuid().ToString("N"));

		public HMIDesignerTests() { Directory.CreateDirectory(_folder); }

		/// <summary>
		/// Only IOException is swallowed, so a folder still in use does not fail the test.
		/// </summary>
		public void Dispose() { try { Directory.Delete(_folder, true); } catch (IOException) { } }

		/// <summary>Answers an interface's getters from a table; anything else is not expected.</summary>
		internal class Fake<T> : RealProxy
		{
			/// <summary>
			/// Keys are method names as the proxy receives them, so a property getter appears as
			/// get_FileName and not as FileName.
			/// </summary>
			readonly Dictionary<string, Func<object[], object>> _answers;
			public Fake(Dictionary<string, Func<object[], object>> answers) : base(typeof(T)) { _answers = answers; }
			public T Object => (T)GetTransparentProxy();
			/// <summary>
			/// Any call missing from the table throws NotSupportedException with the method's name,
			/// so a test that reaches a member nobody answered fails at that call. The answer is
			/// returned with no out arguments.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				Func<object[], object> answer;
				if (!_answers.TryGetValue(call.MethodName, out answer))
					throw new NotSupportedException(call.MethodName);
				return new ReturnMessage(answer(call.Args), null, 0, call.LogicalCallContext, call);
			}
		}

		/// <summary>
		/// Attached objects live in a dictionary local to this project, so GetAttachedObject
		/// returns what SetAttachedObject stored. Item files resolve inside the test folder, and
		/// SetDirty returns null because void calls still need a return value.
		/// </summary>
		IProject Project()
		{
			var attached = new Dictionary<string, object>();
			return new Fake<IProject>(new Dictionary<string, Func<object[], object>> {
				["get_FileName"] = a => Path.Combine(_folder, "project.mpv3"),
				["GetAttachedObject"] = a => attached.TryGetValue((string)a[0], out var o) ? o : null,
				["SetAttachedObject"] = a => { attached[(string)a[0]] = a[1]; return null; },
				["GetItemFileAndPath"] = a => Path.Combine(_folder, ((IProjectItem)a[0]).FileName),
				["SetDirty"] = a => null,
			}).Object;
		}

		/// <summary>
		/// GetUninitializedObject runs no constructor or field initializer, so every field not
		/// named stays at its default. The lookup walks base types because GetField does not return
		/// private fields declared on a base class. A name found on no type leaves fi null, and
		/// SetValue then throws.
		/// </summary>
		internal static T Uninitialized<T>(params (string field, object value)[] fields)
		{
			object o = FormatterServices.GetUninitializedObject(typeof(T));
			foreach (var f in fields)
			{
				FieldInfo fi = null;
				for (var t = typeof(T); fi == null && t != null; t = t.BaseType)
					fi = t.GetField(f.field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				fi.SetValue(o, f.value);
			}
			return (T)o;
		}

		/// <summary>
		/// A design named PANEL, its file named as its descriptor names it (name + suffix). Its constructor
		/// reaches the item descriptor, which holds WPF types.
		/// </summary>
		internal static DesignItem Design(IProject project)
		{
			// Sets the name, the file name built from FixedFileSuffix, the Type property's backing
			// field and an empty page collection.
			var design = Uninitialized<DesignItem>(("_project", project), ("_itemName", "PANEL"), ("_fileName", "PANEL" + DesignItem.FixedFileSuffix),
				("<Type>k__BackingField", ProgramType_t.hmiDesign), ("_pages", new System.Collections.ObjectModel.ObservableCollection<PageItem>()));
			// The device and image collection are created afterwards because each takes the design
			// itself as its argument.
			typeof(DesignItem).GetField("_device", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(design, new HMIDesign(design));
			typeof(DesignItem).GetField("_images", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(design, new ImageItemCollection(design));
			return design;
		}

		[Fact]
		public void VersionCheck_AdvisesUpdateOnlyWhenTheDeviceIsOlderInTheCheckedFields()
		{
			// As the cases show, any difference in the major field advises an update, and
			// otherwise an update is advised only when the second version is lower within the
			// first n fields. At three fields, 1.5.3 against 1.5.2 advises an update while the
			// same pair at two fields does not. A field left undefined in either version, or a
			// null first version, advises nothing.
			Assert.True(VersionCheck.IsDeviceUpdateAdvised(new Version(2, 1), new Version(3, 0), 2));        // other major
			Assert.True(VersionCheck.IsDeviceUpdateAdvised(new Version(1, 5), new Version(1, 4), 2));
			Assert.False(VersionCheck.IsDeviceUpdateAdvised(new Version(1, 5), new Version(1, 6), 2));
			Assert.False(VersionCheck.IsDeviceUpdateAdvised(new Version(1, 5, 3), new Version(1, 5, 2), 2)); // build not checked
			Assert.True(VersionCheck.IsDeviceUpdateAdvised(new Version(1, 5, 3), new Version(1, 5, 2), 3));
			Assert.False(VersionCheck.IsDeviceUpdateAdvised(new Version(1, 5, 3), new Version(1, 5), 3));     // undefined build
			Assert.True(VersionCheck.IsDeviceUpdateAdvised(new Version(1, 5, 3, 4711), new Version(1, 5, 3, 4326), 4));
			Assert.False(VersionCheck.IsDeviceUpdateAdvised(new Version(1, 5, 3), new Version(1, 6, 1), 3));  // newer minor
			Assert.False(VersionCheck.IsDeviceUpdateAdvised(new Version(1, 5, 3, 4711), new Version(1, 5, 4, 1), 4)); // newer build
			Assert.False(VersionCheck.IsDeviceUpdateAdvised(null, new Version(1, 0), 4));
		}

		[Fact]
		public void VersionCheck_CompatibilityAndCompare()
		{
			// Device compatibility needs the same major and a second minor no higher than the
			// first. HMI content with a different major fails.
			Assert.True(VersionCheck.IsDeviceCompatible(new Version(1, 3), new Version(1, 2)));
			Assert.False(VersionCheck.IsDeviceCompatible(new Version(1, 3), new Version(1, 4)));
			Assert.False(VersionCheck.IsDeviceCompatible(new Version(1, 3), new Version(2, 3)));
			Assert.True(VersionCheck.IsHMIContentCompatible(new Version(3, 1), new Version(3, 7)));
			Assert.False(VersionCheck.IsHMIContentCompatible(new Version(4, 1), new Version(3, 7)));
			// Compare looks only at the given number of fields: 1.2.9 and 1.2.1 match at two
			// fields, while at three the first is greater.
			Assert.Equal(VersionCheck.VersionCompare.Match, VersionCheck.Compare(new Version(1, 2, 9), new Version(1, 2, 1), 2));
			Assert.Equal(VersionCheck.VersionCompare.Greater, VersionCheck.Compare(new Version(1, 2, 9), new Version(1, 2, 1), 3));
			Assert.Equal(VersionCheck.VersionCompare.Lesser, VersionCheck.Compare(new Version(1, 1), new Version(1, 2), 4));
			// FormatSmart drops a zero build.
			Assert.Equal("1.2", VersionCheck.FormatSmart(new Version(1, 2, 0)));
			Assert.Equal("1.2.3", VersionCheck.FormatSmart(new Version(1, 2, 3)));
		}

		[Fact]
		public void PageSearch_FindsValuesBindingsAndActionsOfAPageFile()
		{
			// A page file on disk holding one button: a Text value, a Value property bound to
			// "VR:12", and a Click action that mentions 12.
			var tgd = new TGDData();
			var button = new TGDData.ComponentDescriptor { Name = "btnStart", ControlType = "Jalvador.HMI.Controls.TVBButton", AssemblyName = "HMIClient" };
			button.Properties.Add(new TGDData.ComponentDescriptor.Property { Name = "Text", PropertyType = "System.String", Value = "Speed up" });
			var bound = new TGDData.ComponentDescriptor.Property { Name = "Value", PropertyType = "System.Int32", Value = "0" };
			bound.Binding._mcSource = "VR:12";
			button.Properties.Add(bound);
			var click = new TGDData.ComponentDescriptor.Event { Name = "Click" };
			click.Actions.Add(new TGDData.ComponentDescriptor.EventAction { Action = "SETVAR(VR(12),1)" });
			button.Events.Add(click);
			tgd.Components.Add(button);
			tgd.Save(Path.Combine(_folder, "Main.TGD"), null);

			var project = Project();
			// Page search only needs the project. The fake resolves the page's item file inside
			// the folder, where the page was just saved.
			var design = Uninitialized<DesignItem>(("_project", project));
			var page = new PageItem(design) { Page = RootItem.GetOrCreate(project).GetOrCreatePageFor("Main.TGD") };

			// "12" matches the binding and the action but not the Value property's "0" nor the
			// button's name. "Speed" matches only the Text value. Results are checked by type
			// name.
			var found = page.FindAll(new Regex("12"));
			Assert.Equal(2, found.Count);
			Assert.Contains(found, r => r.GetType().Name == "FindReplaceResult_PropertyBinding");
			Assert.Contains(found, r => r.GetType().Name == "FindReplaceResult_EventAction");
			var value = Assert.Single(page.FindAll(new Regex("Speed")));
			Assert.Equal("FindReplaceResult_PropertyValue", value.GetType().Name);
			Assert.Empty(page.FindAll(new Regex("nowhere")));
		}

		[Fact]
		public void APageEntryReadBackKeepsItsTemplate()
		{
			var design = Uninitialized<DesignItem>(("_project", Project()));
			// The Template attribute of a page entry must end up as the page's TGTTemplate.
			var reader = System.Xml.XmlReader.Create(new StringReader("<Page File=\"Main.TGD\" Template=\"Basic.TGT\" />"));
			reader.MoveToContent();
			Assert.Equal("Basic.TGT", PageItem.FromXML(design, reader).Page.TGTTemplate);
		}

		[Fact]
		public void Validator_GroupsSystemVariablesByModifierAndChecksRanges()
		{
			var tokens = new ITokenTable[1];
			// AXIS has modifier mask 0x2 and PORT 0xC. A variable belongs to a modifier only when
			// its mask holds all of the modifier's bits, and "w" marks the writable ones, as the
			// asserts below show.
			tokens[0] = new Fake<ITokenTable>(new Dictionary<string, Func<object[], object>> {
				["get_Tokens"] = a => new TokenBase_t[] {
					new TokenModifier_t(1, "AXIS", 0, 63, 0x2),
					new TokenModifier_t(2, "PORT", 0, 9, 0xC),
					new TokenSystemVariable_t(10, "SPEED", 0x2, "w"),
					new TokenSystemVariable_t(11, "MPOS", 0x2, ""),
					new TokenSystemVariable_t(12, "BAUD", 0x4, "w"),   // lacks one PORT bit
					new TokenSystemVariable_t(13, "ADDR", 0xC, "w"),
					new TokenSystemVariable_t(14, "TICKS", 0, ""),
				},
				["GetModifierMask"] = a => (uint)((string)a[0] == "AXIS" ? 0x2 : 0),
				["get_TokenGroups"] = a => new System.Collections.ObjectModel.ReadOnlyDictionary<string, IEnumerable<TokenBase_t>>(new Dictionary<string, IEnumerable<TokenBase_t>>()),
			}).Object;
			var staticData = new Jalvador.SharedLibrary.XSD.controllerStaticData_t { Axes = new Jalvador.SharedLibrary.XSD.axesConfig_t { MaxAxes = 8 } };
			var controller = new Fake<IController>(new Dictionary<string, Func<object[], object>> {
				["get_TokenTable"] = a => tokens[0],
				["get_StaticData"] = a => staticData,
			}).Object;
			// The validator's constructor is skipped, so its controller, its empty variable lists
			// and its keypad input types are set directly.
			var v = Uninitialized<BindingAndEventActionValidator>(("_controller", controller),
				("_systemVariableLists", new Dictionary<string, List<TokenSystemVariable_t>>()),
				("_keyPadInputTypes", new[] { "NUMERIC", "ALPHA" }));
			// InitTokenTable is private, so it is invoked by reflection to fill the lists from the
			// fake token table.
			typeof(BindingAndEventActionValidator).GetMethod("InitTokenTable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);

			// With writable-only set, MPOS drops out. TICKS has mask 0 and falls under "Global",
			// and SLOT is no modifier at all.
			Assert.Equal(new[] { "MPOS", "SPEED" }, v.GetSystemVariables("AXIS", false).OrderBy(s => s));
			Assert.Equal(new[] { "SPEED" }, v.GetSystemVariables("AXIS", true));
			Assert.Equal(new[] { "ADDR" }, v.GetSystemVariables("PORT", false));
			Assert.Equal(new[] { "TICKS" }, v.GetSystemVariables("Global", false));
			Assert.True(v.IsSystemVariableNameValid("SPEED", "AXIS", true));
			Assert.False(v.IsSystemVariableNameValid("MPOS", "AXIS", true));
			Assert.False(v.IsSystemVariableNameValid("SPEED", "SLOT", false));

			// Keypad input types are matched ignoring case and surrounding spaces. MaxAxes 8
			// allows axis indexes 0 through 7, and a refresh time of 0 is rejected.
			Assert.True(v.IsKeyPadInputTypeValid(" numeric "));
			Assert.False(v.IsKeyPadInputTypeValid("HEX"));
			Assert.True(v.IsAxisIndexValid(7));
			Assert.False(v.IsAxisIndexValid(8));
			Assert.False(v.IsAxisIndexValid(-1));
			Assert.False(v.IsRefreshTimeValid(0));
		}

		[Fact]
		public void TheDesignUploadsEveryFileThePanelFetchesAndNamesTheStartPageAsThePanelReadsIt()
		{
			// A design as the project file holds it: two pages, the second the start page, and an image.
			var design = Design(Project());
			// A design as stored in the project. SaveContentTo writes its manifest and pages into
			// the test folder.
			var xml = new System.Xml.XmlDocument();
			xml.LoadXml("<Item><Device Platform=\"WindowsCE\" ScreenResolution=\"800, 480\" StartupPage=\"Second.TGD\" />"
				+ "<Page File=\"Main.TGD\" /><Page File=\"Second.TGD\" /><Image File=\"logo.png\" /></Item>");
			design.LoadFromXml(xml.DocumentElement);
			design.SaveContentTo(_folder);

			// The panel (001) reads the manifest, fetches it and every page it lists, and starts on the start page.
			AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
				e.Name.StartsWith("System.Windows.Forms") ? typeof(System.Windows.Forms.Form).Assembly : null;
			// The panel's own TGM reader loads the saved manifest. The assembly resolve handler
			// above is the one 001's tests need for the same reader. StartupPage "Second.TGD" must
			// come back as index 1.
			var tgm = new Jalvador.HMI.Support.TGM(Jalvador.HMI.Support.ObjectFactory.Platform.XP, new Jalvador.HMI.Support.SharedPollingData());
			Assert.Equal(Jalvador.HMI.Support.TGD.ErrorCode.NO_ERROR, tgm.load(design.FileNameAndPath, false));
			Assert.Equal(1, tgm.getStartPageIdx());
			// and takes the catalogue's defaults, which the pages leave out, from it
			var button = (System.Windows.Forms.Control)Activator.CreateInstance(tgm.DefaultPropertySetters.Keys.Single(t => t.Name == "TVBButton"));
			foreach (var setter in tgm.DefaultPropertySetters[button.GetType()]) setter.ApplyTo(button);
			Assert.Equal(new System.Drawing.Size(100, 30), button.Size);

			// Upload entries begin with the design's manifest under its item name, then the pages
			// in the order the panel loads them, then the image, each paired with its file in the
			// folder.
			var entries = design.UploadEntries();
			Assert.Equal(new[] { design.ItemName }.Concat(tgm.getFilesToLoad()).Concat(new[] { "logo.png" }), entries.Select(e => e.programName));
			Assert.Equal(new[] { design.FileNameAndPath, Path.Combine(_folder, "Main.TGD"), Path.Combine(_folder, "Second.TGD"), Path.Combine(_folder, "logo.png") },
				entries.Select(e => e.fileName));
		}

		/// <summary>HMIClient.exe beside the tests, else 001's own build output.</summary>
		static string ClientExe([CallerFilePath] string thisFile = "")
		{
			// HMIClient.exe is taken from beside the tests if present, else from 001's Debug
			// output, found from this source file's own path.
			string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HMIClient.exe");
			return File.Exists(beside) ? beside
				: Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "001_Jalvador", "bin", "Debug", "HMIClient.exe"));
		}

		[Fact]
		public void TGDConverter_RemovesOnlyTheKnownHarmlessProperties()
		{
			var client = HMIEditorControl.LoadAndRegisterAssembly(ClientExe(), false);
			using (var editor = new HMIEditorControl())
			{
				// Builds a host for a client control type. The names differ by type length (30 and
				// 31 characters), and each host carries unrecognised Enabled and ForeColor
				// properties.
				ContentHost Host(string type)
				{
					var control = (System.Windows.Forms.Control)Activator.CreateInstance(client.GetType(type, true));
					control.Name = "c" + type.Length;
					var host = new ContentHost(editor, control, null, "HMIClient", type);
					host.UnrecognizedProperties.Add(new TGDData.ComponentDescriptor.Property { Name = "Enabled", Value = "False" });
					host.UnrecognizedProperties.Add(new TGDData.ComponentDescriptor.Property { Name = "ForeColor", Value = "Red" });
					return host;
				}

				var label = Host("Jalvador.HMI.Controls.TVBLabel");
				var enabled = new TGDConverter.MissingProperty(label, "Enabled");
				var foreColor = new TGDConverter.MissingProperty(label, "ForeColor");
				// On a label, Enabled is Compatible and ForeColor must be preserved. Resolve
				// removes a compatible property and returns true only once; a second call finds it
				// gone and returns false. Resolving a preserved property returns false and keeps
				// it, so only ForeColor is left.
				Assert.Equal(TGDConverter.Issue.Resolution.Compatible, enabled.ResolutionType);
				Assert.Equal(TGDConverter.Issue.Resolution.Preserve, foreColor.ResolutionType);
				Assert.True(enabled.Resolve());
				Assert.False(enabled.Resolve());
				Assert.False(foreColor.Resolve());
				Assert.Equal(new[] { "ForeColor" }, label.UnrecognizedProperties.Select(p => p.Name));

				// On the keypad the verdicts reverse, so the resolution depends on the control
				// type. An unknown Click event is not resolved either.
				var keypad = Host("Jalvador.HMI.Controls.TVBVKPad");
				Assert.Equal(TGDConverter.Issue.Resolution.Compatible, new TGDConverter.MissingProperty(keypad, "ForeColor").ResolutionType);
				Assert.Equal(TGDConverter.Issue.Resolution.Preserve, new TGDConverter.MissingProperty(keypad, "Enabled").ResolutionType);
				Assert.False(new TGDConverter.MissingEvent(keypad, "Click").Resolve());
			}
		}
	}
}
