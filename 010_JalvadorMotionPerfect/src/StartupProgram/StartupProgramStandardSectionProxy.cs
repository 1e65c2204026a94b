using System;
using System.Collections.Generic;

namespace Jalvador.MotionPerfect.StartupProgram
{
	/// <summary>
	/// Splits the standard section into named blocks, each started by a comment line holding a
	/// known block name.
	/// </summary>
	internal class StartupProgramStandardSectionProxy
	{
		private class Section
		{
			public string Name;
			public List<string> Content = new List<string>();

			public Section(string name)
			{
				Name = name;
			}
		}

		private List<Section> _sections = new List<Section>();
		
		private static string[] KnownSections = { "Axis Parameters", "Variables", "TABLE DATA" };

		public StartupProgramStandardSectionProxy(IEnumerable<string> content)
		{
			// ----------------------------------------------
			//	Split into sections
			// ----------------------------------------------
			_sections = new List<Section>();

			if (content != null)
			{
				Section currentSection = null;

				// Lines before the first known header belong to no block and are dropped, and so
				// is the header line itself.
				foreach (string line in content)
				{
					var pos = GetTagPosition(line);

					if (pos >= 0)
					{
						bool aMatch = false;

						foreach (var s in KnownSections)
						{
							if (MatchTag(line, pos, s))
							{
								currentSection = new Section(s);
								_sections.Add(currentSection);
								aMatch = true;
								break;
							}
						}

						if (aMatch)
						{
							continue;
						}
					}

					if (currentSection != null)
					{
						currentSection.Content.Add(line);
					}
				}
			}

			// ----------------------------------------------
			//	remove any duplicate sections
			// ----------------------------------------------

			for (int a = 0; a < _sections.Count - 1; a++)
			{
				for (int b = a+1; b < _sections.Count; b++)
				{
					if (string.Compare(_sections[a].Name, _sections[b].Name, StringComparison.OrdinalIgnoreCase) == 0)
					{
						_sections[a].Content.Clear();
						_sections[a].Name += "(removed as duplicate)";
						break;
					}
				}
			}
		}

		private Section FindSection(string sectionName)
		{
			foreach (var sect in _sections)
			{
				if (string.Compare(sect.Name, sectionName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return sect;
				}
			}

			return null;
		}
		public string[] GetSectionContent(string sectionName)
		{
			var sect = FindSection(sectionName);
			if (sect == null)
			{
				return null;
			}

			return sect.Content.ToArray();
		}

		/// <summary>
		/// Null content empties the block; an unknown name is appended at the end.
		/// </summary>
		public void SetSectionContent(string sectionName, IEnumerable<string> content)
		{
			Section sect = FindSection(sectionName);
			if (sect == null)
			{
				sect = new Section(sectionName);
				_sections.Add(sect);
			}

			sect.Content.Clear();

			if (content != null)
			{
				sect.Content.AddRange(content);
			}
		}

		/// <summary>
		/// Each non-empty block is written as a header then its lines, with one blank line inserted
		/// only if the previous line isn't already blank.
		/// </summary>
		public List<string> GetCode()
		{
			List<string> ret = new List<string>();
			foreach (var sect in _sections)
			{
				if (sect.Content.Count > 0)
				{
					if (ret.Count > 0 && !string.IsNullOrWhiteSpace(ret[ret.Count - 1]))
					{
						ret.Add(string.Empty);
					}

					ret.Add("' " + sect.Name);
					ret.AddRange(sect.Content);
				}
			}

			return ret;
		}


		/// <summary>
		/// returns the position of the ' tag, ignoring whitespace chars. 
		/// Returns -1 if the input line doesn't start with a block of whitespace chars followed by a tag
		/// </summary>
		private static int GetTagPosition(string line)
		{
			int i = 0;

			// first, skip leading spaces
			for (; i < line.Length; i++)
			{
				if (!char.IsWhiteSpace(line, i))
				{
					if (line[i] == '\'')
					{
						// this is a tag - point past the tag
						i++;
						break;
					}
					else
					{
						// non-blank, not a tag - return -1
						return -1;
					}
				}
			}

			// skip past any spaces after the tag, Return the first index past the end of the tag
			for (; i < line.Length; i++)
			{
				if (!char.IsWhiteSpace(line[i]))
				{
					return i;
				}
			}

			// no content after tag
			return -1;
		}

		/// <summary>
		/// returns true if line (starting at start) matches tag, and then is followed by only whitespace
		/// </summary>
		private static bool MatchTag(string line, int start, string tag)
		{
			// Case-insensitive compare of tag.Length characters at start; a shorter line compares
			// unequal.
			if (String.Compare(line, start, tag, 0, tag.Length, true) == 0)
			{
				// check for the suffix is all whitespace...
				int max = line.Length;
				for (int b = start + tag.Length; b < max; b++)
				{
					if (!char.IsWhiteSpace(line[b]))
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}
	}
}
