/*
 * Opens a help file at its default topic, or at a numeric topic looked up from a keyword. The
 * constructor resolves the file next to this assembly unless the path is rooted, and wraps it in a
 * HelpFile only when the file exists. When a key-list extension is given, it also loads a
 * keyword-to-ID table from a text file beside the help file. A topic ID of 0 means no keyword
 * match and falls back to the default topic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jalvador.SharedLibrary;
using HyperHelp;

namespace Jalvador.SharedLibrary.Help
{
  public class DisplayHelp
    {
    private string _helpFileName;
    private string _keyListFileExtension;
    protected HelpFile _helpFile;
    protected Dictionary<string, uint> _keyWordDict;

    public DisplayHelp(string helpFileName, string keyListFileExtension)
      {
      _helpFileName = helpFileName;
      _keyListFileExtension = keyListFileExtension;

      string helpFilePath = LocateHelpFile(_helpFileName);
      // When the file is missing, _helpFile stays null and every LaunchHelp call does nothing.
      if (File.Exists(helpFilePath))
        _helpFile = new HelpFile(helpFilePath);

      // With a null _helpFile the dictionary comes back empty, so every keyword lookup gives 0.
      if (!string.IsNullOrEmpty(keyListFileExtension))
        _keyWordDict = InitKeyWordDictionary(_helpFile, _keyListFileExtension);

      }

    public bool HelpExists()
      {
      if (_helpFile == null)
        return false;
      return _helpFile.Exists();
      }

    public void LaunchHelp()
      {
      if (_helpFile != null)
        _helpFile.ShowDefaultTopic();
      }

    public void LaunchHelp(string keyWord)
      {
      LaunchHelp(GetHelpID(keyWord));
      }

    public void LaunchHelp(uint topicID)
      {
      if(_helpFile != null && _helpFile.Exists())
        {
        if (topicID > 0)
          _helpFile.ShowContextTopic(topicID);
        else
          _helpFile.ShowDefaultTopic();
        }
      }

    public uint GetHelpID(string keyWord)
      {
      uint ix;
      // Keys are stored upper-cased and looked up with the default comparer, so a keyword matches
      // only when passed in upper case; a keyword without an entry gives 0.
      if (_keyWordDict != null && _keyWordDict.TryGetValue(keyWord, out ix))
        return ix;
      else
        return 0;
      }

    public bool HasHelpFor(string keyword)
      {
      return (GetHelpID(keyword) != 0);
      }

    protected string LocateHelpFile(string helpFileName)
    {
      // A rooted name is returned without checking that it exists; the constructor checks with
      // File.Exists.
      if (Path.IsPathRooted(helpFileName))
        {
        return helpFileName;
        }
      Assembly thisAssembly = typeof(DisplayHelp).Assembly;

      if (thisAssembly == null)
        return null;

      string helpFilePath = "";
      string myLocation = thisAssembly.Location;
      string myDir = Path.GetDirectoryName(myLocation);
      if (myDir != null && Directory.Exists(myDir))
        {
        // For example, an assembly in bin\App with the name help.chm gives bin\App\help.chm, made
        // absolute by GetFullPath.
        helpFilePath = Path.Combine(myDir, helpFileName);
        }

      return Path.GetFullPath(helpFilePath);
    }

    protected static Dictionary<string, uint> InitKeyWordDictionary(HelpFile helpFile, string keyListFileExtension)
      {
      Dictionary<string, uint> rtnDict = new Dictionary<string, uint>();
      if (helpFile != null && helpFile.Exists())
        {
        // Locate the matching text file.
        string helpFileName = helpFile.fileName;
        if (Path.HasExtension(helpFileName))
          {
          int lastIx = helpFileName.LastIndexOf('.');  // Find the last period; normally only the extension has one
          if (lastIx > 0)
            {
            // Keeps the dot and swaps the extension, so Manual.chm with extension txt becomes
            // Manual.txt.
            helpFileName = helpFileName.Substring(0, lastIx + 1) + keyListFileExtension;
            if (File.Exists(helpFileName))
              {
              // OK, we have a key list file, so go ahead and read it for the keys
              try 
                {
                using (StreamReader fl = File.OpenText(helpFileName))
                  {
                  string aLine = "";
                  while ((aLine = fl.ReadLine()) != null)
                    {
                    // Each line is keyword,ID, and the text after the first comma is the ID. A
                    // line with no comma, or one that starts with a comma, is skipped. For
                    // example, "Setup Wizard, 42" maps SETUP WIZARD to 42.
                    lastIx = aLine.IndexOf(',');
                    if (lastIx > 0)
                      {
                      string keyWord = aLine.Substring(0, lastIx).Trim();
                      string id = aLine.Substring(lastIx + 1).Trim();
                      if (keyWord.Length > 0 && id.Length > 0)
                        {
                        // A duplicate keyword or a non-numeric ID throws and ends the reading;
                        // entries added before that stay in the returned dictionary.
                        rtnDict.Add(keyWord.ToUpper(), Convert.ToUInt32(id));
                        }
                      }
                    }
                  }
                }
              catch (Exception)
                {
                // silently catch the exception; we won't be storing anything in the dictionary.
                }
              }
            }
          }
        }
      return rtnDict;
      }
    }
}
