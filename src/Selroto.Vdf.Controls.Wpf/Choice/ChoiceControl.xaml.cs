/*
 * Rebuilds the control's children in code each time its DataContext becomes a FieldVm: a label,
 * then a combo box bound to Choice.Choices. While the first alternative at a level is a
 * SubChoiceAlternativeVm, another label and combo box are added, bound one level deeper through
 * the current-item path. Only the deepest combo box gets the selected-value binding.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Selroto.Browsing.Controls.Wpf;

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    public partial class ChoiceControl : UserControl
    {
        public ChoiceControl()
        {
            InitializeComponent();
            DataContextChanged += DoDataContextChanged;
        }

        private static void SetupBindingsOnContentHoldingSelector(Selector selector, bool hasSubFields)
        {
            // The binding and the path share one name, so the selector matches the item property
            // to the same-named property of the DataContext.
            var binding = hasSubFields ? "FieldMap" : "Value";
            var innerBinding = new Binding(binding) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            selector.SetBinding(Selector.SelectedValueProperty, innerBinding);
            selector.SelectedValuePath = binding;
        }

        private static ComboBox CreateComboBoxWithBinding(BindingBase binding)
        {
            var box = new ComboBox();
            box.SetBinding(ItemsControl.ItemsSourceProperty, binding);
            box.HorizontalAlignment = HorizontalAlignment.Left;
            return box;
        }

        private static FrameworkElement CreateLabelWithBinding(BindingBase binding)
        {
            var label = new TextBlock();
            label.SetBinding(TextBlock.TextProperty, binding);
            label.HorizontalAlignment = HorizontalAlignment.Right;
            label.TextWrapping = TextWrapping.Wrap;
            label.Margin = new Thickness(0, 0, 10, 0);
            Grid.SetColumn(label, 0);
            return label;
        }

        private void DoDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext, null included, leaves the existing children in place.
            if (!(e.NewValue is FieldVm))
                return;

            var fieldVm = e.NewValue as FieldVm;

            // Clearing first keeps a later DataContext change from stacking a second set of
            // controls.
            MainGrid.Children.Clear();
            MainGrid.Children.Add(CreateLabelWithBinding(new Binding("Label")));

            const string choice = "Choice.";
            string choices = choice + "Choices";

            var box = CreateComboBoxWithBinding(new Binding(choices));
            var panel = new StackPanel();
            panel.Children.Add(box);
            MainGrid.Children.Add(panel);
            Grid.SetColumn(panel, 1);

            // Depth is judged only from the first alternative at each level, and an empty list
            // gives null, which ends the loop.
            AlternativeVmBase alt = fieldVm.Choice.Choices.FirstOrDefault();
            while (alt is SubChoiceAlternativeVm)
            {
                // This makes the box's selection the view's current item, which the "/" paths
                // read; after two levels the path is "Choice.Choices/SubChoices/SubChoices".
                box.IsSynchronizedWithCurrentItem = true;
                MainGrid.Children.Add(CreateLabelWithBinding(new Binding(choices + "/SubChoiceLabel")));
                box = CreateComboBoxWithBinding(new Binding(choices + "/SubChoices"));
                panel.Children.Add(box);
                alt = ((SubChoiceAlternativeVm) alt).SubChoices.FirstOrDefault();
                choices += "/SubChoices";
            }

            SetupBindingsOnContentHoldingSelector(box, fieldVm.SubFields.Any());
        }
    }
}
