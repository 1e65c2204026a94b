using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Helper class to read/write from cache files
    /// </summary>
    public static class CacheFileHelper
    {
        #region Cache Folder

        /// <summary>
        /// The subfolder name for storing cache files in the main data folder
        /// </summary>
        private const string s_CacheSubFolder = "Cache";

        /// <summary>
        /// Cache folder. Use a subfolder of the master static data folder. 
        /// </summary>
        public static readonly string s_CacheFolder = Path.Combine(AppFolders.s_AppDataAbsFolder, s_CacheSubFolder);

        #endregion

        #region Cache File Handling

        /// <summary>
        /// Create a cache file name for File IO.
        /// </summary>
        /// <param name="controllerProductID">The connected Product ID of current controller</param>
        /// <param name="controllerVersion">The connected controller's firmware version</param>
        /// <param name="extension">File extension for the cache file</param>
        /// <returns></returns>
        public static string GetCacheFileName(int controllerProductID, double controllerVersion, string extension)
        {
            // Invariant culture keeps the decimal point fixed whatever the user locale is. F4
            // rounds the version to four places, so product 464 at version 2.0123 with extension
            // xml gives Controller_464_2.0123.xml. Versions that differ only past the fourth
            // decimal share one file.
            string fileName = string.Format(CultureInfo.InvariantCulture, "Controller_{0}_{1:F4}.{2}",
                controllerProductID, controllerVersion, extension);
            return Path.Combine(s_CacheFolder, fileName);
        }

        /// <summary>
        /// Create a cache file name to File IO, using current controller's Product ID and Firmware version.
        /// If current controller is null, sample (FB0) file name will be given.
        /// </summary>
        /// <param name="extension">File extension for the cache file</param>
        /// <returns></returns>
        public static string GetCacheFileName(string extension)
        {
            // When no controller is connected, both values fall back to 0, which gives
            // Controller_0_0.0000 plus the extension.
            IController currentController = MPSingletons.Controller;
            int controllerProductID = currentController == null ? 0 : currentController.ProductId;
            double controllerVersion = currentController == null ? 0 : currentController.FirmwareVersion;

            return GetCacheFileName(controllerProductID, controllerVersion, extension);
        }

        /// <summary>
        /// Load all text from a file.
        /// Returns null if errors occur.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string LoadAllTextFromFile(string fileName)
        {
            // Every exception is swallowed. Callers must treat null as "no cache" and never as
            // empty content.
            try
            {
                // The file is read as UTF8 to match the encoding used by the save methods.
                return File.ReadAllText(fileName, Encoding.UTF8);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Load all lines from a file.
        /// Returns null if errors occur.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string[] LoadAllLinesFromFile(string fileName)
        {
            // Returns null on any failure, including a missing file, so callers cannot tell a
            // missing file from an unreadable one.
            try
            {
                return File.ReadAllLines(fileName, Encoding.UTF8);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Prepare a new file for writing
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="strCachedContent"></param>
        public static void SaveAllTextToFile(string fileName, string strCachedContent)
        {
            // Write failures are silent. The cache is best-effort, and a failed save only means a
            // later load returns null.
            SaveToFileAndCreateDirectoryIfNotFound(fileName, () => File.WriteAllText(fileName, strCachedContent, Encoding.UTF8));
        }

        /// <summary>
        /// Prepare a new file for writing
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="strCachedLines"></param>
        public static void SaveAllLinesToFile(string fileName, string[] strCachedLines)
        {
            SaveToFileAndCreateDirectoryIfNotFound(fileName, () => File.WriteAllLines(fileName, strCachedLines, Encoding.UTF8));
        }

        /// <summary>
        /// Write to the cache file, or create the need folder if not found.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="action"></param>
        private static void SaveToFileAndCreateDirectoryIfNotFound(string fileName, Action action)
        {
            // The first attempt assumes the folder exists. Only a missing folder triggers creation
            // and one retry.
            try
            {
                action();
            }
            catch (DirectoryNotFoundException)
            {
                try
                {
                    // Create folder and retry when failed with missing folder exception
                    Directory.CreateDirectory(s_CacheFolder);

                    // The retry swallows only IOException. Any other exception from this second
                    // attempt, such as an access error, propagates to the caller.
                    action();
                }
                catch (IOException)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Convenient methods

        /// <summary>
        /// Whether current computer can perform cache file cleanings
        /// </summary>
        public static bool CanCleanCache
        {
            get
            {
                try
                {
                    // This is true only when the folder exists and holds at least one entry. An
                    // empty or missing folder reports nothing to clean.
                    return Directory.Exists(s_CacheFolder) && Directory.EnumerateFileSystemEntries(s_CacheFolder).Any();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Clean all cache files
        /// </summary>
        /// <returns>true if cache files are cleanned</returns>
        public static bool CleanCache()
        {
            // Reads CanCleanCache first, so an empty or missing folder returns false without
            // touching the disk.
            if (CanCleanCache)
            {
                try
                {
                    // The delete is recursive and removes subfolders too. The folder is then
                    // recreated so later saves do not need the retry path.
                    Directory.Delete(s_CacheFolder, true);
                    Directory.CreateDirectory(s_CacheFolder);

                    return true;
                }
                catch (IOException)
                {
                }
            }

            return false;
        }

        #endregion
    }
}
