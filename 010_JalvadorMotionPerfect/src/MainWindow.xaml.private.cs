/*
 * Reacts to controller events for the main window and moves their UI effects onto the WPF
 * dispatcher, since the events can arrive off the UI thread. These effects are SD card warnings,
 * runtime error reporting, a recovery prompt for a corrupted controller directory, a cancelable
 * reconnect progress loop and a fatal communication error dialog. The reconnect handlers
 * coordinate through the shared _isReconnecting flag. The error handler coordinates through
 * _controllerErrorHandlerInProgress. A nested ItemContentsManagerImpl renames or deletes an item's
 * stored content through every distinct serializer of the item's hibernators.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using RName = Jalvador.MotionPerfect.LocalResources.StringTable;
using System.Windows.Controls;
using System.Windows;
using System.Linq;

namespace Jalvador.MotionPerfect
{
   public partial class MainWindow : Window, Xceed.Wpf.AvalonDock.Layout.ILayoutUpdateStrategy, IMainWindow, INotifyPropertyChanged, IComponentHost
   {
      #region Event Handlers

      // register for controller notifications
      private void OnControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Property names are matched as literal strings, so renaming a controller property
         // silently disables its case here.
         switch (e.PropertyName)
         {
         case "ConnectionSettings":
            SolutionItem.ConnectionSettings = Controller.ConnectionSettings;
            break;
         case "IsSDCardPresent":
            // SD card changes only matter while the project is synchronized with the controller;
            // otherwise nothing happens.
            if (this.Controller.IsSynchronized)
            {
               bool isSDCardPresent = this.Controller.IsSDCardPresent;
               // Synchronization is lost in two cases. A card was inserted while the controller
               // already has remote states stored on the SD card. Or a card was removed while the
               // project still has programs stored on it. Either case produces a warning and a
               // disconnect.
               if (isSDCardPresent && this.Controller.RemoteStates.Any(rs => rs.Storage == ProgramStorage_t.sdcardStorage) ||
                   !isSDCardPresent && this.Project.Programs.Any(p => p.Storage == ProgramStorage_t.sdcardStorage))
               {
                  this.Dispatcher.BeginInvoke(new Action(() =>
                      {
                         MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, isSDCardPresent ? RName.StrSDCardInserted : RName.StrSDCardRemoved,
                            RName.StrProjectNoLongerSynchronizedWithControllerSwitchingToToolMode);
                         SetConnectionState(ConnectionState.Disconnected);
                      }));
               }
            }
            break;
         }
      }

      private void OnProgramStateChanged(ProgramStateEvent e)
      {
         // Queued first for every state change so WPF re-evaluates command CanExecute, such as run
         // and stop availability, on the UI thread.
         this.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
         if (e._programState == ProgramStateEvent.State.Error)
         {
            // Errors with code 31 are filtered out and never reach the runtime error window.
            if (e._programError != 31)
            {
               this.Dispatcher.BeginInvoke(new Action(() =>
                   {
                      // The error window is created lazily on the first reported error and then
                      // reused for all later errors.
                      if (_runtimeErrorWnd == null)
                         _runtimeErrorWnd = new RuntimeErrorWindow(this);
                      string name = e._programName;
                      _runtimeErrorWnd.AddError(name,
                          e._processID,
                          e._programLine,
                          e._programError,
                          e._programErrorMsg,
                          true);
                   }));
            }
         }
         else if (e._programState == ProgramStateEvent.State.ProgramEnd)
         {
            // When a program ends, its entries are removed from the error window by passing -1.
            // Nothing happens if no error window was ever created.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_runtimeErrorWnd != null)
                    _runtimeErrorWnd.RemoveError(e._programName, -1);
            }));
         }
      }

      [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
      private void OnControllerDirectoryCorrupted(object sender, EventArgs args)
      {
         bool recoverContent = false;
         // The dialog is built inside ExecuteInUIContext because it creates WPF windows.
         // recoverContent is captured from the lambda and read after this call returns.
         this.ExecuteInUIContext(new Action(() =>
                {
                   Sid.Windows.Controls.TaskDialog msg = new Sid.Windows.Controls.TaskDialog();
                   msg.TaskDialogWindow.Title = RName.TitleControllerError;
                   msg.TaskDialogWindow.IsCloseButtonEnabled = true;
                   msg.TaskDialogWindow.ShowInTaskbar = false;
                   msg.Header = RName.TitleDirectoryCorrupted;
                   MPMessageBox.SetOutlook(msg, MPMessageBox.Outlook.Warning);
                   msg.Detail = null;
                   msg.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(MainWindow.Instance).Handle;
                   msg.TaskDialogButton = Sid.Windows.Controls.TaskDialogButton.None;
                   CorruptedDirectoryRecoveryAction activity = new CorruptedDirectoryRecoveryAction(msg.TaskDialogWindow);
                   msg.Content = activity;
                   msg.Show();
                   // A dialog result that is false or null throws ApplicationException from inside
                   // the action, before recoverContent is read.
                   if ((msg.TaskDialogWindow.DialogResult ?? false) == false)
                      throw new ApplicationException(RName.StrControllerDirectoryCorrupted);
                   recoverContent = activity.RecoverContent;
                }));
         // The recovery call passes the user's choice from the dialog's recovery content.
         Controller controller = sender as Controller;
         controller.RecoverConrtollerDirectory(recoverContent);
      }

      // register for Controller events
      private void OnControllerReconnectStart(object sender, JalvadorEventArgs e)
      {
         // Set before queuing the progress loop, so the loop keeps running until
         // OnControllerReconnectStop clears the flag.
         _isReconnecting = true;
         this.Dispatcher.BeginInvoke(new Action(() =>
            {
               try
               {
                  CancelableOperation.ExecuteInUIContext((oc) =>
                  {
                     CancelableOperation.Progress.LogMessage(RName.StrReconnecting);
                     // Polls every 50 ms, pumping the UI through UpdateUI so the progress display
                     // and its cancel button stay responsive while the controller reconnects.
                     while (_isReconnecting)
                     {
                        if (oc.Cancel)
                        {
                           // A user cancel is forwarded to the controller through
                           // ConnectionCancel, and then the loop exits.
                           this.Controller.ConnectionCancel = true;
                           break;
                        }
                        CancelableOperation.UpdateUI();
                       Thread.Sleep(50);
                     }
                  });
               }
               catch (CancelableOperationException)
               {
                  // A user cancellation is recorded only in the log. Any other exception from the
                  // progress operation is caught and discarded.
                  Logger.LogMessage(LogMessageType.Message, RName.StrReconnectionWasCancelledByUser);
               }
               catch (Exception)
               {
               }
            }
               ));
      }

      private void OnControllerReconnectStop(object sender, JalvadorEventArgs e)
      {
         // Clearing the flag ends the polling loop started by OnControllerReconnectStart on its
         // next iteration.
         _isReconnecting = false;
      }

      private void OnControllerError(object sender, JalvadorEventArgs e)
      {
         // The pending DispatcherOperation works as a guard. Error events that arrive while one
         // handler is queued or still showing its dialog are ignored.
         if (_controllerErrorHandlerInProgress == null)
         {
             _controllerErrorHandlerInProgress = this.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    AppendTextToOutput(LogMessageType.Error, RName.ErrFatalCommError);
                    // we cannot log any messages from this point on due to the circumstances
                    DisableOutputLogging = true;
                    // Output logging is switched off only for the duration of the forced
                    // disconnect.
                    Controller.ForceDisconnect();
                    DisableOutputLogging = false;
                    MPMessageBox.Show(MPMessageBox.Outlook.Error,
                        this,
                        RName.ErrFatalCommError,
                        RName.StrFatalCommErrorMessage,
                        String.IsNullOrEmpty(e.eventString) ? null : new ErrorDescriptionContent(e.eventString),
                        null,
                        Sid.Windows.Controls.TaskDialogIcon.Error,
                        Sid.Windows.Controls.TaskDialogButton.OK,
                        Sid.Windows.Controls.TaskDialogResult.Ok
                        );
                    // Cleared only after the modal dialog is closed, so a later controller error
                    // can be handled again.
                    _controllerErrorHandlerInProgress = null;
                }
                ));
         }
      }
      #endregion

      #region Nested Types
      private partial class ItemContentsManagerImpl : IItemContentsManager
      {
         /// <summary>
         /// The owning window supplies the XmlRegistry that serializers operate on.
         /// </summary>
         private MainWindow _instance;

         public ItemContentsManagerImpl(MainWindow instance)
         {
            _instance = instance;
         }
         #region Content Management

         [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
         private IDocumentContentSerializer GetSerializerFor(IDocumentControl content)
         {
            // Returns null when the content has no hibernator or the hibernator gives no
            // serializer.
            var h = HibernationManager.FindHibernatorOf(content);
            return h == null ? null : h.GetSerializer();
         }
         private System.Collections.Generic.IEnumerable<IDocumentContentSerializer> EnumSerializersFor(IItemBase item)
         {
            var serializers = new System.Collections.Generic.List<IDocumentContentSerializer>();
            IDocumentContentSerializer s;
            foreach (var h in HibernationManager.EnumHibernatorsFor(item))
            {
               s = h.GetSerializer();
               // Several hibernators can share one serializer. The Contains check keeps each
               // serializer once, so an item's content is not renamed or deleted twice.
               if (s != null && !serializers.Contains(s))
                  serializers.Add(s);
            }
            return serializers;
         }
         [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
         public void RenameItemsContent(IItemBase item, string newName)
         {
            XmlRegistry root;
            foreach (var s in EnumSerializersFor(item))
            {
               // The registry is re-read on every pass. When it is null, that serializer is
               // skipped and the loop continues without error.
               root = _instance.XmlRegistry;
               if (root != null)
               {
                  s.RenameItemsContent(root, item, newName);
               }
            }
         }
         [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
         public void DeleteItemsContent(IItemBase item)
         {
            XmlRegistry root;
            // Same pattern as renaming: each distinct serializer removes the item's content from
            // the window's XmlRegistry when one exists.
            foreach (var s in EnumSerializersFor(item))
            {
               root = _instance.XmlRegistry;
               if (root != null)
               {
                  s.DeleteItemsContent(root, item);
               }
            }
         }
         #endregion Content Management
      }
      #endregion
   }
}
