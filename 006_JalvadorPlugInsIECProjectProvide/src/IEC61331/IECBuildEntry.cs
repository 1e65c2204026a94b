/*
 * Holds one build message for a program: its type, text and index, plus the file, line, column and
 * project name kept in the CodeElement base. The parameterless constructor starts every base field
 * empty or zero. The full constructor then overwrites those fields, so project must not be null.
 */
using System.Windows.Forms;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Properties;

using Jalvador.PlugIns.IECProjectProvider.Controls;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
	public class IECBuildEntry : CodeElement
	{
		public IECBuildEntryType EntryType { get; set; }
		public string EntryInfo { get; set; }
		public int EntryIndex { get; set; }
		public IECBuildEntry(IECBuildEntryType type, string info, string file, int line, int pos,
			int index, IECProject project) : this()
		{
			this.EntryType = type;
			this.EntryInfo = info;
			this.ProgramName = file;
			this.Line = line;
			this.Col = pos;
			this.ProjectName = project.DisplayName;
			this.EntryIndex = index;
		}

		public IECBuildEntry() : base(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
			string.Empty, 0)
		{

		}
	}
}
