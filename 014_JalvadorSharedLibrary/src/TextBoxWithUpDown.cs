using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base class for text boxes that support IncreaseValue and DecreaseValue routed commands,
    /// that are represented by up and down arrow buttons on the text box.
    /// </summary>
    public class TextBoxWithUpDown : TextBox
    {
        static readonly Type _myType = typeof(TextBoxWithUpDown);

        #region Public Fields

        /// <summary>
        /// Command to usage to increase the value in the text box
        /// </summary>
        public static readonly RoutedCommand Cmd_IncreaseValue = new RoutedCommand("Cmd_IncreaseValue", _myType);

        /// <summary>
        /// Command to usage to decrease the value in the text box
        /// </summary>
        public static readonly RoutedCommand Cmd_DecreaseValue = new RoutedCommand("Cmd_DecreaseValue", _myType);

        #endregion

        #region Public Properties

        /// <summary>
        /// Determines whether the Up/Down buttons are enabled even when the textbox is read-only
        /// </summary>
        public static readonly DependencyProperty EnableUpDownWhenReadOnlyProperty =
            DependencyProperty.Register("EnableUpDownWhenReadOnly", typeof(bool), _myType);

        public bool EnableUpDownWhenReadOnly
        {
            get { return (bool)GetValue(TextBoxWithUpDown.EnableUpDownWhenReadOnlyProperty); }
            set { SetValue(TextBoxWithUpDown.EnableUpDownWhenReadOnlyProperty, value); }
        }

        #endregion

        #region Construction

        public TextBoxWithUpDown()
            : base()
	    {
            // Both points start at Int16.MinValue, a value no real click is expected to record.
            // Nothing is compared against them until a button click overwrites them.
            _mouseClick = new User32.POINT() { X = Int16.MinValue, Y = Int16.MinValue };
            _clickTopLeft = new System.Windows.Point(Int16.MinValue, Int16.MinValue);
            LayoutUpdated += TextBoxWithUpDown_LayoutUpdated;
            System.Windows.RoutedEventHandler Loaded_eh = null;
            Loaded_eh = (object o, RoutedEventArgs e) =>
            {
                // Remove before add so the handler is attached exactly once. On first load the
                // constructor has already attached it; after an unload it has been removed.
                LayoutUpdated -= TextBoxWithUpDown_LayoutUpdated;
                LayoutUpdated += TextBoxWithUpDown_LayoutUpdated;
            };
            Loaded += Loaded_eh;
            RoutedEventHandler unloaded_eh = null;
            unloaded_eh = (object o, RoutedEventArgs e) =>
            {
                // Forget the clicked button on unload so a later load never moves the cursor
                // relative to an old click.
                _clickedBtn = null;
                LayoutUpdated -= TextBoxWithUpDown_LayoutUpdated;
            };
            Unloaded += unloaded_eh;
        }
        #endregion


        #region Mouse 'stickiness'

        User32.POINT _mouseClick;
        System.Windows.Point _clickTopLeft;
        ButtonBase _clickedBtn;
        bool _stickyMouse = true;

        #region Private Methods

        void TextBoxWithUpDown_LayoutUpdated(object sender, EventArgs e)
        {
            MoveTheMouseRealtiveToTheButton();
        }

        #endregion


        #region Public Methods

        public bool StickyMouseButton
        {
            get { return _stickyMouse; }
            set { _stickyMouse = value; }
        }

        /// <summary>
        /// After an up/down click, if the clicked button moves on screen while the cursor stays
        /// where it was, the cursor is moved by the same offset so it stays on the button. Example:
        /// the button's top-left goes from (100,200) to (100,230), so the cursor moves 30 pixels
        /// down.
        /// </summary>
        private void MoveTheMouseRealtiveToTheButton()
        {
            if (_stickyMouse && _clickedBtn != null)
            {
                // A hidden button has no on-screen position to follow, so nothing is moved.
                if ((_clickedBtn.IsVisible) == false)
                {
                    return;
                }
                User32.POINT pt = new User32.POINT();
                User32.GetCursorPos(ref pt);
                // Act only while the cursor is exactly where it was at the click or the last
                // adjustment. Any movement by the user ends the stickiness for that click.
                if (pt.X == _mouseClick.X && pt.Y == _mouseClick.Y)
                {
                    System.Windows.Point p = _clickedBtn.PointToScreen(new System.Windows.Point(0, 0));

                    // Now check if the mouse needs to be moved due to button being moved

                    int xAdjust = (int)(p.X - _clickTopLeft.X);
                    int yAdjust = (int)(p.Y - _clickTopLeft.Y);
                    if (xAdjust != 0 || yAdjust != 0)
                    {
                        pt.X += xAdjust;
                        pt.Y += yAdjust;
                        // The reference points advance only when the cursor really moved. If the
                        // move fails, the same offset is tried again on the next layout pass.
                        if (User32.SetCursorPos(pt.X, pt.Y))
                        {
                            _mouseClick = pt;
                            _clickTopLeft = p;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the size of the textbox changes - need this to reposition the mouse
        /// relative to the buttons 
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
                base.OnRenderSizeChanged(sizeInfo);
                // A size change can shift the buttons without a LayoutUpdated that matters here,
                // so the cursor is checked again.
                MoveTheMouseRealtiveToTheButton();
            }

        #endregion

        #endregion


        #region Template

        /// <summary>
        /// Get the template from a file, input to the TextBox at PART_ContentHost
        /// This is just a default template as we are not editing existing xaml files
        /// </summary>
        /// <param name="oldTemplate">prev template</param>
        /// <param name="newTemplate">new template</param>
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);
            TemplateInserter.InsertTemplate(this, "PART_ContentHost", "/JalvadorSharedLibrary;component/Resources/TextBoxWithUpDownCTI.xml");
        }

        /// <summary>
        /// Need to hook up events at the last stage as some controls
        /// within the template are created lazily.
        /// This function gets called once all the template is loaded in 
        /// OnTemplateChanged() - above.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A missing part gives null, which AttachButtonEvents skips. A part that is not a
            // ButtonBase makes this cast throw.
            ButtonBase btnUp = (ButtonBase)Template.FindName("PART_UpButton", this);
            AttachButtonEvents(btnUp);
            ButtonBase btnDown = (ButtonBase)Template.FindName("PART_DownButton", this);
            AttachButtonEvents(btnDown);

        }

        private void AttachButtonEvents(ButtonBase button)
        {
            if (button != null)
            {
                // Make sure there's no previous handler around
                button.Click -= Button_Click;
                // OnApplyTemplate can run more than once for the same button; removing first keeps
                // exactly one handler.
                button.Click += Button_Click;

                button.Unloaded -= Button_Unloaded;
                button.Unloaded += Button_Unloaded;
            }
        }

        void Button_Unloaded(object sender, RoutedEventArgs e)
        {
            ButtonBase button = sender as ButtonBase;
            if (button != null)
            {
                button.Click -= Button_Click;
                button.Unloaded -= Button_Unloaded;
                button.Loaded -= Button_Loaded;
                button.Loaded += Button_Loaded;
                // A button leaving the tree must not stay the target for cursor moves.
                if (button == _clickedBtn)
                    _clickedBtn = null;
            }
        }

        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
            ButtonBase button = sender as ButtonBase;
            if (button != null)
            {
                button.Loaded -= Button_Loaded;
                AttachButtonEvents(button);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _clickedBtn = sender as ButtonBase;
            if (_clickedBtn != null)
            {
                // The button origin and the cursor position are both taken at click time. Later
                // moves are measured against this pair.
                _clickTopLeft = _clickedBtn.PointToScreen(new System.Windows.Point(0, 0));
                User32.GetCursorPos(ref _mouseClick);
            }
        }

        #endregion
    }

    /// <summary>
    /// Extended TextBox that has up and down in and decrementing buttons in it
    /// This class handle linear progression - incrementing in using step
    /// </summary>
    public abstract class TextBoxWithUpDownLinear<T> : TextBoxWithUpDown
    {
        static readonly Type _myType = typeof(TextBoxWithUpDownLinear<T>);

        #region Public Properties

        //don't want to do this in general for TextBoxWithUpDown as the string could be non-numeric
        static object CoerceValueCallback(System.Windows.DependencyObject d, object baseValue)
        {
            TextBoxWithUpDownLinear<T> tbwud = d as TextBoxWithUpDownLinear<T>;
            if (tbwud != null && baseValue is T)
            {
                return tbwud.CoerceValue((T)baseValue);
            }
            return baseValue;
        }
        object CoerceValue(T baseValue)
        {
            // Clamps into [MinValue, MaxValue]. Example: Min 0, Max 10, value 15 gives 10. If
            // MinValue is greater than MaxValue, the result is always MaxValue.
            return Min(Max(baseValue, this.MinValue), this.MaxValue);
        }
        /// <summary>
        /// Gets/sets the T value for this control
        /// This value is two way bound to the Text property of the control 
        /// </summary>
        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), _myType,
            new FrameworkPropertyMetadata(
                default(T),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                null,
                new CoerceValueCallback(CoerceValueCallback)
                )
            );

        public T MinValue
        {
            get { return (T)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }


        // Using a DependencyProperty as the backing store for MinValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(T), _myType);


        public T MaxValue
        {
            get { return (T)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }


        // Using a DependencyProperty as the backing store for MaxValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(T), _myType);

        public T Step
        {
            get { return (T)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Step.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(T), _myType);

        #endregion
        static TextBoxWithUpDownLinear()
        {
            CommandManager.RegisterClassCommandBinding(_myType, new CommandBinding(Cmd_IncreaseValue,
                                                                                   Cmd_IncreaseValueExecuted,
                                                                                   Cmd_IncreaseValueCanExecute));
            CommandManager.RegisterClassCommandBinding(_myType, new CommandBinding(Cmd_DecreaseValue,
                                                                                   Cmd_DecreaseValueExecuted,
                                                                                   Cmd_DecreaseValueCanExecute));

        }
        #region Construction

        public TextBoxWithUpDownLinear()
            : base()
        {
            // Bind the value and text property

            this.SetBinding(ValueProperty, new Binding("Text") { Source = this });

        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            switch (e.Property.Name)
            {
                case "MinValue":
                case "MaxValue":
                    // This is DependencyObject.CoerceValue on the property, which runs
                    // CoerceValueCallback. It pulls the current Value inside the new limits.
                    CoerceValue(ValueProperty);
                    break;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// The arithmetic is abstract so the generic stepping and clamping work for any T a
        /// subclass supports.
        /// </summary>
        protected abstract T Min(T v1, T v2);
        protected abstract T Max(T v1, T v2);
        protected abstract T Plus(T v1, T v2);
        protected abstract T Minus(T v1, T v2);
        protected abstract Boolean Less(T v1, T v2);

        static void Cmd_IncreaseValueExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TextBoxWithUpDownLinear<T> source = sender as TextBoxWithUpDownLinear<T>;

            // Adds Step, then caps at MaxValue. Example: Value 9, Step 5, MaxValue 10 gives 10.
            source.Value = source.Min(source.MaxValue, source.Plus(source.Value, source.Step));
            e.Handled = true;
        }

        static void Cmd_IncreaseValueCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TextBoxWithUpDownLinear<T> source = sender as TextBoxWithUpDownLinear<T>;
            // Up is disabled once Value reaches MaxValue. Handled stops the query from routing
            // further.
            e.CanExecute = source != null && source.Less(source.Value, source.MaxValue);
            e.Handled = true;
        }

        static void Cmd_DecreaseValueExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TextBoxWithUpDownLinear<T> source = sender as TextBoxWithUpDownLinear<T>;

            // Subtracts Step, then floors at MinValue. Example: Value 1, Step 5, MinValue 0 gives
            // 0.
            source.Value = source.Max(source.MinValue, source.Minus(source.Value, source.Step));
            e.Handled = true;
        }

        static void Cmd_DecreaseValueCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            TextBoxWithUpDownLinear<T> source = sender as TextBoxWithUpDownLinear<T>;
            // Down is disabled once Value reaches MinValue.
            e.CanExecute = source != null && source.Less(source.MinValue, source.Value);
            e.Handled = true;
        }

        #endregion
    }

    /// <summary>
    /// Implementation of TextBoxWithUpDownLinear that is linear for Int
    /// </summary>
    public class TextBoxWithUpDownLinearInt : TextBoxWithUpDownLinear<int>
    {
        static readonly Type _myType = typeof(TextBoxWithUpDownLinearInt);

        static TextBoxWithUpDownLinearInt()
        {
            // Defaults for int: the full int range and a step of 1.
            ValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(0));
            MinValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(int.MinValue));
            MaxValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(int.MaxValue));
            StepProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(1));
        }

        #region Implementation Methods

        protected override int Min(int v1, int v2)
        {
            return Math.Min(v1, v2);
        }
        protected override int Max(int v1, int v2)
        {
            return Math.Max(v1, v2);
        }
        protected override int Plus(int v1, int v2)
        {
            return v1 + v2;
        }
        protected override int Minus(int v1, int v2)
        {
            return v1 - v2;
        }
        protected override Boolean Less(int v1, int v2)
        {
            return v1 < v2;
        }

        #endregion
    }

    /// <summary>
    /// Implementation of TextBoxWithUpDownLinear that is linear for Double
    /// </summary>
    public class TextBoxWithUpDownLinearDouble : TextBoxWithUpDownLinear<Double>
    {
        static readonly Type _myType = typeof(TextBoxWithUpDownLinearDouble);

        static TextBoxWithUpDownLinearDouble()
        {
            ValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(0.0));
            // double.MinValue is the most negative finite double, so the default range is
            // unbounded below.
            MinValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(double.MinValue));
            MaxValueProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(double.MaxValue));
            StepProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(1.0));
        }

        #region Implementation Methods

        protected override Double Min(Double v1, Double v2)
        {
            return Math.Min(v1, v2);
        }
        protected override Double Max(Double v1, Double v2)
        {
            return Math.Max(v1, v2);
        }
        protected override Double Plus(Double v1, Double v2)
        {
            return v1 + v2;
        }
        protected override Double Minus(Double v1, Double v2)
        {
            return v1 - v2;
        }
        protected override Boolean Less(Double v1, Double v2)
        {
            return v1 < v2;
        }

        #endregion
    }
}
