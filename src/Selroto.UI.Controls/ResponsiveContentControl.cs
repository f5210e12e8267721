/*
 * Switches a content control between alternative children according to the size it is arranged at.
 * During each arrange pass, ResponsiveControl walks its Constraints in order and takes the first
 * element whose Min/Max width and height bracket the bounds. It shows that element, or for a
 * ResponsiveContent, the object it supplies. Changes to the collection trigger a new arrange only
 * once the control is initialized.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Selroto.UI.Controls
{
    [DefaultProperty("Content")]
    [ContentProperty("Content")]
    public class ResponsiveContent : FrameworkElement
    {
        static ResponsiveContent()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResponsiveContent), new FrameworkPropertyMetadata(typeof(ResponsiveContent)));
        }

        public object Content { get; set; }
        public Type Type { get; set; }
        /// <summary>
        /// Content takes priority; otherwise Type is instantiated through its parameterless
        /// constructor, giving a new object on each call.
        /// </summary>
        internal object GetContent()
        {
            if (Content != null)
                return Content;
            if (Type != null)
                return Activator.CreateInstance(Type);
            return null;
        }
    }

    [DefaultProperty("Constraints"), ContentProperty("Constraints")]
    public class ResponsiveControl : ContentControl
    {
        /// <summary>
        /// The constraint element chosen last, compared by reference so an unchanged match does not
        /// reset Content.
        /// </summary>
        private FrameworkElement displayedVisual;
        private bool initialized;

        static ResponsiveControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResponsiveControl), new FrameworkPropertyMetadata(typeof(ResponsiveControl)));
        }

        public ResponsiveControl()
            : base()
        {
            constraints.CollectionChanged += Constraints_CollectionChanged;
        }

        readonly System.Collections.ObjectModel.ObservableCollection<UIElement> constraints = new System.Collections.ObjectModel.ObservableCollection<UIElement>();
        public System.Collections.ObjectModel.ObservableCollection<UIElement> Constraints
        {
            get { return constraints; }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            initialized = true;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var constraints = Constraints;
            if (constraints == null) return new Size(0, 0);
            // Order matters: the first match wins, and if nothing matches the previous Content
            // stays.
            foreach (var holder in constraints)
            {
                var candidate = holder as FrameworkElement;
                if (candidate == null) continue;
                if (CheckConstrain(candidate.MinWidth, candidate.MaxWidth, arrangeBounds.Width)
                    && CheckConstrain(candidate.MinHeight, candidate.MaxHeight, arrangeBounds.Height))
                {
                    // check if no change under last condition set
                    if (displayedVisual == candidate)
                        break;

                    displayedVisual = candidate;
                    var responsive = candidate as ResponsiveContent;
                    // Setting Content changes what must be measured, hence the measure
                    // invalidation before the base class arranges.
                    Content = responsive != null ? responsive.GetContent() : candidate;
                    InvalidateMeasure();
                    break;
                }
            }
            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// NaN on either bound means no limit on that side. Bounds are inclusive, so min 300 and
        /// max 600 accept 300 and 600 but reject 601.
        /// </summary>
        private bool CheckConstrain(double min, double max, double value)
        {
            bool result = true;
            if (!double.IsNaN(min))
                result = (min <= value);
            if (result && !double.IsNaN(max))
                result = (max >= value);
            return result;
        }

        private void Constraints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Items added while XAML is still loading do not force an arrange; the first layout
            // pass picks them up.
            if (initialized)
                InvalidateArrange();
        }
    }
}
