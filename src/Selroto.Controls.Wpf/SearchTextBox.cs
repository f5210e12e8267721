namespace Selroto.Controls.Wpf
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Threading;

	/// <summary>
	/// Represents an enhanced text box for search fields.
	/// This text box has a built-in glyph.
	/// When the glyph is clicked, the text box issues an event.
	/// This event can be used to implement a search function.
	/// This text box also displays a label when there is no text.
	/// </summary>
	public class SearchTextBox : TextBox
	{
		/// <summary>
		/// Identifies the HasValidSearchResult dependency property.
		/// </summary>
		public static readonly DependencyProperty HasValidSearchResultProperty =
			DependencyProperty.Register(
				"HasValidSearchResult",
				typeof(bool),
				typeof(SearchTextBox),
				new PropertyMetadata(true));

		/// <summary>
		/// Identifies the LabelText dependency property.
		/// </summary>
		public static readonly DependencyProperty LabelTextProperty =
			DependencyProperty.Register("LabelText", typeof(string), typeof(SearchTextBox));

		/// <summary>
		/// Identifies the LabelTextColor dependency property.
		/// </summary>
		public static readonly DependencyProperty LabelTextColorProperty =
			DependencyProperty.Register(
			"LabelTextColor",
			typeof(Brush),
			typeof(SearchTextBox));

		/// <summary>
		/// Identifies the SearchMode dependency property.
		/// </summary>
		public static readonly DependencyProperty SearchModeProperty =
			 DependencyProperty.Register(
				"SearchMode",
				typeof(SearchMode),
				typeof(SearchTextBox),
				new PropertyMetadata(SearchMode.Instant));

		/// <summary>
		/// Identifies the <see cref="SearchTextBox.HasText"/> dependency property key.
		/// </summary>
		public static readonly DependencyPropertyKey HasTextPropertyKey =
			DependencyProperty.RegisterReadOnly(
				"HasText",
				typeof(bool),
				typeof(SearchTextBox),
				new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="SearchTextBox.HasText"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

		/// <summary>
		/// Identifies the <see cref="SearchTextBox.IsMouseLeftButtonDown"/> dependency property key.
		/// </summary>
		public static readonly DependencyPropertyKey IsMouseLeftButtonDownPropertyKey =
			DependencyProperty.RegisterReadOnly(
				"IsMouseLeftButtonDown",
				typeof(bool),
				typeof(SearchTextBox),
				new PropertyMetadata());

		/// <summary>
		/// Identifies the <see cref="SearchTextBox.IsMouseLeftButtonDown"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsMouseLeftButtonDownProperty = IsMouseLeftButtonDownPropertyKey.DependencyProperty;

		/// <summary>
		/// Identifies the SearchEventTimeDelay dependency property.
		/// </summary>
		public static readonly DependencyProperty SearchEventTimeDelayProperty =
			 DependencyProperty.Register(
				"SearchEventTimeDelay",
				typeof(Duration),
				typeof(SearchTextBox),
				new FrameworkPropertyMetadata(new Duration(new TimeSpan(0)), OnSearchEventTimeDelayChanged));

		/// <summary>
		/// Identifies the OnSearchEvent routed event.
		/// </summary>
		public static readonly RoutedEvent SearchEvent =
			EventManager.RegisterRoutedEvent(
				"Search",
				RoutingStrategy.Bubble,
				typeof(SearchEventHandler),
				typeof(SearchTextBox));

		/// <summary>
		/// Store time delay timer.
		/// </summary>
		private DispatcherTimer searchEventDelayTimer;

		/// <summary>
		/// Value used to determine if this TexBox should internally react to changes in the Text property.
		/// </summary>
		private bool internalEvent;

		/// <summary>
		/// Initializes static members of the 
		/// <see cref="SearchTextBox"/> class.
		/// </summary>
		static SearchTextBox()
		{
			// Without this override the control would keep the plain TextBox style, so the
			// template holding PART_SearchIconBorder and the label would never be applied.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
		}

		/// <summary>
		/// Initializes a new instance of the 
		/// <see cref="SearchTextBox"/> class.
		/// </summary>
		public SearchTextBox()
		{
			// The timer is created before any property callback can run, because
			// OnSearchEventTimeDelayChanged dereferences it without a null check.
			searchEventDelayTimer = new DispatcherTimer();
			// At this point the delay is still the default zero span, so an instant search fires
			// on the next dispatcher tick unless a delay is set.
			searchEventDelayTimer.Interval = SearchEventTimeDelay.TimeSpan;
			searchEventDelayTimer.Tick += OnSearchEventDelayTimerTick;
		}

		/// <summary>
		/// Event raised when a search is requested.
		/// </summary>
		public event SearchEventHandler Search
		{
			add
			{
				AddHandler(SearchEvent, value);
			}
			remove
			{
				RemoveHandler(SearchEvent, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not a valid search is found.
		/// To indicate a not found string, set the value of this property to <see langword="false"/>
		/// and bind the value of this property with a trigger to highlight the background of this text box.
		/// </summary>
		public bool HasValidSearchResult
		{
			get
			{
				return (bool)GetValue(HasValidSearchResultProperty);
			}

			set
			{
				SetValue(HasValidSearchResultProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the text that appears in the text box if there is no text.
		/// </summary>
		public string LabelText
		{
			get
			{
				return (string)GetValue(LabelTextProperty);
			}

			set
			{
				SetValue(LabelTextProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the desired brush used to color the label.
		/// </summary>
		public Brush LabelTextColor
		{
			get
			{
				return (Brush)GetValue(LabelTextColorProperty);
			}

			set
			{
				SetValue(LabelTextColorProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the search mode for this text box.
		/// </summary>
		public SearchMode SearchMode
		{
			get
			{
				return (SearchMode)GetValue(SearchModeProperty);
			}

			set
			{
				SetValue(SearchModeProperty, value);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the text length is greater than zero.
		/// </summary>
		public bool HasText
		{
			get
			{
				return (bool)GetValue(HasTextProperty);
			}

			private set
			{
				SetValue(HasTextPropertyKey, value);
			}
		}

		/// <summary>
		/// Gets or sets the desired transition time to wait before triggering the search event.
		/// The time delay should only have an effect when the <see cref="SearchMode"/> of this control is
		/// set to <see cref="SearchMode.Delayed"/>. 
		/// </summary>
		public Duration SearchEventTimeDelay
		{
			get
			{
				return (Duration)GetValue(SearchEventTimeDelayProperty);
			}

			set
			{
				SetValue(SearchEventTimeDelayProperty, value);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the left mouse button down
		/// has been pressed.
		/// </summary>
		public bool IsMouseLeftButtonDown
		{
			get
			{
				return (bool)GetValue(IsMouseLeftButtonDownProperty);
			}

			private set
			{
				SetValue(IsMouseLeftButtonDownPropertyKey, value);
			}
		}

		/// <summary>
		/// Hook up any handlers on the loaded glyph.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Hook up this new glyph icon.
			Border button = GetTemplateChild("PART_SearchIconBorder") as Border;
			if (button != null)
			{
				button.MouseLeftButtonDown += IconBorder_MouseLeftButtonDown;
				button.MouseLeftButtonUp += IconBorder_MouseLeftButtonUp;
				button.MouseLeave += IconBorder_MouseLeave;
			}
		}

		/// <summary>
		/// This method is invoked when the Text property changes.
		/// </summary>
		/// <param name="e">Object containing the event data.</param>
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);

			// HasText drives the label and glyph triggers; an empty string gives false, so the
			// label shows again once text is cleared.
			HasText = Text.Length != 0;

			// Send search event if it is in real time searching mode.
			if (SearchMode == SearchMode.Instant && !internalEvent)
			{
				searchEventDelayTimer.Stop();
				searchEventDelayTimer.Start();
			}
		}

		/// <summary>
		/// This method is invoked when the KeyDown event occurs.
		/// </summary>
		/// <param name="e">Object containing the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Return:
					// Shift+Return searches backwards and plain Return forwards; either way the
					// key is marked handled so no newline or default handling follows.
					if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
					{
						RaiseSearchEvent(SearchDirection.Backwards, false, false, Key.Return);
					}
					else
					{
						RaiseSearchEvent(SearchDirection.Forwards, false, false, Key.Return);
					}

					e.Handled = true;
					break;
				case Key.Escape:
					// The cancel event is raised before the text is cleared, so handlers still
					// read the text the user had typed.
					RaiseSearchEvent(SearchDirection.None, true, true, Key.Escape);

					// The flag brackets only this assignment so that clearing the text does not
					// schedule an extra instant search; it must be reset afterwards or instant
					// search stops for good.
					internalEvent = true;
					Text = string.Empty;
					internalEvent = false;

					e.Handled = true;
					break;
				default:
					base.OnKeyDown(e);
					break;
			}
		}

		/// <summary>
		/// This method is invoked when the Left Mouse button is pushed down.
		/// </summary>
		/// <param name="obj">The object that send the event.</param>
		/// <param name="e">Object containing the event data.</param>
		private void IconBorder_MouseLeftButtonDown(object obj, MouseButtonEventArgs e)
		{
			IsMouseLeftButtonDown = true;
		}

		/// <summary>
		/// This method is invoked when the Left Mouse buttons goes up.
		/// </summary>
		/// <param name="obj">The object that send the event.</param>
		/// <param name="e">Object containing the event data.</param>
		private void IconBorder_MouseLeftButtonUp(object obj, MouseButtonEventArgs e)
		{
			//Only proceed with event if mouse was down on the border before
			if (!IsMouseLeftButtonDown)
			{
				return;
			}

			// Clear the internal text when the clear text button is pressed
			if (HasText && SearchMode == SearchMode.Instant)
			{
				Text = string.Empty;
			}

			// Otherwise, when this control was setup for delayed search,
			// the search event will be invoked
			// as mouse left button up on the clear text button.
			if (HasText && SearchMode == SearchMode.Delayed)
			{
				RaiseSearchEvent(SearchDirection.Forwards, false, true, Key.None);
			}

			// The flag is reset on every completed click, including when neither branch applied.
			IsMouseLeftButtonDown = false;
		}

		/// <summary>
		/// This method is invoked when the mouse leaves the iconBorder.
		/// </summary>
		/// <param name="obj">The object that send the event.</param>
		/// <param name="e">Object containing the event data.</param>
		private void IconBorder_MouseLeave(object obj, MouseEventArgs e)
		{
			// Leaving the glyph cancels a pending press, so dragging out and back in and then
			// releasing does not count as a click.
			IsMouseLeftButtonDown = false;
		}

		/// <summary>
		/// Raise search event.
		/// </summary>
		/// <param name="direction">Direction of search.</param>
		/// <param name="includeCurrent">Inditicate if current search string should be included.</param>
		/// <param name="transferFocus">Indicate if we should transfer focus param.</param>
		/// <param name="key">Keyborad key</param>
		private void RaiseSearchEvent(SearchDirection direction, bool includeCurrent, bool transferFocus, Key key)
		{
			SearchEventArgs eventArgs = new SearchEventArgs(
				Text,
				direction,
				includeCurrent,
				transferFocus,
				key,
				SearchEvent);
			RaiseEvent(eventArgs);
		}

		/// <summary>
		/// This method is invoked when the search event time delay
		/// property is changed.
		/// </summary>
		/// <param name="o">The dependency object that send this event.</param>
		/// <param name="e">Object containing the event data.</param>
		private static void OnSearchEventTimeDelayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SearchTextBox control = o as SearchTextBox;
			if (control != null)
			{
				// A pending tick is dropped rather than rescheduled; the new interval only applies
				// from the next text change.
				control.searchEventDelayTimer.Interval = ((Duration)e.NewValue).TimeSpan;
				control.searchEventDelayTimer.Stop();
			}
		}

		/// <summary>
		/// This method is invoked when the search event timer is triggered.
		/// Responsible for stopping the timer and triggering a Search Event
		/// with forwards direction including the current search.
		/// </summary>
		/// <param name="o">The object that send the event.</param>
		/// <param name="e">Object containing the event data.</param>
		private void OnSearchEventDelayTimerTick(object o, EventArgs e)
		{
			// The timer is stopped first so each run raises exactly one search instead of
			// repeating every interval.
			searchEventDelayTimer.Stop();

			// includeCurrent is true so a search made while typing may match at the current
			// position.
			RaiseSearchEvent(SearchDirection.Forwards, true, false, Key.None);
		}
	}
}
