using System;
using System.Collections.Generic;
using System.IO;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Most recently used controller security codes of the project encryptor, newest first, kept
    /// one a line in the application data folder between sessions.
    /// </summary>
    public static class RecentlyUsedControllerKeys
    {
        private const int _maxKeys = 10;
        private static readonly List<string> _keys = new List<string>();

        internal static string FileName = Path.Combine(AppFolders.s_AppDataAbsFolder, "RecentlyUsedControllerKeys.txt");

        public static void Load()
        {
            _keys.Clear();
            try
            {
                if (File.Exists(FileName))
                {
                    foreach (string line in File.ReadAllLines(FileName))
                    {
                        if (!string.IsNullOrEmpty(line) && !_keys.Contains(line) && _keys.Count < _maxKeys)
                            _keys.Add(line);
                    }
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                File.WriteAllLines(FileName, _keys.ToArray());
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public static bool ContainsKey(string key)
        {
            return _keys.Contains(key);
        }

        /// <summary>
        /// Adds a key (an empty one is ignored); <paramref name="moveToFront"/> puts a key already
        /// listed first again. The oldest key drops out past ten.
        /// </summary>
        public static void AddControllerKey(string key, bool moveToFront)
        {
            if (string.IsNullOrEmpty(key))
                return;
            if (_keys.Contains(key))
            {
                if (!moveToFront)
                    return;
                _keys.Remove(key);
            }
            _keys.Insert(0, key);
            if (_keys.Count > _maxKeys)
                _keys.RemoveAt(_keys.Count - 1);
        }
    }
}
