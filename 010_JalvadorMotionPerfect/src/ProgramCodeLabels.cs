/*
 * Maintains labels keyed by line: SetAtLine renames the first label found on a line or adds a
 * sorted one, RemoveAtLine drops a range.
 */
using System.Collections.Generic;

namespace Jalvador.MotionPerfect
{
	public class ProgramCodeLabels : CodeLineElementCollection<CodeLabel>
	{

		public bool SetAtLine(int line, string name)
		{
			foreach (var lv in this)
			{
				if (lv.Line == line)
				{
					if (lv.Name != name)
					{
						lv.Name = name;
						return true;
					}
					return false;
				}
			}
			var element = new CodeLabel() { Line = line, Name= name };
			AddSorted(element);
			return true;
		}
		public bool RemoveAtLine(int startLine, int lineCount)
		{
			int endLine = startLine+lineCount;
			bool removed = false;
			foreach (var lv in new List<CodeLabel>(this))
			{
				if ((lv.Line >= startLine) && (lv.Line < endLine))
				{
					Remove(lv);
					removed = true;
				}
			}
			return removed;
		}

	}
}
