using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect.StartupProgram
{
  public class StartupProgramEditHelper : IStartupProgramEditHelper, IDisposable
  {
    #region Constants

    public const string StartupProgramName = "STARTUP";

    public const string _tagStandardSection = "Standard Section";

    private const string _tagStartHeader = "'Start ";
    private const string _tagStopHeader = "'Stop ";

    /// <summary>
    /// "\r\n" is listed before "\r" so a CRLF pair splits once instead of leaving an extra empty
    /// line.
    /// </summary>
    private static readonly string[] _lineSeparators = new[]
    {
      "\r\n",
      "\r",
      "\n",
    };

    #endregion Constants

    #region Fields

    /// <summary>
    /// At most one helper per program name exists at a time. Access is guarded by locking the
    /// dictionary itself.
    /// </summary>
    private static readonly Dictionary<string, StartupProgramEditHelper> _instances = new Dictionary<string, StartupProgramEditHelper>();

    private string _programName;
    private Program _startupProgram;
    private List<string> _programLines;
    private Controller _controller;

    #endregion Fields

    #region Properties

    public bool IsModified { get; private set; }

    public bool ProgramExists { get { return _startupProgram != null; } }
    public Controller Controller { get { return _controller; } }

    #endregion Properties

    #region Constructors

    public StartupProgramEditHelper(MainWindow mw) : this(StartupProgramName, mw)
    {
    }

    public StartupProgramEditHelper(string programName, MainWindow mw)
    {
      if (string.IsNullOrEmpty(programName))
        throw new ArgumentException(StringTable.StrArgumentNullOrEmpty, "programName");

      // With no window, the object stays unregistered with _programName null, so Dispose does
      // nothing and edits and saves throw as disposed.
      if (mw == null)
        return;   // This may only be executed at the beginning of the StartupProgramEditor destruction

      lock (_instances)
      {
        _programName = programName;
        if (_instances.ContainsKey(programName))
          throw new ApplicationException(StringTable.StrSTARTUPProgramIsAlreadyBeingModified);
        _instances[programName] = this;
      }

      try
      {
      _controller = mw.Controller;
      if (!_controller.IsSynchronized)
        throw new ApplicationException(StringTable.ErrCannotOpenProgramWhenNotSynchronized);

      _startupProgram = mw.Project.FindItemByName<Program>(programName);

      string text;
      if (_startupProgram != null)
      {
        if (_startupProgram.IsRunning)
        {
          MPMessageBox.Show(MPMessageBox.Outlook.Error, mw, StringTable.TitleAccessDenied, StringTable.StrCannotModifyRunningProgram);
          throw new ApplicationException(StringTable.StrCannotModifyRunningProgram);
        }

        // Apply the code changes and check the source code integrity.
        //
        _startupProgram.RemoteState.RaiseNotifyApplyCodeChangesEvent(this);
        // If the CRC check fails, the controller's copy is downloaded and used as the source.
        if (!_controller.ProgramCRCCheck(_startupProgram))
        {
          if (!_controller.TransferFromController(_startupProgram))
            throw new ApplicationException(StringTable.ErrProgramDownloadError);

          _startupProgram.OnCodeFileChanged(this);
        }

        text = _startupProgram.LoadSourceCode();
      }
      else
        text = string.Empty;

      // StringSplitOptions.None keeps blank lines so indices match the file. An empty text yields
      // a single empty line.
      _programLines = new List<string>(text.Split(_lineSeparators, StringSplitOptions.None));
      }
      catch
      {
        Dispose();
        throw;
      }
    }

    #endregion Constructors

    #region Destructor
    ~StartupProgramEditHelper()
    {
      Dispose();
    }
    #endregion Destructor

    #region Private Methods

    /// <summary> Searches lines of the Startup for a tag.
    /// </summary>
    /// <param name="tag">The tag that should be found</param>
    /// <param name="startLine">Search Start line</param>
    /// <returns>The line in wich the wanted tag was found or -1 if the tag was not found.</returns>
    private int FindLineWithTag(string tag, int startLine = 0)
    {
      // The tag's leading blanks and apostrophes are skipped, so "'Start X" is compared as "Start
      // X".
      int tagStartIndex = 0;
      int tagLength = 0;
      for (; tagStartIndex < tag.Length; tagStartIndex++)
      {
        if (!char.IsWhiteSpace(tag[tagStartIndex]) && tag[tagStartIndex] != '\'')
          break;
      }
      tagLength = tag.Length - tagStartIndex;

      for (int i = startLine; i < _programLines.Count; i++)
      {
        string line = _programLines[i];
        // Only the first character that is neither blank nor apostrophe is tried. The line matches
        // when the tag text starts there, e.g. "  ''Start X" matches tag "'Start X". Matching is
        // by prefix, so text after the tag is not checked. Lines made only of blanks and
        // apostrophes never match.
        for (int charIndex = 0; charIndex < line.Length; charIndex++)
        {
          if (!char.IsWhiteSpace(line[charIndex]) && line[charIndex] != '\'')
          {
            if (string.CompareOrdinal(line, charIndex, tag, tagStartIndex, tagLength) != 0)
              break;

            return i;
          }
        }
      }

      return -1;
    }

    /// <summary>Searches the STartup for a section</summary>
    /// <param name="sectionName">A section name</param>
    /// <param name="startLine">The start line of the section</param>
    /// <param name="stopLine">The line where the section stops</param>
    /// <returns>true if the section could be found otherwise false</returns>
    /// <exception cref="System.ApplicationException">Is thrown when the startup can't be edited.</exception>
    private bool FindSection(string sectionName, out int startLine, out int stopLine)
    {
      if (_programName == null)
        throw new ApplicationException(StringTable.StrObjectDisposed);
      if (string.IsNullOrEmpty(sectionName))
        throw new ArgumentException(StringTable.StrArgumentNullOrEmpty, "sectionName");

      string startTag = _tagStartHeader + sectionName;
      string stopTag = _tagStopHeader + sectionName;

      startLine = FindLineWithTag(startTag);
      stopLine = FindLineWithTag(stopTag);

      // No part with this name found.
      if (startLine < 0 && stopLine < 0)
        return false;

      // If the STARTUP exists but doesn't have one of the sections delimiters then the content is corrupt.
      if (startLine < 0)
        throw new ApplicationException(string.Format(StringTable.StrSection_0_StopTagWithoutCorrespondingStartTagFound, sectionName));

      if (stopLine < 0)
        throw new ApplicationException(string.Format(StringTable.StrSection_0_StartTagWithoutCorrespondingStopTagFound, sectionName));

      if (stopLine >= 0 && startLine > stopLine)
        throw new ApplicationException(string.Format(StringTable.StrSection_0_StopTagPrecedesStartTag, sectionName));

      // If there are more then one start or stop tags then the content is corrupt.
      int line = FindLineWithTag(startTag, startLine + 1);
      if (line >= 0)
        throw new ApplicationException(string.Format(StringTable.StrSection_0_MoreThanOneStartTagsFound, sectionName));

      line = FindLineWithTag(stopTag, stopLine + 1);
      if (line >= 0)
        throw new ApplicationException(string.Format(StringTable.StrSection_0_MoreThanOneStopTagsFound, sectionName));

      return true;
    }

    #endregion Private Methods

    #region Public Methods

    /// <summary>Gets the part of the STARTUP that has the given name.</summary>
    /// <param name="sectionName">The name of the Startup section that should be searched.</param>
    /// <returns>
    /// If the part was found the lines between section start and section stop tag otherwise null.
    /// The tags aren't part of the result.
    /// </returns>
    /// <exception cref="System.ApplicationException">Is thrown when the source code is is invalid.</exception>
    public string[] GetSectionContent(string sectionName)
    {
      int start, stop;

      if (!FindSection(sectionName, out start, out stop))
        return null;

      int delta = stop - start - 1;
      string[] result = new string[delta];
      _programLines.CopyTo(start + 1, result, 0, delta);
      return result;
    }

    /// <summary>Sets the code of this section to the code defined in newContent.</summary>
    /// <param name="sectionName">The Name of Startups section.</param>
    /// <param name="newContent">The code to insert, if null or empty the section is created without code.</param>
    /// <exception cref="System.ApplicationException">Is thrown when the source code is is invalid.</exception>
    public void SetSectionContent(string sectionName, IEnumerable<string> newContent)
    {
      bool doInsert = true;
      int standardStart, standardStop;
      int newSectionIndex;

      bool hasStandardSection = FindSection(_tagStandardSection, out standardStart, out standardStop);
      newSectionIndex = 0;

      // Moves newSectionIndex just past the last "'Stop " line of any section, or leaves it at 0
      // when there is none. New sections at the end go there.
      while (true)
      {
        int temp = FindLineWithTag(_tagStopHeader, newSectionIndex);
        if (temp < 0)
          break;

        newSectionIndex = temp + 1;
      }

      if (sectionName == _tagStandardSection)
      {
        if (hasStandardSection)
        {
          // If the standard section ends right before the insert point, it is already last and
          // only its body is replaced. Otherwise it is moved to the end, and the index shrinks by
          // the removed lines: tags at 2 and 5 with index 10 give 10 - 4 = 6.
          if (standardStop + 1 == newSectionIndex)
            doInsert = false;
          else
          {
            RemoveSection(_tagStandardSection);
            newSectionIndex -= (standardStop - standardStart) + 1;
          }
        }
      }
      else
      {
        // Other sections go directly before the standard section. Its start is kept here because
        // standardStart and standardStop are reused below for this section's bounds.
        int tempInsertIndex = standardStart;
        bool hasNewSection = FindSection(sectionName, out standardStart, out standardStop);
        if (hasStandardSection)
        {
          newSectionIndex = tempInsertIndex;
          if (hasNewSection)
          {
            // A section already above the standard one keeps its place. One below it is removed
            // and reinserted above, which leaves the standard start index unchanged.
            if (standardStart < tempInsertIndex)
              doInsert = false;
            else
              RemoveSection(sectionName);
          }
        }
        else
          doInsert = !hasNewSection;
      }

      if (doInsert)
      {
        // Each insert goes to the same index, so the block is built bottom-up and ends up as:
        // blank line, start tag, content, stop tag.
        _programLines.Insert(newSectionIndex, _tagStopHeader + sectionName);
        if (newContent != null && newContent.Any())
          _programLines.InsertRange(newSectionIndex, newContent);
        _programLines.Insert(newSectionIndex++, string.Empty);
        _programLines.Insert(newSectionIndex, _tagStartHeader + sectionName);
      }
      else
      {
        // Only the lines between the tags are replaced; the tags stay.
        _programLines.RemoveRange(standardStart + 1, standardStop - standardStart - 1);
        if (newContent != null && newContent.Any())
          _programLines.InsertRange(standardStart + 1, newContent);
      }

      IsModified = true;
    }

    /// <summary>Sets the code of this section to the code defined in newContet.</summary>
    /// <remarks>If newContent is null or white space the section is set without code.</remarks>
    public void SetSectionContent(string sectionName, string newContent)
    {
      // Whitespace-only text counts as no content. Otherwise blank lines inside the text are kept.
      SetSectionContent(sectionName, string.IsNullOrWhiteSpace(newContent) ? null : newContent.Split(_lineSeparators, StringSplitOptions.None));
    }

    /// <summary>Deletes the code of the given section from STARTUP.</summary>
    public void RemoveSection(string sectionName)
    {
      int start, stop;

      // FindSection leaves both indices at -1 only when neither tag exists, and corrupt tags throw
      // here. The removal includes both tag lines.
      FindSection(sectionName, out start, out stop);
      if (start < 0 && stop < 0)
        return;

      _programLines.RemoveRange(start, stop - start + 1);

      IsModified = true;
    }

    /// <summary>Saves all changes done to STARTUP of the controller.</summary>
    /// <exception cref="System.ApplicationException">Is thrown when the STARTUP can't be saved or when _programName == null.</exception>
    public void SaveChanges()
    {
      if (_programName == null)
        throw new ApplicationException(StringTable.StrObjectDisposed);

      if (!IsModified)
        return;

      MainWindow mw = MainWindow.Instance;
      Controller controller = mw.Controller;
      Project project = mw.Project;

      bool success = true;

      try
      {
        if (_startupProgram == null)
        {
          _startupProgram = project.CreateAndAddItem(
            _programName,
            ProgramType_t.textFile,
            null, // We aren't interested in the real location here, old STARTUP compilers were always sending the default location.
            createContent: false, // the code is written and uploaded below
            addToProject: true
          ) as Program;

          // A newly created program counts as failed until the upload completes, so an exception
          // before then marks the controller unsynchronized.
          success = false;
        }

        // Make RAW_TEXT_FILE_TEXT file and upload it to the controller.
        //
        string code = _programLines.Count == 0 ? string.Empty : string.Join("\r\n", _programLines.ToArray());
        _startupProgram.ReplaceSourceCode(code);

        if (!controller.TransferToControllerAndSync(_startupProgram, setCRC: false))
        {
          success = false;
          throw new ApplicationException(StringTable.StrCannotUploadFileToTheController);
        }

        controller.UpdateControllerProgramList(Controller.StorageMask.internalStorage);

        mw.ProjectSaveIfDirty();
        _startupProgram.OnCodeFileChanged(this);
        success = true;
        IsModified = false;
      }
      finally
      {
        // Any failure in the try, including an exception, clears IsSynchronized, which the
        // constructor requires before a program can be opened again.
        if (!success)
          controller.IsSynchronized = false;
      }
    }

    public void Dispose()
    {
      lock (_instances)
      {
        // Repeated calls, including the finalizer's, remove the registration only once. Clearing
        // _programName makes later edits and saves throw as disposed.
        if (_programName != null)
        {
          _instances.Remove(_programName);
          _programName = null;
          _programLines = null;
          _startupProgram = null;
        }
      }
    }

    /// <summary>Checks If the Startup will be fully overwritten and displays a confirmation dialog.</summary>
    public bool ConfirmProgramOverwite(Window owner)
    {
      // With no existing program nothing is overwritten, so true is returned without a prompt.
      // Otherwise only an explicit Yes confirms.
      if (ProgramExists &&
          MPMessageBox.Show(MPMessageBox.Outlook.Warning, owner,
                            string.Format(StringTable.StrThe_0_ProgramWillBeOverwritten, StartupProgramName),
                            StringTable.StrPartOfTheProgramCodeWillBeReplaced) != Sid.Windows.Controls.TaskDialogResult.Yes)
        return false;

      return true;
    }

    #endregion Public Methods
  }
}
