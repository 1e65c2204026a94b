/*
 * Builds and parses temporary file names that carry a storage prefix. The public constructor makes
 * a name from the current time in hex plus the extension and joins it with the prefix that the
 * lookup table maps to the storage kind; FromString reverses this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{

	//
	// Helper to work with temporary file names
	//
	internal class TemFileName
	{
		const string _extTempFile = ".dm";
		private string _fileAndPath;
		private ProgramStorage_t _storage;
		private string _fullName;

		private static KeyValuePair<ProgramStorage_t, string>[] s_storages = new KeyValuePair<ProgramStorage_t, string>[]
		{
			new KeyValuePair<ProgramStorage_t, string>(ProgramStorage_t.internalStorage, @"RAM:"),
			new KeyValuePair<ProgramStorage_t, string>(ProgramStorage_t.sdcardStorage, @"SD:")
		};

		public string FileAndPath {
			get { return _fileAndPath; }
		}
		public ProgramStorage_t Storage {
			get { return _storage; }
		}
		public string FullName {
			get { return _fullName; }
		}

		public TemFileName(ProgramStorage_t storage, int maxChars)
			: this(storage, GreateTmpFileName(maxChars))
		{ 
		}

		private TemFileName(ProgramStorage_t storage, string fileAndPath)
		{
			_fileAndPath = fileAndPath;
			_fullName = AddStoragePrefix(_fileAndPath, storage);
			_storage = storage;
		}


		private static string GreateTmpFileName(int maxChars)
		{
			string s = string.Format("{0:x}", DateTime.Now.Ticks) + _extTempFile;
			// Keeps only the last maxChars characters, so the extension survives when maxChars is
			// at least 3; e.g. 18 characters with maxChars 12 lose the first 6 hex digits.
			if (s.Length > maxChars)
				s = s.Substring(s.Length - maxChars);
			return s;
		}

		private static string AddStoragePrefix(string file, ProgramStorage_t storage)
		{
			// A storage kind missing from the table yields a default pair with a null Value, so
			// the name comes back unprefixed.
			var pair = s_storages.FirstOrDefault(s => s.Key == storage);
			return pair.Value + file;
		}

		// returns null if wrong filename; the storage can be overwritten by a RAM:/SD: prefix in the name
		public static TemFileName FromString(string fullName)
		{
			const ProgramStorage_t defaultStorage = ProgramStorage_t.sdcardStorage;

			var dsps = defaultStorage;

			string f = null;

			if (string.IsNullOrEmpty(fullName))
				return null; // Sorry but we can't accept NULL or empty strings

			// A colon that starts no known prefix leaves f null, so null is returned; "RAM: a.dm"
			// gives internal storage and "a.dm".
			var j = fullName.IndexOf(':');
			if (j < 0)
				f = fullName.Trim();
			else
				for (var i = 0; i < s_storages.Length; i++)
				{
					if (fullName.StartsWith(s_storages[i].Value))
					{
						dsps = s_storages[i].Key;
						f = fullName.Substring(s_storages[i].Value.Length).Trim();
					}
				}

			if (string.IsNullOrEmpty(f)) return null;

			return new TemFileName(dsps, f);
		}
	}
}
