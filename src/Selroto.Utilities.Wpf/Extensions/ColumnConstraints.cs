using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Selroto.Utilities.Wpf.Extensions
{
    /// <summary>
    /// Methods and attached properties that enable column width constraints on ListView column headers
    /// </summary>
    /// <example>
    /// Constraints.EnableConstraints="True" Constraints.GlobalMinSize="50" Constraints.OverrideMinSize="90"
    /// </example>
    public static class ColumnConstraints
    {
        #region Dependency properties

        /// <summary>
        /// When set to true, this hooks SizeChanged and adjusts the columns right away. When set to
        /// false, it unhooks SizeChanged and restores the horizontal scrollbar to Auto. The owner
        /// type is ListView, so the name is looked up on ListView.
        /// </summary>
        public static readonly DependencyProperty AutoResizeColumnsProperty =
            DependencyProperty.RegisterAttached("AutoResizeColumns",
                typeof(bool), typeof(ListView), new UIPropertyMetadata(false, OnAutoResizeColumns));

        /// <summary>
        /// This only makes sure the thumb handlers are attached. The handlers are attached once per
        /// ListView, whatever value this property has.
        /// </summary>
        public static readonly DependencyProperty EnableConstraintsProperty =
            DependencyProperty.RegisterAttached("EnableConstraints",
                typeof(bool), typeof(ListView), new UIPropertyMetadata(false, OnEnableConstraints));

        /// <summary>
        /// This is the list-wide minimum column width. EnforceColumnConstraints uses it only when
        /// the column has no positive OverrideMinSize.
        /// </summary>
        public static readonly DependencyProperty MinSizeProperty =
            DependencyProperty.RegisterAttached("GlobalMinSize",
                typeof(int), typeof(ListView), new UIPropertyMetadata(DefaultMinSize, null, null));

        /// <summary>
        /// This is the list-wide maximum column width. A value of 0 or less means there is no upper
        /// limit.
        /// </summary>
        public static readonly DependencyProperty MaxSizeProperty =
            DependencyProperty.RegisterAttached("GlobalMaxSize",
                typeof(int), typeof(ListView), new UIPropertyMetadata(DefaultMaxSize, null, null));

        /// <summary>
        /// This is a per-column minimum. Only values above 0 replace GlobalMinSize.
        /// </summary>
        public static readonly DependencyProperty OverrideMinSizeProperty =
            DependencyProperty.RegisterAttached("OverrideMinSize",
                typeof(int), typeof(GridViewColumn), new UIPropertyMetadata(DefaultOverrideMinSize, null, null));

        /// <summary>
        /// This is a per-column maximum. Only values above 0 replace GlobalMaxSize.
        /// </summary>
        public static readonly DependencyProperty OverrideMaxSizeProperty =
            DependencyProperty.RegisterAttached("OverrideMaxSize",
                typeof(int), typeof(GridViewColumn), new UIPropertyMetadata(DefaultOverrideMaxSize, null, null));

        //used internally to signify if a ListView has had ColumnConstraints enabled previously
        internal static readonly DependencyProperty IsInitializedProperty =
            DependencyProperty.RegisterAttached("IsInitialized", typeof(bool), typeof(ListView), new UIPropertyMetadata(false));

        //used internally to signify that a ListView needs a columns width adjustment
        internal static readonly DependencyProperty NeedsAdjustmentProperty =
            DependencyProperty.RegisterAttached("NeedsAdjustment", typeof(bool), typeof(ListView), new UIPropertyMetadata(false));
        #endregion

        #region Defaults

        /// <summary>
        /// The auto-resize paths (thumb drag, even distribution, RobinHoodizeColumns) use this
        /// constant directly and ignore GlobalMinSize.
        /// </summary>
        private const int DefaultMinSize = 10;
        private const int DefaultMaxSize = 0; //aka never stop stretching
        private const int DefaultOverrideMinSize = 0;
        private const int DefaultOverrideMaxSize = 0;
        #endregion

        public static bool GetEnableConstraints(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableConstraintsProperty);
        }

        public static void SetEnableConstraints(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableConstraintsProperty, value);
        }

        public static bool GetAutoResizeColumns(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoResizeColumnsProperty);
        }

        public static void SetAutoResizeColumns(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoResizeColumnsProperty, value);
        }

        public static int GetMinSize(DependencyObject obj)
        {
            return (int)obj.GetValue(MinSizeProperty);
        }

        public static void SetMinSize(DependencyObject obj, int value)
        {
            obj.SetValue(MinSizeProperty, value);
        }

        public static int GetGlobalMinSize(DependencyObject obj)
        {
            return (int)obj.GetValue(MinSizeProperty);
        }

        public static void SetGlobalMinSize(DependencyObject obj, int value)
        {
            obj.SetValue(MinSizeProperty, value);
        }

        public static int GetMaxSize(DependencyObject obj)
        {
            return (int)obj.GetValue(MaxSizeProperty);
        }

        public static void SetMaxSize(DependencyObject obj, int value)
        {
            obj.SetValue(MaxSizeProperty, value);
        }

        public static int GetGlobalMaxSize(DependencyObject obj)
        {
            return (int)obj.GetValue(MaxSizeProperty);
        }

        public static void SetGlobalMaxSize(DependencyObject obj, int value)
        {
            obj.SetValue(MaxSizeProperty, value);
        }

        public static int GetOverrideMinSize(DependencyObject obj)
        {
            return (int)obj.GetValue(OverrideMinSizeProperty);
        }

        public static void SetOverrideMinSize(DependencyObject obj, int value)
        {
            obj.SetValue(OverrideMinSizeProperty, value);
        }

        public static int GetOverrideMaxSize(DependencyObject obj)
        {
            return (int)obj.GetValue(OverrideMaxSizeProperty);
        }

        public static void SetOverrideMaxSize(DependencyObject obj, int value)
        {
            obj.SetValue(OverrideMaxSizeProperty, value);
        }

        public static void AdjustColumns(ListView listView)
        {
            AdjustColumns(listView, null, false);
        }

        #region Delegates
        
        /// <summary>
        /// Delegate used for BeginInvoke during the double-click event.
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="col"></param>
        /// <param name="doubleClickSource"></param>
        /// <returns></returns>
        private delegate bool AdjustColumnsDelegate(ListView listView, GridViewColumn col, bool doubleClickSource = false);
        #endregion

        internal static bool GetIsInitialized(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsInitializedProperty);
        }

        internal static void SetIsInitialized(DependencyObject obj, bool value)
        {
            obj.SetValue(IsInitializedProperty, value);
        }

        internal static bool GetNeedsAdjustment(DependencyObject obj)
        {
            return (bool)obj.GetValue(NeedsAdjustmentProperty);
        }

        internal static void SetNeedsAdjustment(DependencyObject obj, bool value)
        {
            obj.SetValue(NeedsAdjustmentProperty, value);
        }

        internal static void EnforceColumnConstraints(GridViewColumn column, object sender)
        {
            var listView = (DependencyObject)sender;

            //get the minimum width span.
            int minSize = GetMinSize(listView);
            //unless a specific column override was specified.
            int overrideMin = GetOverrideMinSize(column);

            // Zero, the default, keeps the list-wide minimum.
            if (overrideMin > 0) minSize = overrideMin;

            //check if the new width is smaller than the minimum width allowed.
            if (column.ActualWidth < minSize)
            {
                //ensure that min width is enforced
                column.Width = minSize;
            }

            //get the maximum width span.
            int maxSize = GetMaxSize(listView);
            //unless a specific column override was specified.
            int overrideMax = GetOverrideMaxSize(column);

            if (overrideMax > 0) maxSize = overrideMax;
            // A positive max below the effective min is raised to the min. For example, min 90 and
            // max 50 gives 90, so the max check can never shrink a column below the min just set.
            if (maxSize > 0 && maxSize < minSize) maxSize = minSize;  // don't allow max size < min size

            //check if the new width is longer than the max width allowed.
            if (maxSize > 0 && column.ActualWidth > maxSize)
            {
                //ensure that max width is enforced
                column.Width = maxSize;
            }
        }

        #region Private methods

        /// <summary>
        /// Subscribes or removes handler for auto-resizing of ListView columns.
        /// </summary>
        /// <param name="source">The attached DependencyObject raising this event.</param>
        /// <param name="e">DependencyPropertyChangedEventArguments containing the old
        /// and new state of AutoResizeColumns.</param>
        private static void OnAutoResizeColumns(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var listView = SetupRoutedEventHandlers(source);

            if (listView == null)
                return;

            // A value of false, or anything that is not a bool, takes the detach path.
            if ((e.NewValue is bool && (bool)e.NewValue))
            {
                listView.SizeChanged += ListView_SizeChanged;
                // initial resize
                AdjustColumns(listView);
            }
            else
            {
                //stop listening...to the future
                var scrollViewer = listView.FindVisualChild<ScrollViewer>();
                // AdjustColumns hides the horizontal scrollbar, so switching auto-resize off
                // brings it back.
                if (scrollViewer != null)
                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

                listView.SizeChanged -= ListView_SizeChanged;
            }
        }

        /// <summary>
        /// Callback handler for the ListView SizeChanged event
        /// </summary>
        private static void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is ListView)
                AdjustColumns(sender as ListView);
        }

        /// <summary>
        /// Subscribes or removes handler for enforcing Min/Max-Width on columns.
        /// </summary>
        /// <param name="source">The attached DependencyObject raising this event.</param>
        /// <param name="e">DependencyPropertyChangedEventArguments containing the old
        /// and new state of EnableConstraints.</param>
        private static void OnEnableConstraints(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            SetupRoutedEventHandlers(source);
        }

        /// <summary>
        /// Subscribes the ListView to the bubbled ThumbMouseDoubleClick event and stores
        /// the fact in the ListView for use in other places in this class.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static ListView SetupRoutedEventHandlers(DependencyObject source)
        {
            var listView = source as ListView;
            // Handlers are never attached in the designer. A null or non-ListView source also
            // returns null, so callers skip their setup.
            if (listView != null && !DesignerProperties.GetIsInDesignMode(listView))
            {
                // IsInitialized stops AddHandler from running twice. Both attached properties call
                // this method, and handlers added twice would fire twice.
                if (!GetIsInitialized(listView))
                {
                    SetIsInitialized(listView, true);
                    //Handle double-clicks, such as on a column header thumb.
                    listView.AddHandler(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(ThumbMouseDoubleClick), true);

                    //Handle thumb drag events before they bubble up.
                    listView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ThumbDragDelta), true);

                    //Handle thumb drag completion events.
                    listView.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(ThumbDragComplete), true);

                    //Handle all mouse up events, such as the end of a drag.
                    listView.AddHandler(FrameworkElement.MouseUpEvent, new MouseButtonEventHandler(ThumbMouseUp), true);
                }
            }
            else
            {
                listView = null; //don't return the listView...either because it's in design mode or because it's null.
            }
            return listView;
        }
        
        #region Mouse/Thumb Events

        /// <summary>
        /// Handles completed mouse-up events anywhere in any ListView regardless of whether
        /// column constraints are enabled for it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ThumbMouseUp(object sender, MouseButtonEventArgs e)
        {
            // This walks up from the sender itself. Because the handler sits on the ListView, the
            // result depends on FindVisualAncestor also matching the starting element.
            var listView = (sender as DependencyObject).FindVisualAncestor<ListView>();

            // NeedsAdjustment is set only when the last column was dragged. The full relayout is
            // deferred until release so it does not fight the drag.
            if (listView != null && GetNeedsAdjustment(listView) && GetAutoResizeColumns(listView))
            {
                SetNeedsAdjustment(listView, false);
                AdjustColumns(listView);
            }
        }

        /// <summary>
        /// Handle thumb drag complete events.
        /// </summary>
        private static void ThumbDragComplete(object sender, DragCompletedEventArgs e)
        {
            var thumb = e.OriginalSource as Thumb;

            if (thumb == null)
                return;

            var columnHeader = thumb.TemplatedParent as GridViewColumnHeader;

            if (columnHeader == null)
                return;

            var listView = columnHeader.FindVisualAncestor<ListView>();

            if (listView != null && GetNeedsAdjustment(listView) && GetAutoResizeColumns(listView))
            {
                SetNeedsAdjustment(listView, false);
                AdjustColumns(listView);
            }
        }

        /// <summary>
        /// We intercept this in order for auto resizing to still work when double-clicking
        /// thumbs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ThumbMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var thumb = (e.OriginalSource as DependencyObject).FindVisualAncestor<Thumb>();

            if (thumb == null)
                return;

            var columnHeader = thumb.TemplatedParent as GridViewColumnHeader;

            if (columnHeader == null)
                return;

            var listView = columnHeader.FindVisualAncestor<ListView>();

            if (listView == null)
                return;

            if (GetAutoResizeColumns(listView))
            {
                //super hacked in workaround to let the column headers size naturally (if available)
                //after other columns widths have been adjusted.
                columnHeader.SizeChanged += Header_SizeChanged;
            }
        }

        private static void Header_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var header = sender as GridViewColumnHeader;

            if (header == null) return;

            var listView = header.FindVisualAncestor<ListView>();
            if (listView == null) return;

            // The handler unsubscribes first, so later size changes of this header do not trigger
            // more relayouts.
            header.SizeChanged -= Header_SizeChanged;

            //force other columns to conform to the new dynamic header width.
            Dispatcher.CurrentDispatcher.BeginInvoke(new AdjustColumnsDelegate(AdjustColumns),
                                                        listView, header.Column, true);
        }

        /// <summary>
        /// User has dragged a column border thumb.
        /// </summary>
        private static void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = e.OriginalSource as Thumb;

            if (thumb == null)
                return;

            var columnHeader = thumb.TemplatedParent as GridViewColumnHeader;

            if (columnHeader == null || columnHeader.Column == null)
                return;

            var listView = columnHeader.FindVisualAncestor<ListView>();

            if (listView != null && GetAutoResizeColumns(listView))
            {
                //don't allow incrementally changed columns to get really small...
                if (columnHeader.Column.Width < DefaultMinSize)
                {
                    columnHeader.Column.Width = DefaultMinSize;
                }
                else
                {
                    //while dragging we call AdjustColumns which notifies that we are allowed to
                    //resize columns to make sure that the full width of the listview is utilized.  then
                    //if we notice that the dragging caused the column to grown outside of bounds
                    //we reset the column size back to previous and exclude it from any further
                    //column size adjustment, ensuring that the grip is "locked" to the mouse.
                    if (AdjustColumns(listView, columnHeader.Column) == false)
                    {
                        // This undoes this drag step's change to the column width, so the column
                        // stops at the point where the columns to its right would drop below the
                        // minimum.
                        columnHeader.Column.Width = columnHeader.Column.Width - e.HorizontalChange;
                    }
                }
            }
            else
            {
                // The non-auto path only clamps the dragged column to its min and max limits. The
                // sender here is the ListView the handler is attached to.
                EnforceColumnConstraints(columnHeader.Column, sender);
            }
        }

        #endregion Mouse/Thumb Events

        /// <summary>
        /// Spreads the space to the right of fixedColumn over the later columns, in proportion to
        /// their current widths. With fixedColumn null, every column is spread. Returns false only
        /// when the space left would give the remaining columns less than DefaultMinSize each, and
        /// the call is not in auto-adjust mode.
        /// </summary>
        private static bool AdjustColumns(ListView listView, GridViewColumn fixedColumn, bool autoAdjustIfBoundsExceeded = false)
        {
            var scrollViewer = listView.FindVisualChild<ScrollViewer>();

            if (scrollViewer != null)
                scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

            var gridView = listView.View as GridView;

            if (gridView == null || gridView.Columns.Count == 0)
                return true;

            var availableSpace = listView.ActualWidth;

            //Not all objects set ActualWidth
            if (availableSpace == 0)
                availableSpace = listView.Width;

            var scrollViewPresenter = listView.FindVisualChild<ScrollContentPresenter>();

            //For scrollable viewports, use the actual size of the presenter needed.
            if (scrollViewPresenter != null)
                availableSpace = scrollViewPresenter.ActualWidth;

            var columns = (listView.View as GridView).Columns;

            if (columns == null)
                return true;

            //If the user is changing a column's width, don't bother trying to
            //not exceed the ListView's size; always allow it to be resized since
            //the same thing will be done for every other column again anyway
            if (columns.IndexOf(fixedColumn) == columns.Count - 1)
            {
                SetNeedsAdjustment(listView, true);
                return true;
            }

            //Making columns bigger or smaller should try to keep others from resizing within range
            var startIndex = 0;

            // When fixedColumn is null, IndexOf gives -1, so startIndex stays at 0.
            if (fixedColumn != null)
                startIndex = columns.IndexOf(fixedColumn) + 1;
            
            //Don't resize Columns taken outside of the ListView's available space
            if (startIndex > 0)
            {
                var columnWidths = 0d;

                for (var index = 0; index < startIndex; index++)
                {
                    columnWidths += columns[index].ActualWidth;
                }

                // For example, 600 available with 150 used by the fixed columns leaves 450 for the
                // rest.
                availableSpace -= columnWidths;
            }

            //if there's no room left to resize or the columns are too small after
            //distributing the space then don't allow the resize.
            if (availableSpace < DefaultMinSize || availableSpace / (columns.Count - startIndex) < DefaultMinSize)
            {
                if (autoAdjustIfBoundsExceeded)
                {
                    // This is a full relayout with no fixed column, used when the double-clicked
                    // header took too much room.
                    AdjustColumns(listView);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            var relativeColumnWidths = CalculateRelativeColumnWidths(columns, startIndex);

            //Set all remaining column widths as a percentage of the
            //listView's available space, using the listView's actual size
            var newWidths = new double[relativeColumnWidths.Length];
            var newWidthIndex = 0;

            foreach (double relColumnWidth in relativeColumnWidths)
            {
                // Relative widths are percentages. For example, 450 / 100 * 40 gives 180.
                newWidths[newWidthIndex++] = availableSpace / 100 * relColumnWidth;
            }

            // Widths below DefaultMinSize are raised to it, and the difference is taken from the
            // widest column, so the total width stays the same.
            RobinHoodizeColumns(newWidths); //robinhoodize these columns WRT to min/max

            foreach (double newWidth in newWidths)
            {
                // startIndex is advanced here so that the writes land on the columns after the
                // fixed one.
                columns[startIndex++].Width = newWidth;
            }

            return true;
        }

        private static void RobinHoodizeColumns(double[] widths)
        {
            for (var index = 0; index < widths.Length; index++)
            {
                if (widths[index] < DefaultMinSize)
                {
                    var rob = DefaultMinSize - widths[index];
                    widths[index] = DefaultMinSize;
                    // The widest column is found again after each raise. If every width is 0 or
                    // less, this takes from index 0.
                    widths[FindIndexOfMaxValue(widths)] -= rob;
                }
            }
        }

        private static int FindIndexOfMaxValue(double[] widths)
        {
            var max = 0;
            double maxValue = 0;

            for (var i = 0; i < widths.Length; i++)
            {
                if (widths[i] > maxValue)
                {
                    max = i;
                    maxValue = widths[i];
                }
            }
            return max;
        }

        private static double[] CalculateRelativeColumnWidths(GridViewColumnCollection columns, int startIndex)
        {
            // Each entry is a share of the total width, from 0 to 100, and the entries sum to 100.
            // If every column has ActualWidth 0, the shares come out as NaN.
            var columnWidths = new double[columns.Count - startIndex];
            var index = startIndex;
            double columnTotalSize = 0;

            //Calculate the this columnsWidth as % of double size within ListView View
            for (; index < columns.Count; index++)
            {
                columnTotalSize += columns[index].ActualWidth;
            }

            index = startIndex;
            int index2 = 0;

            for (; index < columns.Count; index++)
            {
                columnWidths[index2++] = columns[index].ActualWidth / columnTotalSize * 100;
            }

            return columnWidths;
        }

        #endregion
    }
}
