/*
 * An attached property that, once set on a ComboBox inside a CompactFeedBrowser, replaces the
 * drop-down popup's content with a Control built from the given template and adds a
 * BrowserSearchBox to the combo box's grid. All of the work is done in the Loaded handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Selroto.Browsing.Controls.Wpf;
using Selroto.Utilities.Wpf.Converters;
using Selroto.Utilities.Wpf;

namespace Selroto.Browsing.Feeds.Controls.Wpf
{
    public class PopupReplacer
    {
        #region PopupTemplate

        public static readonly DependencyProperty PopupTemplateProperty = DependencyProperty.RegisterAttached
        (
            "PopupTemplate",
            typeof(ControlTemplate),
            typeof(PopupReplacer),
            new PropertyMetadata(OnPopupTemplateChanged)
        );

        [AttachedPropertyBrowsableForType(typeof(ComboBox))]
        public static ControlTemplate GetPopupTemplate(ComboBox comboBox)
        {
            return (ControlTemplate)comboBox.GetValue(PopupTemplateProperty);
        }

        public static void SetPopupTemplate(ComboBox comboBox, ControlTemplate value)
        {
            comboBox.SetValue(PopupTemplateProperty, value);
        }

        private static void OnPopupTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = d as ComboBox;

            // Setting the property to null leaves any Loaded handler attached earlier in place.
            if (comboBox != null && e.NewValue != null)
            {
                // The popup and grid exist only after the template is applied, so the work waits
                // for Loaded. Loaded can fire more than once; each time the popup is rebuilt,
                // but the search box is added only once.
                comboBox.Loaded += ComboBoxOnLoaded;
            }
        }

        private static void ComboBoxOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var comboBox = (ComboBox)sender;
            // The search is breadth-first, so the Popup closest to the combo box in its visual
            // tree is chosen; if the template has not produced one, nothing changes.
            var popup = comboBox.FindVisualChildBreadthFirstSearch<Popup>();

            if (popup == null)
            {
                return;
            }

            // Only combo boxes with a CompactFeedBrowser ancestor are altered.
            var feedBrowser = comboBox.FindVisualAncestor<Selroto.Browsing.Feeds.Controls.Wpf.CompactFeedBrowser>();
            if (feedBrowser==null)
            {
                return;
            }

            // While the search box is shown, the combo box is removed from the tab order; this is
            // set only when Loaded runs.
            comboBox.IsTabStop = !feedBrowser.IsSearchBoxVisible;

            popup.AllowsTransparency = false;
            // The popup opens above the combo box and is drawn without transparency.
            popup.Placement = PlacementMode.Top;

            // A new Control is built on each Loaded and replaces the previous popup child.
            var ctrl = new Control { Template = GetPopupTemplate(comboBox) };
            popup.Child = ctrl;

            var grid = comboBox.FindVisualChildBreadthFirstSearch<Grid>();

            // Checking the first Grid's children for an existing BrowserSearchBox keeps a repeated
            // Loaded from adding a second one.
            foreach (var child in grid.Children)
            {
                if (child is BrowserSearchBox)
                {
                    return;
                }
            }

            var searchBox = new BrowserSearchBox();

            // The search box's visibility follows IsSearchBoxVisible on the nearest
            // CompactFeedBrowser, converted from a boolean.
            searchBox.SetBinding(BrowserSearchBox.VisibilityProperty, new Binding
            {
                Path = new PropertyPath(CompactFeedBrowser.IsSearchBoxVisibleProperty),
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CompactFeedBrowser), 1),
                Converter = BooleanVisibilityConverter.Instance
            });

            grid.Children.Add(searchBox);
        }

        #endregion
    }
}
