using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;
using Sid.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A text box specifically designed to view log files
    /// </summary>
    public class LogViewerTextBox : TextBox
    {
        /// <summary>
        /// Holds the queue of messages to append to the text box
        /// </summary>
        private Queue<string> _logBuffer = new Queue<string>();

        /// <summary>
        /// Indicates that there are no pending async logfile appends
        /// </summary>
        private bool _noPendingAsyncAppend = true;

        #region Dependency Properties & Commands

        public static RoutedUICommand Cmd_ClearAll = new RoutedUICommand(Localizable.CmdClearAll, "Cmd_ClearAll", typeof(LogViewerTextBox));

        #endregion

        #region Constructors

        static LogViewerTextBox()
        {
            // Points the default style lookup at this type, so a theme style keyed to
            // LogViewerTextBox applies instead of the plain TextBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(LogViewerTextBox), new FrameworkPropertyMetadata(typeof(LogViewerTextBox)));

            CommandManager.RegisterClassCommandBinding(typeof(LogViewerTextBox), new CommandBinding(ApplicationCommands.Copy, Copy_Executed, Copy_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(LogViewerTextBox), new CommandBinding(Cmd_ClearAll, ClearAll_Executed, ClearAll_CanExecute));
        }

        #endregion

        #region Command Implementations

        // Command: Copy

        private static void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TextBox control = sender as TextBox;

            e.CanExecute = (control != null) && !string.IsNullOrEmpty(control.SelectedText);
        }

        private static void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TextBox control = sender as TextBox;

            try
            {
                StringBuilder textForClipboard = new StringBuilder(control.SelectedText);
                
                // Replace \n with \r\n for newline characters so we can move text around between notepad and similar text consumers correctly
                textForClipboard.Replace("\n", "\r\n");

                // Fix up if the original selection included a \r after a newline
                textForClipboard.Replace("\r\r\n", "\r\n");

                Clipboard.SetText(textForClipboard.ToString());
            }
            catch (Exception ex)
            {
                // Clipboard access can fail while another process holds the clipboard. A warning
                // is shown against the owning window, and the failure is not rethrown.
                Window parent = Window.GetWindow(sender as DependencyObject);
                MPMessageBox.Show(MPMessageBox.Outlook.Warning,
                                  parent,
                                  Localizable.StrClipboardError,
                                  Localizable.StrCannotCopyDataToTheClipboard,
                                  ex.Message);
            }
        }

        // Command: ClearAll

        private static void ClearAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TextBox control = sender as TextBox;

            // Clear is offered only when there is text. Setting Text to null empties the box and
            // leaves the pending async queue untouched.
            e.CanExecute = (control != null) && !string.IsNullOrEmpty(control.Text);
        }

        private static void ClearAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TextBox control = sender as TextBox;

            control.Text = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Append a log message to the end of the text box in a thread safe way
        /// </summary>
        /// <param name="message">Message to append</param>
        public void AsyncAppendMessage(string message)
        {
            AsyncAppendMessage(message, DispatcherPriority.Background);
        }

        /// <summary>
        /// Append a log message to the end of the text box in a thread safe way
        /// </summary>
        /// <param name="message">Message to append</param>
        /// <param name="priority">Priority at which the message shall be appended</param>
        public void AsyncAppendMessage(string message, DispatcherPriority priority)
        {
            // Add the entry to the log buffer in a thread safe way
            lock (_logBuffer)
            {
                _logBuffer.Enqueue(message);
            }

            // Only setup a new viewer buffer append if there isn't already one pending
            if (_noPendingAsyncAppend)
            {
                _noPendingAsyncAppend = false;
                // Only one dispatcher callback is queued at a time; it drains every message queued
                // so far, so a burst of calls costs one UI pass. The flag is not locked, so two
                // threads may each queue a callback, and the second then finds the buffer empty.
                this.Dispatcher.BeginInvoke(priority,
                                            (Action)(() =>
                                                     {
                                                         // Reset ahead of time since a race condition exists when appending entries
                                                         // that get added while AppendAsyncMessages is running
                                                         _noPendingAsyncAppend = true;
                                                         AppendAsyncMessages();
                                                     }));
            }
        }

        /// <summary>
        /// Append a message to the end of the text box, this function shall not be used async
        /// </summary>
        /// <param name="message">Message to append</param>
        public void AppendMessage(string message)
        {
            AppendAndScrollIfNeeded(() => this.AppendText(message));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Append all pending async log messages
        /// </summary>
        private void AppendAsyncMessages()
        {
            AppendAndScrollIfNeeded(() =>
                                    {
                                        lock (_logBuffer)
                                        {
                                            while (_logBuffer.Count > 0)
                                            {
                                                string message = _logBuffer.Dequeue();
                                                // The lock is released around AppendText so producer
                                                // threads can keep enqueuing while the UI thread
                                                // does the slow text append. It is reacquired before
                                                // Count is tested again.
                                                Monitor.Exit(_logBuffer);
                                                this.AppendText(message);
                                                Monitor.Enter(_logBuffer);
                                            }
                                        }
                                    });
        }

        /// <summary>
        /// Perform a text append action and scroll the window to the end 
        /// if we were already positioned at the end
        /// </summary>
        /// <param name="appendAction">Action which appends the log message</param>
        private void AppendAndScrollIfNeeded(Action appendAction)
        {
            // The caller must be on the UI thread. AppendMessage reaches here directly and throws
            // if it is called from another thread.
            this.VerifyAccess();

            // Compute our text length prior to the append
            int textLen = Text.Length;

            // Compute the line number of the end of the text
            //
            // If our control has no text then the text length is 0 so don't attempt to get the line
            // number for the non-existent last character [Underflow]
            int currLine = (textLen > 0) ? GetLineIndexFromCharacterIndex(textLen - 1) : 0;

            // Compute the last line visible in our view window.
            //
            // Note: This value is -1 unless the control has actually been rendered.  This implementation
            // assumes we've already been scrolled to the end once so it would already be rendered once
            int lastVisibleLine = GetLastVisibleLineIndex();

            // We're about to perform our append and start off as if we're already scrolled to the end
            appendAction();

            // If the number of lines visible in our view window was already on the same line as the end
            // of our text we were scrolled to the end UP UNTIL the append.  We'll scroll the view window
            // down to the end.  If the number of lines visible was less, then the user, for whatever reason,
            // is reviewing older messages and we don't want to mess with their viewing so we don't scroll
            if (currLine <= lastVisibleLine)
            {
                ScrollToEnd();
            }
        }

        #endregion
    }
}
