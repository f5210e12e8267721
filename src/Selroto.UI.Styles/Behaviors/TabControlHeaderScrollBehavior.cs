/*
 * Scrolls a TabControl's tab headers from an element inside a ScrollBar's template, using the
 * ScrollViewer and TabControl found above that element. Previous, Next and ShowTabList are bound
 * once per class on ScrollBar, and static handlers pass each command to the behavior instance
 * found from its original source. Tab positions are sums of the tabs' rendered widths or heights.
 * Every scroll is an animation of the attached ScrollOffset on Owner, whose change callback moves
 * the ScrollViewer. When the animation completes, the property goes back to NaN and the commands
 * are queried again. Selection changes and the tab-list menu also scroll the chosen tab into view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selroto.UI.Styles.Behaviors
{
	class TabControlHeaderScrollBehavior : BehaviorBase<TabControlHeaderScrollBehavior>
	{
		public static readonly DependencyProperty IsEnhancedProperty = DependencyProperty.RegisterAttached (
			"IsEnhanced",
			typeof (bool),
			typeof (TabControlHeaderScrollBehavior),
			new PropertyMetadata (false, AttachDetachBoolHandler));

		/// <summary>
		/// NaN is the idle value: the change callback ignores it, so the reset at the end of each
		/// animation leaves the view where it is.
		/// </summary>
		public static readonly DependencyProperty ScrollOffsetProperty = DependencyProperty.RegisterAttached (
			"ScrollOffset",
			typeof (double),
			typeof (TabControlHeaderScrollBehavior),
			new PropertyMetadata (double.NaN, ScrollOffsetChanged));

		public static readonly RoutedCommand PreviousTabItemCommand = new RoutedCommand (
			"PreviousTabItem",
			typeof (TabControlHeaderScrollBehavior));

		public static readonly RoutedCommand NextTabItemCommand = new RoutedCommand (
			"PreviousTabItem",
			typeof (TabControlHeaderScrollBehavior));

		public static readonly RoutedCommand ShowTabListCommand = new RoutedCommand (
			"ShowTabList",
			typeof (TabControlHeaderScrollBehavior));

		bool initialized;
		TabControl tabControl;
		ScrollBar scrollBar;
		ScrollViewer scrollViewer;

		/// <summary>
		/// The bindings are per class on ScrollBar, so any of these commands that reaches a
		/// ScrollBar lands in the static handlers. ShowTabList has no CanExecute handler.
		/// </summary>
		static TabControlHeaderScrollBehavior ()
		{
			RegisterCommand (PreviousTabItemCommand, OnScrollCommand, OnQueryScrollCommand);
			RegisterCommand (NextTabItemCommand, OnScrollCommand, OnQueryScrollCommand);
			RegisterCommand (ShowTabListCommand, OnShowTabListCommand);
		}

		/// <summary>
		/// A missing scroll bar counts as horizontal, so only a vertical ScrollBar switches to
		/// vertical offsets and tab heights.
		/// </summary>
		bool IsHorizontalScrollBar
		{
			get {
				if (scrollBar != null && scrollBar.Orientation == Orientation.Vertical)
					return false;
				return true;
			}
		}

		public static bool GetIsEnhanced (DependencyObject obj)
		{
			return (bool) obj.GetValue (IsEnhancedProperty);
		}

		public static void SetIsEnhanced (DependencyObject obj, bool value)
		{
			obj.SetValue (IsEnhancedProperty, value);
		}

		public static double GetScrollOffset (DependencyObject obj)
		{
			return (double) obj.GetValue (ScrollOffsetProperty);
		}

		public static void SetScrollOffset (DependencyObject obj, double value)
		{
			obj.SetValue (ScrollOffsetProperty, value);
		}

		protected override void OnAttach ()
		{
			base.OnAttach ();

			// Owner must be inside a ScrollBar's template, while the ScrollViewer and TabControl
			// are looked up the visual tree.
			scrollBar = Owner.TemplatedParent as ScrollBar;
			scrollViewer = UIHelpers.FindVisualAncestor<ScrollViewer> (Owner, false);
			tabControl = UIHelpers.FindVisualAncestor<TabControl> (Owner, false);

			// initialized is set only when all three are found, and every static dispatcher checks
			// it, so a partial match leaves the behavior doing nothing.
			if (tabControl != null && scrollViewer != null && scrollBar != null) {
				initialized = true;
				tabControl.SelectionChanged += TabControl_SelectionChanged;
				tabControl.SizeChanged += TabControl_SizeChanged;
			}
		}

		protected override void OnDetach ()
		{
			base.OnDetach ();

			// Handlers are only removed when initialized shows they were added.
			if (initialized) {
				tabControl.SelectionChanged -= TabControl_SelectionChanged;
				tabControl.SizeChanged -= TabControl_SizeChanged;
			}

			tabControl = null;
			scrollViewer = null;
			scrollBar = null;
			initialized = false;
		}

		static void ScrollOffsetChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var helper = GetHelper (d);
			if (helper == null || !helper.initialized)
				return;

			var value = (double) e.NewValue;

			if (!double.IsNaN (value))
				helper.ScrollTo (value);
		}

		static void RegisterCommand (ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute = null)
		{
			CommandManager.RegisterClassCommandBinding (
				typeof (ScrollBar),
				new CommandBinding (
					command,
					executed,
					canExecute));
		}

		static void OnScrollCommand (object target, ExecutedRoutedEventArgs e)
		{
			var helper = GetHelper (e.OriginalSource);
			if (helper == null || !helper.initialized)
				return;

			helper.OnScroll (e);
		}

		static void OnQueryScrollCommand (object target, CanExecuteRoutedEventArgs e)
		{
			var helper = GetHelper (e.OriginalSource);
			if (helper == null || !helper.initialized)
				return;

			helper.OnQueryScroll (e);
		}

		static void OnShowTabListCommand (object target, ExecutedRoutedEventArgs e)
		{
			var helper = GetHelper (e.OriginalSource);
			if (helper == null || !helper.initialized)
				return;

			helper.OnShowTabList (e);
		}

		/// <summary>
		/// A source that is not a DependencyObject returns null, so that command is ignored.
		/// </summary>
		static TabControlHeaderScrollBehavior GetHelper (object source)
		{
			var dependencyObject = source as DependencyObject;
			if (dependencyObject == null)
				return null;

			return GetInstance (dependencyObject);
		}

		/// <summary>
		/// accumulator holds each tab's end offset. Previous scrolls to the start of the first tab
		/// whose end is not before the current offset. With sizes 100, 80, 120 and offset 150, end
		/// 100 is skipped and end 180 gives a target of 100. Next scrolls so that the first tab
		/// ending past the viewport lines up its end with the view's end. With viewport 100 the
		/// view ends at 250, so the tab ending at 300 gives 200.
		/// </summary>
		void OnScroll (ExecutedRoutedEventArgs args)
		{
			var startPosition = scrollBar.Value;
			var visiblePortion = scrollBar.ViewportSize;
			var sizes = GetSizes ();

			double accumulator = 0;
			foreach (var localSize in sizes) {
				accumulator += localSize;

				if (args.Command == PreviousTabItemCommand) {
					if ((int) (accumulator - startPosition) <= -1)
						continue;

					AnimateScrollTo (accumulator - localSize);
					break;
				}

				if (args.Command == NextTabItemCommand && accumulator > startPosition + visiblePortion) {
					AnimateScrollTo (accumulator - visiblePortion);
					break;
				}
			}
		}

		/// <summary>
		/// Previous is enabled only above offset 0 and Next only below ScrollBar.Maximum. Other
		/// commands leave CanExecute untouched.
		/// </summary>
		void OnQueryScroll (CanExecuteRoutedEventArgs args)
		{
			var value = scrollBar.Value;
			var maximum = scrollBar.Maximum;

			if (args.Command == PreviousTabItemCommand) {
				args.CanExecute = value > 0;
			} else if (args.Command == NextTabItemCommand) {
				args.CanExecute = value < maximum;
			}
		}

		void ScrollTo (double value)
		{
			if (IsHorizontalScrollBar)
				scrollViewer.ScrollToHorizontalOffset (value);
			else
				scrollViewer.ScrollToVerticalOffset (value);
		}

		/// <summary>
		/// The animation runs for 100 ms from the current offset, and each frame's value reaches
		/// ScrollTo through ScrollOffsetChanged.
		/// </summary>
		void AnimateScrollTo (double to)
		{
			var from = IsHorizontalScrollBar ? scrollViewer.HorizontalOffset : scrollViewer.VerticalOffset;
			var animation = new DoubleAnimation (from, to, TimeSpan.FromMilliseconds (100));

			EventHandler completed = null;
			animation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
			// The handler unsubscribes itself, then clears the animation so its held end value no
			// longer overrides the property. It resets the property to NaN, which the callback
			// ignores, and re-queries the commands for the new offset.
			animation.Completed += completed = (sender, e) => {
				animation.Completed -= completed;

				Owner.BeginAnimation (ScrollOffsetProperty, null);
				Owner.SetValue (ScrollOffsetProperty, double.NaN);
				InvalidateButtons ();
			};

			Owner.BeginAnimation (ScrollOffsetProperty, animation);
		}

		/// <summary>
		/// Widths or heights come in item order, and items without a generated container are
		/// skipped, which shifts the positions summed from later tabs.
		/// </summary>
		IEnumerable<double> GetSizes ()
		{
			var isHorizontal = IsHorizontalScrollBar;
			var count = tabControl.Items.Count;
			for (int i = 0; i < count; i++) {
				var item = tabControl.ItemContainerGenerator.ContainerFromIndex (i) as TabItem;
				if (item != null) {
					yield return isHorizontal ? item.RenderSize.Width : item.RenderSize.Height;
				}
			}
		}

		void TabControl_SelectionChanged (object sender, SelectionChangedEventArgs e)
		{
			if (e.OriginalSource != tabControl)
				return;            // A child emitted a bubbled event

			ScrollToTabItem (tabControl.SelectedIndex);
			// Marking it handled stops the TabControl's own selection change from bubbling on to
			// ancestors.
			e.Handled = true;
		}

		/// <summary>
		/// Nothing happens when the scroll bar is collapsed or the index is outside the measured
		/// tabs. A tab starting before the view is aligned to its start, and a tab ending past the
		/// view is aligned to its end.
		/// </summary>
		void ScrollToTabItem (int index)
		{
			var sizes = GetSizes ().ToList ();
			var visibility = IsHorizontalScrollBar ? scrollViewer.ComputedHorizontalScrollBarVisibility : scrollViewer.ComputedVerticalScrollBarVisibility;
			if (visibility == Visibility.Collapsed || index < 0 || index >= sizes.Count)
				return;

			var startPosition = scrollBar.Value;
			var visiblePortion = scrollBar.ViewportSize;
			var itemStartPosition = sizes.Take (index).Sum ();

			if (itemStartPosition < startPosition) {
				AnimateScrollTo (itemStartPosition);
			} else if (itemStartPosition + sizes [index] > startPosition + visiblePortion) {
				// With sizes 100, 80, 120, offset 0, viewport 150 and index 2, the tab spans 180
				// to 300, so the target is 180 - 150 + 120 = 150.
				var newPos = itemStartPosition - visiblePortion + sizes [index];
				AnimateScrollTo (newPos);
			}
		}

		void TabControl_SizeChanged (object sender, SizeChangedEventArgs e)
		{
			// A new size can change whether the tabs still overflow, so command states may need
			// refreshing.
			InvalidateButtons ();
		}

		void InvalidateButtons ()
		{
			// Commands are re-queried through CommandManager.InvalidateRequerySuggested only while
			// the scroll bar is Visible.
			var visibility = IsHorizontalScrollBar ? scrollViewer.ComputedHorizontalScrollBarVisibility : scrollViewer.ComputedVerticalScrollBarVisibility;
			if (visibility == Visibility.Visible)
				CommandManager.InvalidateRequerySuggested ();
		}

		/// <summary>
		/// Builds one checkable menu entry per tab, with the selected one checked and each Tag
		/// holding the tab index. The menu is hung on the invoking element and opened at once.
		/// </summary>
		void OnShowTabList (ExecutedRoutedEventArgs e)
		{
			var btn = e.OriginalSource as FrameworkElement;

			if (tabControl == null || scrollViewer == null)
				return;

			var context = new ContextMenu ();
			// The Tag keeps the invoking element so Context_Closed can take the menu off it again.
			context.Tag = btn;
			context.Closed += Context_Closed;

			var count = tabControl.Items.Count;
			for (int i = 0; i < count; i++) {
				var item = tabControl.Items [i];
				var menuItem = new MenuItem {
					IsCheckable = true
				};
				menuItem.IsChecked = tabControl.SelectedItem == item;
				menuItem.Tag = i;

				// Items that are TabItems are used directly, others through their generated
				// container. An item with neither still gets an entry, but with no header.
				var tabItem = item as TabItem ?? tabControl.ItemContainerGenerator.ContainerFromIndex (i) as TabItem;
				if (tabItem != null) {
					// Create a thumbnail of the TabItem header
					if (tabItem.Header is UIElement) {
						var ui = (UIElement) tabItem.Header;
						// A UIElement can have only one visual parent, so the menu shows a
						// VisualBrush picture at the header's current render size rather than the
						// header itself.
						var visualBrush = new VisualBrush (ui);
						menuItem.Header = new Rectangle {
							HorizontalAlignment = HorizontalAlignment.Left,
							VerticalAlignment = VerticalAlignment.Center,
							Width = ui.RenderSize.Width,
							Height = ui.RenderSize.Height,
							Fill = visualBrush
						};
					} else {
						// Copy the rendering properties to the new ContextMenu MenuItem
						menuItem.HeaderStringFormat = tabItem.HeaderStringFormat;
						menuItem.HeaderTemplateSelector = tabItem.HeaderTemplateSelector;
						menuItem.HeaderTemplate = tabItem.HeaderTemplate;
						menuItem.Header = tabItem.Header;
					}
				}

				menuItem.Click += MenuItem_Click;
				context.Items.Add (menuItem);
			}

			btn.ContextMenu = context;
			context.IsOpen = true;
		}

		/// <summary>
		/// Reverses OnShowTabList's wiring by unsubscribing the Closed and Click handlers and
		/// clearing the element's ContextMenu, so each command builds a fresh menu.
		/// </summary>
		void Context_Closed (object sender, RoutedEventArgs e)
		{
			var context = e.Source as ContextMenu;
			if (context == null || !(context.Tag is FrameworkElement))
				return;

			var element = (FrameworkElement) context.Tag;
			context.Closed -= Context_Closed;
			foreach (MenuItem menuItem in context.Items) {
				menuItem.Click -= MenuItem_Click;
			}
			element.ContextMenu = null;
		}

		void MenuItem_Click (object sender, RoutedEventArgs e)
		{
			var index = (int) (sender as MenuItem).Tag;

			// Choosing the already selected tab raises no SelectionChanged, so it is scrolled into
			// view directly.
			if (index != tabControl.SelectedIndex)
				tabControl.SelectedIndex = index;
			else
				ScrollToTabItem (index);
		}
	}
}
