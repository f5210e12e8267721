/*
 * Keeps a filter combo box in step with the playlist view model's visibility filter, and opens a
 * button's context menu. The view model is cached on each DataContext change, then read by the
 * selection handler.
 */
using System.Windows;
using System.Windows.Controls;
using Selroto.Mse.Controls.Wpf.Playlist.Filter;
using Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Playlist.DefaultGUI
{
    /// <summary>
    /// Interaction logic for FilterControl.xaml
    /// </summary>
    public partial class FilterControl
    {
        private PlaylistControllerViewModel viewModel;

        public FilterControl()
        {
            InitializeComponent();
            DataContextChanged += FilterControl_DataContextChanged;
        }

        private void FilterControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any DataContext that is not a PlaylistControllerViewModel yields null here, which
            // makes the selection handler do nothing.
            viewModel = e.NewValue as PlaylistControllerViewModel;
        }

        private void FilterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (viewModel == null || viewModel.FilterManager == null) return;
            // A cleared selection is not passed on; the combo box is set back to the manager's
            // current filter instead.
            if (FilterComboBox.SelectedItem == null)
            {
                FilterComboBox.SelectedItem = viewModel.FilterManager.VisibilityFilter;
                e.Handled = true;
                return;
            }

            viewModel.FilterManager.VisibilityFilter = FilterComboBox.SelectedItem as GenericFilterViewModel;
        }

        private void FiltersButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // Targeting the button makes the Bottom placement open the menu directly below it.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
        }
    }
}
