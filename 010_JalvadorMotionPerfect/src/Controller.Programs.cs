namespace Jalvador.MotionPerfect
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;

  using Jalvador.CommunicationsLibrary;
  using Jalvador.MotionPerfect.LocalResources;
  using Jalvador.SharedLibrary;
  using Jalvador.SharedLibrary.XSD;

  /// <summary>
  /// The class representing a controller, connected to Motion Perfect and capable of running motion programs.
  /// Supports receiving asynchronous events from the controller.
  /// </summary>
  public partial class Controller : NotifyPropertyChangedBase, IController
  {
    /// <summary>
    /// Queries the communications library for a compile error and passes on the result.
    /// </summary>
    /// <param name="context">The context in which the compile error took place.</param>
    /// <returns>The error details of compile error or null for success.</returns>
    private static ErrorContext.MinoLinError GetCompileError(ErrorContext context)
    {
      ErrorContext.MinoLinError result = GetCommandError(context, "COMPILE");
      // LINK errors are consulted only when there is no COMPILE error.
      return result ?? GetCommandError(context, "LINK");
    }

    /// <summary>
    /// Runs the specified PRS for a standard non-autorun process.
    /// </summary>
    /// <param name="prs">The PRS.</param>
    public void RunProgram(IProjectItemRemoteState prs)
    {
      if (prs is ProgramRemoteState)
        RunProgram(prs, ((ProgramRemoteState)prs).ProcessAffinity);
    }

    /// <summary>
    /// Runs the specified PRS.
    /// </summary>
    /// <param name="prs">The PRS.</param>
    /// <param name="process">The process.</param>
    public void RunProgram(IProjectItemRemoteState prs, int process)
    {
      if (prs is ProgramRemoteState)
        ((ProgramRemoteState)prs).RaiseNotifyApplyCodeChangesEvent(this);

      ExecuteDebugCommand(prs as ProgramRemoteState, ProgramRemoteState.DebugProgramCommandID.Run, process, oc =>
      {
        // Process numbers below FirstProcessIndex select the command form without a process
        // argument.
        var success = process >= StaticData.Programs.FirstProcessIndex ? ProcessCommand<RUN>.Execute(CommandQueue, prs.ItemName, process, oc) : ProcessCommand<RUN>.Execute(CommandQueue, prs.ItemName, oc);
        // The compile error is always set from this result, so a clean run clears a stale error.
        if (prs is ProgramRemoteState) SetCompileError((ProgramRemoteState)prs, GetCompileError(oc.Error));

        // Unlike the other commands, a run failure carries the controller error number.
        if (!success) throw new ControllerCommandFailedException(oc.Error.ErrorNumber, oc.Error.ErrorString);
      });
    }

    /// <summary>
    /// Stops the specified PRS.
    /// </summary>
    /// <param name="prs">The PRS.</param>
    /// <param name="process">The process.</param>
    public void StopProgram(IProjectItemRemoteState prs, int process)
    {
      ExecuteDebugCommand(prs as ProgramRemoteState, ProgramRemoteState.DebugProgramCommandID.Stop, process, oc =>
      {
        var success = process >= StaticData.Programs.FirstProcessIndex ? ProcessCommand<STOP>.Execute(CommandQueue, prs.ItemName, process, oc) : ProcessCommand<STOP>.Execute(CommandQueue, prs.ItemName, oc);
        if (!success) throw new ApplicationException(oc.Error.ErrorString);
      });
    }

    /// <summary>
    /// Stops all processes on the controller.
    /// </summary>
    public void StopProgram(IProjectItemRemoteState prs)
    {
      // One below FirstProcessIndex makes the command use its form without a process number.
      StopProgram(prs, StaticData.Programs.FirstProcessIndex - 1);
    }

    /// <summary>
    /// Creates a new controller item with a specified name and ProgramType.
    /// </summary>
    /// <param name="name">The name of the new program.</param>
    /// <param name="type">The type of the new program.</param>
    internal void CreateItem(string name, ProgramType_t type)
    {
      // The name is upper-cased before it is used for creation and logging.
      name = name.ToUpper();

      CancelableOperation.ExecuteInThread(oc =>
      {
        if (IsInChannelMode)
        {
          // Create the program on the controller.
          CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgCreatingProgramX, name));

          if (!SELECT.Execute(CommandQueue, name, type, oc))
            throw new ApplicationException(string.Format(StringTable.ErrCreateProgramOnTheControllerErrorX, oc.Error.ErrorString));

          UpdateControllerProgramList(StorageMask.internalStorage);
        }
      }, new SimpleCommunicationsContext(), 100);
    }

    /// <summary>
    /// Copies a PRS to the specified target storage. 
    /// </summary>
    /// <param name="prs">The PRS.</param>
    /// <param name="copyName">Name of the copy.</param>
    /// <param name="targetStorage">The target storage.</param>
    /// <param name="localFile">The local file.</param>
    internal void CopyItem(IProjectItemRemoteState prs, string copyName, ProgramStorage_t targetStorage, string localFile)
    {
      CancelableOperation.ExecuteInThread(oc =>
      {
        // Ensure the target name has the correct prefix.
        copyName = prs.Descriptor.GetItemName(copyName);

        // Copy on the controller.
        if (!IsInChannelMode)
          throw new ApplicationException(StringTable.StrCommandNotAvailableInDirectMode);

        // Only an internal to internal copy uses the controller COPY command. Every other
        // combination transfers the local file.
        var isControllerCopy = targetStorage == ProgramStorage_t.internalStorage && prs.Storage == ProgramStorage_t.internalStorage;
        if (isControllerCopy)
        {
          CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgCopyingProgramX, copyName));

          if (!COPY.Execute(CommandQueue, prs.ItemName, copyName, oc))
            throw new ApplicationException(string.Format(StringTable.ErrCopyProgramOnControllerErrorX, oc.Error.ErrorString));
        }
        else
        {
          TransferToControllerAndSync(localFile, copyName, prs.Type, targetStorage);
        }

        UpdateControllerProgramList(GetStorageMask(targetStorage));

      }, new SimpleCommunicationsContext(), 100);
    }

    /// <summary>
    /// Removes the specified PRS from both the target and the project.
    /// </summary>
    /// <param name="rs">The PRS.</param>
    internal void RemoveItem(IProjectItemRemoteState rs)
    {
      var prs = rs as RemoteStateBase;

      // A state that is not a RemoteStateBase casts to null, fails Contains and is rejected here.
      if (rs.Controller != this || !RemoteStates.Contains(prs))
        throw new InvalidOperationException(StringTable.ErrRemovingProgramThatIsNotOnController);

      if (!IsInChannelMode)
        throw new ApplicationException(StringTable.StrRemovingItemsOnlyAllowedInSyncMode);

      prs.Remove();

      // Remove from PRS list immediately to avoid problems with double-key errors in the dictionaries
      RemoteStates.Remove(prs);
    }

    /// <summary>
    /// Renames the specified PRS.
    /// </summary>
    /// <param name="prs">The PRS.</param>
    /// <param name="newName">The new name.</param>
    internal void RenameItem(IProjectItemRemoteState prs, string newName)
    {
      // This item may have already been removed from the RemoteStates collection.
      var rs = prs as RemoteStateBase;

      // Ownership and presence are checked before the mode check, so a foreign item gets the
      // invalid-operation error first.
      if (rs.Controller != this || !RemoteStates.Contains(rs))
        throw new InvalidOperationException(StringTable.StrCannotRenameAItemThatDoesNotBelongToTheController);

      if (!IsInChannelMode)
        throw new ApplicationException(StringTable.ErrProgramCannotRenameNotConnectedInToolMode);

      rs.Rename(newName);

      // Only the storage of the renamed item is refreshed.
      UpdateControllerProgramList(GetStorageMask(prs.Storage));
    }

    #region Controller and Program methods

    /// <summary>
    /// Removes the Controller Programs at the specified storage mask.
    /// </summary>
    /// <param name="mask">The storage locations to remove all programs from.</param>
    internal void RemoveControllerPrograms(StorageMask mask)
    {
      CancelableOperation.ExecuteInThread(oc =>
      {
        if (IsInChannelMode)
        {
          if ((mask & StorageMask.internalStorage) == StorageMask.internalStorage)
          {
            CancelableOperation.Progress.LogMessage(StringTable.MsgRemovingAllPrograms);

            // "ALL" clears every program in internal storage in one command.
            if (!NEW.Execute(CommandQueue, "ALL", oc))
              throw new ApplicationException(oc.Error.ErrorString);
          }

          if ((mask & StorageMask.sdcardStorage) ==  StorageMask.sdcardStorage &&
              StaticData.Memory.SupportsSDMemoryCard && IsSDCardPresent)
          {
            // The lock is taken before changing folder, and the two are released in reverse order.
            using (new mcLocker(this))
            {
              string contents = null;
              using (new mcProjectItemsFolderChanger(this, oc))
              {

                if (!FILE.ExecuteDIR(CommandQueue, out contents, oc))
                  throw new ApplicationException(oc.Error.ErrorString);
                if (!string.IsNullOrEmpty(contents))
                {
                  // Line endings are normalised the same way as in the SD card listing refresh, so
                  // both use identical matching.
                  contents = contents.Replace('\r', '\n');

                  // Remove these files one at a time.
                  for (var m = matchFilesOnSD.Match(contents); !oc.Cancel && m.Success; m = m.NextMatch())
                  {
                    var fileName = m.Groups["fn"].Value;
                    if (!FILE.ExecuteDEL(CommandQueue, fileName, oc))
                      throw new ApplicationException(oc.Error.ErrorString);
                  }
                }
              }
            }
          }
        }

        // The refresh runs even when not in channel mode, so the list reflects the controller
        // either way.
        UpdateControllerProgramList(mask);

      }, new SimpleCommunicationsContext(), 100);
    }

    /// <summary>
    /// Called when a program arrives from the controller.
    /// </summary>
    /// <param name="e">The <see cref="ProgramStateEvent"/> instance containing the event data.</param>
    private void OnProgramStateChanged(ProgramStateEvent e)
    {
      // Handle any errors we may have received first.
      if (e._programError > 0)
      {
        // Find which PRS the runtime error is for...
        var programName = "";
        // The error is attributed to the first program whose process list has this process id. If
        // none has it, the name stays empty.
        foreach (var prs in RemoteStates.OfType<ProgramRemoteState>())
          if (prs.Processes.FirstOrDefault(pr_ => pr_.ProcessID == e._processID) != null)
          {
            programName = prs.ItemName;
            break;
          }

        // Error 31 is logged as diagnostic only, and every other error is logged as a runtime
        // error.
        if (e._programError == 31)
          Logger.LogMessage(LogMessageType.Message, e._rawMessage);
        else
          Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.StrRuntimeErrorIn_0_1_, programName, e._rawMessage));
      }

      switch (e._programState)
      {
        case ProgramStateEvent.State.ProgramEnd:
          // The process has stopped.
          // Remove it, we know is is not running any longer.
          RemoveProcess(e._processID);
          break;
        case ProgramStateEvent.State.Paused:
          // When in single step mode we get an event every time we pass a certain
          // point in the program. Keep this up to date to show the user the
          // program is running.
          var ri = FindProcess(e._processID);
          if (ri != null)
          {
            // CurrentLine is one less than the line reported by the event. -1 is used elsewhere to
            // mean no current line.
            ri.CurrentLine = e._programLine - 1;
            ri.InStepMode = true;
          }
          break;
        case ProgramStateEvent.State.Running:
          // We only get this event when an autorun process has started, the MP internal code uses GetActiveProcesses to
          // populate the list - here we just assume that the EVT_LINE event will be the next event we receive for this
          // process id.
          Logger.LogMessage(LogMessageType.Message, e._rawMessage);
          var prs = FindRemoteStateByName(e._programName) as ProgramRemoteState;
          // ReSharper disable PossibleNullReferenceException
          prs.Processes.Add(new RunningProcess(prs, e._processID, false, e._programLine));
          // ReSharper restore PossibleNullReferenceException
          break;
        case ProgramStateEvent.State.Released:
          // Exiting out of a single step debug mode, so update the process list to inform the
          // user that the process is no longer being debugged.
          var ri1 = FindProcess(e._processID);
          if (ri1 != null)
          {
            ri1.InStepMode = false;
            ri1.CurrentLine = -1;
          }
          break;
      }

      // Raise the event so listeners get a chance to see what just happened.
      var psce = ProgramStateChanged;
      // The handler is copied to a local first, so an unsubscribe between the check and the call
      // cannot cause a null call.
      if (psce != null)
        psce(e);

      // The controller file list is reprocessed after every state event, whatever the state.
      AsyncProcessControllerFilesChanges();
    }

    /// <summary>
    /// Compiles the specified PRS.
    /// </summary>
    /// <param name="prs">The PRS.</param>
    /// <returns>An error object or null.</returns>
    internal ErrorContext.MinoLinError CompileProgram(ProgramRemoteState prs)
    {
      prs.RaiseNotifyApplyCodeChangesEvent(this);

      ErrorContext.MinoLinError error = null;
      CancelableOperation.ExecuteInThread(oc =>
      {
        CancelableOperation.Progress.LogMessage(string.Format(StringTable.StrCompiling_0_, prs.DisplayName));

        if (!SELECT.Execute(CommandQueue, prs.ItemName, oc))
          throw new ApplicationException(string.Format(StringTable.ErrCannotSelectProgramErrorX, oc.Error.ErrorString));

        var res = COMPILE.Execute(CommandQueue, oc);

        // Extract any error details.
        error = GetCompileError(oc.Error);

        // A failure that produced error details is returned to the caller. Only a failure without
        // details throws.
        if (!res && error == null)
          throw new ApplicationException(oc.Error.ErrorString);

      }, new SimpleCommunicationsContext(), _defaultUIDelay);

      // Only a successful compile clears the error and refreshes the program states.
      if (error == null)
      {
        SetCompileError(prs, null);
        UpdateProgramsRemoteState();          
      }
      else
      {
        SetCompileError(prs, error);
      }

      return error;
    }

    /// <summary>
    /// Executes a debug command and provides the standard event handling around it.
    /// </summary>
    /// <param name="prs">The PRS.</param>
    /// <param name="command">The command.</param>
    /// <param name="process">The process.</param>
    /// <param name="action">The action.</param>
    private void ExecuteDebugCommand(ProgramRemoteState prs, ProgramRemoteState.DebugProgramCommandID command,
        int process, Action<ICommunicationsContext> action)
    {
      // Create and enrich the event args for the program command on a best-effort basis.
      var e = new ProgramRemoteState.ProgramDebugCommandExecutionEventArgs()
                  {
                    CommandID = command,
                    ProcessID = process,
                    CurrentLine = -1
                  };

      if (prs != null && prs.Processes != null)
      {
        var p = prs.Processes.FirstOrDefault(p_ => p_.ProcessID == process);
        if (p != null)
          e.CurrentLine = p.CurrentLine;
      }

      // Raise the event if we know the program item...
      if (prs != null)
      {
        // Starting is raised before the command thread starts, and Failed if it throws. Both
        // happen only when the program item is known.
        e.CommandStage = ProgramRemoteState.DebugProgramCommandStage.Starting;
        prs.RaiseProgramDebugCommandExecution(e);
      }

      try
      {
        CancelableOperation.ExecuteInThread(action, new SimpleCommunicationsContext(), _defaultUIDelay);
      }
      catch (Exception ex)
      {
        // Raise the event that says the command failed, on the best-effort basis we know the program item...
        if (prs != null)
        {
          e.CommandStage = ProgramRemoteState.DebugProgramCommandStage.Failed;
          prs.RaiseProgramDebugCommandExecution(e);
        }
        throw ex.PreserveStack();
      }

      // The controller announces on channel 9 only the processes autorun starts: the ones this
      // command started, stepped or stopped are read from its process list.
      UpdateProgramsRemoteState();

      if (prs != null)
      {
        e.CommandStage = ProgramRemoteState.DebugProgramCommandStage.Started;
        prs.RaiseProgramDebugCommandExecution(e);
      }
    }

    /// <summary>
    /// Single Steps at the specified prs at the specified process.
    /// </summary>
    /// <param name="prs">The PRS.</param>
    /// <param name="process">The process.</param>
    internal void ProgramStepRun(ProgramRemoteState prs, int process)
    {
      prs.RaiseNotifyApplyCodeChangesEvent(this);
      ExecuteDebugCommand(prs, ProgramRemoteState.DebugProgramCommandID.Step, process, oc =>
      {
        var success = process >= StaticData.Programs.FirstProcessIndex ? ProcessCommand<STEPLINE>.Execute(CommandQueue, prs.ItemName, process, oc) : ProcessCommand<STEPLINE>.Execute(CommandQueue, prs.ItemName, oc);
        SetCompileError(prs, GetCompileError(oc.Error));
        if (!success) throw new ApplicationException(oc.Error.ErrorString);
      });
    }

    /// <summary>
    /// Pauses a single step running process.
    /// </summary>
    /// <param name="prs">The PRS.</param>
    /// <param name="process">The process.</param>
    internal void ProgramPause(ProgramRemoteState prs, int process)
    {
      // Pause is reported with the Step command id.
      ExecuteDebugCommand(prs, ProgramRemoteState.DebugProgramCommandID.Step, process, oc =>
      {
        var success = process >= StaticData.Programs.FirstProcessIndex ? ProcessCommand<TRON>.Execute(CommandQueue, prs.ItemName, process, oc) : ProcessCommand<TRON>.Execute(CommandQueue, prs.ItemName, oc);
        if (!success) throw new ApplicationException(oc.Error.ErrorString);
      });
    }

    /// <summary>
    /// Continues a single step process.
    /// </summary>
    /// <param name="prs">The PRS.</param>
    /// <param name="process">The process.</param>
    internal void ProgramContinueRun(ProgramRemoteState prs, int process)
    {
      ExecuteDebugCommand(prs, ProgramRemoteState.DebugProgramCommandID.Run, process, oc =>
      {
        // Continue always uses the form with a process argument, unlike the other debug commands.
        var success = ProcessCommand<TROFF>.Execute(CommandQueue, prs.ItemName, process, oc);
        if (!success) throw new ApplicationException(oc.Error.ErrorString);
      });
    }

    /// <summary>
    /// Updates the controller program list.
    /// </summary>
    public void UpdateControllerProgramList()
    {
      UpdateControllerProgramList(StorageMask.all);
    }

    /// <summary>
    /// Gets the PRS from the controller.
    /// </summary>
    public void UpdateControllerProgramList(StorageMask mask)
    {
      var itemsToLeave = new List<RemoteStateBase>();

      // The unknown list is rebuilt on every call, even for a storage that is not refreshed, so a
      // partial refresh drops unknown items of the other storage.
      _unknownRemoteStates.Clear();

      if ((mask & StorageMask.internalStorage) == StorageMask.internalStorage)
      {
        // Validate that the controller does not have a corrupt directory.
        if (IsDirectoryCorrupt())
          RaiseControllerDirectoryCorrupted();

        if (IsDirectoryCorrupt())
          throw new ApplicationException(StringTable.StrDirectoryCorrupt);

        // Use the programs command to get the details back in one go.
        var dirMode = DIR.Mode_t.Extended;
        // Checks go from the newest firmware down, so 2.0232 and later also get the MC_CONFIG
        // state, 2.0229 up to 2.0232 get the autorun details only, and older firmware falls back
        // to the extended listing. Reordering these would make the lower threshold match first.
        if (FirmwareVersion >= 2.0232)
          dirMode = DIR.Mode_t.ExtendedAutoRunMcConfig;
        else if (FirmwareVersion >= 2.0229)
          dirMode = DIR.Mode_t.ExtendedAutoRun;

        string response = null;
        CancelableOperation.ExecuteInThread(oc =>
        {
          if (!DIR.Execute(CommandQueue, dirMode, out response, oc))
            throw new ApplicationException(string.Format(StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));
        }, new SimpleCommunicationsContext(), _defaultUIDelay);

        // Parse the response.
        var dirLines = response;
        var parseAction = new ParsedDIREntryDelegate((string name, ProgramType_t type, int codeSize, int compiledSize, int autorunProcess, bool isEditable, bool isAutorun) =>
        {
          // Find the IProjectItemDescriptor for the item or create one from the types.
          var descriptor = RegistryProjectItemDescriptors.FindDescriptor(name, type, ProgramStorage_t.internalStorage);
          if (type.IsSupportedType() && descriptor != null)
          {
            // Find the existing remote state with this name, or create one.
            // Need to create the item one, before setting the autorun process as the remote state will
            // internally update other remote states.
            var prs = RemoteStates.FirstOrDefault(prs_ => prs_.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            var prs_pr = prs as ProgramRemoteState;
            var isNew = false;
            // Names match case-insensitively. An existing entry that is not a ProgramRemoteState,
            // or has a different type, is replaced rather than updated.
            if (prs_pr == null || prs_pr.Type != type)
            {
              if (prs != null)
                RemoteStates.Remove(prs);

              prs_pr = new ProgramRemoteState(this, name, descriptor);
              isNew = true;
            }

            // Every item seen in the listing must go into this list, because anything not in it is
            // removed at the end.
            itemsToLeave.Add(prs_pr);

            // Update the details.
            prs_pr.CodeSize = codeSize;
            prs_pr.CompiledSize = compiledSize;
            prs_pr.AutorunProcess = autorunProcess;
            prs_pr.IsEditable = isEditable;
            // A new item is added only after its sizes, autorun process and editability are set,
            // so listeners never see it half filled.
            if (isNew)
              RemoteStates.Add(prs_pr);
          }
          else
          {
            _unknownRemoteStates.Add(new RemoteStateInternal(this, name, descriptor ?? UnknownProjectItemDescriptor.Instance(type)));
          }
        });

        ParseDirResponse(dirLines, parseAction, out var isModifiedMc_CONFIG);
        IsModifiedMC_CONFIG = isModifiedMc_CONFIG;

        UpdateProgramsRemoteState();
      }
      else
      {
        // Remove any controller items that are no longer on the controller.
        itemsToLeave.AddRange(RemoteStates.Where(rs => rs.Storage == ProgramStorage_t.internalStorage));
      }

      if ((mask & StorageMask.sdcardStorage) == StorageMask.sdcardStorage)
      {
        if (StaticData.Memory.SupportsSDMemoryCard && IsSDCardPresent)
        {
          // Get the contents of the SD Card.
          string contents = null;
          CancelableOperation.ExecuteInThread(oc =>
          {
            using (new mcLocker(this))
            {
              using (new mcProjectItemsFolderChanger(this, oc))
              {
                if (!FILE.ExecuteDIR(CommandQueue, out contents, oc))
                  throw new ApplicationException(StringTable.StrFailedToGetTheItemsListOnSDCard);
              }
            }
          }, new SimpleCommunicationsContext(), _defaultUIDelay);

          // ReSharper disable PossibleNullReferenceException
          // ReSharper disable AssignNullToNotNullAttribute
          if (!string.IsNullOrEmpty(contents))
          {
            // Carriage returns become newlines so the regex sees one line separator whatever the
            // controller sends.
            contents = contents.Replace('\r', '\n');

            // Regex the results.
            for (var m = matchFilesOnSD.Match(contents); m.Success; m = m.NextMatch())
            {
              var name = m.Groups["fn"].Value;
              // The size group is parsed strictly, so a non-numeric size throws and aborts the
              // whole refresh.
              var fileSize = long.Parse(m.Groups["fs"].Value);

              // Is the item a program or a file.
              var descriptor = RegistryProjectItemDescriptors.FindDescriptor(name, ProgramType_t.invalid, ProgramStorage_t.sdcardStorage);
              if (descriptor != null)
              {
                // Find the existing remote state with this name, or create one.
                var prs = RemoteStates.FirstOrDefault(rs_ => rs_.ItemName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                var prs_sdc = prs as RemoteStateSDCard;
                if (prs_sdc == null)
                {
                  if (prs != null)
                    RemoteStates.Remove(prs);

                  prs_sdc = new RemoteStateSDCard(this, name, descriptor, fileSize);
                  RemoteStates.Add(prs_sdc);
                }

                itemsToLeave.Add(prs_sdc);
              }
              else
              {
                // Files with no program descriptor are looked up without a type and fall back to a
                // PROGA unknown descriptor.
                descriptor = RegistryProjectItemDescriptors.FindDescriptor(name, null, ProgramStorage_t.sdcardStorage) ?? UnknownProjectItemDescriptor.Instance(ProgramType_t.invalid);

                _unknownRemoteStates.Add(new RemoteStateSDCard(this, name, descriptor, fileSize));
              }
            }
          }
        }
      }
      else
      {
        // Remove any controller items that are on the SD drive anymore.
        itemsToLeave.AddRange(RemoteStates.Where(rs => rs.Storage == ProgramStorage_t.sdcardStorage));
      }

      // Remove any items that were not refreshed and are no longer on the list.
      var removals = RemoteStates.Except(itemsToLeave).ToArray();
      foreach (var r in removals)
        RemoteStates.Remove(r);
    }

    /// <summary>
    /// Determines whether the program directory is corrupt.
    /// </summary>
    /// <returns><c>true</c> if the directory is corrupt; otherwise returns <c>false</c>..</returns>
    private bool IsDirectoryCorrupt()
    {
      return CancelableOperation.ExecuteWithResultInThread(oc =>
      {
        bool result;
        if (!EDPROG.ExecuteIsDirectoryCorrupt(CommandQueue, out result, oc))
          throw new ApplicationException(string.Format(StringTable.ErrGetProgramNamesErrorX, oc.Error.ErrorString));
        return result;
      }, new SimpleCommunicationsContext(), _defaultUIDelay);
    }

    /// <summary>
    /// Checks the presence of sd card.
    /// </summary>
    public void UpdateSDCardPresence(ICommunicationsContext context)
    {
      var res = false;
      // Without SD card support, no detection is done and the card is recorded as absent.
      if (StaticData.Memory.SupportsSDMemoryCard && !FILE.ExecuteDETECT(CommandQueue, out res, context))
        throw new ApplicationException(StringTable.StrFailedToDetectSDCardPresence);

      IsSDCardPresent = res;
    }
    #endregion
  }
}
