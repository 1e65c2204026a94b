/*
 * Shows a keyword completion popup for the BASIC editor and keeps its filter in step with the
 * caret. The constructor sizes the window, styles and installs a CompletionList, and wires list
 * selection, insertion requests and editor caret, mouse-wheel and text-input events. Typing
 * narrows the list to the text between StartOffset and the caret. Choosing an entry closes the
 * window and lets that entry replace the range. A tooltip to the right of the window shows the
 * selected entry's description.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;
using System.Windows.Threading;

using ICSharpCode.AvalonEdit.Document;
namespace Jalvador.MotionPerfect.Editor.BASIC
{
    public class CompletionWindow_BAS : CompletionWindowBase
    {
        #region Declarations
        readonly CompletionList completionList = new CompletionList();
        /// <summary>
        /// Placed to the right of the window; OnClosed sets it to null, so the handlers below check
        /// it before use.
        /// </summary>
        ToolTip toolTip = new ToolTip();
        #endregion

        #region Public members

        public CompletionList CompletionList
        {
            get { return completionList; }
        }

        /// <summary>
        /// Runs once before the first instance, merging the list's XAML resources so the
        /// "CompletionList_BAS_Style" reference in the constructor can resolve.
        /// </summary>
        static CompletionWindow_BAS()
        {
            Uri resourceLocator = new Uri("/MotionPerfectV3;component/Editor/BAS/CompletionList_BAS.xaml", UriKind.RelativeOrAbsolute);
            App.Current.Resources.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(resourceLocator));
        }

        #region Ctor
        public CompletionWindow_BAS(TextArea textArea)
            : base(textArea)
        {
            this.CloseAutomatically = true;
            
            // Height follows the content up to MaxHeight 300 while the width stays fixed at 175.
            this.SizeToContent = System.Windows.SizeToContent.Height;
            this.MaxHeight = 300;
            this.Width = 175;
            this.CompletionList.SetResourceReference(FrameworkElement.StyleProperty, "CompletionList_BAS_Style");
            this.Content = completionList;
            this.MinHeight = 15;
            this.MinWidth = 30;
            toolTip.PlacementTarget = this;
            toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            toolTip.Closed += toolTip_Closed;

            this.completionList.InsertionRequested += CompletionList_InsertionRequested;
            this.completionList.SelectionChanged+=CompletionList_SelectionChanged;
            AttachEvents();
        }

        #endregion

        void toolTip_Closed(object sender, RoutedEventArgs e)
        {
            // Drops the description once the tip closes; the null check covers a close after
            // OnClosed cleared the field.
            if(toolTip != null)
                toolTip.Content = null;
        }

        void CompletionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var completionData = this.completionList.SelectedItem;
            // Nothing selected: the tooltip is left as it is.
            if (completionData == null)
                return;
            var description = completionData.Description;
            if (description != null)
            {
                toolTip.Content = description;
                toolTip.IsOpen = true;
            }
            else
            {
                // An entry without a description hides the tooltip rather than keep the previous
                // entry's text.
                toolTip.IsOpen = false;
            }
        }

        void CompletionList_InsertionRequested(object sender, EventArgs e)
        {
            base.Close();
            var completionData = this.completionList.SelectedItem;
            // The replaced range runs from StartOffset to EndOffset; e.g. 10 and 13 give an
            // AnchorSegment of length 3 for the entry's Complete to overwrite.
            if (completionData != null)
                completionData.Complete(base.TextArea, new AnchorSegment(base.TextArea.Document, base.StartOffset, base.EndOffset - base.StartOffset), e);
        }
        #endregion
        private void AttachEvents()
        {
            // Each subscription is undone one-for-one in DetachEvents; nothing is removed first
            // here, so AttachEvents must run only once per instance.
            this.TextArea.Caret.PositionChanged += CaretPositionChanged;
            this.TextArea.MouseWheel += TextArea_MouseWheel;
            this.TextArea.PreviewTextInput += TextArea_PreviewTextInput;
        }
        /// <inheritdoc/>
		protected override void DetachEvents()
		{
			this.TextArea.Caret.PositionChanged -= CaretPositionChanged;
			this.TextArea.MouseWheel -= TextArea_MouseWheel;
			this.TextArea.PreviewTextInput -= TextArea_PreviewTextInput;
			base.DetachEvents();
		}
        protected override void OnClosed(EventArgs e)
        {
            // After base handling, the tooltip is hidden and dropped so it cannot stay open for a
            // closed window.
            base.OnClosed(e);
            if (toolTip != null)
            {
                toolTip.IsOpen = false;
                toolTip = null;
            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys the base window leaves unhandled go to the list, which uses them to move or
            // confirm the selection.
            base.OnKeyDown(e);
            if(!e.Handled)
                completionList.HandleKey(e);
        }
        private void TextArea_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = base.RaiseEventPair(this, PreviewTextInputEvent, TextInputEvent, new TextCompositionEventArgs(e.Device, e.TextComposition));
        }

        private void TextArea_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel turns over the editor scroll the popup instead; the event is rebuilt with the
            // same device, timestamp and delta.
            e.Handled = RaiseEventPair(GetScrollEventTarget(), PreviewMouseWheelEvent, MouseWheelEvent, new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta));
        }

        UIElement GetScrollEventTarget()
		{
			if (completionList == null)
				return this;
			// Uses the first non-null of the list's ScrollViewer, its ListBox, or the list itself.
			return completionList.ScrollViewer ?? completionList.ListBox ?? (UIElement)completionList;
		}

        #region CloseAutomatically property
        public bool CloseAutomatically { get; set; }

        protected override bool CloseOnFocusLost
        {
            get { return this.CloseAutomatically; }
        }
        ///<summary>
        /// <see cref="CompletionWindow.OnCaretPositionChanged"/>
        ///</summary>
        public bool CloseWhenCaretAtBeginning { get; set; }

        #endregion

        private void CaretPositionChanged(object sender, EventArgs e)
		{
			int offset = this.TextArea.Caret.Offset;
			// Caret back at the start: close if both flags allow, otherwise clear the filter with
			// an empty prefix.
			if (offset == this.StartOffset) {
				if (CloseAutomatically && CloseWhenCaretAtBeginning) {
					Close();
				} else {
					completionList.SelectItem(string.Empty);
				}
				return;
			}
			// Leaving the range closes the popup only when CloseAutomatically is set.
			if (offset < this.StartOffset || offset > this.EndOffset) {
				if (CloseAutomatically) {
					Close();
				}
			} else {
				TextDocument document = this.TextArea.Document;
				if (document != null) {
					string text = document.GetText(this.StartOffset, offset - this.StartOffset);
					// Filters by the typed prefix; e.g. StartOffset 40 and caret 43 select by the
					// three characters in between.
					completionList.SelectItem(text);
					// No entry left to offer, so the popup closes.
					if (!completionList.ListBox.HasItems) {
						Close();
					} else
						if (completionList.ListBox.Items.Count == 1 && completionList.ListBox.SelectedItem != null && String.Compare(completionList.ListBox.SelectedItem.ToString(), text, true) == 0) {
						// Also closes when exactly one entry remains, it is selected and its text
						// equals the typed text ignoring case, e.g. typed "abc" against a lone
						// "ABC".
						Close();
					}
				}
			}
		}
    }
}
