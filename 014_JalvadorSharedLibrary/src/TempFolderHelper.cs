/*
 * Creates a new directory under the system temp path named from the prefix plus a random name,
 * retrying until no file or folder already has that path, and returns its full path.
 */
using System.IO;

namespace Jalvador.SharedLibrary
{
    public static class TempFolderHelper
    {
        public static string Create(string prefix = "mpv3_")
        {
			string tPath = Path.GetTempPath();
			string tSubDirName;
			do
			{
				string tRandName = Path.GetFileName(Path.GetRandomFileName());
		        tSubDirName = prefix + tRandName;

				tSubDirName = Path.Combine(tPath, tSubDirName);
			} while (File.Exists(tSubDirName) || Directory.Exists(tSubDirName));

			Directory.CreateDirectory(tSubDirName);

			return tSubDirName;
        }
    }
}
