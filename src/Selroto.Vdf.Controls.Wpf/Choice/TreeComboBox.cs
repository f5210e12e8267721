/*
 * A control whose template combo box shows only the current selection, while the combo box popup's
 * content is replaced by a TreeView of the choice alternatives. OnApplyTemplate locates
 * PART_ComboBox and waits for its Loaded event. The Loaded handler then sets the minimum widths
 * from the longest selectable label, puts the tree into the popup, shows the current selection and
 * subscribes to SingleChoiceVm selection changes. Each later change either shows the newly
 * selected alternative or clears the combo box and rebuilds the tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Selroto.Utilities.Wpf;

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    [TemplatePart(Name = "PART_ComboBox", Type = typeof(ComboBox))]
    public class TreeComboBox : Control
    {
        public static readonly DependencyProperty TreeViewItemStyleProperty =
            DependencyProperty.Register("TreeViewItemStyle", typeof(Style), typeof(TreeComboBox), new PropertyMetadata(null));

        private Popup partComboBoxPopup;
        private ComboBox partComboBox;

        public Style TreeViewItemStyle
        {
            get { return (Style)GetValue(TreeViewItemStyleProperty); }
            set { SetValue(TreeViewItemStyleProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no ComboBox by this name, no Loaded handler is attached and the
            // control shows no tree or selection.
            partComboBox = GetTemplateChild("PART_ComboBox") as ComboBox;
            if (partComboBox != null)
            {
                partComboBox.Loaded += HandlePartComboBoxLoaded;
            }
        }

        /// <summary>
        /// Moves keyboard focus into the tree each time a tree view created by CreateTreeView is
        /// loaded in the popup.
        /// </summary>
        private static void OnTreeViewLoaded(object sender, RoutedEventArgs e)
        {
            ((TreeView)sender).Focus();
        }

        private static double CalculateMinWidth(string label, Control control)
        {
            var typeface = new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch);
            var formattedText = new FormattedText(label, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, control.FontSize, Brushes.Black);
            // A fixed 28 is added to the measured text width, so a label that measures 100 gives
            // 128.
            return formattedText.Width + 28d;
        }

        /// <summary>
        /// Walks nested alternatives depth-first, but sub-choice labels are never candidates, only
        /// AlternativeSingleCheckVm labels. The strict comparison keeps the first label found among
        /// equal lengths, and with no candidates the passed-in value comes back unchanged.
        /// </summary>
        private static string GetLongestLabel(IEnumerable<AlternativeVmBase> choices, string longestLabel)
        {
            foreach (var choice in choices)
            {
                // Recursiviely search for the longest label. This is a depth-first-search.
                var choiceAsSubChoice = choice as SubChoiceAlternativeVm;
                if (choiceAsSubChoice != null)
                {
                    longestLabel = GetLongestLabel(choiceAsSubChoice.SubChoices, longestLabel);
                }
                // Only SingleCheck choice items are selectable  (i.e., alternative with no sub-choice)
                else if (choice is AlternativeSingleCheckVm && longestLabel.Length < choice.Label.Length)
                {
                    longestLabel = choice.Label;
                }
            }

            return longestLabel;
        }

        private double CalculateComboBoxMinWidth(IEnumerable<AlternativeVmBase> choices)
        {
            // The result is never below 60. With no selectable labels, the empty string measures
            // 0, giving 28, so 60 is used.
            return Math.Max(CalculateMinWidth(GetLongestLabel(choices, string.Empty), partComboBox), 60d);
        }

        private void HandlePartComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            var choiceVm = DataContext as ChoiceVm;
            if (choiceVm != null && partComboBox != null)
            {
                // To be able to find the popup, it is necessary to apply the template.
                partComboBox.ApplyTemplate();
                // The Popup exists only in the combo box's visual tree, which is why the template
                // is applied first.
                partComboBoxPopup = VisualHelper.FindVisualChild<Popup>(partComboBox);
                if (partComboBoxPopup != null)
                {
                    // Calculate first MinWidth and after assign value to PopupMinWidth (for lengthier nodes)
                    partComboBox.MinWidth = CalculateComboBoxMinWidth(choiceVm.Choices);

                    // Always add 5 at the end, we want to give a dragable style to the popup
                    // and the only way to do it for now is by move the popup with a mouse
                    partComboBoxPopup.MinWidth = partComboBox.MinWidth + 5d;
                    // Replaces whatever the template put inside the popup, so the dropdown shows
                    // the tree, not the combo box's own item list.
                    partComboBoxPopup.Child = CreateTreeView(choiceVm.Choices);
                }

                // Display the current combobox selection
                SelectedItem(choiceVm.SelectedAlternativeVm);

                var singleChoiceVm = choiceVm.ParentField as SingleChoiceVm;
                if (singleChoiceVm != null)
                {
                    // Handle changes to the selected item; Handle deep changes ()i.e., recursions to the field)
                    singleChoiceVm.SelectedAlternativeVmChanged += HandleSelectedAlternativeVmChanged;
                }
            }
        }

        private void HandleSelectedAlternativeVmChanged(object sender, PropertyValueChangedEventArgs<AlternativeVmBase> e)
        {
            // Only a selectable alternative that reports IsSelected is shown. Null, sub-choice
            // alternatives or unselected ones clear the display instead.
            var newAlternativeVm = e.NewValue as AlternativeSingleCheckVm;
            if (newAlternativeVm != null && newAlternativeVm.IsSelected)
            {
                SelectedItem(newAlternativeVm);
            }
            else
            {
                DeselectItem();
            }
        }

        private void DeselectItem()
        {
            partComboBox.SelectedItem = null;

            // Avoid memory leaks by removing any popup content.
            var treeView = partComboBoxPopup.Child as TreeView;
            if (treeView != null)
                treeView.Loaded -= OnTreeViewLoaded;

            // The old tree is detached before a new one is built from the same choices, so the
            // next dropdown starts with a fresh tree.
            partComboBoxPopup.Child = null;

            // Restore treeview
            var choiceVm = DataContext as ChoiceVm;
            if (choiceVm != null)
            {
                partComboBoxPopup.Child = CreateTreeView(choiceVm.Choices);
            }
        }

        private UIElement CreateTreeView(IEnumerable<AlternativeVmBase> choices)
        {
            // MaxHeight caps the dropdown at 400. The right and bottom margin of 5 matches the 5
            // added to the popup's minimum width.
            var treeView = new TreeView
            {
                ItemsSource = choices,
                ItemContainerStyle = TreeViewItemStyle,
                MaxHeight = 400d,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            treeView.Effect = new DropShadowEffect { Opacity = 0.5, ShadowDepth = 3d };
            treeView.Margin = new Thickness(0d, 0d, 5d, 5d);
            treeView.Loaded += OnTreeViewLoaded;

            return treeView;
        }

        private void SelectedItem(AlternativeVmBase alternativeVm)
        {
            if (partComboBox == null) return;
            // The item list is replaced by a one-item list holding just this alternative, so the
            // combo box can display it without the full choice list. A null argument gives a list
            // with one null entry.
            partComboBox.ItemsSource = new List<AlternativeVmBase>(new[] { alternativeVm });
            partComboBox.SelectedItem = alternativeVm;
        }
    }
}
