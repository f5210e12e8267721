namespace Selroto.UI.Styles.Behaviors
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// extends a datepicker with multicolumn behavior.
    /// </summary>
    /// <remarks>
    /// this behavior can be instantiated on any <see cref="CalendarItem"/>.
    /// therefor it can be included in a <see cref="DatePicker"/>, in a <see cref="Calendar"/> or in simple time picker controls. 
    /// </remarks>
    public class DatePickerMultiColumn : BehaviorBase<DatePickerMultiColumn>
    {
        #region parameters
        /// <summary>
        /// The year button at this index holds the selected year; with six visible years, the
        /// selected year 2020 shows 2017 to 2022 with 2020 in the fourth row.
        /// </summary>
        private const int SelectedYearIndex = 3;
        /// <summary>
        /// Must match the number of year radio buttons in PART_Years, since the year loops index
        /// the button list up to this count.
        /// </summary>
        private const int VisibleYears = 6;
        #endregion

        #region fields

        // calendar found in the parent control
        private CalendarItem calendar;

        // the months panel
        private Grid monthsGrid;

        // the years panel
        private Grid yearGrid;

        // control used to increment.decrement month 
        private Button nextButton;
        private Button previousButton;

        // control used to go today
        private Button todayButton;

        // parent-agnostic facade sets the selected date
        private Action<DateTime> setSelectedDate;

        // parent-agnostic facade gets the currently selected date
        private Func<DateTime> getSelectedDate;

        // parent agnostic facade getting the start of the display range
        private Func<DateTime?> getDisplayStart;

        // parent agnostic facade getting the end of the display range
        private Func<DateTime?> getDisplayEnd;

        // parent agnostic facade setting the display date
        private Action<DateTime> setDisplayDate;

        // all month buttons
        private List<RadioButton> monthButtons;

        // all year buttons
        private List<RadioButton> yearButtons;

        // true if changing year button are not cause by the exterior
        private bool internalSelection;

        // allows the user to enter the year using keyboard
        private TextBox yearTextBox;

        // attached property parent unhook logic
        private Action unSubscribe;

        #endregion

        #region properties

        /// <summary>
        /// when true, attaches multicolumn behavior on the parent <see cref="CalendarItem"/>.
        /// </summary>
        public static readonly DependencyProperty UseExtendedDatePickerProperty =
            DependencyProperty.RegisterAttached("UseExtendedDatePicker", typeof(bool), typeof(DatePickerMultiColumn),
                new PropertyMetadata(false, OnPropertiesChanged));

        #endregion

        #region methods

        /// <summary>
        /// gets the current value of <see cref="UseExtendedDatePickerProperty"/>
        /// </summary>
        /// <param name="obj">parent object</param>
        /// <returns></returns>
        public static bool GetUseExtendedDatePicker(DependencyObject obj)
        {
            return (bool)obj.GetValue(UseExtendedDatePickerProperty);
        }

        /// <summary>
        /// sets the value of <see cref="UseExtendedDatePickerProperty"/>
        /// </summary>
        /// <param name="obj">parent object</param>
        /// <param name="value">new value</param>
        public static void SetUseExtendedDatePicker(DependencyObject obj, bool value)
        {
            obj.SetValue(UseExtendedDatePickerProperty, value);
        }

        /// <summary>
        /// called when the behavior is attached.
        /// </summary>
        /// <remarks>
        /// the behavior is instantiated and attached in the datepicker control template. 
        /// </remarks>
        protected override void OnAttach()
        {
            base.OnAttach();
            // The behavior only works when its owner is a CalendarItem; any other owner leaves
            // every facade unset and nothing hooked.
            this.calendar = this.Owner as CalendarItem;
            if (this.calendar == null) return; // if not in a calendar dropdown, doesnt do anything

            // find the parent datepicker
            var parentDatePicker = this.FindDatePicker();
            if (parentDatePicker != null)
            {
                // work with date picker
                parentDatePicker.SelectedDateChanged += this.DatePickerSelectedDateChanged;
                // Stored so detaching removes the same handler that was added here.
                this.unSubscribe = () => parentDatePicker.SelectedDateChanged -= this.DatePickerSelectedDateChanged;
                // Dates picked through the month, year or today buttons are clamped to the
                // picker's display range before being applied.
                this.setSelectedDate = (date) => parentDatePicker.SelectedDate = this.EnforceAllowedDate(date);
                // With no selection, today stands in, so month and year buttons still have a date
                // to move from.
                this.getSelectedDate = () => parentDatePicker.SelectedDate ?? DateTime.Today;
                this.getDisplayStart = () => parentDatePicker.DisplayDateStart;
                this.getDisplayEnd = () => parentDatePicker.DisplayDateEnd;
                this.setDisplayDate = (date) => parentDatePicker.DisplayDate = date;
            }
            else
            {
                // or a calendar
                var parentCalendar = this.calendar.FindVisualAncestor<System.Windows.Controls.Calendar>();
                if (parentCalendar != null)
                {
                    this.setSelectedDate = (date) =>
                    {
                        var enforcedDate = this.EnforceAllowedDate(date);
                        parentCalendar.SelectedDate = enforcedDate;
                        // Setting the display date as well makes the calendar jump to the clamped
                        // date, which then raises DisplayDateChanged and refreshes the buttons.
                        parentCalendar.DisplayDate = enforcedDate;
                    };
                    parentCalendar.DisplayDateChanged += this.CalendarDisplayDateChanged;
                    this.unSubscribe = () => parentCalendar.DisplayDateChanged -= this.CalendarDisplayDateChanged;
                    this.getSelectedDate = () => parentCalendar.SelectedDate ?? DateTime.Today;
                    this.getDisplayStart = () => parentCalendar.DisplayDateStart;
                    this.getDisplayEnd = () => parentCalendar.DisplayDateEnd;
                    this.setDisplayDate = (date) => parentCalendar.DisplayDate = date;
                }
                else
                {
                    // or somewhere else
                    this.setSelectedDate = (date) =>
                    {
                        // do nothing
                    };
                    // In this branch there is no display range and no display date to set.
                    this.getSelectedDate = () => DateTime.Now;
                    this.getDisplayStart = () => null;
                    this.getDisplayEnd = () => null;
                    this.setDisplayDate = (date) => { };
                }
            }

            
            // Tab inside the calendar is redirected to the year text box by this handler.
            this.calendar.KeyDown += this.CalendarKeyUp;

            // Month and year buttons must be configured before UpdateDisplayDates so their enabled
            // state is computed against the current range.
            this.FindAndConfigureMonthButtons();
            this.FindAndConfigureYearButtons();
            this.FindAndConfigureYearTextBox();

            // update buttons start of end range
            this.UpdateDisplayDates(this.getSelectedDate());
        }

        /// <summary>
        /// called when the behavior is detached.
        /// </summary>
        protected override void OnDetach()
        {
            base.OnDetach();

            if (this.calendar == null) return;

            if (this.monthsGrid != null)
            {
                if (this.monthButtons != null)
                {
                    foreach (var monthButton in this.monthButtons)
                    {
                        monthButton.Click -= this.MonthClick;
                    }
                }
                this.monthButtons = null;
                this.monthsGrid = null;
                // The navigation buttons are only hooked when PART_Months exists, so they are
                // unhooked inside the same check.
                this.nextButton.Click -= this.NextMonthClick;
                this.previousButton.Click -= this.PreviousMonthClick;
                this.todayButton.Click -= this.TodayClick;
            }
            if (this.yearGrid != null)
            {
                foreach (var yearButton in this.yearButtons)
                {
                    yearButton.Click -= this.YearButtonOnClick;
                }
                this.yearGrid = null;
                this.yearButtons = null;
            }
            this.calendar.KeyDown -= this.CalendarKeyUp;
            if (this.yearTextBox != null)
            {
                this.yearTextBox.KeyDown -= this.YearTextBoxKeyDown;
                this.yearTextBox.PreviewTextInput -= this.YearTextInput;
            }

            // Removes the parent picker or calendar event handler registered in OnAttach.
            if (this.unSubscribe != null) unSubscribe();
        }

        private static void OnPropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a true value attaches; false or any non-bool value detaches.
            if (e.NewValue is bool && (bool)e.NewValue)
            {
                GetOrAttach(d as FrameworkElement);
            }
            else
            {
                Detach(d as FrameworkElement);
            }
        }

        private void CalendarDisplayDateChanged(object sender, CalendarDateChangedEventArgs calendarDateChangedEventArgs)
        {
            this.SetYearButtonTextsAndSelection();

            // update selected month index
            var selectedDateMonth = this.getSelectedDate().Month;
            // Month buttons are in calendar order, so month 1 maps to index 0.
            if (this.monthButtons != null) this.monthButtons[selectedDateMonth - 1].IsChecked = true;

            // update button ranges
            this.UpdateDisplayDates(calendarDateChangedEventArgs.AddedDate);
        }

        private void UpdateDisplayDates(DateTime? displayDate = null)
        {
            // update month button start/end display range
            var startDisplay = this.getDisplayStart();
            var endDisplay = this.getDisplayEnd();

            // With no display date given, the current moment is shown.
            this.setDisplayDate(displayDate ?? DateTime.Now);
            if (this.monthButtons != null)
            {
                var displayYear = (displayDate ?? DateTime.Now).Year;

                for (var i = 0; i < this.monthButtons.Count; i++)
                {
                    // A month stays enabled if any of its days overlaps the display range; with a
                    // range starting 15 March, March stays enabled because 31 March is after the
                    // start.
                    var lastMonthDay = new DateTime(displayYear, i + 1, DateTime.DaysInMonth(displayYear, i + 1));
                    var firstMonthDay = new DateTime(displayYear, 1 + i, 1);

                    this.monthButtons[i].IsEnabled =
                        (startDisplay == null || lastMonthDay >= startDisplay.Value) &&
                        (endDisplay == null || firstMonthDay <= endDisplay.Value);
                }
            }
            if (this.yearButtons != null)
            {
                // update year button "snap" zone
                foreach (var yearButton in this.yearButtons)
                {
                    // Year buttons hold an int as content; parsing its text assumes it is always a
                    // plain integer.
                    var year = int.Parse(yearButton.Content.ToString());
                    // Year buttons are compared only by year, so a range starting mid-year still
                    // enables that year.
                    var isMinimum = startDisplay == null || year >= startDisplay.Value.Year;
                    var isMaximum = endDisplay == null || year <= endDisplay.Value.Year;
                    yearButton.IsEnabled = isMinimum && isMaximum;
                }
            }
        }

        private void DatePickerSelectedDateChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            this.SetYearButtonTextsAndSelection();

            // update selected month index
            var selectedDateMonth = this.getSelectedDate().Month;
            // Month buttons may be absent when the template lacks PART_Months.
            if (this.monthButtons != null) this.monthButtons[selectedDateMonth - 1].IsChecked = true;
        }

        /// <summary>
        /// find the month buttons and initializes them.
        /// </summary>
        private void FindAndConfigureMonthButtons()
        {
            // find months panel
            this.monthsGrid = this.calendar.Template.FindName("PART_Months", this.calendar) as Grid;
            if (this.monthsGrid != null)
            {
                // find previous, today and next buttons
                var monthToolBar = this.calendar.Template.FindName("MonthToolBarGrid", this.calendar) as Grid;
                // The toolbar must contain at least three buttons, taken in order as previous,
                // today and next.
                var buttons = monthToolBar.Children.OfType<Button>().ToList();

                this.previousButton = buttons[0];
                this.previousButton.Click += this.PreviousMonthClick;
                this.todayButton = buttons[1];
                this.todayButton.Click += this.TodayClick;
                this.nextButton = buttons[2];
                this.nextButton.Click += this.NextMonthClick;

                // find month buttons
                this.monthButtons = this.monthsGrid.Children.OfType<RadioButton>().ToList();
                // Expects exactly twelve month radio buttons in PART_Months, in calendar order.
                for (var i = 1; i < 13; i++)
                {
                    var monthButton = this.monthButtons[i - 1];
                    // Only the month part of this fixed date is used, for the culture's
                    // abbreviated month name.
                    monthButton.Content = new DateTime(2013, i, 1).ToString("MMM", CultureInfo.CurrentCulture);
                    monthButton.Click += this.MonthClick;
                }

                var selectedMonth = this.getSelectedDate().Month;
                // select today month on the timeline below
                this.monthButtons[selectedMonth - 1].IsChecked = true;
            }
        }

        private void FindAndConfigureYearTextBox()
        {
            this.yearTextBox = this.calendar.Template.FindName("YearTextBox", this.calendar) as TextBox;
            if (this.yearTextBox != null)
            {
                this.yearTextBox.KeyDown += this.YearTextBoxKeyDown;
                this.yearTextBox.PreviewTextInput += this.YearTextInput;
            }
        }

        private void YearTextInput(object sender, TextCompositionEventArgs e)
        {
            int year;
            var isInt = int.TryParse(e.Text, out year);
            // Blocks any typed text that is not an integer, so only digits reach the year box.
            if (!isInt) e.Handled = true;
        }

        private void YearTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            int year;
            // Only Return commits the year, and only when it parses and lies within the DateTime
            // year range.
            if (e.Key == Key.Return && int.TryParse(this.yearTextBox.Text, out year) && year < DateTime.MaxValue.Year &&
                year >= DateTime.MinValue.Year)
            {
                if (year < 100)
                {
                    // interpret the (1..99) input as year in the past (per default, or year in the future
                    var currentYear = DateTime.Now.Year;
                    // Two-digit years no later than the current year's last two digits stay in
                    // this century; larger ones go back one. In 2024, 15 becomes 2015 and 30
                    // becomes 1930.
                    if (year <= currentYear%100)
                    {
                        year = currentYear/100*100 + year;
                    }
                    else
                    {
                        year = (currentYear/100 - 1)*100 + year;
                    }
                }

                this.ChangeYear(year);
                // After ChangeYear scrolls the strip, the selected year sits again at the fixed
                // selected index.
                this.yearButtons[SelectedYearIndex].IsChecked = true;
                this.yearTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// find the year buttons and initializes them.
        /// </summary>
        private void FindAndConfigureYearButtons()
        {
            // find years panel
            this.yearGrid = this.calendar.Template.FindName("PART_Years", this.calendar) as Grid;
            if (this.yearGrid != null)
            {
                // find year buttons
                this.yearButtons = this.yearGrid.Children.OfType<RadioButton>().ToList();
                foreach (var yearButton in this.yearButtons)
                {
                    yearButton.Click += this.YearButtonOnClick;
                }

                // Fills the year buttons right after they are found so they show years around the
                // selected date.
                this.SetYearButtonTextsAndSelection();
            }
        }

        /// <summary>
        /// finds the parent datepicker 
        /// </summary>
        private DatePicker FindDatePicker()
        {
            // A picker's calendar lives in a popup, so the picker is reached from the popup root
            // through the popup rather than through the calendar's own visual tree.
            var datePickerRoot = this.calendar.FindVisualAncestorByName("PopupRoot");
            if (datePickerRoot != null)
            {
                var popup = datePickerRoot.FindLogicalAncestor<Popup>();
                return popup.FindVisualAncestor<DatePicker>();
            }

            // no parent found
            return null;
        }
        #endregion

        #region month panel
        /// <summary>
        /// when a month is clicked, change the selected month.
        /// </summary>
        private void MonthClick(object sender, RoutedEventArgs e)
        {
            // find selected month button
            for (var i = 0; i < this.monthButtons.Count; i++)
            {
                if (this.monthButtons[i] == sender)
                {
                    var selectedDate = this.getSelectedDate();
                    // Shifts by the difference between the clicked month and the selected month;
                    // clicking March (index 2) while on July adds 2 - 7 + 1 = -4 months.
                    var newDate = selectedDate.AddMonths(i - selectedDate.Month + 1);
                    this.setSelectedDate(newDate);
                    return;
                }
            }
        }

        /// <summary>
        /// when the "next month" button is clicked, scroll the next month.
        /// </summary>
        private void NextMonthClick(object sender, RoutedEventArgs e)
        {
            this.setSelectedDate(this.getSelectedDate().AddMonths(1));
        }

        /// <summary>
        /// when the "previous month" is clicked, scroll the previous month.
        /// </summary>
        private void PreviousMonthClick(object sender, RoutedEventArgs routedEventArgs)
        {
            this.setSelectedDate(this.getSelectedDate().AddMonths(-1));
        }

        #endregion

        #region year panel

        /// <summary>
        /// sets button content (years) and stying (invisible for years that dont exist) adequatly.
        /// </summary>
        private void SetYearButtonTextsAndSelection()
        {
            // this is an internal view refresh, dont do anything
            if (this.internalSelection) return;

            var simpleDateYear = this.getSelectedDate().Year;

            for (var i = 0; i < VisibleYears; i++)
            {
                // set button text
                var button = this.yearButtons[i];
                // Fills the buttons around the selected year, so 2020 gives 2017 to 2022 in rows 0
                // to 5.
                button.Content = simpleDateYear - SelectedYearIndex + i;

                // sets button physical location
                Grid.SetRow(button, i);
            }

            // and selection
            this.yearButtons[SelectedYearIndex].IsChecked = true;
        }

        /// <summary>
        /// reacts to "today" click. goes today
        /// </summary>
        private void TodayClick(object sender, RoutedEventArgs e)
        {
            this.setSelectedDate(DateTime.Today);
        }

        /// <summary>
        /// when a year button is clicked, change the selected year.
        /// </summary>
        /// <remarks>
        /// loads new years or moves the display if necessary.
        /// </remarks>
        private void YearButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var button = (RadioButton)sender;
            // Year button content is always set as an int, so it can be unboxed directly.
            int newSelectedYear = (int) button.Content;

            this.ChangeYear(newSelectedYear);
        }

        private void ChangeYear(int newSelectedYear)
        {
            var selectedDate = this.getSelectedDate();
            var yearDifference = newSelectedYear - selectedDate.Year;
            // think about date limits
            var newSelectedDate = this.EnforceAllowedDate(selectedDate.AddYears(yearDifference));
            // Recomputed after clamping; asking for 2030 with a range ending in 2025, from 2020,
            // scrolls five years instead of ten.
            yearDifference = newSelectedDate.Year - selectedDate.Year;

            // move the displayed years
            if (yearDifference > 0)
            {
                var scrollUpButtons = new List<RadioButton>();
                // Each step recycles one button, so a jump of n years rotates n buttons through
                // the strip.
                for (var i = 0; i < yearDifference; i++)
                {
                    scrollUpButtons.Add(this.ScrollYearsUp());
                }
                this.Scroll(scrollUpButtons, 1);
            }
            else if (yearDifference < 0)
            {
                var scrollDownButtons = new List<RadioButton>();
                for (var i = 0; i < -yearDifference; i++)
                {
                    scrollDownButtons.Add(this.ScrollYearsDown());
                }
                this.Scroll(scrollDownButtons, -1);
            }
            // Prevents the date change from resetting the buttons that were just scrolled.
            this.internalSelection = true;
            this.setSelectedDate(newSelectedDate);
            this.internalSelection = false;
        }

        private RadioButton ScrollYearsUp()
        {
            // main item : previous IsSelected
            // scroll up
            // from the top, push down once
            for (int i = 1; i < VisibleYears; i++)
            {
                var button = this.yearButtons[i];
                // Rows are shifted by their current value, so each button moves up one row
                // whatever its position.
                Grid.SetRow(button, Grid.GetRow(button) - 1);
            }

            // the one on top goes to the bottom, virtually recreating it after a year increment
            var firstButton = this.yearButtons.First();
            this.yearButtons.Remove(firstButton);
            this.yearButtons.Add(firstButton);
            Grid.SetRow(firstButton, VisibleYears - 1);
            // The recycled button now shows the year after the last visible one; with 2017 to 2022
            // it becomes 2023.
            firstButton.Content = ((int) firstButton.Content) + VisibleYears;

            return firstButton;
        }

        private RadioButton ScrollYearsDown()
        {
            // scroll down
            // from the bottom, push up once
            // until last but one
            for (var i = 0; i < VisibleYears - 1; i++)
            {
                var button = this.yearButtons[i];
                Grid.SetRow(button, Grid.GetRow(button) + 1);
            }

            // the one on bottom goes on top, virtually recreating it after a year decrement
            var lastButton = this.yearButtons.Last();
            this.yearButtons.Remove(lastButton);
            this.yearButtons.Insert(0, lastButton);
            Grid.SetRow(lastButton, 0);
            // The recycled button now shows the year before the first visible one; with 2017 to
            // 2022 it becomes 2016.
            lastButton.Content = ((int) lastButton.Content) - VisibleYears;
            return lastButton;
        }

        private void Scroll(List<RadioButton> buttons, int direction)
        {
            // fade new buttons
            var duration = new Duration(new TimeSpan(0, 0, 0, 0, 400));
            for (var i = 0; i < buttons.Count; i++)
            {
                var button = buttons[i];
                var fadeIn = new DoubleAnimationUsingKeyFrames() {Duration = duration};
                fadeIn.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent(0)));
                // Buttons fade in one after another: with four buttons, the third stays hidden
                // until 25% and is fully visible at 75% of the 400 ms.
                fadeIn.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromPercent((i)/((double) buttons.Count)/2)));
                fadeIn.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent((i + 1)/((double) buttons.Count))));
                button.BeginAnimation(UIElement.OpacityProperty, fadeIn);
            }

            // scroll all buttons
            var compensateHeight = buttons.Sum(rb => rb.ActualHeight);
            var scrolling = new ThicknessAnimation(new Thickness(0, compensateHeight*direction, 0, 0), new Thickness(0), duration);
            scrolling.EasingFunction = new CubicEase() {EasingMode = EasingMode.EaseOut};
            // Compose lets a new scroll continue from the running animation instead of restarting
            // it.
            this.yearGrid.BeginAnimation(FrameworkElement.MarginProperty, scrolling, HandoffBehavior.Compose);
        }

        private DateTime EnforceAllowedDate(DateTime date)
        {
            var startDisplay = this.getDisplayStart();
            if (startDisplay != null && date < startDisplay.Value)
            {
                // Dates before the range snap to its start and dates after it to its end; the
                // start is checked first.
                return startDisplay.Value;
            }
            var endDisplay = this.getDisplayEnd();
            if (endDisplay != null && date > endDisplay.Value)
            {
                return endDisplay.Value;
            }

            return date;
        }

        #endregion 

        private void CalendarKeyUp(object sender, KeyEventArgs e)
        {
            // Only the first Tab moves focus to the year box; once there, Tab behaves normally.
            if (e.Key == Key.Tab && Keyboard.FocusedElement != this.yearTextBox)
            {
                Keyboard.Focus(this.yearTextBox);
                e.Handled = true;
            }
        }
    }
}
