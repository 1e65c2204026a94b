/*
 * Tests that the TGDLib file formats survive a round trip: each test writes a file, loads it with
 * TGDData, TGI or TGT, and checks the values that come back, mostly after saving and reloading.
 * The files go into a fresh temporary directory. The constructor creates it and Dispose deletes it
 * with everything in it. xUnit builds a new instance for every test, so no two tests share files.
 * SampleLamp and SampleKnob are Control subclasses in the test assembly itself, which gives
 * ImportAssembly something to find.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jalvador.TGDLib;
using Xunit;

namespace Jalvador.Tests.P012
{
    /// <summary>
    /// The catalogue test looks up the public Value property by name after reloading, to prove that
    /// properties are kept.
    /// </summary>
    public class SampleLamp : Control
    {
        public int Value { get; set; }
    }

    public class SampleKnob : Control
    {
    }

    public class TGDLibTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets its own
        /// directory name.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "tgd" + Guid.NewGuid().ToString("N"));

        public TGDLibTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// The page holds one popup component with two properties. The second property is bound
        /// with a refresh time of 100, while the form's refresh period is 250, so the test can see
        /// which value Save keeps.
        /// </summary>
        const string Page =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<TGD VerMajor=""1"" VerMinor=""0"" xmlns=""triomotion:hmi:tgd"">
  <form><platform>WindowsCE</platform><top>0</top><left>0</left><width>800</width>
    <height>480</height><backcolor>#FFF0F0F0</backcolor><bindingrefreshperiod>250</bindingrefreshperiod></form>
  <components>
    <component popup=""true"">
      <assembly>HMIComponents</assembly><type>Demo.DemoButton</type><name>btnStart</name>
      <properties>
        <property><name>Text</name><type>System.String</type><value>Start</value></property>
        <property><name>Value</name><type>System.Int32</type><value>0</value>
          <binding><mcsource>VR:10</mcsource><mode>ReadWrite</mode><refreshtime>100</refreshtime>
            <write_event>Click</write_event></binding></property>
      </properties>
      <events><event><name>Click</name><actions><action>Exec;RUN ""MAIN"",3</action>
        <action>GotoPage;Page2</action></actions></event></events>
    </component>
  </components>
</TGD>";

        [Fact]
        public void PageLoadsSavesAndReloadsTheSame()
        {
            var file = Path.Combine(_dir, "Page1.tgd");
            File.WriteAllText(file, Page);
            var tgd = new TGDData();
            tgd.Load(file);
            var saved = Path.Combine(_dir, "Saved.tgd");
            tgd.Save(saved, null);

            var back = new TGDData();
            back.Load(saved);
            Assert.Equal(Platform.WindowsCE, back.Form.Platform);
            Assert.Equal(800, back.Form.Size.Width);
            var c = back.Components.Single();
            Assert.Equal("btnStart", c.Name);
            Assert.True(c.IsPopup);
            // Last() relies on the properties being kept in file order, Text and then Value.
            Assert.Equal("Value", c.Properties.Last().Name);
            var binding = c.Properties.Last().Binding;
            Assert.Equal("VR:10", binding._mcSource);
            Assert.Equal(HMIBindingMode.ReadWrite, binding._mode);
            Assert.Equal("Click", binding._writeEvent);
            // Save gives every binding the page's refresh period.
            Assert.Equal(250, binding._refreshTime);
            // The quote marks inside the Exec action must come back as literal characters, and the
            // two actions must keep their order.
            Assert.Equal(new[] { "Exec;RUN \"MAIN\",3", "GotoPage;Page2" }, c.Events.Single().Actions.Select(a => a.Action));
        }

        [Fact]
        public void FilesWithAnotherRootAreRefused()
        {
            var file = Path.Combine(_dir, "Other.xml");
            File.WriteAllText(file, "<Other/>");
            // TGDData and TGI refuse a root they don't know with ApplicationException.
            Assert.Throws<ApplicationException>(() => new TGDData().Load(file));
            Assert.Throws<ApplicationException>(() => new TGI().LoadFromFile(file));
            // Assert.Throws matches the exact type, so TGT must throw System.Exception itself, not
            // a subclass.
            Assert.Throws<Exception>(() => TGT.Load(file, TGT.LoadMode.All));
        }

        [Fact]
        public void ConfigRoundTripsAndKeepsUnknownElementsOnlyWhenAsked()
        {
            var file = Path.Combine(_dir, "JalvadorConfig.tgi");
            // The Locale has a trailing space, ExtraKbdLocales has an empty entry between ";;",
            // and Port is not a setting that TGI exposes.
            File.WriteAllText(file, "<JalvadorEngineConfig><MCAddress>127.0.0.1</MCAddress><Locale>de-DE </Locale>"
                + "<ExtraKbdLocales>fr-FR;;en-GB</ExtraKbdLocales><Port>23</Port></JalvadorEngineConfig>");

            var tgi = new TGI { PreserveUnknownElements = true };
            tgi.LoadFromFile(file);
            Assert.Equal("127.0.0.1", tgi.ServerIP);
            // The file has no ClientIP element, so the value falls back to TGI.Default.
            Assert.Equal(TGI.Default.ClientIP, tgi.ClientIP);
            Assert.Equal("de-DE", tgi.Locale);
            // The empty entry between the two semicolons is dropped, leaving two locales.
            Assert.Equal(new[] { "fr-FR", "en-GB" }, tgi.KbdLocales);
            tgi.SaveToFile(file);
            // With PreserveUnknownElements set, the unrecognised Port element is written back.
            Assert.Contains("<Port>23</Port>", File.ReadAllText(file));

            var plain = new TGI();
            plain.LoadFromFile(file);
            Assert.Equal("127.0.0.1", plain.ServerIP);
            plain.SaveToFile(file);
            // A new TGI without the flag loads the same file but drops Port when it saves.
            Assert.DoesNotContain("Port", File.ReadAllText(file));
        }

        [Fact]
        public void CatalogueImportedFromAnAssemblyReloadsOnlyUsedComponents()
        {
            var tgt = new TGT();
            tgt.ImportAssembly(typeof(SampleLamp).Assembly, null, false);
            var lamp = tgt.Components.Single(c => c.TypeName == typeof(SampleLamp).FullName);
            Assert.Contains(tgt.Components, c => c.TypeName == typeof(SampleKnob).FullName);
            // Only the lamp is marked as used, so the knob can show what OnlyUsed filters out.
            lamp.IsUsed = true;
            var file = Path.Combine(_dir, "WindowsCE.TGT");
            tgt.Save(file);

            // LoadMode.All reloads every imported component, used or not.
            Assert.Equal(tgt.Components.Count, TGT.Load(file, TGT.LoadMode.All).Components.Count);
            var used = TGT.Load(file, TGT.LoadMode.OnlyUsed);
            var only = used.Components.Single();
            Assert.Equal(typeof(SampleLamp).FullName, only.TypeName);
            // The used component still carries its Value property after the reload.
            Assert.NotNull(only.GetProperty("Value", false, false));
        }

        [Fact]
        public void CatalogueWithARepeatedLayoutEntrySavesAgain()
        {
            var file = Path.Combine(_dir, "WindowsCE.TGT");
            // An empty catalogue is saved first, so the file has a valid TGT root to extend.
            new TGT().Save(file);
            // This assumes the saved file closes with "</TGT>". The appended order names Text
            // twice, and the second Text entry has the Data group.
            File.WriteAllText(file, File.ReadAllText(file).Replace("</TGT>", "<UILayout><PropertyOrder><Entry>Text</Entry>"
                + "<Entry>Value</Entry><Entry Group=\"Data\">Text</Entry></PropertyOrder></UILayout></TGT>"));

            // Loading and saving must cope with the repeated entry without throwing.
            TGT.Load(file, TGT.LoadMode.All).Save(file);
            var order = TGT.Load(file, TGT.LoadMode.All).UILayout.PropertyOrder.Values.OrderBy(o => o.Order);
            // After the round trip there is one entry per name, and Text keeps its first position.
            Assert.Equal(new[] { "Text", "Value" }, order.Select(o => o.Name));
            // The group from the repeated Text entry ends up on the single Text entry.
            Assert.Equal("Data", order.First().Group);
        }
    }
}
