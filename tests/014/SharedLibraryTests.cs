/*
 * Runs the shared library helpers on small inputs with hand-traced results: INI parsing and
 * rewriting, two ring buffers, prefix-weighted matching, string TryParse, line iteration,
 * find-and-replace regex building, collection change events, tree search, the XML content registry
 * and the prioritised action queue. The tests share no state; each builds its own objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Xunit;

namespace Jalvador.Tests.P014
{
    public class INIFileTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "p014_" + Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose()
        {
            if (File.Exists(_file)) File.Delete(_file);
        }

        [Fact]
        public void ReadsSectionsSkipsCommentsAndWritesBack()
        {
            // Section names, keys and values are trimmed: "[ Axis ]" gives Axis, and "  Speed =
            // 100 " gives 100. Lines starting with ; or # and blank lines are skipped, and a
            // missing section gives null.
            File.WriteAllText(_file, "; comment\n[ Axis ]\n  Speed = 100 \n# other\nName=X\n\n[IO]\nLines=8\n");
            var ini = new INIFile(_file);
            Assert.Equal("100", ini.GetSection("Axis")["Speed"]);
            Assert.Equal("X", ini.GetSection("Axis")["Name"]);
            Assert.Null(ini.GetSection("Missing"));

            ini.Write(_file);
            var again = new INIFile(_file);
            Assert.Equal(new[] { "Axis", "IO" }, again.Sections.Keys.ToArray());
            Assert.Equal("8", again.GetSection("IO")["Lines"]);
        }
    }

    public class BufferTests
    {
        [Fact]
        public void CircularBufferOverwritesOldestSlot()
        {
            var buffer = new CircularBufferT<int>(3, 0);
            // With capacity 3, the values 1, 2 and 3 fill slots 0 to 2, and 4 overwrites slot 0.
            // Peek is expected to walk the slots in index order, giving 4, 2, 3.
            foreach (var v in new[] { 1, 2, 3, 4 }) buffer.Next(v);
            var seen = new List<int>();
            buffer.Peek(v => seen.Add(v));
            Assert.Equal(new[] { 4, 2, 3 }, seen);
        }

        [Fact]
        public void CharBufferWrapsAroundAndRefusesOverflow()
        {
            var buffer = new CharBuffer(4);
            Assert.True(buffer.IsEmpty());
            buffer.PuData("abc".ToCharArray(), 0, 3);
            char[] chunk = null;
            int read;
            Assert.True(buffer.Read(ref chunk, out read, 0));
            Assert.Equal("abc", new string(chunk, 0, read));

            // After "abc" is read, writing resumes at position 3 of 4, so "wxyz" wraps to the
            // front and fills the buffer. The "!" is refused, and one Read still returns all four
            // characters in order.
            buffer.PuData("wxyz".ToCharArray(), 0, 4);
            Assert.True(buffer.IsFull());
            buffer.PuData("!".ToCharArray(), 0, 1);
            Assert.True(buffer.Read(ref chunk, out read, 0));
            Assert.Equal("wxyz", new string(chunk, 0, read));
            Assert.True(buffer.IsEmpty());
        }
    }

    public class TextTests
    {
        [Fact]
        public void WeightedMatchScoresCommonPrefix()
        {
            // 0.4 is the shared prefix "Sp", two characters, over the five of "Speed". Matching is
            // case-sensitive unless false is passed, and an empty string scores 0.
            Assert.Equal(0.4, WeightedStringMatch.Match("Speed", "Spin"), 6);
            Assert.Equal(0.0, WeightedStringMatch.Match("Speed", "speed"));
            Assert.Equal(1.0, WeightedStringMatch.Match("Speed", "speed", false));
            Assert.Equal(0.0, WeightedStringMatch.Match("", "a"));
        }

        private enum Mode { Off, On }

        [Fact]
        public void TryParseTakesOnlyDefinedEnumValues()
        {
            Mode mode;
            Assert.True("On".TryParse(out mode));
            Assert.Equal(Mode.On, mode);
            Mode? nullable;
            Assert.True("Off".TryParse(out nullable));
            Assert.Equal(Mode.Off, nullable);
            Assert.False("Auto".TryParse(out mode));

            System.Drawing.Size size;
            Assert.True("3, 4".TryParse(out size));
            Assert.Equal(new System.Drawing.Size(3, 4), size);
            Assert.False("x".TryParse(out size));
        }

        [Fact]
        public void LineIteratorGivesLinesWithoutLineEnds()
        {
            var it = new LineIteratorText("one\r\ntwo\nthree");
            var lines = new List<Tuple<int, int, string>>();
            while (it.MoveNext())
                lines.Add(Tuple.Create(it.LineIndex, it.LineStart, it.Text));
            // LineStart counts line ends: "one" plus CR LF puts "two" at 5, and "two" plus LF puts
            // "three" at 9.
            Assert.Equal(new[] { Tuple.Create(0, 0, "one"), Tuple.Create(1, 5, "two"), Tuple.Create(2, 9, "three") }, lines);
        }

        [Fact]
        public void FindParamsEscapePlainTextAndBoundWholeWords()
        {
            var p = new FindReplaceTextParamsBase { SearchString = "a.b", MatchWholeWord = true };
            // The dot is escaped, so "axb" fails, and whole-word bounds reject "a.bc". Setting
            // MatchCase stops the uppercase match. With regular expressions on, the dot matches
            // any character.
            var rx = new Regex(p.ToRegexSearchString(), p.ToRegexOptions(true));
            Assert.True(rx.IsMatch("x A.B y"));
            Assert.False(rx.IsMatch("axb"));
            Assert.False(rx.IsMatch("a.bc"));

            p.MatchCase = true;
            Assert.False(new Regex(p.ToRegexSearchString(), p.ToRegexOptions(false)).IsMatch("A.B"));
            p.UseRegularExpressions = true;
            p.MatchWholeWord = false;
            Assert.True(new Regex(p.ToRegexSearchString(), p.ToRegexOptions(false)).IsMatch("axb"));
        }
    }

    public class ObservableCollectionTests
    {
        [Fact]
        public void ChangingComesBeforeChangedWithAnAddedItemInPlace()
        {
            var list = new ObservableCollectionEx<string> { "a" };
            var seen = new List<string>();
            // On Insert the new "b" is expected already at e.StartIndex when Changing fires, while
            // on RemoveAt the outgoing "a" is still there.
            list.CollectionChanging += (o, e) => seen.Add(e.Action + " " + list[e.StartIndex]);
            list.CollectionChanged += (o, e) => seen.Add(e.Action.ToString());
            list.Insert(0, "b");
            list.RemoveAt(1);
            Assert.Equal(new[] { "Add b", "Add", "Remove a", "Remove" }, seen);
        }
    }

    public class TreeTests
    {
        [Fact]
        public void FirstNodeSearchesDepthFirst()
        {
            var tree = new TreeT<string>();
            var deep = new TreeNodeT<string>(null) { Value = "x" };
            var left = new TreeNodeT<string>(tree.Root, new[] { deep }) { Value = "left" };
            var right = new TreeNodeT<string>(tree.Root) { Value = "x" };
            tree.Root = new TreeNodeT<string>(null, new[] { left, right });
            // "deep" lies under the first child and wins over the shallower "right", so the search
            // goes depth first.
            Assert.Same(deep, tree.FirstNode(v => v == "x"));
            Assert.Null(tree.FirstNode(v => v == "none"));
        }
    }

    public class XmlRegistryTests
    {
        [Fact]
        public void ContentsSurviveWriteAndRead()
        {
            var registry = new XmlRegistry();
            registry.SetXmlContent("Tool_A", new XElement("Settings", new XAttribute("w", 3)));
            registry.SetXmlContent("Doc", new XElement("Document"));
            // A second set keeps the last value. ReadFrom is expected to replace all content,
            // which is why "stale" is gone after loading.
            registry.SetXmlContent("Doc", new XElement("Document", "v2"));
            registry.RemoveXmlContent("Tool_A");

            var sw = new StringWriter();
            using (var writer = XmlWriter.Create(sw))
                registry.WriteTo(writer);

            var loaded = new XmlRegistry();
            loaded.SetXmlContent("stale", new XElement("S"));
            using (var reader = XmlReader.Create(new StringReader(sw.ToString())))
                loaded.ReadFrom(reader);
            Assert.Equal(new[] { "Doc" }, loaded.GetContentNames().ToArray());
            Assert.Equal("v2", loaded.GetXmlContent("Doc").Element("Document").Value);
            Assert.Null(loaded.FindXmlContent("Tool_A"));
        }
    }

    public class AsyncActionHelperTests
    {
        [Fact]
        public void RepeatedActionRunsOnceAndHigherPriorityFirst()
        {
            var helper = new AsyncActionHelper();
            var order = new List<string>();
            AsyncActionHelper.CancelableAction<string> log = (context, name) => { lock (order) order.Add(name); };

            // Before Start, actions are only queued and IsBusy is already true. The repeated "low"
            // is expected to run once, priority 5 ahead of it, and -1 last.
            helper.AddAction(log, "low");
            helper.AddAction(log, "low");
            WaitHandle last = helper.AddAction(log, "high", 5);
            Assert.True(helper.IsBusy);
            helper.Start();
            try
            {
                // Waiting on "end" is bounded to five seconds. Once it finishes, "high" must be
                // done, so its handle is already set; Stop in finally ends the worker even if an
                // assertion fails.
                Assert.True(helper.AddAction(log, "end", -1).WaitOne(5000));
                Assert.True(last.WaitOne(0));
            }
            finally
            {
                helper.Stop();
            }
            Assert.Equal(new[] { "high", "low", "end" }, order);
        }
    }
}
