using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for EditableCell.xaml
    /// </summary>
    public partial class EditableCell : ContentControl
    {
        #region EventsAndDelegates

        /// <summary>
        /// Event handler for Text changed event.
        /// </summary>
        public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs args);

        /// <summary>
        /// Event arguments for Text changed event.
        /// </summary>
        public class TextChangedEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <seealso cref="TextChangedEventArgs"/> class.
            /// </summary>
            /// <param name="oldValue">The old value.</param>
            /// <param name="newValue">The new value.</param>
            /// <param name="source">The source of event.</param>
            public TextChangedEventArgs(object oldValue, object newValue, EditableCell source)
                : base(EditableCell.TextChangedEvent, source)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }

            /// <summary>
            /// Gets the old value.
            /// </summary>
            /// <value>The old value.</value>
            public object OldValue { get; private set; }

            /// <summary>
            /// Gets the new value.
            /// </summary>
            /// <value>The new value.</value>
            public object NewValue { get; private set; }
        }

        /// <summary>
        /// Event handler for validating event.
        /// </summary>
        public delegate void ValidatingEventHandler(object sender, CellValidateArgs args);

        /// <summary>
        /// Event arguments for validation event.
        /// </summary>
        public class CellValidateArgs : RoutedEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <seealso cref="CellValidateArgs"/> class.
            /// </summary>
            /// <param name="content">The content to validate.</param>
            /// <param name="source">The source of event.</param>
            public CellValidateArgs(string content, EditableCell source)
                : base(EditableCell.ValidatingEvent, source)
            {
                Content = content;
                Message = string.Empty;
            }

            /// <summary>
            /// Gets or sets the content.
            /// </summary>
            /// <value>The content.</value>
            public string Content { get; set; }

            /// <summary>
            /// Gets or sets the error/warning message associated with content.
            /// </summary>
            /// <value>The message.</value>
            /// <remarks>To specify a warning the error type must be set to warning.</remarks>
            public string Message { get; set; }
        }

        #endregion

        #region Privates
        /// <summary>
        /// One bitmap, loaded from this library's resources, is shared by every cell as the warning
        /// icon.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage ErrorIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/JalvadorSharedLibrary;component/Images/ProhibitedIcon.png", System.UriKind.RelativeOrAbsolute));
        private ToolTip _tooltipWrongName = new ToolTip();
        /// <summary>
        /// A single tooltip and content panel are reused for every message. Only the text changes
        /// between validations.
        /// </summary>
        private IconAndMessage _tooltipContent = new IconAndMessage(ErrorIcon, null);
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EditableCell"/> class.
        /// </summary>
        public EditableCell()
        {
            InitializeComponent();
            // Re-evaluates Text when the cell is given a new data context, so a bound value for
            // the new item replaces the old one.
            DataContextChanged += new DependencyPropertyChangedEventHandler(EditableCell_DataContextChanged);
            // Closes the warning tooltip when the cell leaves the tree. Otherwise its popup would
            // stay on screen.
            Unloaded += delegate { _tooltipWrongName.IsOpen = false; };
            _tooltipWrongName.Content = _tooltipContent;
        }

        private void EditableCell_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InvalidateProperty(EditableCell.TextProperty);
        }

        #endregion

        #region DependencyProperties
        private static Type _myType = typeof(EditableCell);

        /// <summary>
        /// The <see cref="DependencyProperty"/> of the <see cref="Text"/> property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), _myType,
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(TextPropertyChangedCallback)));
        private static void TextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ec = d as EditableCell;
            if (ec != null)
            {
                // Raised for every change of Text, including changes that come through a binding,
                // not only committed edits.
                ec.RaiseEvent(new TextChangedEventArgs(e.OldValue, e.NewValue, ec));
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The <see cref="DependencyProperty"/> of the <see cref="IsReadOnly"/> property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly",
            typeof(bool), _myType,
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsReadOnlyPropertyChangedCallback)));
        private static void IsReadOnlyPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ec = d as EditableCell;
            if (ec != null)
            {
                // Switching IsReadOnly either way cancels any edit in progress. When the cell is
                // not editing, only the tooltip is closed.
                ec.EndEdit(false);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }


        /// <summary>
        /// The <see cref="DependencyProperty"/> of the <see cref="EditMode"/> property.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode",
            typeof(EditableCellEditMode), _myType,
            new FrameworkPropertyMetadata(EditableCellEditMode.DoubleClick));



        /// <summary>
        /// Gets or sets the edit mode.
        /// </summary>
        /// <value>The edit mode.</value>
        public EditableCellEditMode EditMode
        {
            get { return (EditableCellEditMode)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        private static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register("IsEditing",
            typeof(bool), _myType,
            new FrameworkPropertyMetadata(BoxedBool._false, new PropertyChangedCallback(OnIsEditingPropertyChanged)));




        /// <summary>
        /// The text box exists only while IsEditing is true. IsEditingChanged is raised after it
        /// has been created or removed.
        /// </summary>
        private static void OnIsEditingPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ec = sender as EditableCell;
            if (ec.IsEditing)
            {
                ec.CreateTextBox();
            }
            else
            {
                ec.ReleaseTextBox();
            }
            ec.RaiseEvent(new RoutedEventArgs(IsEditingChangedEvent, ec));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is editing.
        /// </summary>
        /// <value><c>true</c> if this instance is editing; otherwise, <c>false</c>.</value>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        /// <summary>
        /// The <see cref="DependencyProperty"/> of the <see cref="TextAlignment"/> property.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment",
            typeof(TextAlignment), _myType,
            new PropertyMetadata(TextAlignment.Left));

        /// <summary>
        /// Gets or sets the text alignment.
        /// </summary>
        /// <value>The text alignment.</value>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
        #endregion

        #region RoutedEvents
        /// <summary>
        /// Routed event definition for <see cref="TextChanged"/> event.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Direct, typeof(TextChangedEventHandler), _myType);

        /// <summary>
        /// Occurs when content of the cell changes.
        /// </summary>
        public event TextChangedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        /// <summary>
        /// Routed event definition for <see cref="IsEditingChanged"/> event.
        /// </summary>
        public static readonly RoutedEvent IsEditingChangedEvent =
            EventManager.RegisterRoutedEvent("IsEditingChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), _myType);

        /// <summary>
        /// Occurs when <see cref="IsEditing"/> property changes.
        /// </summary>
        public event RoutedEventHandler IsEditingChanged
        {
            add { AddHandler(IsEditingChangedEvent, value); }
            remove { RemoveHandler(IsEditingChangedEvent, value); }
        }


        /// <summary>
        /// Routed event definition for <see cref="Validating"/> event.
        /// </summary>
        public static readonly RoutedEvent ValidatingEvent =
            EventManager.RegisterRoutedEvent("Validating", RoutingStrategy.Direct, typeof(ValidatingEventHandler), _myType);

        /// <summary>
        /// Occurs when content of the cell validates.
        /// </summary>
        public event ValidatingEventHandler Validating
        {
            add { AddHandler(ValidatingEvent, value); }
            remove { RemoveHandler(ValidatingEvent, value); }
        }
        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Begins in-place editing of content of the cell.
        /// </summary>
        public void BeginEdit()
        {
            // Setting IsEditing must come first, because its change callback creates __textBox,
            // which the following lines use.
            if (IsReadOnly || IsEditing)
            {
                return;
            }
            IsEditing = true;
            this.__textBox.Text = Text;
            if (!string.IsNullOrEmpty(Text))
            {
                this.__textBox.CaretIndex = Text.Length;
            }
            // Reads __textBox.Text rather than Text, because a null Text becomes an empty string
            // in the box. Selecting everything means typing replaces the old value.
            this.__textBox.Select(0, this.__textBox.Text.Length);
            this.__textBox.Focus();
        }

        /// <summary>
        /// Ends in-place editing of content of the cell.
        /// </summary>
        /// <param name="commit">if set to <c>true</c> [commit].</param>
        public void EndEdit(bool commit)
        {
            // A commit writes Text only if validation passes. Either way the edit ends and the
            // text box is removed.
            if (commit)
            {
                Validate(false);
            }
            else
            {
                _tooltipWrongName.IsOpen = false;
                if (__textBox != null)
                {
                    // Puts the original text back before the box is released, discarding what was
                    // typed.
                    this.__textBox.Text = Text;
                }
            }
            IsEditing = false;
        }
        #endregion


        #region Private Methods
        private void ShowNameProblemTooltip(object message, UIElement element)
        {
            // The message is refreshed on every call. Placement is set only when opening, so an
            // open tooltip keeps its anchor.
            _tooltipContent.Content = message;
            if (!_tooltipWrongName.IsOpen)
            {
                _tooltipWrongName.Placement = PlacementMode.Bottom;
                _tooltipWrongName.PlacementTarget = element;
                _tooltipWrongName.IsOpen = true;
            }
        }
        private Border __border;
        private TextBox __textBox;

        private void ReleaseTextBox()
        {
            if (this.__textBox != null)
            {
                // New delegate instances still unsubscribe correctly, since delegates compare
                // equal by target and method.
                this.__textBox.LostFocus -= new RoutedEventHandler(this.__textBox_LostFocus);
                this.__textBox.KeyDown -= new System.Windows.Input.KeyEventHandler(this.__textBox_KeyDown);
                // Both the preview and bubbling key events go to one handler. The preview pass
                // marks Return, Escape and Cancel as handled, so the box never processes them
                // itself.
                this.__textBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(this.__textBox_KeyDown);
                this.__textBox.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.__textBox_TextChanged);
                this.__textBox = null;
            }
            if (this.__border != null)
            {
                // With the border gone and IsEditing false, the XAML trigger shows the TextBlock
                // again.
                this.__container.Children.Remove(this.__border);
                this.__border = null;
            }
        }

        private void CreateTextBox()
        {
            Border border = new Border();
            // These styles come from the cell's own XAML resources. A missing key yields a null
            // style.
            border.Style = Resources["EditBorderStyle"] as Style;
            TextBox textBox = new TextBox();
            textBox.Style = Resources["EditTextBoxStyle"] as Style;
            textBox.LostFocus += __textBox_LostFocus;
            textBox.KeyDown += __textBox_KeyDown;
            textBox.PreviewKeyDown += __textBox_KeyDown;
            textBox.TextChanged += __textBox_TextChanged;
            border.Child = textBox;
            __border = border;
            // The edit border goes below the TextBlock in the StackPanel. The TextBlock is
            // collapsed while IsEditing is true.
            __container.Children.Add(__border);
            __textBox = textBox;
        }

        #region EventCallbacks
        private void __contentControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Single-click editing needs the left button, while double-click editing accepts any
            // button. The click is marked handled only when it starts an edit.
            if ((e.ClickCount == 1 && this.EditMode == EditableCellEditMode.SingleClick && e.ChangedButton == System.Windows.Input.MouseButton.Left) ||
                (e.ClickCount == 2 && this.EditMode == EditableCellEditMode.DoubleClick))
            {
                BeginEdit();
                e.Handled = true;
            }
        }

        private void __contentControl_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            BeginEdit();
        }

        /// <summary>
        /// Moving focus away commits the edit.
        /// </summary>
        private void __textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            EndEdit(true);
        }

        private void __textBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Cancel || e.Key == System.Windows.Input.Key.Escape)
            {
                // Return commits. Escape and Cancel discard the typed text.
                EndEdit(e.Key == System.Windows.Input.Key.Return);
                e.Handled = true;
            }
        }

        private void __textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Each keystroke validates in warning-only mode: the tooltip may open, but Text is not
            // changed.
            Validate(true);
        }

        #endregion

        private void Validate(bool onlyDisplayWarning)
        {
            // Removes "\r\n" pairs so pasted line breaks never reach Text. A lone "\n" is kept.
            this.__textBox.Text = this.__textBox.Text.Replace("\r\n", "");
            string value = this.__textBox.Text;
            bool isValid = true;
            {
                CellValidateArgs args = new CellValidateArgs(value, this);
                // Direct routing, so only handlers on this cell run. A handler marks the value
                // invalid by setting a non-empty Message.
                RaiseEvent(args);
                if (!string.IsNullOrEmpty(args.Message))
                {
                    isValid = false;
                    if (onlyDisplayWarning)
                    {
                        ShowNameProblemTooltip(args.Message, __textBox);
                    }
                }
            }

            // On commit the tooltip always closes, and an invalid value leaves Text unchanged.
            // While typing, the tooltip closes only once the value is valid.
            if (!onlyDisplayWarning)
            {
                _tooltipWrongName.IsOpen = false;
                if (isValid)
                {
                    Text = value;
                }
            }
            else
            {
                if (isValid)
                {
                    _tooltipWrongName.IsOpen = false;
                }
            }
        }

        #endregion

        #endregion
    }
}
