using System;
using System.Collections.Specialized;
using System.Xml;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// A breakpoint on a zero-based line of a program.
	/// </summary>
	public class Breakpoint : CodeLineElement, IBreakpoint
	{
		public Breakpoint(Program program, int line, bool isEnabled)
		{
			Program = program;
			Line = line;
			IsEnabled = isEnabled;
		}

		public Program Program { get; private set; }

		public bool IsEnabled { get; set; }

		public int BkpLine
		{
			get { return Line; }
		}

		protected override void OnLineChanged()
		{
			NotifyPropertyChanged("BkpLine");
		}
	}

	/// <summary>
	/// The breakpoints of a program, saved in its metadata as
	/// &lt;Breakpoints&gt;&lt;Breakpoint Line="n" Enabled="true"/&gt;&lt;/Breakpoints&gt;.
	/// </summary>
	public class ProgramBreakpoints : CodeLineElementCollection<Breakpoint>
	{
		private Program _program;

		public ProgramBreakpoints(Program program)
		{
			_program = program;
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnCollectionChanged(e);
			if (_program != null)
				_program.NotifyBreakpointsChanged();
		}

		public void SaveAsXml(XmlWriter writer)
		{
			WriteLines(writer, "Breakpoints", "Breakpoint", bp => writer.WriteAttributeString("Enabled", bp.IsEnabled ? "true" : "false"));
		}

		public void LoadFromXml(XmlElement node)
		{
			ReadLines(node, "Breakpoint", (element, line) => new Breakpoint(_program, line, element.GetAttribute("Enabled") != "false"));
		}
	}

	/// <summary>
	/// A bookmark on a zero-based line of a program.
	/// </summary>
	public class Bookmark : CodeLineElement
	{
	}

	/// <summary>
	/// The bookmarks of a program, saved in its metadata as
	/// &lt;Bookmarks&gt;&lt;Bookmark Line="n"/&gt;&lt;/Bookmarks&gt;.
	/// </summary>
	public class ProgramBookmarks : CodeLineElementCollection<Bookmark>
	{
		/// <summary>Sets the bookmark on the line, or removes it when there is one. True when set.</summary>
		public bool Toggle(int line)
		{
			Bookmark bm = FindAtLine(line);
			if (bm != null)
			{
				Remove(bm);
				return false;
			}
			AddSorted(new Bookmark() { Line = line });
			return true;
		}

		public void SaveAsXml(XmlWriter writer)
		{
			WriteLines(writer, "Bookmarks", "Bookmark", null);
		}

		public void LoadFromXml(XmlElement node)
		{
			ReadLines(node, "Bookmark", (element, line) => new Bookmark() { Line = line });
		}
	}
}
