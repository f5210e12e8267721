/*
 * Runs a fetch-more command when the user scrolls a list near its bottom. The owner is either a
 * ScrollViewer itself or an element holding one, which is found by a breadth-first search when the
 * behavior attaches. Setting FetchMoreCommand goes through AttachDetachHandler. On each
 * scroll-offset change, the vertical offset is compared with FetchAtScrollPercentage of the
 * scrollable height. The command then runs with its parameter unless IsFetching is true. When the
 * owner is not the viewer, IsFetching and FetchingHint are bound from the owner onto the viewer so
 * the viewer's template can show a loading hint.
 */
namespace Selroto.UI.Styles.Behaviors
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// enables endless scrolling on listbox, listview or any items control with a scrollviewer.
    /// </summary>
    public class EndlessScrolling : BehaviorBase<EndlessScrolling>
    {
        #region fields

        /// <summary>
        /// Pairs this type with a name so that XAML can find a ScrollViewer template defined under
        /// the same ComponentResourceKey.
        /// </summary>
        private static readonly ResourceKey ScrollViewerControlTemplateKey =
            new ComponentResourceKey(typeof(EndlessScrolling), "ScrollViewerControlTemplate");

        /// <summary>
        /// The viewer whose ScrollChanged is handled: either the owner or its nearest ScrollViewer
        /// descendant. It stays null when none is found, and then attach and detach do nothing
        /// beyond the base calls.
        /// </summary>
        private ScrollViewer scrollViewer;

        #endregion

        #region attached properties

        /// <summary>
        /// when true, the bound command cannot fire.
        /// </summary>
        public static readonly DependencyProperty IsFetchingProperty = DependencyProperty.RegisterAttached(
            "IsFetching",
            typeof (bool),
            typeof (EndlessScrolling),
            new PropertyMetadata(false));

        /// <summary>
        /// percentage of vertical scroll that must be passed for triggering the command.
        /// </summary>
        public static readonly DependencyProperty FetchAtScrollPercentageProperty = DependencyProperty.RegisterAttached(
            "FetchAtScrollPercentage",
            typeof(double),
            typeof(EndlessScrolling),
            new PropertyMetadata(90.0, null, CoerceFetchAtScrollPercentage));

        /// <summary>
        /// an optional content to be displayed when the commands is loading.
        /// </summary>
        public static readonly DependencyProperty FetchingHintProperty = DependencyProperty.RegisterAttached(
            "FetchingHint",
            typeof(object),
            typeof(EndlessScrolling));

        /// <summary>
        /// command to trigger when scrolling near the bottom.
        /// </summary>
        public static readonly DependencyProperty FetchMoreCommandProperty = DependencyProperty.RegisterAttached(
            "FetchMoreCommand",
            typeof(ICommand),
            typeof(EndlessScrolling), new PropertyMetadata(default(ICommand), AttachDetachHandler));

        /// <summary>
        /// command parameter to be provided when triggering the command.
        /// </summary>
        public static readonly DependencyProperty FetchMoreCommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "FetchMoreCommandParameter",
                typeof (object),
                typeof (EndlessScrolling),
                new PropertyMetadata(default(object)));

        #endregion

        #region properties

        /// <summary>
        /// Exposes the template key so that styles can look the template up through a static
        /// reference.
        /// </summary>
        public static ResourceKey ScrollViewerControlTemplate
        {
            get { return ScrollViewerControlTemplateKey; }
        }

        /// <summary>
        /// gets the <see cref="IsFetchingProperty"/> value.
        /// </summary>
        [Category("Selroto.UI Behaviors")]
        [AttachedPropertyBrowsableForType(typeof(ScrollViewer))]
        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static bool GetIsFetching(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFetchingProperty);
        }

        /// <summary>
        /// sets the <see cref="IsFetchingProperty"/> value.
        /// </summary>
        public static void SetIsFetching(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFetchingProperty, value);
        }

        /// <summary>
        /// gets the <see cref="FetchAtScrollPercentageProperty"/> value.
        /// </summary>
        [Category("Selroto.UI Behaviors")]
        [AttachedPropertyBrowsableForType(typeof(ScrollViewer))]
        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static double GetFetchAtScrollPercentage(DependencyObject obj)
        {
            return (double)obj.GetValue(FetchAtScrollPercentageProperty);
        }

        /// <summary>
        /// sets the <see cref="FetchAtScrollPercentageProperty"/> value.
        /// </summary>
        public static void SetFetchAtScrollPercentage(DependencyObject obj, double value)
        {
            obj.SetValue(FetchAtScrollPercentageProperty, value);
        }

        /// <summary>
        /// gets the <see cref="FetchingHintProperty"/> value.
        /// </summary>
        [Category("Selroto.UI Behaviors")]
        [AttachedPropertyBrowsableForType(typeof(ScrollViewer))]
        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static object GetFetchingHint(DependencyObject obj)
        {
            return obj.GetValue(FetchingHintProperty);
        }

        /// <summary>
        /// sets the <see cref="FetchingHintProperty"/> value.
        /// </summary>
        public static void SetFetchingHint(DependencyObject obj, object value)
        {
            obj.SetValue(FetchingHintProperty, value);
        }

        /// <summary>
        /// gets the <see cref="FetchMoreCommandProperty"/> value.
        /// </summary>
        [Category("Selroto.UI Behaviors")]
        [AttachedPropertyBrowsableForType(typeof(ScrollViewer))]
        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static ICommand GetFetchMoreCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(FetchMoreCommandProperty);
        }

        /// <summary>
        /// sets the <see cref="FetchMoreCommandProperty"/> value.
        /// </summary>
        public static void SetFetchMoreCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(FetchMoreCommandProperty, value);
        }

        /// <summary>
        /// gets the <see cref="FetchMoreCommandParameterProperty"/> value.
        /// </summary>
        [Category("Selroto.UI Behaviors")]
        [AttachedPropertyBrowsableForType(typeof(ScrollViewer))]
        [AttachedPropertyBrowsableForType(typeof(ItemsControl))]
        public static object GetFetchMoreCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(FetchMoreCommandParameterProperty);
        }

        /// <summary>
        /// sets the <see cref="FetchMoreCommandParameterProperty"/> value.
        /// </summary>
        public static void SetFetchMoreCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(FetchMoreCommandParameterProperty, value);
        }

        #endregion

        #region methods

        protected override void OnAttach()
        {
            base.OnAttach();

            // An owner that is already a ScrollViewer is used directly, so no search is needed.
            this.scrollViewer = this.Owner as ScrollViewer;
            if (this.scrollViewer == null)
            {
                // Breadth-first search picks the ScrollViewer nearest to the owner, such as the
                // one inside an ItemsControl's template, rather than a deeper nested one.
                this.scrollViewer = this.Owner.FindVisualChildBreadthFirstSearch<ScrollViewer>();
            }

            if (this.scrollViewer != null)
            {
                // Bindings are only needed when the values live on a different element; binding
                // the viewer's property to itself would be circular.
                if (this.Owner != this.scrollViewer)
                {
                    // bind isFetching and fetchingHint properties from owner to the scroll viewer
                    this.BindScrollViewer(this.scrollViewer, IsFetchingProperty);
                    this.BindScrollViewer(this.scrollViewer, FetchingHintProperty);
                }

                this.scrollViewer.ScrollChanged += this.ScrollViewer_ScrollChanged;
            }
        }

        protected override void OnDetach()
        {
            base.OnDetach();

            if (this.scrollViewer != null)
            {
                if (this.Owner != this.scrollViewer)
                {
                    // Clears exactly the two bindings that OnAttach created, under the same
                    // owner-is-not-viewer condition.
                    BindingOperations.ClearBinding(this.scrollViewer, IsFetchingProperty);
                    BindingOperations.ClearBinding(this.scrollViewer, FetchingHintProperty);
                }

                this.scrollViewer.ScrollChanged -= this.ScrollViewer_ScrollChanged;
            }
        }

        /// <summary>
        /// Keeps the threshold within 50..100, so a fetch can never fire in the upper half of the
        /// scroll range. For example, 30 becomes 50, 120 becomes 100, and 75 stays 75.
        /// </summary>
        private static object CoerceFetchAtScrollPercentage(DependencyObject d, object baseValue)
        {
            var value = (double)baseValue;
            return Math.Max(50, Math.Min(value, 100));
        }

        /// <summary>
        /// Gives the viewer a binding whose source is the owner and whose path is the same attached
        /// property, so the viewer follows the value set on the owner.
        /// </summary>
        private void BindScrollViewer(ScrollViewer scrollViewer, DependencyProperty property)
        {
            var binding = new Binding();
            binding.Source = this.Owner;
            binding.Path = new PropertyPath(property);
            scrollViewer.SetBinding(property, binding);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Changes in extent or viewport height come from content being added or the control
            // resizing, not from the user scrolling. Items appended by a fetch therefore cannot
            // retrigger the command on their own.
            if (Math.Abs(e.ExtentHeightChange) > 0 || Math.Abs(e.ViewportHeightChange) > 0)
            {
                // this is not a scrolling scroll change. ignore it
                return;
            }

            bool isFetching = GetIsFetching(this.Owner);
            // The percentage becomes a rate. For example, the default 90 gives 0.9; with a
            // ScrollableHeight of 1000, a fetch happens only once VerticalOffset is above 900, and
            // an offset of exactly 900 does not fire.
            var fetchAtScrollRate = GetFetchAtScrollPercentage(this.Owner) / 100;
            // IsFetching gates repeated scroll events while a load is running, so the command
            // fires once until the owner's IsFetching is reset to false.
            if (isFetching || this.scrollViewer.VerticalOffset <= (fetchAtScrollRate * this.scrollViewer.ScrollableHeight))
            {
                return;
            }

            // The command and its parameter are read from the owner on every event, so rebinding
            // either takes effect without reattaching.
            var command = GetFetchMoreCommand(this.Owner);
            var parameter = GetFetchMoreCommandParameter(this.Owner);
            // CanExecute lets the command itself refuse a fetch, for example when there is nothing
            // more to load.
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
        #endregion
    }
}
