/*
 * Uploads project program files to a controller, then checks whether the controller's copies match
 * the project. UploadAndCheck groups the items by encryption group and uploads each group under
 * its key. It then asks the controller for a CRC check on every item whose upload action is Strict
 * or Loose. Failing Loose items go through ResolveSyncBackFromControllerInternal, which downloads
 * the controller version, opens UploadedDifferencesWindow for each item and re-uploads the merged
 * text. Failing Strict items are removed from the controller by
 * ResolveDiscardFromControllerInternal, which ends the upload with OperationCanceledException.
 * Resolve and ResolveAsControllerVersion are the two ways that window settles one file mismatch.
 */
namespace Jalvador.MotionPerfect.ProjectCheck
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.IO;
    using ICSharpCode.AvalonEdit.Document;
    using Sid.Windows.Controls;
    using Jalvador.SharedLibrary;
    using Jalvador.CommunicationsLibrary;
    using static Jalvador.CommunicationsLibrary.ProgramProtocol;
    using static Jalvador.CommunicationsLibrary.TOKENTABLE;
    using SWC = System.Windows.Controls;
    using LR = Jalvador.MotionPerfect.LocalResources;
    using SharedLib = Jalvador.SharedLibrary.Properties.Localizable;

    public static class ProgramUploadCheck
    {   
        /// <summary>
        /// Walks the differences inside one undo group. Each casing difference asks the user for a
        /// new name, and every other difference is resolved directly. The document text is written
        /// to the project file only when every difference was handled. Otherwise the group is
        /// undone and all differences are marked unresolved again. Returns whether the write
        /// happened.
        /// </summary>
        public static bool  Resolve(FileMismatch mi, TokenTable tokenTable, Window uiParent, ResolveProgress progress)
        {
            // Despite its name, this counts the differences handled so far; it is compared with
            // DifferenceCount after the loop.
            int    unresolved = 0;

            mi.Document.UndoStack.StartUndoGroup(mi);
            // This keeps the group non-empty even if the first difference fails, so the single
            // Undo() after a failed pass reverts this group and not an earlier edit.
            mi.Document.UndoStack.Push(new EmptyUndoOperation());

            try
            {
                foreach (var d in mi.Differences)
                {
                    // Runs before each difference is handled; the differences window uses it to
                    // select that difference in its list.
                    if (progress != null)
                        progress(mi, d);
                    
                    // Only casing differences need user input, because the new spelling must be
                    // chosen and validated; other kinds resolve themselves.
                    CasingDifference casingDim = d as CasingDifference;
                    
                    if (casingDim != null)
                    {
                        var name = casingDim.Replacement;

                        //see that we are fixing.
                        var  puprmp = casingDim.UpperToLower ?
                            String.Format(LR.StringTable.MsgDlgTokenToVariable, casingDim.Text, casingDim.Replacement) :
                            String.Format(LR.StringTable.MsgDlgVariableToToken, casingDim.Text, casingDim.Replacement);

                        //see how to fix it
                        Jalvador.SharedLibrary.NameDialog.NameCheckerDelegate nameChecker = delegate(object obj, string s)
                            {
                                // The checker returns null to accept the typed name and a message
                                // string to reject it. Input is trimmed first, so blank input
                                // gives the empty-name error.
                                s = (s == null) ? string.Empty : s.Trim();
                                if (s.Length == 0)
                                    return SharedLib.ErrEmptyName;

                                var  nn = 0;    //numerals
                                var  us = 0;    //underscores
                                var  lt = 0;    //letters
                                var  ut = 0;    //uppercase
                                var  f  = '\0'; //first symbol
                                var  i  = 0;    //scan position

                                // Counts letters, uppercase letters, digits and underscores. The
                                // scan stops at the first other character, which leaves i short of
                                // the length.
                                for (; i < s.Length; i++)
                                {
                                    var  ch = s[i];
                                    
                                    if(Char.IsLetter(ch))
                                    {
                                        lt++;
                                        
                                        if (Char.IsUpper(ch))
                                            ut++;
                                        
                                        // f holds the first letter, not the first character, so
                                        // "_Abc" gives f = 'A'.
                                        if (f == '\0')
                                            f = ch;
                                        
                                        continue;
                                    }

                                    if (Char.IsNumber(ch))
                                    {
                                        nn++;
                                        continue;
                                    }

                                    if (ch == '_')
                                    {
                                        us++;
                                        continue;
                                    }

                                    break; 
                                    //we have a problem if we encountered any but letters or input. From this point every char is a problem.
                                }

                                // A stray character stopped the scan or the text is only digits.
                                // Such input is accepted only if it parses as a Double, so "123"
                                // and "1.5" pass while "a-b" is rejected.
                                if (i != s.Length || nn == s.Length)
	                            {
                                    Double numeric = 0;
                                    if (Double.TryParse(s, out numeric))
                                        return null;
                                    else
                                        return LR.StringTable.StrEnterValidCommandOrParam;
	                            }
                            
                                //Command must begin with a letter or underscore.
                                if (!(Char.IsLetter(s[0]) || s[0] == '_') || us == s.Length)
                                    return LR.StringTable.StrEnterValidCommandOrParam;

                                // The token table is searched without regard to case, so "move"
                                // finds a token named MOVE; any known token must then be typed all
                                // in capitals.
                                TokenBase_t token = tokenTable.Tokens.FirstOrDefault(t => string.Compare(t._name, s, true) == 0);
                                //token exists in the token table. must be all caps
                                if (token != null && ut != lt)
                                    return LR.StringTable.StrCommandsOrParamsAllUpperCase;

                                // A first letter in uppercase marks a controller command: "MOVE"
                                // passes only if it is in the token table, and "Move" is rejected
                                // as mixed case. A lowercase first letter marks a variable, so
                                // "mOVE" is rejected.
                                if (Char.IsUpper(f))
                                {
                                    if (ut != lt)   //mixed case
                                        return LR.StringTable.StrCommandsOrParamsAllUpperCase;

                                    if (token == null)
                                        return LR.StringTable.StrConntrollerDoesNotSupprtThisCommand;

                                }
                                else
                                    if (ut != 0)   //mixed or all caps
                                        return LR.StringTable.StrVariablesAllLowerCase;

                                // Example: "speed_1" scans fully, starts with a letter, has no
                                // uppercase and, if it is not a token, is accepted here.
                                return null;
                            };

                        // The dialog starts with the suggested replacement, and casing is left
                        // Normal so the user's own capitals reach the checker unchanged.
                        NameDialog dlg = new NameDialog(puprmp, nameChecker)
                        {
                            Title = LR.StringTable.StrResolve,
                            Owner = uiParent,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            ItemName = name,
                            CharacterCasing = System.Windows.Controls.CharacterCasing.Normal,
                            ItemTitle = LR.StringTable.StrChangeTo,
                            ErrorAsToolTip = false,
                        };
                        
                        // The dialog is shown on the UI thread through CancelableOperation, and r
                        // is true only when it returns true. Closing it any other way stops the
                        // loop.
                        var r = CancelableOperation.ExecuteWithResultInUIContext<bool>(delegate(CancelableOperation.UICancelableOperationContext oc) { var b = dlg.ShowDialog(); return (b.HasValue && b.Value); });

                        if (!r)
                            break;

                        // Applies the name the user typed, which the checker has already accepted.
                        casingDim.Resolve(dlg.ItemName);
                    }
                    else
                        d.Resolve();

                    // Reached only after a difference was handled. A cancel or an exception skips
                    // it, because the catch below ends the loop.
                    unresolved++;
                }
            }
            catch(Exception)
            {
            }
            finally
            {
                // Closed in finally, so the group is ended even when the loop leaves early.
                mi.Document.UndoStack.EndUndoGroup();
            }
            
            // Example: with 3 differences, a cancel at the second leaves the counter at 1, so ok
            // is false and everything is rolled back.
            bool ok = unresolved == mi.DifferenceCount;

            if (!ok)
            {
                // Reverts the whole group opened above, including the edits of differences that
                // had been resolved.
                mi.Document.UndoStack.Undo();
                foreach (var diff in mi.Differences)
                    diff.IsResolved = false;
            }
            else
                File.WriteAllText(mi.FileProject, mi.Document.Text);

            return ok;
        }

        /// <summary>
        /// Replaces the project file with the controller file, overwriting it. Returns false after
        /// showing the error message when the copy throws.
        /// </summary>
        public static bool  ResolveAsControllerVersion(FileMismatch mi, Window uiParent)
        {
            try
            {
                File.Copy(mi.FileController, mi.FileProject, true);
                return true;
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error,
                    uiParent,
                    LR.StringTable.StrError,
                    LR.StringTable.ErrFileOperation,
                    ex.Message,
                    null,
                    TaskDialogIcon.None,
                    TaskDialogButton.OK,
                    TaskDialogResult.OK);
                return false;
            }
        }

        /// <summary>
        /// Operation used in the Difference Resolution window, this operation is required so we can undo the resolve operation applied to the file
        /// As we do not want the file source text to show up in the source code editor. 
        /// </summary>
        private class EmptyUndoOperation : IUndoableOperation
        {
            void IUndoableOperation.Undo() { }
            void IUndoableOperation.Redo() { }
        }

        /// <summary>
        /// Couples a project item with the ProgramEntry that the controller CRC check fills in. It
        /// also carries two temp paths: the project copy and the controller download.
        /// </summary>
        internal class CompareEntry : ProgramEntry
        {
            public IProjectItem ProjectItem { get; private set; }

            public CompareEntry(IProjectItem p)
                : base(p.FileNameAndPath, p.EncryptionCRC, p.ItemName, p.Type, p.Storage)
            {
                ProjectItem = p;
                // Example: for a file "Main.bas" the temp paths are "C.Main.bas" for the
                // controller copy and "P.Main.bas" for the project copy, both in the system temp
                // directory.
                string tmpFile = Path.GetTempPath();
                TmpControllerFile = Path.Combine(tmpFile, string.Format("C.{0}", p.FileName));
                TmpProjectFile = Path.Combine(tmpFile, string.Format("P.{0}", p.FileName));
            }
    
            public string TmpProjectFile { get; private set; }
            public string TmpControllerFile { get; private set; }
        }

        /// <summary>
        /// Lets the user merge controller changes into failing Loose items. Cancelling at any
        /// prompt throws ApplicationException, which aborts the whole upload. On success the merged
        /// text is on the controller and in the project files.
        /// </summary>
        private static void  ResolveSyncBackFromControllerInternal(Controller ctrl, Window uiParent, List<CompareEntry> items, FileCleanupList fileCleanupList)
        {
            if(items == null || items.Count == 0)
                return;

            //tell user that modifications have been done
            var  okToContinue = CancelableOperation.ExecuteWithResultInUIContext(
                delegate(CancelableOperation.UICancelableOperationContext oc)
                {
                    //DataContext dependent
                    FrameworkElement e = Application.Current.Resources["UploadedItemsResolveList"] as FrameworkElement;
                    // Without the list resource no prompt can be shown, and this counts as a
                    // cancel.
                    if (e == null)
                        return false;

                    e.DataContext = items;

                    return (MPMessageBox.Show(MPMessageBox.Outlook.Warning,
                        uiParent,
                        LR.StringTable.StrChangesByController,
                        e,
                        new [] { LR.StringTable.StrResolve, LR.StringTable.StrCancel},
                        TaskDialogResult.CommandButton1) == TaskDialogResult.CommandButton1);
                });

            if (!okToContinue)
                throw new ApplicationException(LR.StringTable.StrOperationCancelled);

            //first create array of source items.
            var  src = new List<ProgramEntry>();
            foreach (var entry in items)
            {
                // The entries point at the temp controller paths, so the download fills those
                // copies and does not overwrite the project files.
                ProgramEntry dstp = new ProgramEntry(entry.TmpControllerFile, entry.programName, entry.programType);
                src.Add(dstp);
            }

            //transfer it            
            CancelableOperation.Progress.LogMessage(LR.StringTable.MsgDownloadingFromController);

            // Downloads the controller's current versions; the temp files are then registered for
            // cleanup.
            var  r = ctrl.TransferFromController(src);
            if (!r)
                throw new ApplicationException(LR.StringTable.ErrReadProgramFromController);

            //add items to fileCleanupList
            foreach (ProgramEntry p in src)
                fileCleanupList.Add(p.fileName);

            // One differences window per item, each comparing the project copy with the downloaded
            // controller copy. The window receives the temp project copy as its project file.
            foreach (var item in items)
            {
                /* for some stupid reason entering "using statements" in the anonymous delegate is screwing up the jump from project to error
                 * so, I just created a scope for it. May need to come up with something else as scopes are unfriendly to debugging
                 */
                {
                    bool? dlgResult = null;

                    UIExtensions.ExecuteInUIContext(MainWindow.Instance,
                        delegate()
                        {
                            UploadedDifferencesWindow dlg = new UploadedDifferencesWindow(item.ProjectItem.DisplayName,item.TmpProjectFile,item.TmpControllerFile, ctrl.TokenTable);
                            dlgResult = MainWindow.Instance.ShowChildDialog(dlg);
                        });
                    // Any result other than true cancels the whole operation, including the items
                    // not yet shown.
                    if (!dlgResult.GetValueOrDefault())
                        throw new ApplicationException(LR.StringTable.StrOperationCancelled);
                }
            }

            //prepare new file list
            var  dst = new List<ProgramEntry>(items.Select(x => 
                new ProgramEntry(x.TmpProjectFile, 
                    x.fileCRC,
                    x.programName,
                    x.programType,
                    x.programStorage)));

            //upload
            CancelableOperation.Progress.LogMessage(LR.StringTable.MsgUploadingToController);
            // Uploads the temp project copies, which now hold the resolved text. They keep each
            // item's original CRC, name, type and storage.
            r = ctrl.TransferToController(dst);
            if (!r)
                throw new ApplicationException(LR.StringTable.ErrWriteProgramToController);

            foreach (var item in items)
            {
                // Only after the upload succeeds is the resolved copy written over the real
                // project file. Program items are then told their code file changed.
                File.Copy(item.TmpProjectFile, item.fileName, true);
                Program program = item.ProjectItem as Program;
                if (program != null)
                    program.OnCodeFileChanged(uiParent);
            }
        }

        /// <summary>
        /// resolve controller with discard
        /// </summary>
        private static void  ResolveDiscardFromControllerInternal(Controller ctrl, Window uiParent, List<CompareEntry> items, FileCleanupList fileCleanupList)
        {
            // Shows a warning with Remove as its only button. Each listed item is then removed
            // from the controller and the operation is cancelled.
            if (items == null || items.Count == 0)
                return;

            CancelableOperation.ExecuteInUIContext(delegate(CancelableOperation.UICancelableOperationContext oc) 
                {
                    //DataContext dependent
                    FrameworkElement e = Application.Current.Resources["UploadedItemsDiscardList"] as FrameworkElement;
                    // If the resource is missing, no warning is shown, but the removal below still
                    // runs.
                    if (e != null)
                    {
                        // The encrypted hint is shown when at least one listed item is encrypted.
                        var data = new { Modifications=items, Encrypted=items.Any(x => x.ProjectItem.IsItemEncrypted) ? Visibility.Visible : Visibility.Collapsed };

                        e.DataContext = data;
                        MPMessageBox.Show(MPMessageBox.Outlook.Warning,
                            uiParent,
                            SharedLib.StrMismatch,
                            e,
                            new[] { LR.StringTable.StrRemove },
                            TaskDialogResult.CommandButton1);
                    }
                            
                });
        
            foreach(var item in items)
            {
                CancelableOperation.Progress.LogMessage( String.Format(LR.StringTable.MsgRemovingProgramX, item.programName));
                // Each item is removed through its RemoteState.
                ctrl.RemoveItem(item.ProjectItem.RemoteState); 
            }

            // Thrown after every removal, so a strict mismatch ends the upload as cancelled.
            throw new OperationCanceledException();
        }

        /// <summary>
        /// Uploads the items grouped by encryption key and refreshes the controller program list.
        /// It then checks and resolves every item marked Strict or Loose. Null items throw, and an
        /// empty sequence does nothing.
        /// </summary>
        public static void  UploadAndCheck(IEnumerable<IProjectItem> items, IEnumerable<CheckOnUpload> actionsOnUpload, Controller ctrl, Window uiParent, ProjectKeyRegistry projectKeys)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            if (!items.Any())
                return;

            // A fresh GUID string keys the clear-text items so it does not clash with any
            // encryption group name.
            var clearTextK = Guid.NewGuid().ToString();
            //sort by key.
            var d = new Dictionary<string, List<ProgramEntry>>(projectKeys != null ? projectKeys.Count : 1);

            foreach(var i in items)
            {
                // Encrypted items go into their encryption group's list; all others share the
                // clear-text list.
                var k = i.IsItemEncrypted ? i.EncryptionGroup : clearTextK;

                List<ProgramEntry> lpe = null;

                if (!d.TryGetValue(k, out lpe))
                {
                    lpe = new List<ProgramEntry>();
                    d[k] = lpe;
                }

                lpe.Add(new ProgramEntry(i.FileNameAndPath,i.EncryptionCRC,i.ItemName, i.Type, i.Storage));
            }

            //upload them
            Controller.StorageMask smask = 0;
            {
                string currentKey = null;
                foreach (var kvp in d)
                {
                    var lpe = kvp.Value;
                    if (kvp.Key != clearTextK)
                    {
                        // Encrypted groups cannot be uploaded without a key registry, so the whole
                        // upload stops.
                        if (projectKeys == null)
                            throw new ApplicationException(String.Format(LR.StringTable.StrMissingKeyForGroupX, kvp.Key));
                        
                        // The controller key is set only when the group changes; clear-text groups
                        // leave the last key in place.
                        if ((currentKey == null) || (currentKey != kvp.Key))
                        {
                            projectKeys.SetControllerKeyForGroup(kvp.Key, ctrl);
                            currentKey = kvp.Key;
                        }
                    }

                    CancelableOperation.Progress.LogMessage(LR.StringTable.MsgUploadingToController);

                    var r = ctrl.TransferToController(lpe);
                    
                    if (!r)
                        throw new ApplicationException(LR.StringTable.ErrWriteProgramToController);

                    // Collects the storage areas touched by all groups, so the program list
                    // refresh below covers each of them at once.
                    foreach (var p in lpe)
                        smask |= Controller.GetStorageMask(p.programStorage);
                }

                ctrl.UpdateControllerProgramList(smask);

                //of uploaded, do they match?	
                using (FileCleanupList fileCleanupList = new FileCleanupList())
                {
                    /* for some stupid reason entering "using statements" in the anonymous delegate is screwing up the jump from project to error
                     * so, I just created a scope for it. May need to come up with something else as scopes are unfriendly to debugging
                     */
                    {
                        // toCheck and toCheckActions run in parallel by index; entry idx of one
                        // belongs to entry idx of the other.
                        List<CompareEntry> toCheck = new List<CompareEntry>();
                        List<CheckOnUpload> toCheckActions = new List<CheckOnUpload>();
                        using (var actionIter = actionsOnUpload != null ? actionsOnUpload.GetEnumerator() : null)
                        {
                            foreach (var item in items)
                            {
                                CheckOnUpload f;
                                // actionsOnUpload is consumed in step with items. Example: with 3
                                // items and 1 action, the first item uses that action and the
                                // other two use their descriptor's ActionOnUpload.
                                if (actionIter != null && actionIter.MoveNext())
                                    f = actionIter.Current;
                                else
                                    f = item.Descriptor.ActionOnUpload;

                                // Only Strict and Loose items are checked. Each gets a temp copy
                                // of its project file, which the sync-back dialog may edit before
                                // it is copied back.
                                if (f == CheckOnUpload.Strict || f == CheckOnUpload.Loose)
                                {
                                    CompareEntry ce = new CompareEntry(item);
                                    toCheck.Add(ce);
                                    toCheckActions.Add(f);
                                    File.Copy(item.FileNameAndPath, ce.TmpProjectFile, true);
                                    fileCleanupList.Add(ce.TmpProjectFile);
                                }
                            }
                        }

                        if (toCheck.Count > 0)
                        {
                            List<CompareEntry> discardOnly = null;

                            //check loop. as user might cancel prompt
                            while (true)
                            {
                                // Fills each entry's success flag; the check reruns on every pass
                                // because a sync-back re-uploads items.
                                ctrl.ProgramCRCCheck(toCheck.Cast<ProgramEntry>()); //this updates all the CRCs

                                // discardOnly is reset each pass, so only Strict failures from the
                                // final pass are discarded.
                                discardOnly = null;
                                List<CompareEntry> syncBackAndDiscard = null;
                                for (var idx = 0; idx < toCheck.Count; idx++)
                                {
                                    if (!toCheck[idx].success)
                                    {
                                        // This reads the action chosen for the item, including any
                                        // override from actionsOnUpload.
                                        switch (toCheckActions[idx])
                                        {
                                            case CheckOnUpload.Strict:
                                                if (discardOnly == null)
                                                    discardOnly = new List<CompareEntry>();

                                                discardOnly.Add(toCheck[idx]);
                                                break;
                                            case CheckOnUpload.Loose:
                                                if (syncBackAndDiscard == null)
                                                    syncBackAndDiscard = new List<CompareEntry>();

                                                syncBackAndDiscard.Add(toCheck[idx]);
                                                break;
                                            default:
                                                //all good
                                                break;
                                        }
                                    }
                                }

                                // The loop ends once no Loose item fails. Each pass with Loose
                                // failures asks the user to resolve them, and a cancel throws out
                                // of the loop.
                                if (syncBackAndDiscard == null)
                                    break;

                                // After the merged files are uploaded, the loop checks all entries
                                // again.
                                ResolveSyncBackFromControllerInternal(ctrl, uiParent, syncBackAndDiscard, fileCleanupList);
                            }

                            if (discardOnly != null)
                            {
                                ResolveDiscardFromControllerInternal(ctrl, uiParent, discardOnly, fileCleanupList);
                                throw new OperationCanceledException();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-item form; a null action lets the item's descriptor decide.
        /// </summary>
        public static void  UploadAndCheck(IProjectItem item, CheckOnUpload? actionOnUpload, Controller ctrl, Window uiParent, ProjectKeyRegistry projectkeys)
        {
            UploadAndCheck(new[] { item}, actionOnUpload == null ? null : new [] { actionOnUpload.Value}, ctrl, uiParent, projectkeys);
        }

        /// <summary>
        /// Receives the mismatch and the difference about to be handled.
        /// </summary>
        public delegate void ResolveProgress(FileMismatch mi, Difference inProgress);
    }
}
