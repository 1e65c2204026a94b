/*
 * An editable text value shown in place, which enters edit mode on click and leaves it on Return,
 * Escape, Tab or loss of keyboard focus. Leaving edit mode pushes the editor's Text binding to its
 * source and clears HasValue if the binding reports an error. Each activation and each text change
 * raises VerifyValue. Its result sets HasValue, and its error string is shown as a tooltip below
 * the editor. Brackets is split into LeftBracket and RightBracket, and InBrackets records whether
 * any were given.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for InPlaceEditorControl.xaml
    /// </summary>
    public partial class InPlaceEditorControl : UserControl
    {
        public InPlaceEditorControl()
        {
            this.InitializeComponent();
        }

        #region Property Definitions
         /// <summary>
         /// Set from VerifyValue's result in InvokeVerifyValue, and set to false by EndEditMode
         /// when the binding has an error.
         /// </summary>
         public static readonly DependencyProperty HasValueProperty =
            DependencyProperty.Register("HasValue",
            typeof(bool),
            typeof(InPlaceEditorControl));
        /// <summary>
        /// HasValue
        /// </summary>
        public bool HasValue
        {
            get { return (bool)this.GetValue(InPlaceEditorControl.HasValueProperty); }
            set { this.SetValue(InPlaceEditorControl.HasValueProperty, value); }
        }

       /// <summary>
        /// Dependency property for Value
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
            typeof(string),
            typeof(InPlaceEditorControl),
            new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
       /// <summary>
       /// Value
       /// </summary>
        public string Value
        {
            // Binds two-way by default. VerifyValue receives this property's value, not the
            // editor's text read directly.
            get { return (string)this.GetValue(InPlaceEditorControl.ValueProperty); }
            set { this.SetValue(InPlaceEditorControl.ValueProperty, value); }
        }

        public static readonly DependencyProperty InvalidValueTextProperty =
            DependencyProperty.Register("InvalidValueText",
            typeof(object),
            typeof(InPlaceEditorControl));
        public object InvalidValueText
        {
            get { return this.GetValue(InPlaceEditorControl.InvalidValueTextProperty); }
            set { this.SetValue(InPlaceEditorControl.InvalidValueTextProperty, value); }
        }

        /// <summary>
        /// Dependency property for IsInEditMode
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode",
            typeof(bool),
            typeof(InPlaceEditorControl),
            new PropertyMetadata(false));
        /// <summary>
        /// IsInEditMode
        /// </summary>
        public bool IsInEditMode
        {
            // Defaults to false. A click sets it to true and EndEditMode sets it back to false.
            get { return (bool)this.GetValue(InPlaceEditorControl.IsInEditModeProperty); }
            set { this.SetValue(InPlaceEditorControl.IsInEditModeProperty, value); }
        }

        /// <summary>
        /// Dependency property for Brackets - this simply provides the property with a call-back that knows how to configure
        /// the control based on the provided bracket characters
        /// </summary>
        public static readonly DependencyProperty BracketsProperty =
            DependencyProperty.Register("Brackets",
            typeof(string),
            typeof(InPlaceEditorControl),
            new PropertyMetadata(null, new PropertyChangedCallback(BracketsPropertyChanged)));
        /// <summary>
        /// Brackets
        /// </summary>
        public string Brackets
        {
            // Each change runs BracketsPropertyChanged, which fills in LeftBracket, RightBracket
            // and InBrackets.
            get { return (string)this.GetValue(InPlaceEditorControl.BracketsProperty); }
            set { this.SetValue(InPlaceEditorControl.BracketsProperty, value); }
        }

        /// <summary>
        /// Processes a change in bracket paramters and updates exposed sub-properties for the summary binding.
        /// Summary element visibility is controlled by binding to DependencyProperty(InBracketsProperty) in style-scope.
        /// Summary element data is bound to DependencyPropery(LeftBracketProperty) and optionally (RightBracketProperty) also in style-scope.
        /// </summary>
        private static void BracketsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // "()" gives LeftBracket "(" and RightBracket ")". "[" gives LeftBracket "[" and
            // RightBracket null. Null or "" clears both and sets InBrackets false. Characters
            // after the second are ignored, so "<>!" acts like "<>".
            InPlaceEditorControl ctrl = d as InPlaceEditorControl;
            string s = e.NewValue as string;
            bool haveContent = !(string.IsNullOrEmpty(s));
            if (haveContent)
            {
                ctrl.SetValue(InPlaceEditorControl.LeftBracketProperty, s[0].ToString());
                if (s.Length > 1)
                {
                    ctrl.SetValue(InPlaceEditorControl.RightBracketProperty, s[1].ToString());
                }
                else
                {
                    ctrl.SetValue(InPlaceEditorControl.RightBracketProperty, null);
                }
            }
            else
            {
                ctrl.SetValue(InPlaceEditorControl.LeftBracketProperty, null);
                ctrl.SetValue(InPlaceEditorControl.RightBracketProperty, null);
            }

            ctrl.SetValue(InPlaceEditorControl.InBracketsProperty, haveContent);
        }


        public static readonly DependencyProperty InBracketsProperty =
            DependencyProperty.Register("InBrackets",
            typeof(bool),
            typeof(InPlaceEditorControl),
            new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// InBrackets
        /// </summary>
        public bool InBrackets
        {
            // The CLR wrapper has only a getter; BracketsPropertyChanged writes the value through
            // SetValue.
            get { return (bool)this.GetValue(InPlaceEditorControl.InBracketsProperty); }
        }


        public static readonly DependencyProperty LeftBracketProperty =
            DependencyProperty.Register("LeftBracket",
            typeof(string),
            typeof(InPlaceEditorControl),
            new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// LeftBracket
        /// </summary>
        public string LeftBracket
        {
            get { return (string)this.GetValue(InPlaceEditorControl.LeftBracketProperty); }
        }

        public static readonly DependencyProperty RightBracketProperty =
            DependencyProperty.Register("RightBracket",
            typeof(string),
            typeof(InPlaceEditorControl),
            new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// RightBracket
        /// </summary>
        public string RightBracket
        {
            get { return (string)this.GetValue(InPlaceEditorControl.RightBracketProperty); }
        }

        public static readonly DependencyProperty EditorBorderThicknessProperty =
            DependencyProperty.Register("EditorBorderThickness",
            typeof(Thickness),
            typeof(InPlaceEditorControl),
            new PropertyMetadata(default(Thickness)));
        public Thickness EditorBorderThickness
        {
            get { return (Thickness)this.GetValue(InPlaceEditorControl.EditorBorderThicknessProperty); }
            set { this.SetValue(InPlaceEditorControl.EditorBorderThicknessProperty, value); }
        }


        /// <summary>
        /// Exposes the TextBox named __Editor in markup.
        /// </summary>
        public TextBox Editor
        {
            get { return this.__Editor; }
        }
        #endregion

        #region Event handling
        /// <summary>
        /// A click only switches edit mode on.
        /// </summary>
        private void InPlaceEditor_Click(object sender, RoutedEventArgs e)
        {
            this.IsInEditMode = true;
        }

        /// <summary>
        /// Edit mode is switched off before the Text binding is pushed to its source. Any error
        /// tooltip is then closed and removed so it does not stay on screen.
        /// </summary>
        private void EndEditMode()
        {
            this.IsInEditMode = false;
            System.Windows.Data.BindingExpression b = 
                this.__Editor.GetBindingExpression(TextBox.TextProperty);
            // Forces the write even if the binding's own update trigger has not fired yet.
            b.UpdateSource();
            if (b.HasError)
            {
                // Only a binding error changes HasValue here; success does not set it to true.
                this.HasValue = false;
            }
            ToolTip t = this.__Editor.ToolTip as ToolTip;
            if (t != null)
            {
                t.IsOpen = false;
            }
            this.__Editor.ToolTip = null; 
        }

        private void InPlaceEditor_TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.EndEditMode();
        }

        private void InPlaceEditor_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape commits like Return and Tab, because EndEditMode always calls UpdateSource.
            if (e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.Tab)
            {
                this.EndEditMode();
            }
        }

        /// <summary>
        /// Selects all the text and takes focus, so typing replaces the old value. It then
        /// validates at once, so an error shows as soon as editing starts. A sender that is not a
        /// TextBox skips the focus step but is still validated.
        /// </summary>
        private void InPlaceEditor_Activate(object sender)
        {
            TextBox t = sender as TextBox;
            if (t != null)
            {
                t.SelectAll();
                t.Focus();
            }
            this.InvokeVerifyValue();
        }

        private void InPlaceEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only becoming visible activates the editor; hiding it does nothing.
            if ((bool)e.NewValue)
            {
                this.InPlaceEditor_Activate(sender);
            }
        }

        private void InPlaceEditor_TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded also activates, since IsVisibleChanged fires only on a change and not for an
            // editor already visible at load.
            this.InPlaceEditor_Activate(sender);
        }

        private void InPlaceEditor_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs args)
        {
            this.InvokeVerifyValue();
        }
        #endregion
        #region Validation event support
        /// <summary>
        /// Returns whether the value is acceptable. errorString starts as null, and a handler sets
        /// it to the message to display.
        /// </summary>
        public delegate bool VerifyValueHandler(object sender, string value, ref string errorString);
        public event VerifyValueHandler VerifyValue;

        /// <summary>
        /// Does nothing with no subscribers. The tooltip is rebuilt only when the message differs
        /// from the last one or the editor has no ToolTip; otherwise the existing one is reused. If
        /// a handler returns false with the same message twice, the first call creates the tooltip
        /// and the second only makes sure it is open.
        /// </summary>
        private void InvokeVerifyValue()
        {
            if (this.VerifyValue != null)
            {
                // Perform the validation work.
                System.Windows.Controls.ToolTip t = this.__Editor.ToolTip as System.Windows.Controls.ToolTip;
                string error = null;
                // With several subscribers, the multicast call returns only the last handler's
                // result, and all handlers share the same error reference.
                HasValue = this.VerifyValue(this, this.Value, ref error);
                // A null tooltip forces a rebuild even when the message is unchanged, for example
                // after EndEditMode has removed it.
                if ((_lastValueErrorMessage != error) || t == null)
                {
                    if (!(string.IsNullOrEmpty(error)))
                    {
                        if (t != null)
                        {
                            // The old tooltip is closed before being replaced, so it does not stay
                            // on screen.
                            t.IsOpen = false;
                        }
                        t = new System.Windows.Controls.ToolTip();
                        t.Content = error;
                        this.__Editor.ToolTip = t;
                        t.PlacementTarget = this.__Editor;
                        t.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        // Opens only while the editor is visible, so validating a hidden editor
                        // shows nothing.
                        t.IsOpen = this.__Editor.IsVisible;
                    }
                    else
                    {
                        if (t != null)
                        {
                            t.IsOpen = false;
                        }
                        // A null or empty error removes the tooltip.
                        this.__Editor.ToolTip = null;
                    }
                    _lastValueErrorMessage = error;
                }
                // Read again because the branch above may have replaced or removed the tooltip.
                t = this.__Editor.ToolTip as System.Windows.Controls.ToolTip;
                if (t != null && t.IsOpen == false)
                {
                    // Reopens an existing error tooltip that had been closed, as long as the
                    // editor is visible.
                    t.IsOpen = this.__Editor.IsVisible;
                }
            }
        }

        /// <summary>
        /// The error message from the last check that changed the tooltip; it starts as null.
        /// </summary>
        private string _lastValueErrorMessage;
        #endregion
    }
}
