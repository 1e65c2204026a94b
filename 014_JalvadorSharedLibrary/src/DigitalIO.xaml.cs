/*
 * Lists digital I/O banks and lets one bank's line descriptions be cut, copied and pasted through
 * the clipboard. IsInput rebinds the bank list to all banks, input banks or output banks. Each
 * command handler takes its bank from the sender's DataContext. Cut and copy are enabled when at
 * least one line has a non-blank FriendlyName; paste needs the custom format or enough lines of
 * text on the clipboard. Copy writes the names both as a string array under a private format and
 * as one-per-line text, and paste reads the array first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Jalvador.SharedLibrary.Properties;
using System.Text;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for DigitalIO.xaml
    /// </summary>
public partial class DigitalIO : System.Windows.Controls.UserControl {
        /// <summary>
        /// Clipboard format name for the FriendlyName array; paste checks this format before
        /// falling back to plain text.
        /// </summary>
        private const string _dfLineDescriptions = "LineDescriptions";

        /// <summary>
        /// Routed commands owned by DigitalIO, with display text taken from the localized resource
        /// strings.
        /// </summary>
        public static RoutedUICommand Cmd_CutDescriptions = new RoutedUICommand(Localizable.StrCutDescriptions, "CutDescriptions", typeof(DigitalIO));
        public static RoutedUICommand Cmd_CopyDescriptions = new RoutedUICommand(Localizable.StrCopyDescriptions, "CopyDescriptions", typeof(DigitalIO));
        public static RoutedUICommand Cmd_PasteDescriptions = new RoutedUICommand(Localizable.StrPasteDescriptions, "PasteDescriptions", typeof(DigitalIO));
        
        public DigitalIO() {
            InitializeComponent();
        }

        /// <summary>
        /// True shows only the input banks, false only the output banks; unset shows all banks.
        /// </summary>
        public static readonly DependencyProperty IsInputProperty = DependencyProperty.Register(
            "IsInput", typeof(bool?), typeof(DigitalIO), new PropertyMetadata(null, OnIsInputChanged));

        public bool? IsInput {
            get { return (bool?)GetValue(IsInputProperty); }
            set { SetValue(IsInputProperty, value); }
        }

        /// <summary>
        /// Null binds __banks to Banks, true to InputBanks and false to OutputBanks, resolved
        /// against __banks's DataContext. The callback does not run for the default null, so Banks
        /// is bound here only when IsInput goes back to null after being set.
        /// </summary>
        private static void OnIsInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var isInput = (bool?)e.NewValue;
            ((DigitalIO)d).__banks.SetBinding(ItemsControl.ItemsSourceProperty,
                isInput == null ? "Banks" : (isInput.Value ? "InputBanks" : "OutputBanks"));
        }

        /// <summary>
        /// Null whenever DataContext is not a DigitalIOContext.
        /// </summary>
        public DigitalIOContext Context {
            get { return this.DataContext as DigitalIOContext; }
        }

        /// <summary>
        /// The clicked element must be bound to a DigitalIOLine; that line is handed to
        /// AlterOutputLine.
        /// </summary>
        private void OnOutputClicked(object sender, RoutedEventArgs e) {
            FrameworkElement source = sender as FrameworkElement;
            DigitalIOLine line = source.DataContext as DigitalIOLine;

            Context.AlterOutputLine(line);
        }

        /// <summary>
        /// Setting Handled stops the query from routing on to outer elements.
        /// </summary>
        private void Cmd_CutDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            FrameworkElement el = sender as FrameworkElement;
            DigitalIOBank data = el == null ? null : el.DataContext as DigitalIOBank;

            e.CanExecute = data != null && data.Lines.Any(l => !String.IsNullOrWhiteSpace(l.IOLine.FriendlyName));
            e.Handled = true;
        }

        private void Cmd_CutDescriptions_Execute(object sender, ExecutedRoutedEventArgs e) {
            FrameworkElement el = sender as FrameworkElement;
            DigitalIOBank data = el == null ? null : el.DataContext as DigitalIOBank;

            CopyDescriptionsToClipboard(data, true);
        }

        private void Cmd_CopyDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            FrameworkElement el = sender as FrameworkElement;
            DigitalIOBank data = el == null ? null : el.DataContext as DigitalIOBank;

            e.CanExecute = data != null && data.Lines.Any(l => !String.IsNullOrWhiteSpace(l.IOLine.FriendlyName));
            e.Handled = true;
        }

        private void Cmd_CopyDescriptions_Execute(object sender, ExecutedRoutedEventArgs e) {
            FrameworkElement el = sender as FrameworkElement;
            DigitalIOBank data = el == null ? null : el.DataContext as DigitalIOBank;

            CopyDescriptionsToClipboard(data, false);
        }

        /// <summary>
        /// Only checks that a bank is bound and that the clipboard holds usable data, not how many
        /// lines the bank has.
        /// </summary>
        private void Cmd_PasteDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            FrameworkElement el = sender as FrameworkElement;
            DigitalIOBank data = el == null ? null : el.DataContext as DigitalIOBank;

            e.CanExecute = data != null && HasValidDataInClipboard();
            e.Handled = true;
        }

        private void Cmd_PasteDescriptions_Execute(object sender, ExecutedRoutedEventArgs e) {
            FrameworkElement el = sender as FrameworkElement;
            DigitalIOBank data = el == null ? null : el.DataContext as DigitalIOBank;

            PasteDescriptionsFromClipboard(data);
        }

        /// <summary>
        /// The custom format is accepted without looking at its contents. Text is accepted when
        /// splitting on '\n' gives at least LinesPerBank pieces. Eight lines written with
        /// AppendLine split into nine pieces, the last one empty.
        /// </summary>
        private bool HasValidDataInClipboard() {
            if (Clipboard.ContainsData(_dfLineDescriptions)) {
                return true;
            }

            if (Clipboard.ContainsText()) {
                string[] lines = Clipboard.GetText().Split('\n');

                return lines.Length >= DigitalIOBank.LinesPerBank;
            }

            return false;
        }

        /// <summary>
        /// With cut true, each FriendlyName is cleared only after it has been appended, so the text
        /// still holds the original names. The clipboard is set once, after the loop.
        /// </summary>
        private void CopyDescriptionsToClipboard(DigitalIOBank bank, bool cut) {
            DataObject clipItems = new DataObject();
            // ToArray takes a snapshot here, so the array keeps the names even when cut later
            // clears them.
            clipItems.SetData(_dfLineDescriptions, bank.Lines.Select(line => line.IOLine.FriendlyName).ToArray());

            StringBuilder content = new StringBuilder();
            foreach (DigitalIOLine line in bank.Lines) {
                content.AppendLine(line.IOLine.FriendlyName);

                if (cut) {
                    line.IOLine.FriendlyName = string.Empty;
                }
            }
            clipItems.SetText(content.ToString());

            Clipboard.SetDataObject(clipItems);
        }

        /// <summary>
        /// Only the first LinesPerBank entries are copied, in order, into the bank's lines. In the
        /// text path, the trailing '\r' that "\r\n" line endings leave behind is stripped first.
        /// </summary>
        private void PasteDescriptionsFromClipboard(DigitalIOBank bank) {
            string[] lines = null;
            if (Clipboard.ContainsData(_dfLineDescriptions)) {
                object clipData = Clipboard.GetData(_dfLineDescriptions);

                lines = clipData as string[];
            }
            else if (Clipboard.ContainsText()) {
                lines = Clipboard.GetText().Split('\n');
                if (lines.Length < DigitalIOBank.LinesPerBank) {
                    return;
                }

                lines = lines.Select(ln => ln.TrimEnd('\r')).ToArray();
            }
            else {
                return;
            }

            // All good here.

            for (int i = 0; i < DigitalIOBank.LinesPerBank; i++) {
                // Entries past LinesPerBank are ignored, including the empty piece left after the
                // final newline of copied text.
                bank.Lines[i].IOLine.FriendlyName = lines[i];
            }
        }
    }
}
