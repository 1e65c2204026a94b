/*
 * Sets CodeElement up for bookmarks: fixed key names, empty variable and type keys so those fields
 * are skipped, and a default version of 0.
 */
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
	public class Bookmark : CodeElement
	{
		public const string s_keyBookmark = "Bookmark";

		public Bookmark() : 
			base("ProgramName", "Line", "Col", "IsSFCChild", "SFCChildType", "SFCChildID", string.Empty, string.Empty, string.Empty, 0)
		{
		}
	}
}
