using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Selroto.UI.Controls
{
    /// <summary>
    /// A section of an <see cref="Accordion"/>: a header of <see cref="HeaderHeight"/> always
    /// shown, and the content below it, shown while the section is selected and the accordion gives
    /// it the height.
    /// </summary>
    public class AccordionItem : ListBoxItem
    {
        public static readonly DependencyProperty HeaderProperty =
            HeaderedContentControl.HeaderProperty.AddOwner(typeof(AccordionItem));

        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(double), typeof(AccordionItem), new FrameworkPropertyMetadata(25.0));

        static AccordionItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AccordionItem), new FrameworkPropertyMetadata(typeof(AccordionItem)));
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Height of the header row; the accordion shrinks unselected items to it.
        /// </summary>
        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        /// <summary>
        /// Binds <see cref="Header"/> to the named property of the item's data; null leaves the
        /// header as it is.
        /// </summary>
        public void SetHeaderBindingPropertyName(string propertyName)
        {
            if (propertyName != null)
            {
                SetBinding(HeaderProperty, new Binding(propertyName));
            }
        }
    }
}
