// Stand-in for the third-party Aga.Controls library: the IDE only names this assembly in its About box
// (typeof(TreeList).Assembly); no caller uses a member, so TreeList is a plain ListView.
using System.Reflection;

[assembly: AssemblyTitle("Aga.Controls (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace Aga.Controls.Tree
{
    /// <summary>A tree shown as a list; named only by typeof in the About box.</summary>
    public class TreeList : System.Windows.Controls.ListView
    {
    }
}
