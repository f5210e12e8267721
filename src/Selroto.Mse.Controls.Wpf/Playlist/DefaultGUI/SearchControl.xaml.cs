/*
 * Code-behind for a search box that forwards search requests to the playlist of the current
 * PlaylistControllerViewModel data context. The view model is captured whenever the data context
 * changes, and every search path returns quietly while it or its Playlist is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selroto.Controls.Wpf;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Controls.Wpf.Playlist.DefaultGUI
{
    /// <summary>
    /// Interaction logic for SearchControl.xaml
    /// </summary>
    public partial class SearchControl
    {
        /// <summary>
        /// Set only from DataContextChanged; null when the context is some other type.
        /// </summary>
        private PlaylistControllerViewModel viewModel;

        public SearchControl()
        {
            InitializeComponent();
            DataContextChanged += SearchControl_DataContextChanged;
        }

        private void FindNext(string text, bool includeSelectedEntry, bool wantFocus)
        {
            if (viewModel == null || viewModel.Playlist == null)
            {
                return;
            }
            viewModel.Playlist.DoFindNext(text, includeSelectedEntry, wantFocus);
        }

        /// <summary>
        /// Unlike FindNext, there is no option to include the selected entry.
        /// </summary>
        private void FindPrevious(string text, bool wantFocus)
        {
            if (viewModel == null || viewModel.Playlist == null)
            {
                return;
            }
            viewModel.Playlist.DoFindPrevious(text, wantFocus);
        }

        private void SearchControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            viewModel = e.NewValue as PlaylistControllerViewModel;
        }
        
        /// <summary>
        /// Escape either repeats the current search including the selected entry, or, when there is
        /// no valid result or no text, reselects the last selected item (or else the first element)
        /// and marks the search result as valid again. Any other key searches forwards or backwards
        /// as the event directs.
        /// </summary>
        private void SearchTextBox_Search(object sender, SearchEventArgs e)
        {
            if (Key.Escape == e.SpecialKey)
            {
                if (viewModel == null || viewModel.Playlist == null)
                {
                    return;
                }
                if (viewModel.Playlist.ValidSearchResult && !string.IsNullOrEmpty(e.SearchText))
                {
                    FindNext(e.SearchText, true, true);
                    return;
                }
                else 
                {
                    if (viewModel.Playlist.SelectedItems.Count > 0)
                        viewModel.Playlist.DoSelectEntry(viewModel.Playlist.LastSelectedItem, true);
                    else if (viewModel.Playlist.Elements.Count > 0)
                        viewModel.Playlist.DoSelectEntry(viewModel.Playlist.Elements[0], true);
                }
                viewModel.Playlist.ValidSearchResult = true;
                return;
            }

            if (SearchDirection.Forwards == e.SearchDirection)
            {
                FindNext(e.SearchText, e.IncludeCurrent, e.TransferFocus);
            }
            else
            {
                FindPrevious(e.SearchText, e.TransferFocus);
            }
        }
    }
}
