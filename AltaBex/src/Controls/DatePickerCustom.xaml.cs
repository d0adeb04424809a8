using System;
using System.Windows;
using System.Windows.Controls;

namespace AltaBex.Controls
{
    /// <summary>
    /// Interaction logic for DatePickerCustom.xaml
    /// </summary>
    public partial class DatePickerCustom : UserControl
    {
        public DatePickerCustom()
        {
            InitializeComponent();
            PART_DatePickerCustom.SelectedDateChanged += OnInternalDatePickerSelectedDateChanged;
        }

        public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register(nameof(Caption), typeof(string), typeof(DatePickerCustom));
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public static readonly DependencyProperty SelectedDateProperty =
        DependencyProperty.Register(nameof(SelectedDate), typeof(DateTime?), typeof(DatePickerCustom), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged));
        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectedDateChanged;

        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DatePickerCustom)?.OnSelectedDateChanged((DateTime?)e.NewValue);
        }

        protected virtual void OnSelectedDateChanged(DateTime? newValue)
        {
            if (SelectedDateChanged != null)
            {
                var oldValue = SelectedDate;
                var selectionChargedEventArg = new SelectionChangedEventArgs(DatePicker.SelectedDateChangedEvent, new DateTime?[] { newValue }, new DateTime?[] { oldValue });
                SelectedDateChanged(this, selectionChargedEventArg);
            }
            PART_DatePickerCustom.SelectedDate = newValue;
        }

        private void OnInternalDatePickerSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedDate = PART_DatePickerCustom.SelectedDate;
            OnSelectedDateChanged(SelectedDate);
        }
    }
}
