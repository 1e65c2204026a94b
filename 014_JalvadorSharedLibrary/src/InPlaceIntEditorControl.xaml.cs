using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Control which displays an integer value that can be edited in place
    /// </summary>
    public partial class InPlaceIntEditorControl : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty HasValueProperty =
            DependencyProperty.Register("HasValue", typeof(bool), typeof(InPlaceIntEditorControl),
                                        new FrameworkPropertyMetadata(OnHasValueChanged));

        public static readonly DependencyProperty FallbackValueProperty =
            DependencyProperty.Register("FallbackValue", typeof(int?), typeof(InPlaceIntEditorControl),
                                        new FrameworkPropertyMetadata());

        // Explicitly declare the binding as 2 way with a placeholder for the default value just to make its presence known
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(InPlaceIntEditorControl),
                                        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty InvalidValueTextProperty =
            DependencyProperty.Register("InvalidValueText", typeof(String), typeof(InPlaceIntEditorControl));

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(InPlaceIntEditorControl),
                                        new PropertyMetadata(false, OnIsInEditModeChanged));

        public static readonly DependencyProperty BracketsProperty =
            DependencyProperty.Register("Brackets", typeof(string), typeof(InPlaceIntEditorControl), new PropertyMetadata(null, BracketsPropertyChanged));

        public static readonly DependencyProperty InBracketsProperty =
            DependencyProperty.Register("InBrackets", typeof(bool), typeof(InPlaceIntEditorControl), new PropertyMetadata(false));

        public static readonly DependencyProperty LeftBracketProperty =
            DependencyProperty.Register("LeftBracket", typeof(string), typeof(InPlaceIntEditorControl), new PropertyMetadata(null));

        public static readonly DependencyProperty RightBracketProperty =
            DependencyProperty.Register("RightBracket", typeof(string), typeof(InPlaceIntEditorControl), new PropertyMetadata(null));

        public static readonly DependencyProperty EditorBorderThicknessProperty =
            DependencyProperty.Register("EditorBorderThickness", typeof(Thickness), typeof(InPlaceIntEditorControl), new PropertyMetadata(new Thickness()));

        public static readonly DependencyProperty EditorPaddingProperty =
            DependencyProperty.Register("EditorPadding", typeof(Thickness), typeof(InPlaceIntEditorControl), new PropertyMetadata(new Thickness(2.0)));
            
        #endregion

        #region Private Fields

        string _lastValueErrorMessage;

        #endregion

        #region Public Interfaces

        public InPlaceIntEditorControl()
        {
            InitializeComponent();
        }

        static void OnHasValueChanged(DependencyObject d,
                                      DependencyPropertyChangedEventArgs e)
        {
            InPlaceIntEditorControl obj = d as InPlaceIntEditorControl;

            if (null != obj)
                obj.OnHasValueChanged();
        }

        /// <summary>
        ///   Handle when the HasValue property has changed.  
        ///   </summary>
        void OnHasValueChanged()
        {
            // FallbackValue is copied into Value only when HasValue turns false and a fallback is
            // set. A null fallback leaves Value unchanged.
            if (!this.HasValue)
            {
                if (this.FallbackValue != null)
                {
                    this.Value = (int)this.FallbackValue;
                }
            }
        }

        /// <summary>
        /// Gets or sets the fallback value.  The Value bound value should bind here.
        /// </summary>
        public int? FallbackValue
        {
            get { return (int?)this.GetValue(FallbackValueProperty); }
            set { this.SetValue(FallbackValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the current container has a value.  The Value bound value should bind here.
        /// </summary>
        public bool HasValue
        {
            get { return (bool)this.GetValue(HasValueProperty); }
            set { this.SetValue(HasValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets value.  Normally this value should bind to a property on implementing code, two way.
        /// </summary>
        public int Value
        {
            get { return (int)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        public String InvalidValueText
        {
            get { return (string)this.GetValue(InvalidValueTextProperty); }
            set { this.SetValue(InvalidValueTextProperty, value); }
        }

        static void OnIsInEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets whether the control is in edit mode 
        /// </summary>
        public bool IsInEditMode
        {
            get { return (bool)this.GetValue(IsInEditModeProperty); }
            set { this.SetValue(IsInEditModeProperty, value); }
        }

        /// <summary>
        /// Called when the Brackets property changes value
        /// </summary>
        /// <param name="d">DependencyObject on which the property changed</param>
        /// <param name="e">Arguments for the change</param>
        static void BracketsPropertyChanged(DependencyObject d,
                                            DependencyPropertyChangedEventArgs e)
        {
            InPlaceIntEditorControl obj = d as InPlaceIntEditorControl;
            string newValue = e.NewValue as string;
            bool hasBrackets = !string.IsNullOrEmpty(newValue);
            if (hasBrackets)
            {
                // Only the first two characters count: "[]" gives "[" and "]", "<" gives a left
                // bracket alone with no right one, and anything past the second is ignored.
                obj.SetValue(LeftBracketProperty, newValue[0].ToString());
                if (newValue.Length > 1)
                {
                    obj.SetValue(RightBracketProperty, newValue[1].ToString());
                }
                else
                {
                    obj.SetValue(RightBracketProperty, null);
                }
            }
            else
            {
                obj.SetValue(LeftBracketProperty, null);
                obj.SetValue(RightBracketProperty, null);
            }
            // InBrackets is set last and only here, so it is true exactly when Brackets is
            // non-empty and it matches the bracket strings set above.
            obj.SetValue(InBracketsProperty, hasBrackets);
        }

        /// <summary>
        /// Gets or sets a string containing the left and optional right bracket used to arround the value 
        /// when not in Edit mode 
        /// </summary>
        public string Brackets
        {
            get { return (string)this.GetValue(BracketsProperty); }
            set { this.SetValue(BracketsProperty, value); }
        }

        /// <summary>
        /// Gets whether Brackets is non-empty 
        /// </summary>
        public bool InBrackets
        {
            get { return (bool)this.GetValue(InBracketsProperty); }
        }

        /// <summary>
        /// Gets the left bracket string immediately preceding the value 
        /// Is empty if the Brackets property is empty 
        /// </summary>
        public string LeftBracket
        {
            get { return (string)this.GetValue(LeftBracketProperty); }
        }

        /// <summary>
        /// Gets the right bracket string immediately following the value 
        /// Is empty if the Brackets property is empty 
        /// </summary>
        public string RightBracket
        {
            get { return (string)this.GetValue(RightBracketProperty); }
        }

        public Thickness EditorBorderThickness
        {
            get { return (Thickness)this.GetValue(EditorBorderThicknessProperty); }
            set { this.SetValue(EditorBorderThicknessProperty, value); }
        }

        public Thickness EditorPadding
        {
            get { return (Thickness)this.GetValue(EditorPaddingProperty); }
            set { this.SetValue(EditorPaddingProperty, value); }
        }

        /// <summary>
        /// Gets the text box used to edit the value
        /// </summary>
        public TextBox Editor
        {
            get { return __Editor; }
        }

        #endregion

        #region Private Methods - Control Loading

        private void EditableInt_Click(object sender, RoutedEventArgs e)
        {
            this.IsInEditMode = true;
        }

        #endregion

        #region Query event for additional value verification/error reporting hook

        /// <summary>
        /// The handler returns whether the value is acceptable and may set errorString to the text
        /// shown in the tooltip. With no handler attached, HasValue is never set here.
        /// </summary>
        public delegate bool VerifyValueHandler(Object sender, int value, ref string errorString);

        /// <summary>
        /// Event to be called when the currently edited value is verified
        /// </summary>
        public event VerifyValueHandler VerifyValue;

        #endregion

        #region End Edit event for notification

        public event EventHandler EditingEnded;

        #endregion

        void OnThisGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the control anywhere, including by keyboard navigation, switches to the
            // editor. Its visibility change then selects the text and moves focus into it.
            this.IsInEditMode = true;
        }

        #region Editing state related functions

        private void EndEditMode()
        {
            this.IsInEditMode = false;

            // Update the Value property as a final data validation check
            BindingExpression binding = this.__Editor.GetBindingExpression(TextBox.TextProperty);
            // Pushes the editor text into Value now, so text that never became an int leaves the
            // binding in error and shows up in HasError below. IsInEditMode is cleared first, so
            // the TextBox is already collapsing while this runs.
            binding.UpdateSource();

            // If it couldn't be converted, mark the value we have as being as verified invalid
            // (Just really to change values bound to things like a DataGrid that enables completion of a row based on this result)
            if (binding.HasError)
            {
                this.HasValue = false;
            }

            // Earlier revisions tried to revert to the previous value upon an invalid number but 
            //   TextBoxes convert values back to digits like crazy to the display , sometimes resulting in
            //   cases where the binding value is correctly updated but the displayed value shows something else til loss of focus
            //   E.g. Hitting Esc to close the control will not roll back the editor value because of this
            //   So instead don't give any indication that the value isn't valid and introduce a method to verify content

            // Close any tooltips open since we're no longer here
            var tp = __Editor.ToolTip as ToolTip;
            if (tp != null)
            {
                tp.IsOpen = false;
            }

            __Editor.ToolTip = null;

            // Notify outside users that editing is ending
            // (Note this is notified of all exits, even ones where the value does not pass the verification test in EditableInt_TextChanged)
            if (EditingEnded != null)
            {
                EditingEnded(this, EventArgs.Empty);
            }
        }

        void EditableInt_TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EndEditMode();
        }

        void EditableInt_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape commits like Enter, because the binding has already been updated on each
            // keystroke. Tab ends editing here before focus moves on.
            if (e.Key == Key.Enter || e.Key == Key.Escape || e.Key == Key.Tab)
            {
                EndEditMode();
            }
        }

        void EditableInt_Activate(object sender)
        {
            var control = sender as TextBox;
            if (control != null)
            {
                control.SelectAll();
                // The text is selected before focus so the first keystroke replaces the whole
                // number.
                control.Focus();
            }

            InvokeVerifyValue();
        }

        /// <summary>
        /// Runs each time edit mode makes the editor visible. Loaded alone fires only once, but
        /// edit mode can be entered many times.
        /// </summary>
        void EditableInt_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                EditableInt_Activate(sender);
            }
        }

        void EditableInt_TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            EditableInt_Activate(sender);
        }

        void EditableInt_TextChanged(object sender, TextChangedEventArgs args)
        {
            InvokeVerifyValue();
        }

        void InvokeVerifyValue()
        {
            if (VerifyValue != null)
            {
                var tp = __Editor.ToolTip as ToolTip;

                // Validate the value
                string message = null;
                // The hook decides HasValue on every check, and that drives both the display
                // fallback text and the FallbackValue copy in OnHasValueChanged. Value is read as
                // the binding last stored it, so text that fails to convert leaves the previous
                // int being verified.
                this.HasValue = VerifyValue(this, this.Value, ref message);

                // Open up a message bubble via a tooltip if the value isn't valid
                // Replace the existing one if the text is different or there isn't one
                if ((_lastValueErrorMessage != message) || (tp == null))
                {
                    // The tooltip needs replacing if there is an error message
                    if (!string.IsNullOrEmpty(message))
                    {
                        // Replace the tooltip
                        if (tp != null)
                        {
                            tp.IsOpen = false;
                        }

                        tp = new ToolTip
                        {
                            Content = message,
                        };
                        __Editor.ToolTip = tp;
                        tp.PlacementTarget = __Editor;
                        tp.Placement = PlacementMode.Bottom;
                        // A tooltip is opened only while the editor is visible. Opening it on a
                        // collapsed editor would float a bubble with nothing under it.
                        tp.IsOpen = __Editor.IsVisible;
                    }
                    else
                    {
                        // Kill the older tooltip since the value is now good
                        if (tp != null)
                        {
                            tp.IsOpen = false;
                        }
                        __Editor.ToolTip = null;
                    }

                    // Save the last message sent up for later oomparison
                    _lastValueErrorMessage = message;
                }

                // Open up already created tooltips if they are not already rendered
                tp = __Editor.ToolTip as ToolTip;
                if ((tp != null) && (!tp.IsOpen))
                {
                    tp.IsOpen = __Editor.IsVisible;
                }
            }
        }

        #endregion
    }
}
