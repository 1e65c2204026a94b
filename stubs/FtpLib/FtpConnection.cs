// Stand-in for the third-party FtpLib library: the IDE only names this assembly in its About box
// (typeof(FtpConnection).Assembly), so the type has no members.
using System.Reflection;

[assembly: AssemblyTitle("FtpLib (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace FtpLib
{
    /// <summary>An FTP connection; named only by typeof in the About box.</summary>
    public class FtpConnection
    {
    }
}
