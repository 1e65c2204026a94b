using System;
using System.Collections.Specialized;
using Jalvador.MotionPerfect.Editor.BASIC;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// An include statement on a zero-based line of a program.
	/// </summary>
	public class ProgramInclude : CodeLineElement
	{
		public Program Includer { get; set; }
		public string IncludedProgram { get; set; }
	}

	/// <summary>
	/// The programs a BASIC program includes, one entry per include line. Changes are reported
	/// to the project through FireIncludesChanged.
	/// </summary>
	public class ProgramIncludes : CodeLineElementCollection<ProgramInclude>
	{
		private Program _includer;

		public ProgramIncludes(Program includer)
		{
			_includer = includer;
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnCollectionChanged(e);
			if (_includer != null && _includer.Project != null)
				_includer.Project.FireIncludesChanged(e);
		}

		/// <summary>True when the list changed.</summary>
		public bool SetAtLine(int line, string includedProgram)
		{
			ProgramInclude inc = FindAtLine(line);
			if (inc != null)
			{
				if (string.Equals(inc.IncludedProgram, includedProgram, StringComparison.OrdinalIgnoreCase))
					return false;
				Remove(inc);
			}
			AddSorted(new ProgramInclude() { Line = line, Includer = _includer, IncludedProgram = includedProgram });
			return true;
		}

		/// <summary>Removes the includes on lines [startLine, startLine + lineCount). True when one was removed.</summary>
		public bool RemoveAtLine(int startLine, int lineCount)
		{
			bool removed = false;
			for (int i = Count - 1; i >= 0; i--)
			{
				if (this[i].Line >= startLine && this[i].Line < startLine + lineCount)
				{
					RemoveAt(i);
					removed = true;
				}
			}
			return removed;
		}

		/// <summary>
		/// Rebuilds the list from the program's source file.
		/// </summary>
		public void UpdateFromSourceFile()
		{
			string code;
			try
			{
				code = _includer.LoadSourceCode();
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Warning, ex.Message);
				return;
			}

			string[] lines = (code ?? string.Empty).Split('\n');
			for (int line = 0; line < lines.Length; line++)
			{
				string included = Parser_BAS.ParseInclude(lines[line].TrimEnd('\r'));
				if (!string.IsNullOrWhiteSpace(included))
					SetAtLine(line, included);
				else
					RemoveAtLine(line, 1);
			}
			RemoveAtLine(lines.Length, int.MaxValue - lines.Length);
		}
	}
}
