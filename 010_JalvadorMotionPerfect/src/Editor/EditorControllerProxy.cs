using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Text.RegularExpressions;

using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Indentation;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

using Jalvador.MotionPerfect.Editor;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// This class bridges the editor with the program controller
	/// </summary>
	public class EditorControllerProxy : ILineTracker, IDisposable
	{
		static Regex _regexEmptyLineFilter = new Regex(@"^\s*?(?=\r\n|$)", RegexOptions.Multiline | RegexOptions.Compiled);

		protected ProgramEditor     _editor;
		protected EditAccumulator   _edits = new EditAccumulator();
		protected EditedLineColorizer _colorizer;
		private TextLimitBackgroundDecorator  _textLimitDecorator;
		private bool _applyingEdits, _rescheduleApplyEditsOnCompletion;
		LineLengthExceededMessage _lineLengthExceededMsg;

		private int _lastCaretX = -1, _lastCaretY = -1, _lastLineCount = int.MinValue;

		public bool DbgDummyMode
		{
			get; set;
		}

		public EditorControllerProxy(ProgramEditor editor)
		{
			_editor = editor;
			
			Reset();
			_editor.Document.TextChanged += new EventHandler(DocumentTextChangedHandler);
			// Record the line count before a bulk update. RebuildDocument compares it with the new
			// count.
			_editor.Document.UpdateStarted += new EventHandler((s, a) => { _lastLineCount = _editor.LineCount; });
			_editor.TextArea.Caret.PositionChanged += new EventHandler(CaretPositionChangedHandler);
			_editor.Document.LineTrackers.Add(this);
			_colorizer = new EditedLineColorizer(_edits);
			_editor.TextArea.TextView.LineTransformers.Insert(0, _colorizer);

			// draw a ruler at the x'th column
			_textLimitDecorator = new TextLimitBackgroundDecorator(_editor.MaxCharsPerLine);
			editor.TextArea.TextView.BackgroundRenderers.Add(_textLimitDecorator);
		}

		public void Dispose()
		{
			// This removes a new delegate. The method-group delegates are equal, so the handler is
			// detached. The UpdateStarted lambda is never detached.
			_editor.Document.TextChanged -= new EventHandler(DocumentTextChangedHandler);
			_editor.TextArea.Caret.PositionChanged -= new EventHandler(CaretPositionChangedHandler);
			_editor.Document.LineTrackers.Remove(this);
			_editor.TextArea.TextView.LineTransformers.Remove(_colorizer);
			_editor.TextArea.TextView.BackgroundRenderers.Remove(_textLimitDecorator);
		}
		
		public void ApplyEdits()
		{
			Controller      controller;
			CommandQueue    commandQueue;

			_rescheduleApplyEditsOnCompletion = false;
			if (_edits.Edits.Count == 0)
				return;

			// During undo/redo, nothing is sent here except when a DocumentReplace is pending.
			// That case is scheduled to run separately.
			if (_editor.IsInUndoRedo)
			{
				// edits happing via Undo/Redo are applied immediately, in their own edit set,
				// because some undo/redo edits are based on the previous external state of the program
				if (_edits.Edits.Any(ed => ed._type == EditAccumulator.EditType.DocumentReplace))
				{
					if (_applyingEdits)
						_rescheduleApplyEditsOnCompletion = true;
					else
						_editor.ScheduleApplyEdits();
				}
				return;
			}

			controller = _editor.Program.Controller;
			// Outside channel mode nothing can be sent, so any pending edits are dropped rather
			// than held back.
			if (!controller.IsInChannelMode)
			{
				// if accumulating edits, discard them...
				_edits.Reset();
				return;
			}
			if (_applyingEdits)
			{
				// if called while applying edits, remember to reschedule later
				_rescheduleApplyEditsOnCompletion = true;
				return;
			}

			ApplyIndentOnEdits();

			commandQueue = controller.CommandQueue;

			// Dialogs and progress UI may take keyboard focus. Focus is given back in the finally
			// block.
			IInputElement prevFE = Keyboard.FocusedElement;
			_applyingEdits = true;
			try
			{
				try
				{
					var changes = new List<ChangedLine>();
					List<LongLine> longLines = null;

					#region Accumulate modified lines and details
					CancelableOperation.ExecuteInUIContext(    // may confirm with user
						(oc) =>
						{
							string lineTextOut = string.Empty;
							// Count down from the number of edits queued at entry, and always
							// process the head entry, which is removed at the end of each pass.
							// Entries inserted at index 1 or later during the loop, such as the
							// recovery adds, are also consumed before the count runs out.
							for (int editIdx = _edits.Edits.Count; editIdx > 0 && !oc.Cancel; editIdx--)
							{
								CancelableOperation.UpdateUI();

								// the actual item to be executed is the first in the list, then removed
								EditAccumulator.EditEntry   edit = _edits.Edits[0];
								bool replaceOp = true;
								string  ctlLineTextIn;

								switch (edit._type)
								{
								case EditAccumulator.EditType.Change:
								case EditAccumulator.EditType.Add:
									if (edit._type == EditAccumulator.EditType.Add)
										_editor.Program.OnLineCountChanged(edit._lineController, 1);

									ctlLineTextIn = lineTextOut = _editor.GetTextLine(edit._lineEditor);
									int lineCount = 0;
									string strCtlLinText = _editor.SplitLongLines(ctlLineTextIn, out lineCount);

									// accumulate lines too long
									if (lineCount > 1)
									{
										if (longLines == null) 
											longLines = new List<LongLine>();
										longLines.Add(new LongLine(edit._lineEditor, lineCount, strCtlLinText));

										// a changed long line is applied later, after being split;
										// an added one still inserts an empty line in the controller
										if (edit._type != EditAccumulator.EditType.Add)
											break;

										// make the rest of the op an internal replace
										// to the blank line added, the original wasn't modified
										ctlLineTextIn = "";
										// The blank insert keeps controller line numbering in
										// step. It is left out of changes, so the editor text is
										// not overwritten with the empty result.
										replaceOp = false;
									}

									if (!DbgDummyMode)
									{
										try
										{
											// inserts or replaces the line in the controller
											if (edit._type == EditAccumulator.EditType.Add)
											{
												CancelableOperation.ExecuteInThread(
													(c) =>
													{
														CancelableOperation.Progress.LogMessage(string.Format(LocalResources.StringTable.StrInsertingLine_0_, edit._lineController));
														if (!EDPROG.ExecuteInsertLine(commandQueue, _editor.Program.ItemName, edit._lineController, ctlLineTextIn, out lineTextOut, c))
															throw new ApplyEditsException(c.Error, edit._lineEditor);								
													}, new SimpleCommunicationsContext(), 500);
											}
											else
											{
												CancelableOperation.ExecuteInThread(
													(c) =>
													{
														CancelableOperation.Progress.LogMessage(string.Format(LocalResources.StringTable.StrReplacingLine_0_, edit._lineController));
														if (!EDPROG.ExecuteReplaceLine(commandQueue, _editor.Program.ItemName, edit._lineController, ctlLineTextIn, out lineTextOut, c))
															throw new ApplyEditsException(c.Error, edit._lineEditor);																
													}, new SimpleCommunicationsContext(), 500);
											}
										}
										catch (Exception exc)
										{
											// Restore the sent text before rethrowing, so the
											// caller sees no half-updated output.
											lineTextOut = ctlLineTextIn;
											Logger.LogMessage(LogMessageType.Error, exc.Message);
											throw;
										}
									}
									else
									{
										lineTextOut = ctlLineTextIn.ToUpper();
									}

									if (replaceOp)
									{
										// accumulate changed lines if the editor did not act as intended
										changes.Add(new ChangedLine(edit._lineEditor, (lineTextOut.Length == 0 && ctlLineTextIn.Length != 0) ? ctlLineTextIn : lineTextOut));
									}

									break;
								case EditAccumulator.EditType.Remove:
									// multiple removals can be scheduled since the original Edit() that triggers
									// the immendiate execution of the command may also bundle more than one line removals
									// (e.g., large selection, followed by Delete/BackSpace), so
									// we compact all consecutive removals to optimize bandwidth
									int deletedLineCount = 1;
									// Collapse consecutive removals that share the same controller
									// line into one delete. Each removal shifts the following
									// lines up, so every one of them targets the same index. Three
									// removals at controller line 4 become one delete of lines
									// 4..6.
									while (editIdx > 1
										&& _edits.Edits[1]._type == EditAccumulator.EditType.Remove
										&& _edits.Edits[0]._lineController == _edits.Edits[1]._lineController)
									{
										deletedLineCount++;
										editIdx--;
										_edits.Edits.RemoveAt(0);
									}

									_editor.Program.OnLineCountChanged(edit._lineEditor, -deletedLineCount);   // fires the line count change event

									if (!DbgDummyMode)
									{
										try
										{
											// deletes the line in the controller
											CancelableOperation.ExecuteInThread(
												(c) =>
												{
													CancelableOperation.Progress.LogMessage(string.Format(LocalResources.StringTable.StrDeletingLines, edit._lineController));
													if (!EDPROG.ExecuteDeleteLine(commandQueue, _editor.Program.ItemName, edit._lineController, edit._lineController + deletedLineCount - 1, c))
														throw new ApplyEditsException(c.Error, edit._lineEditor);
												}, new SimpleCommunicationsContext(), 500);
										}
										catch (Exception)
										{
											throw;
										}
									}
									break;
								case EditAccumulator.EditType.DocumentReplace:
									// fallback path: replace the whole program at once

									changes.Clear();
									if (longLines != null) 
										longLines.Clear();

									int estimatedSize = 0;
									string strCtlDocument = _editor.SplitLongLines(PrepareSourceCodeFromEditor(), out estimatedSize);

									_editor.Program.ReplaceSourceCode(strCtlDocument);

									// more than 1 line or bigger than 32 chars => compile
									{
										int docLineCount = 0;
										int lineChar = 0;
										// Stop counting at two newlines, because only "more than
										// one" matters. A single line up to 32 characters goes
										// through the cheaper clear-and-insert path instead of a
										// full transfer.
										while ((lineChar = strCtlDocument.IndexOf('\n', lineChar)) >= 0 && docLineCount <= 1) 
										{ 
											docLineCount++;
											lineChar++;
										}

										if (docLineCount > 1 || strCtlDocument.Length > 32)
										{
											bool prevTrackEdits = _editor.TrackEditChanges;

											if (!controller.TransferToControllerAndSync(_editor.Program, false))
											{
												#region Try to recover compilation error: clear first, then insert
												CancelableOperation.ExecuteInThread(
													(c) =>
													{
														if (!EDPROG.ExecuteDeleteLine(commandQueue, _editor.Program.ItemName, 0, -1, c))
															throw new ApplyEditsException(c.Error, 0);
													}, new SimpleCommunicationsContext(), 500);

												// because the transfer failed, the program was cleared: schedule
												// every line as an added line so they get inserted one at a time
												string[] lines = strCtlDocument.Split('\n');
												for (int l = 0; l < lines.Length; l++)
												{
													// Insert after index 0, so these adds follow the
													// DocumentReplace entry still at the head. That
													// entry is removed at the end of this pass. The
													// entries then run as one-line inserts at indices
													// 0..n-1 on the cleared program.
													_edits.Edits.Insert(l + 1, new EditAccumulator.EditEntry(EditAccumulator.EditType.Add, l));
												}
												editIdx += lines.Length;
												_edits.UpdateState();
												_editor.Dispatcher.BeginInvoke(new Action(
													() =>
													{
														_editor.TextArea.TextView.Redraw();
													})
													);
												// This break leaves only the inner switch, so the
												// head entry is still removed. The program is not
												// parsed again on this path.
												break;
												#endregion
											}

											// in case of success, reload the program source code in the editor
											try
											{
												// Reloading replaces the whole document. With
												// tracking left on, that would queue a
												// DocumentReplace and start another full transfer.
												_editor.TrackEditChanges = false;		// we don't want the editor to reapply when load is called

												string strEdttorDocument = _editor.Program.LoadSourceCode();     
												LoadProgramSourceCodeInEditor(strEdttorDocument, false);
												// since we loaded a newly compiled program, mark as non-dirty:
												_editor.IsProgramDirty = false;
											}
											finally
											{
												_editor.TrackEditChanges = prevTrackEdits;
											}
										}
										else
										{
											// clear the program and insert the single line
											string lineToInsert = strCtlDocument.Trim('\n', '\r');
											CancelableOperation.ExecuteInThread(
												(c) =>
												{
													CancelableOperation.Progress.LogMessage(string.Format(LocalResources.StringTable.StrClearingProgram_0_, _editor.Program.DisplayName));
													if (!EDPROG.ExecuteDeleteLine(commandQueue, _editor.Program.ItemName, 0, -1, c))
														throw new ApplyEditsException(c.Error, 0);

													CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrInsertingLine);
													if (!EDPROG.ExecuteInsertLine(commandQueue, _editor.Program.ItemName, 0, lineToInsert, out lineTextOut, c))
														throw new ApplyEditsException(c.Error, 0);
												}, new SimpleCommunicationsContext(), 500);

											bool prevTrackEdits = _editor.TrackEditChanges;
											_editor.TrackEditChanges = false;
											try
											{
												if (lineToInsert != lineTextOut)
													_editor.Document.Replace(_editor.Document.Lines[0], lineTextOut); // apply inversion to avoid effective changes..!
											}
											finally
											{
												_editor.TrackEditChanges = prevTrackEdits;
											}
										}
									}

									// now, parse the program again for final formatting
									_editor.ParseProgram();
									break;
								case EditAccumulator.EditType.None:
									break;
								}
								// when done with op, remove it
								_edits.Edits.RemoveAt(0);

								// A cancel that comes before the last entry aborts the loop. The
								// catch below then asks whether to reload from the controller.
								if (editIdx > 0 && oc.Cancel)
									throw new OperationCanceledException();
							}
						}, 500);
					#endregion

					if (changes.Count > 0)
					{
						// Avoid the editor re-triggering our ApplyEdits:
						// we intentionally modify the document since the controller must always
						// be the MASTER of the program text, so we need to "consume" this change
						// without applying again to the controller (which would cause a recursive behaviour)
						bool prevTrackEdits = _editor.TrackEditChanges;
						try
						{
							// The controller text is the master. Writing it back must not be
							// recorded as a new edit, or it would be sent again in a loop.
							_editor.TrackEditChanges = false;

							// SetTextLine moves the caret. The caret is put back only when it sat
							// on a changed line.
							var oldCaretPos = _editor.TextArea.Caret.Position;	// Backup caret (editor will move it)

							// We just update the changed lines.
							foreach (ChangedLine change in changes)
							{
								// remember whether the caret was at the end of the changed line
								bool isLineCaret = (change._line + 1) == oldCaretPos.Line,
									 atEOL = false;
								if (isLineCaret)
								{
									string ctlLine = _editor.GetTextLine(change._line);
									// Columns are 1-based, so the end of a line of length n is
									// column n+1.
									atEOL = ctlLine != null && oldCaretPos.Column == (ctlLine.Length + 1);
								}

								// now, with the updated text
								if (_editor.SetTextLine(change._line, change._newText, true))
								{
									#region Sync our caret positioning

									// if the caret was on the changed line, keep it at the end of line
									// if it was there, otherwise restore its previous position
									if (isLineCaret)
									{
										if (atEOL && change._newText != null)
											_editor.TextArea.Caret.Column = (change._newText.Length) + 1;
										else
											_editor.TextArea.Caret.Position = oldCaretPos;
									}
									#endregion
								}
							}
						}
						finally
						{
							_editor.TrackEditChanges = prevTrackEdits;
						}
					}

					// handle long lines now
					if (longLines != null)
					{
						// while undo/redo is in progress, the long lines are just scheduled as changes
						if (_editor.IsInUndoRedo)
						{
							foreach (LongLine op in longLines)
								_edits.Add(EditAccumulator.EditType.Change, op._line);
						}
						else
						{
							try
							{
								// Group all split lines so a single undo reverts every split.
								_editor.Document.UndoStack.StartContinuedUndoGroup("LongLineUndoGroup");
								int firstLine = -1, lastLine = -1;
								// Process in stored order. Each split adds lineCount-1 lines, so
								// every later long line below the split is shifted down by that
								// amount.
								while (longLines.Count > 0)
								{
									LongLine op = longLines[0];
									// For example, a long line at 10 split into 3 covers 10..12. A
									// later entry at 15 moves to 17.
									lastLine = op._line + op._lineCount - 1;
									if (firstLine < 0)
										firstLine = op._line;

									longLines.RemoveAt(0);

									_editor.SetTextLine(op._line, op._newText, true);

									// increment the original positions for remaining long lines
									foreach (LongLine lop in longLines)
									{
										// any with a greater line being affected by the multiline handling
										if (lop._line > op._line)
											lop._line += (op._lineCount - 1);
									}
								}
								// indent only the inserted buffer, not any new affected line above/below
								if (firstLine >= 0 && lastLine >= 0)
									this.ApplyIndentOnLines(firstLine, ((lastLine - firstLine) + 1), false);

								// insert a single annotation for ALL of them at once
								ShowLineTruncationWarning(lastLine);
							}
							finally
							{
								_editor.Document.UndoStack.EndUndoGroup();
							}
						}
					}

					// our program is now dirty
					if (_editor.Program.RemoteState != null)
						_editor.Program.RemoteState.CompiledSize = 0;

					_editor.SaveProgram(false);

				}
				catch (Exception exc)
				{
					if (exc is OperationCanceledException || exc is CancelableOperationException)
					{
						bool confirm = CancelableOperation.ExecuteWithResultInUIContext(
							(oc) =>
							{
								return MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(_editor),
									LocalResources.StringTable.StrCancelSynchronization,
									LocalResources.StringTable.StrConfirmEditsCancelLoseUndo,
									new string[] { LocalResources.StringTable.StrDoNotCancel, LocalResources.StringTable.StrYesCancelIt },
									Sid.Windows.Controls.TaskDialogResult.No) != Sid.Windows.Controls.TaskDialogResult.No;
							}, 0);
						if (confirm)
						{
							// The controller copy is about to be reloaded, so any pending
							// reschedule would resend edits that have been discarded.
							_rescheduleApplyEditsOnCompletion = false;

							CancelableOperation.ExecuteInThread(
								c => controller.TransferFromController(_editor.Program),
								new SimpleCommunicationsContext(), 500);

							// reload the program from the controller, keeping the caret where it was
							TextLocation oldCaretPos = _editor.TextArea.Caret.Location;
							string newLoaded = _editor.Program.LoadSourceCode();
							LoadProgramSourceCodeInEditor(newLoaded, true);
							// Restore by text location, since the reload replaces the document.
							// The caret may no longer land at the same point.
							_editor.TextArea.Caret.Location = oldCaretPos;	// try to reposition after complete reload

							_edits.Reset();
						}
					}
					else
						throw;
				}
			}
			catch (Exception exc)
			{
				_editor.HandleApplyEditsError(exc);
			}
			finally
			{
				_applyingEdits = false;
				// Run here, so a request that came in while applying is always retried, even after
				// an error.
				if (_rescheduleApplyEditsOnCompletion)
				{
					_rescheduleApplyEditsOnCompletion = false;
					_editor.ScheduleApplyEdits();
				}
				_edits.UpdateState();

				IInputElement newFE = Keyboard.FocusedElement;
				if (prevFE != null && prevFE != newFE)
					prevFE.Focus();
			}
		}


		private struct ChangedLine
		{
			public int _line;
			public string _newText;

			public ChangedLine(int line, string newText)
			{
				_line = line;
				_newText = newText;
			}
		}

		private class LongLine
		{
			public int _line;
			public string _newText;
			public int _lineCount;

			public LongLine(int line, int lineCount, string newText)
			{
				_line = line;
				_newText = newText;
				_lineCount = lineCount;
			}
		}

		private void ApplyIndentOnEdits()
		{
			if (!Properties.EditorSettings.Default.AutoTabOnEnter)
				return;

			bool prevTrackEdits = _editor.TrackEditChanges;
			try
			{
				IIndentationStrategy indent = _editor.TextArea.IndentationStrategy;
				if (indent == null)
					return;

				_editor.TrackEditChanges = false;

				int completeStart = -1, completeEnd = -1;
				int editChanges = 0, editLines = 0;

				foreach (EditAccumulator.EditEntry ed in _edits.Edits)
				{
					if (ed._type == EditAccumulator.EditType.DocumentReplace)
					{
						// A whole-document replace re-indents everything. The range tracked so far
						// is dropped, although later entries can still widen it again.
						indent.IndentLines(_editor.Document, 0, _editor.LineCount);	// reindent all document!
						completeStart = completeEnd = -1;		// no need to reindent more code
						continue;
					}

					bool isAdd = ed._type == EditAccumulator.EditType.Add;
					if (isAdd) editLines++;
					bool isChange = ed._type == EditAccumulator.EditType.Change;
					if (isChange) editChanges++;
					if (!isAdd && !isChange)
						continue;

					int lineStart = ed._lineEditor;
					if (completeStart == -1 || completeStart > lineStart)
						completeStart = lineStart;

					// completeEnd is exclusive. It grows to one past the highest added or changed
					// line.
					if (completeEnd <= lineStart)
						completeEnd = (lineStart + 1);
				}

				// only indent after lines were added, or after a single line change
				if (editLines > 0 || editChanges == 1)
				{
					indent.IndentLines(_editor.Document, completeStart, completeEnd);
				}
			}
			finally
			{
				_editor.TrackEditChanges = prevTrackEdits;
			}
		}

		private void ApplyIndentOnLines(int startLine, int count, bool generateEditEvents)
		{
			if (!Properties.EditorSettings.Default.AutoTabOnEnter)
				return;

			bool prevTrackEdits = _editor.TrackEditChanges;
			try
			{
				IIndentationStrategy indent = _editor.TextArea.IndentationStrategy;
				if (indent == null)
					return;

				// The caller decides whether re-indenting produces edits that get sent to the
				// controller.
				_editor.TrackEditChanges = generateEditEvents;
				indent.IndentLines(_editor.Document, startLine, startLine + count);
			}
			finally
			{
				_editor.TrackEditChanges = prevTrackEdits;
			}
		}

		private void ShowLineTruncationWarning(int lineNumber)
		{
			if (_lineLengthExceededMsg == null)
			{
				_lineLengthExceededMsg = new LineLengthExceededMessage();
				_lineLengthExceededMsg.HorizontalAlignment = HorizontalAlignment.Right;
			}
			_editor.Annotations.AddAnnotation(lineNumber, _editor.MaxCharsPerLine, _lineLengthExceededMsg,
				AnnotationLayer.AnnotationBehaviour.HideOnCaretChange | 
				AnnotationLayer.AnnotationBehaviour.AutoYPosition | AnnotationLayer.AnnotationBehaviour.AutoXPosition | 
				AnnotationLayer.AnnotationBehaviour.HideOnClick, 700);
		}
		
		public void BeforeRemoveLine(DocumentLine line)
		{
			if (_editor.TrackEditChanges)
			{
				int lineController = line.LineNumber - 1;
				_edits.Add(EditAccumulator.EditType.Remove, lineController);

				// the preceding line is also updated to keep both sides in synch
				if (lineController > 0)
				{
					// Removing a line can merge its text into the line above, so that line is
					// queued as changed too.
					_edits.Add(EditAccumulator.EditType.Change, lineController - 1);
				}
			}
		}

		public void SetLineLength(DocumentLine line, int newTotalLength)
		{
			if (_editor.TrackEditChanges)
			{
				int lineController = line.LineNumber - 1;
				_edits.Add(EditAccumulator.EditType.Change, lineController);
			}
		}

		public void LineInserted(DocumentLine insertionPos, DocumentLine newLine)
		{
			if (_editor.TrackEditChanges)
			{
				int lineController = newLine.LineNumber - 1;
				_edits.Add(EditAccumulator.EditType.Add, lineController);
			}
		}

		public void RebuildDocument()
		{
			if (_editor.TrackEditChanges)
			{
				// This indicates possible multiple major changes to the text
				// but most likely it's the whole thing - this is exactly
				// what we want: to replace everything at once
				if (_editor.Document.LineCount == 1 && _lastLineCount == 1)
				{
					_edits.Add(EditAccumulator.EditType.Change, 0);
					return;
				}
				_edits.Add(EditAccumulator.EditType.DocumentReplace, -1);
			}
		}

		private void DocumentTextChangedHandler(object sender, EventArgs e)
		{
			if (_editor.TrackEditChanges)
			{
				// Apply right away only when lines were added or removed. Edits within one line
				// wait until the caret leaves that line.
				if (!_edits.IsEmpty)
				{
					// apply the edits only when the line count changed
					if (_edits.LineCountChanged)
						ApplyEdits();
				}
			}
			_editor.IsProgramDirty = true;
			_lastLineCount = _editor.LineCount;
		}

		private void CaretPositionChangedHandler(object sender, EventArgs e)
		{
			if (_editor.Document.IsInUpdate)
				return;

			int lineCaret = _editor.TextArea.Caret.Line - 1;		// convert to 0 base
			int colCaret = _editor.TextArea.Caret.Column;

			if ((lineCaret == _lastCaretY && colCaret == _lastCaretX))
				return;
			
			bool changedLine = (_lastCaretY != lineCaret);
			_lastCaretX = colCaret;
			_lastCaretY = lineCaret;

			if (_editor.TrackEditChanges && !_edits.IsEmpty)
			{
				// apply the edits when the caret changes line or the line count changed
				if (changedLine || _edits.LineCountChanged)
				{
					// Nothing is applied while an undo group is open.
					if (_editor.Document.UndoStack.AcceptChanges)
						ApplyEdits();
				}
			}

			// MaxLine limit visual position indicator
			// once near the limit, color the text with a background
			bool colorBack = (colCaret > _editor.MaxCharsPerLine - 10);
			if (colorBack != _textLimitDecorator.IsAlerted)
			{
				_textLimitDecorator.IsAlerted = colorBack;
				_editor.TextArea.TextView.InvalidateLayer(_textLimitDecorator.Layer);
			}
		}

		public string GetProgramSourceCodeFromEditor()
		{
			ApplyEdits();
			return PrepareSourceCodeFromEditor();
		}

		private string PrepareSourceCodeFromEditor()
		{
			// Strip blank and whitespace-only lines, but keep the line breaks between them. The
			// regex matches up to the break and does not consume it.
			string sourceCode = _regexEmptyLineFilter.Replace(_editor.Document.Text, "");

			// force empty last line to exist
			sourceCode += "\r\n";

			return sourceCode;
		}

		/// <summary>
		/// Loads the program.
		/// NOTE-THIS OPERATION REPLACES THE ENTIRE DOCUMENT FROM PROGRAM
		/// </summary>
		/// <param name="programSourceCode">The program source code.</param>
		/// <param name="resetUndo">Whether the undo stack is cleared.</param>
		public void LoadProgramSourceCodeInEditor(string programSourceCode, bool resetUndo)
		{
				string sourceCode = programSourceCode;
				int lastLineFeedChars = 0;

				// remove final line feed since our document always forces terminated lines
				if (sourceCode.EndsWith("\r\n"))
				{
					lastLineFeedChars = 2;
				}
				else if (sourceCode.EndsWith("\n"))
				{
					lastLineFeedChars = 1;
				}

				if (lastLineFeedChars != 0)
				{
					sourceCode = sourceCode.Substring(0, sourceCode.Length - lastLineFeedChars);
				}

				_editor.Document.Text = sourceCode;
				if (resetUndo)
				{
					// Close open groups before clearing, or a dangling group would capture the
					// next edits.
					_editor.Document.UndoStack.EndOpenedUndoGroups();
					_editor.Document.UndoStack.ClearAll();
				}
			}

		public void Reset()
		{
			_lastCaretX = _lastCaretY = 0;
			_edits.Reset();
			// Start with the current count, so the first update does not look like a line count
			// change.
			_lastLineCount = _editor.LineCount;	// Need same conditions
		}

		internal void DbgPrintAccumulatedEdits()
		{
			foreach (EditAccumulator.EditEntry ed in _edits.Edits)
			{
			}
		}
	}
}
