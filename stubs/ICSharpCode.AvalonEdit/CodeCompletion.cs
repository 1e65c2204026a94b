// Stand-in for AvalonEdit's code completion (ICSharpCode.AvalonEdit.CodeCompletion): the completion data
// interface, the CompletionWindowBase popup that follows the typed text after StartOffset, and the
// CompletionList (a filtered list box). Only the members the IDE calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>An entry of a completion list.</summary>
    public interface ICompletionData
    {
        ImageSource Image { get; }
        /// <summary>The text inserted and matched against what is typed.</summary>
        string Text { get; }
        object Content { get; }
        object Description { get; }
        double Priority { get; }
        /// <summary>Puts the entry into the text area in place of completionSegment.</summary>
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    /// <summary>A popup beside the caret that completes the text typed from StartOffset to EndOffset.</summary>
    public class CompletionWindowBase : Window
    {
        private Window _parentWindow;
        private TextDocument _document;

        public CompletionWindowBase(TextArea textArea)
        {
            if (textArea == null) throw new ArgumentNullException("textArea");
            TextArea = textArea;
            _parentWindow = Window.GetWindow(textArea);
            Owner = _parentWindow;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            StartOffset = EndOffset = textArea.Caret.Offset;
            AttachEvents();
        }

        public TextArea TextArea { get; private set; }
        /// <summary>Start of the text the window completes.</summary>
        public int StartOffset { get; set; }
        /// <summary>End of the text the window completes (grows as the user types).</summary>
        public int EndOffset { get; set; }
        /// <summary>Whether the window closes when the text area loses the focus.</summary>
        protected virtual bool CloseOnFocusLost { get { return true; } }

        private void AttachEvents()
        {
            _document = TextArea.Document;
            if (_document != null) _document.Changed += OnDocumentChanged;
            TextArea.PreviewKeyDown += OnTextAreaPreviewKeyDown;
            TextArea.LostKeyboardFocus += OnTextAreaLostKeyboardFocus;
            TextArea.DocumentChanged += OnTextAreaDocumentChanged;
            if (_parentWindow != null) _parentWindow.LocationChanged += OnParentLocationChanged;
        }

        /// <summary>Removes the handlers the window put on the text area (called when it closes).</summary>
        protected virtual void DetachEvents()
        {
            if (_document != null) _document.Changed -= OnDocumentChanged;
            TextArea.PreviewKeyDown -= OnTextAreaPreviewKeyDown;
            TextArea.LostKeyboardFocus -= OnTextAreaLostKeyboardFocus;
            TextArea.DocumentChanged -= OnTextAreaDocumentChanged;
            if (_parentWindow != null) _parentWindow.LocationChanged -= OnParentLocationChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            DetachEvents();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            UpdatePosition();
        }

        private void OnParentLocationChanged(object sender, EventArgs e) { UpdatePosition(); }

        /// <summary>Puts the window below the start of the completed text.</summary>
        protected void UpdatePosition()
        {
            var view = TextArea.TextView;
            if (TextArea.Document == null || PresentationSource.FromVisual(view) == null) return;
            TextLocation location = TextArea.Document.GetLocation(Math.Min(StartOffset, TextArea.Document.TextLength));
            Point p = view.GetVisualPosition(new TextViewPosition(location)) - view.ScrollOffset;
            Point screen = view.PointToScreen(new Point(p.X, p.Y + view.DefaultLineHeight));
            Left = screen.X;
            Top = screen.Y;
        }

        private void OnTextAreaDocumentChanged(object sender, EventArgs e) { Close(); }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            // Text typed inside the completed range widens it; text removed before it moves it.
            if (e.Offset + e.RemovalLength == StartOffset && e.RemovalLength > 0)
                Close();
            if (e.Offset >= StartOffset && e.Offset <= EndOffset)
                EndOffset += e.InsertionLength - e.RemovalLength;
            else if (e.Offset < StartOffset)
            {
                StartOffset += e.InsertionLength - e.RemovalLength;
                EndOffset += e.InsertionLength - e.RemovalLength;
            }
        }

        private void OnTextAreaPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed in the editor go to the window first (list navigation, Enter/Tab to insert, Escape to close).
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
                return;
            }
            e.Handled = RaiseEventPair(this, PreviewKeyDownEvent, KeyDownEvent,
                new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key));
        }

        private void OnTextAreaLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (CloseOnFocusLost && !IsKeyboardFocusWithin)
                Dispatcher.BeginInvoke(new Action(() => { if (IsLoaded && !TextArea.IsKeyboardFocusWithin && !IsKeyboardFocusWithin) Close(); }));
        }

        /// <summary>Raises previewEvent and then (when not handled) event on target; returns whether one was handled.</summary>
        protected bool RaiseEventPair(UIElement target, RoutedEvent previewEvent, RoutedEvent @event, RoutedEventArgs args)
        {
            if (target == null) throw new ArgumentNullException("target");
            if (args == null) throw new ArgumentNullException("args");
            if (previewEvent != null)
            {
                args.RoutedEvent = previewEvent;
                target.RaiseEvent(args);
            }
            args.RoutedEvent = @event;
            target.RaiseEvent(args);
            return args.Handled;
        }
    }

    /// <summary>A list box of completion entries that filters itself to the text typed so far.</summary>
    public class CompletionList : SingleChildControl
    {
        private readonly ListBox _listBox = new ListBox();
        private readonly ObservableCollection<ICompletionData> _completionData = new ObservableCollection<ICompletionData>();
        private string _currentText;

        public event EventHandler InsertionRequested;
        public event SelectionChangedEventHandler SelectionChanged;

        public CompletionList()
        {
            IsFiltering = true;
            _listBox.ItemsSource = _completionData;
            _listBox.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, e);
            _listBox.MouseDoubleClick += (s, e) => { if (SelectedItem != null) RequestInsertion(e); };
            SetChild(_listBox);
            _completionData.CollectionChanged += (s, e) => { if (_currentText != null) SelectItem(_currentText); };
        }

        /// <summary>All entries (the list shows those matching the typed text).</summary>
        public IList<ICompletionData> CompletionData { get { return _completionData; } }

        /// <summary>When true the list shows only the entries matching the typed text, else it only selects the best one.</summary>
        public bool IsFiltering { get; set; }

        public ListBox ListBox { get { return _listBox; } }

        public ScrollViewer ScrollViewer { get { return FindChild<ScrollViewer>(_listBox); } }

        public ICompletionData SelectedItem
        {
            get { return _listBox.SelectedItem as ICompletionData; }
            set { _listBox.SelectedItem = value; }
        }

        /// <summary>Selects (and with IsFiltering, shows only) the entries matching text: those starting with it first.</summary>
        public void SelectItem(string text)
        {
            _currentText = text ?? string.Empty;
            var matches = _completionData
                .Select(d => new { Data = d, Rank = Rank(d.Text, _currentText) })
                .Where(x => x.Rank >= 0)
                .OrderBy(x => x.Rank).ThenByDescending(x => x.Data.Priority)
                .ToList();
            if (IsFiltering)
            {
                var shown = _completionData.Where(d => Rank(d.Text, _currentText) >= 0).ToList();
                _listBox.ItemsSource = shown;
            }
            else if (!ReferenceEquals(_listBox.ItemsSource, _completionData))
                _listBox.ItemsSource = _completionData;
            ICompletionData best = matches.Count > 0 ? matches[0].Data : null;
            _listBox.SelectedItem = best;
            if (best != null) _listBox.ScrollIntoView(best);
        }

        // 0: same text, 1: starts with it, 2: contains it, -1: no match (case is ignored).
        private static int Rank(string itemText, string typed)
        {
            if (string.IsNullOrEmpty(typed)) return 1;
            if (itemText == null) return -1;
            if (string.Equals(itemText, typed, StringComparison.OrdinalIgnoreCase)) return 0;
            if (itemText.StartsWith(typed, StringComparison.OrdinalIgnoreCase)) return 1;
            if (itemText.IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0) return 2;
            return -1;
        }

        /// <summary>Moves the selection with the cursor keys, asks for insertion on Enter or Tab.</summary>
        public void HandleKey(KeyEventArgs e)
        {
            int count = _listBox.Items.Count;
            if (count == 0) return;
            int index = _listBox.SelectedIndex;
            int page = Math.Max(1, (int)(_listBox.ActualHeight / 16));
            switch (e.Key)
            {
                case Key.Down: index = Math.Min(count - 1, index + 1); break;
                case Key.Up: index = Math.Max(0, index - 1); break;
                case Key.PageDown: index = Math.Min(count - 1, index + page); break;
                case Key.PageUp: index = Math.Max(0, index - page); break;
                case Key.Home: index = 0; break;
                case Key.End: index = count - 1; break;
                case Key.Tab:
                case Key.Enter:
                    e.Handled = true;
                    RequestInsertion(e);
                    return;
                default: return;
            }
            e.Handled = true;
            _listBox.SelectedIndex = index;
            _listBox.ScrollIntoView(_listBox.SelectedItem);
        }

        internal void RequestInsertion(EventArgs e)
        {
            InsertionRequested?.Invoke(this, e);
        }

        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            int n = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < n; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindChild<T>(child);
                if (found != null) return found;
            }
            return null;
        }
    }
}
