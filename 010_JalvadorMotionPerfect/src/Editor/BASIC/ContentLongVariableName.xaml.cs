/*
 * Keeps a line-ordered list of places in a program document where a word is longer than the
 * allowed variable name length, and moves the editor to one when the user picks it. Each entry
 * pins its place with a text anchor, so edits elsewhere shift it along with the text. UpdateItem
 * adds, renames or inserts entries. On selection, CheckValid re-reads the current line, and the
 * editor selects the word, scrolls to it and takes focus only if the word is still too long.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using Sid.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// Interaction logic for ContentLongVariableName.xaml
    /// </summary>
    public partial class ContentLongVariableName : UserControl
    {
        private TaskDialogWindow _parent;
        private ProgramEditor _editor;
        private int _maxVariableNameLength = 256;

        public class Item
        {
            public string Name { get; set; }

            public int Line
            {
                get
                {
                    // anchors are 1-based
                    return _anchor.Line - 1;
                }
            }

            public int Offset
            {
                get { return _anchor.Offset; }
            }

            /// <summary>
            /// With SurviveDeletion off, the anchor reports IsDeleted once the text around it is
            /// removed, and CheckValid then returns false.
            /// </summary>
            private TextAnchor _anchor;
            private int _maxWordLength;

            public Item(string name, int offset, TextDocument document, int maxWordLength)
            {
                _anchor = document.CreateAnchor(offset);
                _anchor.SurviveDeletion = false;
                Name = name;
                _maxWordLength = maxWordLength;
            }

            /// <summary>
            /// Works from the live line with its comment stripped, not from Name. With a limit of
            /// 256, a 300-character word under the anchor returns true with start = line offset +
            /// word start in the line. Once the word is edited down to 20 characters, it returns
            /// false with start and length -1.
            /// </summary>
            public bool CheckValid(out int start, out int length)
            {
                if (_anchor != null && !_anchor.IsDeleted)
                {
                    int a = _anchor.Offset;
                    DocumentLine l = _anchor.Document.GetLineByOffset(a);
                    int offsetInLine = l.Offset;
                    string text = _anchor.Document.GetText(l);
                    text = Parser_BAS.StripText(text, false);
                    int wordStart;
                    if (Parser_BAS.GetWordAtPos(text, a - offsetInLine, out wordStart, out length) && length > _maxWordLength)
                    {
                        start = offsetInLine + wordStart;
                        return true;
                    }
                }
                start = length = -1;
                return false;
            }
        }

        public TaskDialogWindow ParentWindow
        {
            get { return _parent; }
        }

        public int MaxVariableNameLength
        {
            get { return _maxVariableNameLength; }
        }

        public ContentLongVariableName(TaskDialogWindow parentWindow, ProgramEditor editor)
        {
            _parent = parentWindow;
            _editor = editor;
            if (editor.Program.Controller != null)
            {
                // The controller's limit replaces the 256 default; without a controller the
                // default stays.
                _maxVariableNameLength = editor.Program.Controller.StaticData.Programs.MaxVariableNameLength;
            }
            Items = new ObservableCollection<Item>();
            DataContext = this;
            InitializeComponent();
            __ListItems.ItemsSource = Items;
        }

        public ObservableCollection<Item> Items { get; private set; }

        private void ListItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (__ListItems.SelectedItem != null && _editor != null && __ListItems.SelectedItem is Item)
            {
                Item item = (Item)__ListItems.SelectedItem;
                int start;
                int length;
                if (item.CheckValid(out start, out length))
                {
                    _editor.TextArea.Caret.Offset = start;
                    _editor.TextArea.Selection = new SimpleSelection(start, start + length);
                    _editor.TextArea.Caret.BringCaretToView();
                    // MakeCurrent is queued on the dispatcher, so it runs after this handler
                    // returns.
                    _editor.Dispatcher.BeginInvoke((Action)(() => { _editor.MakeCurrent(); }));
                }
            }
        }

        /// <summary>
        /// Entries are matched by the anchor's current offset, so a repeat report of the same place
        /// only renames the entry. New entries keep the list sorted by line.
        /// </summary>
        public void UpdateItem(string name, int offset, TextDocument document)
        {
            if (Items.Count == 0)
            {
                Items.Add(new Item(name, offset, document, _maxVariableNameLength));
                return;
            }

            Item item = Items.FirstOrDefault(t => t.Offset == offset);
            if (item != null)
            {
                item.Name = name;
                return;
            }

            item = new Item(name, offset, document, _maxVariableNameLength);
            int itemLine = item.Line;
            if (Items.Last().Line <= itemLine)
            {
                Items.Add(item);
            }
            else
            {
                int insertAfter = 0;
                foreach (Item i in Items)
                {
                    if (i.Line > itemLine)
                        break;
                    ++insertAfter;
                }
                Items.Insert(insertAfter, item);
            }
        }

        private void MenuItem_Copy_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is ItemsControl)
            {
                try
                {
                    Clipboard.SetText(((ItemsControl)e.OriginalSource).DataContext.ToString());
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                }
            }
        }
    }
}
