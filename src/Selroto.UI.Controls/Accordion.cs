/*
 * Turns a ListBox into an accordion: the selected item is stretched to fill whatever height the
 * headers leave free, and every other realized item is collapsed to its HeaderHeight.
 * OnApplyTemplate must run before any resizing, because it finds PART_ItemsPresenter and resizing
 * is skipped while that is null. Selection changes resize with an eased 200 ms animation, while
 * layout passes from MeasureOverride apply heights at once. The heightAnimation field is shared
 * between these two paths and marks an animated change still in flight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Selroto.UI.Controls
{
    using Double = System.Double;
    using Math = System.Math;

    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(AccordionItem))]
    public class Accordion : ListBox
    {
        public static readonly DependencyProperty ItemHeaderSourceProperty;

        private ItemsPresenter partItemsPresenter;
        private DoubleAnimation heightAnimation;
        /// <summary>
        /// Length of both the eased animation and the catch-up animation that SetHeight uses while
        /// one is running.
        /// </summary>
        private readonly Duration animationDuration = new Duration(TimeSpan.FromMilliseconds(200));

        static Accordion()
        {
            ItemHeaderSourceProperty = DependencyProperty.Register("ItemHeaderSource", typeof(string), typeof(Accordion),
                new FrameworkPropertyMetadata(null, HeaderBindingChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(Accordion), new FrameworkPropertyMetadata(typeof(Accordion)));
        }

        public Accordion()
        {
            // Starts with the first item selected, since ResizeItemsBasedOnSelection does nothing
            // while SelectedIndex is -1.
            SelectedIndex = 0;
        }

        public string ItemHeaderSource
        {
            get { return (string)GetValue(ItemHeaderSourceProperty); }
            set { SetValue(ItemHeaderSourceProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            partItemsPresenter = Template.FindName("PART_ItemsPresenter", this) as ItemsPresenter;

            // Re-applies the header name to containers generated before the template was applied.
            UpdateItemHeaderBinding();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            var item = new AccordionItem();
            // New containers get the current name here, because UpdateItemHeaderBinding only
            // reaches containers that already exist.
            item.SetHeaderBindingPropertyName(ItemHeaderSource);
            return item;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already AccordionItem are used directly, so they only get the header
            // name through UpdateItemHeaderBinding.
            return item is AccordionItem;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (partItemsPresenter != null)
            {
                // Takes the larger of the presenter's measured and rendered heights, so that the
                // target is not zero before the first arrange.
                var height = Math.Max(partItemsPresenter.DesiredSize.Height, partItemsPresenter.ActualHeight);

                ResizeItemsBasedOnSelection(height, true);
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);

            var borderHeight = BorderThickness.Bottom + BorderThickness.Top;

            if (partItemsPresenter != null)
            {
                // Sizes against the available height minus the top and bottom border, without
                // animation. An infinite constraint still collapses items but skips Expand.
                ResizeItemsBasedOnSelection((constraint.Height - borderHeight), false);
            }

            return size;
        }

        private static void HeaderBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var accordion = d as Accordion;

            if (accordion != null)
            {
                accordion.UpdateItemHeaderBinding();
            }
        }

        private void UpdateItemHeaderBinding()
        {
            // A null value leaves existing containers with whatever name they were given before.
            if (ItemHeaderSource != null)
            {
                foreach (var item in Items)
                {
                    var accordionItem = ItemContainerGenerator.ContainerFromItem(item) as AccordionItem;

                    if (accordionItem != null)
                    {
                        accordionItem.SetHeaderBindingPropertyName(ItemHeaderSource);
                    }
                }
            }
        }

        private void ResizeItemsBasedOnSelection(Double height, Boolean animate)
        {
            if (SelectedIndex != -1)
            {
                // first get the total height of the headers
                var totalHeaderHeight = 0d;

                for (var i = 0; i < Items.Count; i++)
                {
                    var accordionItem = ItemContainerGenerator.ContainerFromIndex(i) as AccordionItem;

                    if (accordionItem != null)
                    {
                        totalHeaderHeight += accordionItem.HeaderHeight;

                        // A NaN Height fails the Abs comparison, so it is tested on its own.
                        // Unsized items still get collapsed, and items already within 0.1 of their
                        // header height are left alone.
                        if (Math.Abs(accordionItem.Height - accordionItem.HeaderHeight) > .1 ||
                            Double.IsNaN(accordionItem.Height))
                        {
                            if (!accordionItem.IsSelected)
                            {
                                Shrink(accordionItem, animate);
                            }
                        }
                    }
                }

                // The selected item is expanded after the loop, because the loop must first total
                // every header height.
                var selectedAccordionItem = ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as AccordionItem;

                if (selectedAccordionItem != null)
                {
                    if (!Double.IsInfinity(height) && !Double.IsNaN(height))
                    {
                        Expand(selectedAccordionItem, totalHeaderHeight, height, animate);
                    }
                }
            }
        }

        private void Expand(AccordionItem item, Double totalHeaderHeight, Double height, Boolean animate)
        {
            // The selected item gets all the space left after the other headers. For example, a
            // height of 300 with three 30-high headers gives 300 - 90 + 30 = 240. A height of 60
            // would give 0, which is then clamped up to the item's own header height of 30.
            var desiredHeight = height - totalHeaderHeight + item.HeaderHeight;
            desiredHeight = desiredHeight < item.HeaderHeight ? item.HeaderHeight : desiredHeight;

            // An unsized item is treated as 0 high, so it grows from nothing.
            var currentHeight = Double.IsNaN(item.Height) ? 0 : item.Height;

            if (Math.Abs(currentHeight - desiredHeight) > .1)
            {
                SetHeight(item, currentHeight, desiredHeight, animate);
            }
        }

        private void Shrink(AccordionItem item, Boolean animate)
        {
            var desiredHeight = item.HeaderHeight;
            var currentHeight = Double.IsNaN(item.Height) ? item.HeaderHeight : item.Height;

            SetHeight(item, currentHeight, desiredHeight, animate);
        }

        private void SetHeight(AccordionItem item, Double startHeight, Double targetHeight, Boolean animate)
        {
            if (animate)
            {
                AnimateHeightChange(item, startHeight, targetHeight);
            }
            else
            {
                if (heightAnimation == null)
                {
                    // Height is set through a zero-length animation instead of directly, because
                    // an animation held on Height from an earlier call would override a plain
                    // local value.
                    var doubleAnimation = new DoubleAnimation(startHeight, targetHeight, new Duration(TimeSpan.FromMilliseconds(0)));
                    item.BeginAnimation(HeightProperty, doubleAnimation);
                }
                else
                {
                    // an animation is running, so animate this item from its current value to the new height...
                    item.BeginAnimation(HeightProperty, new DoubleAnimation(targetHeight, animationDuration));
                }
            }
        }

        private void AnimateHeightChange(AccordionItem item, Double startHeight, Double targetHeight)
        {
            heightAnimation = new DoubleAnimation(startHeight, targetHeight, animationDuration);

            heightAnimation.EasingFunction = new CubicEase();

            // Completion clears the field, so later non-animated calls go back to jumping straight
            // to the target height.
            heightAnimation.Completed += HeightAnimationOnCompleted;

            item.BeginAnimation(HeightProperty, heightAnimation);
        }

        private void HeightAnimationOnCompleted(object sender, EventArgs eventArgs)
        {
            if (heightAnimation != null)
            {
                // The handler is removed before the animation is dropped, so that the object is
                // not kept alive by this control.
                heightAnimation.Completed -= HeightAnimationOnCompleted;
                heightAnimation = null;
            }
        }
    }
}
