using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Globalization;

namespace Jalvador.UI
{
    /// <summary>
    /// TextBox whose Text is always coerced through a MaskedTextProvider. Paste and cut are
    /// disabled, and typing, Delete, Space and Backspace are handled by hand so input always fits
    /// the mask.
    /// </summary>
    public class MaskedTextBox : TextBox
    {
        #region Mask Property

        public static DependencyProperty MaskProperty;

        /// <summary>
        /// Gets or sets the pattern of the textbox
        /// </summary>
        public string Mask
        {
            get
            {
                return (string)GetValue(MaskProperty);
            }
            set
            {
                SetValue(MaskProperty, value);
            }
        }

        /// <summary>
        /// The provider is built from Mask, so it must be rebuilt and Text coerced again.
        /// </summary>
        private static void MaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MaskedTextBox tb = d as MaskedTextBox;
            if (tb == null) return;
            
            // reset the MaskedTextProvider
            tb.ResetMaskProvider();

            // recalculate its value
            tb.CoerceValue(MaskedTextBox.TextProperty);
        }
        #endregion

        #region MaskProvider Property

        /// <summary>
        /// Built lazily from Mask, Culture and PromptChar; set to null whenever Mask or Culture
        /// changes.
        /// </summary>
        MaskedTextProvider _maskProvider;
        
        private MaskedTextProvider MaskProvider
        {
            get
            {
                if (_maskProvider == null)
                {
                    _maskProvider = new MaskedTextProvider(Mask, Culture);
                    _maskProvider.PromptChar = PromptChar;
                    // With IncludePrompt false, ToString() leaves the prompt characters out of the
                    // text.
                    _maskProvider.IncludePrompt = false;
                    
                }
                return _maskProvider;
            }
        }

        /// <summary>
        /// The current text is saved into Text before the old provider is dropped, so input
        /// survives a mask or culture change.
        /// </summary>
        private void ResetMaskProvider()
        {
            if (_maskProvider != null) this.Text = _maskProvider.ToString();
            _maskProvider = null;
        }
        #endregion

        #region Culture Provider
        public static DependencyProperty CultureProperty;

        /// <summary>
        /// Gets or sets the culture to use for number, time and currency mask symbols.
        /// </summary>
        public CultureInfo Culture
        {
            get { return (CultureInfo)GetValue(CultureProperty); }
            set { SetValue(CultureProperty, value); }
        }

        private static void CultureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MaskedTextBox tb = d as MaskedTextBox;
            if (tb == null) return;

            // reset the MaskedTextProvider
            tb.ResetMaskProvider();

            // recalculate its value
            tb.CoerceValue(MaskedTextBox.TextProperty);
        }

        #endregion

        #region PromptChar Property
        public static DependencyProperty PromptCharProperty;

        /// <summary>
        /// Gets or sets the character used to represent the absence of user input 
        /// for all available edit position.
        /// </summary>
        public char PromptChar
        {
            get { return (char)GetValue(PromptCharProperty); }
            set { SetValue(PromptCharProperty, value); }
        }

        /// <summary>
        /// The prompt char is updated in place; the provider does not need rebuilding for it.
        /// </summary>
        private static void PromptCharChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MaskedTextBox tb = d as MaskedTextBox;
            if (tb == null) return;

            // update the MaskProvider with the new prompt char
            tb.MaskProvider.PromptChar = tb.PromptChar;

            // recalculate its value
            tb.CoerceValue(MaskedTextBox.TextProperty);
        }


        #endregion

        #region MaskCompleted Property

        /// <summary>
        /// Gets a value indicating whether all required inputs have been entered into the input mask.
        /// </summary>
        public bool MaskCompleted
        {
            get
            {
                // Text is loaded into the shared provider first, so this reflects the text shown
                // now even if it changed without coercion.
                MaskedTextProvider provider = MaskProvider;
                provider.Set(this.Text);
                return provider.MaskCompleted;
            }
        }
        #endregion

        #region Constructors, Static Constructor
        /// <summary>
        /// Culture defaults to the current UI culture and PromptChar defaults to '_'.
        /// </summary>
        static MaskedTextBox()
        {
            // Create dependency properties
            MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(MaskedTextBox), new FrameworkPropertyMetadata(MaskChanged));
            CultureProperty = DependencyProperty.Register("Culture", typeof(CultureInfo), typeof(MaskedTextBox), new FrameworkPropertyMetadata(CultureInfo.CurrentUICulture, CultureChanged));
            PromptCharProperty = DependencyProperty.Register("PromptChar", typeof(char), typeof(MaskedTextBox), new FrameworkPropertyMetadata('_', PromptCharChanged));

            // Override the metadata for the Text property to add the 
            // CoerceValueCallback
            TextProperty.OverrideMetadata(typeof(MaskedTextBox),
                new FrameworkPropertyMetadata() { CoerceValueCallback = CoerceText });

            // suppress the paste and cut commands
            CommandManager.RegisterClassCommandBinding(typeof(MaskedTextBox),
                new CommandBinding(ApplicationCommands.Paste, null, SuppressCommand));

            // Clipboard text could break the mask, so Paste and Cut report that they cannot run;
            // Copy still works.
            CommandManager.RegisterClassCommandBinding(typeof(MaskedTextBox),
                new CommandBinding(ApplicationCommands.Cut, null, SuppressCommand));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaskedTextBox"/> class.
        /// </summary>
        public MaskedTextBox()
            : base()
        {
            // The display form depends on keyboard focus, so Text is coerced again on focus
            // changes to add or remove prompt characters.
            GotFocus += (o, e) => this.CoerceValue(MaskedTextBox.TextProperty);
            LostFocus += (o, e) => this.CoerceValue(MaskedTextBox.TextProperty);
        }
        #endregion

        #region CoerceText Callback, SuppressCommand

        // Callback for CoerceValue event for the Text property
        private static object CoerceText(DependencyObject d, object value)
        {
            MaskedTextBox tb = d as MaskedTextBox;
            // A null value is treated as empty. The shown text has prompts while focused and none
            // otherwise.
            if (tb == null) return value;

            // get the MaskProvider, it internally holds the Text value 
            MaskedTextProvider provider = tb.MaskProvider;

            // set the new Text value into the provider
            provider.Set((string)value ?? string.Empty);
            
            // return the concatenated value of the provider. 
            // Here, if it is KeyboardFocused, we return the user visible string(with prompt characters) i.e. ToDisplayString().
            // We return a concatenated version of its output because of the text on the clipboard
            // may not be accepted as valid input by the provider.
            // Compare this with displaying the prompt string i.e. ToString() 
            // when the control is not in editing mode.
            return tb.IsKeyboardFocused ? provider.ToDisplayString() : provider.ToString();
        }

        // Suppresses paste and cut commands
        private static void SuppressCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }
        #endregion

        #region Refresh Text, Skip
        
        // refreshes the Text of the tb by calling ToDisplayString of the MaskProvider
        // and sets the selectionStart cursor.
        private void RefreshText(int pos)
        {
            this.Text = MaskProvider.ToDisplayString();
            // Assigning Text moves the caret, so the caret position is set afterwards.
            this.SelectionStart = pos;
        }

        // moves to the next edit position index for the text of the textbox
        private int SkipToEditableCharacter(int startPos)
        {
            MaskedTextProvider provider = MaskProvider;
            int textPos = provider.FindEditPositionFrom(startPos, true);
            
            // When no edit position follows startPos (-1), the caret stays where it was.
            if (textPos == -1) return startPos;
            else return textPos;
        }
        #endregion

        #region Key Handlers
        /// <summary>
        /// All typed text goes through the provider. e.Handled stops the TextBox from inserting the
        /// raw characters, and input at or after the end of the text is ignored.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            MaskedTextProvider provider = MaskProvider;
            provider.Set(this.Text);    // set the text of the provider
            
            int p = this.SelectionStart;    // get the selectionStart 
            
            if (p < this.Text.Length)
            {
                // if the caret position is in the text range
                // then skip to the next editable position
                p = SkipToEditableCharacter(p);
                
                // With Insert toggled on, typing overwrites instead of shifting characters to the
                // right.
                if (Keyboard.IsKeyToggled(Key.Insert))
                {
                    if (provider.Replace(e.Text, p))
                        p++;
                }
                else
                {
                    if (provider.InsertAt(e.Text, p))
                        p++;
                }

                p = SkipToEditableCharacter(p);
            }
            
            // refresh the editing mode masked text
            RefreshText(p);
            e.Handled = true;

            // call base handler
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Only Delete, Space and Backspace are handled here; other keys fall through to normal
        /// TextBox behaviour.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            MaskedTextProvider provider = MaskProvider;
            provider.Set(this.Text); // getproviderto work on

            int textPos = this.SelectionStart;


            // Delete at the end of the text does nothing and is not handled.
            if (e.Key == Key.Delete && textPos < this.Text.Length)
            {
                if (provider.RemoveAt(textPos))
                    RefreshText(textPos);
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                // Space is handled by the provider, so it only lands on a position the mask
                // allows.
                if (provider.InsertAt(" ", textPos))
                {
                    // increment caret pos and then skip to next editable position
                    textPos++;
                    textPos = SkipToEditableCharacter(textPos);
                    
                    // refresh the text
                    RefreshText(textPos);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Back)
            {
                // Decrement the caret pos 
                if (textPos > 0)
                {
                    textPos--;
                    if (provider.RemoveAt(textPos))
                    {
                        RefreshText(textPos);
                    }
                }
                e.Handled = true;
            }
        }
        #endregion

    }
}
