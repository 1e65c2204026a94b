/*
 * Combines a calendar with a DateTime value. Picking a day replaces the date part of
 * DateTimeSelected and keeps its hour, minute and second. The value starts as the current local
 * time. MinDate and MaxDate are plain properties with no change handling here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for DateTimePicker.xaml
    /// </summary>
    public partial class DateTimePicker : UserControl
    {
        public static DependencyProperty DateTimeSelectedProperty = DependencyProperty.Register("DateTimeSelected", typeof(DateTime), typeof(DateTimePicker));
        /// <summary>
        /// Registered without metadata, so the default is DateTime's default value.
        /// </summary>
        public static DependencyProperty MinDateProperty = DependencyProperty.Register("MinDate", typeof(DateTime), typeof(DateTimePicker));
        public static DependencyProperty MaxDateProperty = DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(DateTimePicker));

        public DateTimePicker()
        {
            DateTimeSelected = DateTime.Now;
            InitializeComponent();

            __calender.SelectedDatesChanged += __calender_SelectedDatesChanged;
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            // A click on the calendar can leave mouse capture on its CalendarItem. Releasing
            // capture once the button comes up lets the next click reach other controls.
            if (Mouse.Captured is CalendarItem)
            {
                Mouse.Capture(null);
            }
        }

        private void __calender_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, SelectedDate is null and the value stays unchanged.
            // Otherwise a value at 14:30:05 becomes the chosen day at 14:30:05. Milliseconds are
            // dropped because the constructor is given none.
            if (__calender.SelectedDate != null && __calender.SelectedDate != null)
                DateTimeSelected = new DateTime(__calender.SelectedDate.Value.Year, __calender.SelectedDate.Value.Month, __calender.SelectedDate.Value.Day, DateTimeSelected.Hour, DateTimeSelected.Minute, DateTimeSelected.Second);
        }

        public DateTime DateTimeSelected
        {
            get
            {
                return (DateTime)GetValue(DateTimeSelectedProperty);
            }
            set
            {
                SetValue(DateTimeSelectedProperty, value);
            }
        }

        public DateTime MinDate
        {
            get
            {
                return (DateTime)GetValue(MinDateProperty);
            }
            set
            {
                SetValue(MinDateProperty, value);
            }
        }

        public DateTime MaxDate
        {
            get
            {
                return (DateTime)GetValue(MaxDateProperty);
            }
            set
            {
                SetValue(MaxDateProperty, value);
            }
        }
    }
}
