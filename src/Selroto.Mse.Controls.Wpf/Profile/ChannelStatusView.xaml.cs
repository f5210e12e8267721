/*
 * Shows channel status as two filtered lists, Viz channels and video channels, built from two
 * CollectionViewSource resources over the view model. Setting ViewModel, directly or through the
 * obsolete SetViewModel, runs UpdateViewModel. That method makes the model the DataContext, hooks
 * its RefreshNeeded event to RefreshFilters, raises ChannelStatusViewModelChanged and refilters
 * once. Clicks open the Viz or video popup, and left-clicks ask the clicked output or channel
 * model to refresh its status. Root panel height changes are reported through
 * ChannelStatusViewHeightChanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Selroto.Controls.Wpf;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Controls.Wpf.Profile
{
    /// <summary>
    /// Interaction logic for ChannelStatusView.xaml
    /// </summary>
    public partial class ChannelStatusView
    {
        /// <summary>
        /// The int passed is the root panel's ActualHeight with the fraction cut off.
        /// </summary>
        public delegate void HeightChangedEventHandler(object sender, int height);

        public event HeightChangedEventHandler ChannelStatusViewHeightChanged;
        /// <summary>
        /// Raised with the new view model as sender, not this view, after it has become the
        /// DataContext.
        /// </summary>
        public event EventHandler ChannelStatusViewModelChanged;

        /// <summary>
        /// Every change of value runs OnViewModelChanged, which hands the new value to
        /// UpdateViewModel.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(ChannelStatusViewModel), typeof(ChannelStatusView), new PropertyMetadata(null, OnViewModelChanged));

        public ChannelStatusViewModel ViewModel
        {
            get
            {
                return (ChannelStatusViewModel)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        public ChannelStatusView()
        {
            InitializeComponent();
            LayoutRootPanel.SizeChanged += LayoutRootPanelSizeChanged;
            // A local null DataContext stops the parent's DataContext from flowing into this
            // view's bindings until a view model arrives.
            DataContext = null;
        }

        [Obsolete("This method is obsolete; use property ViewModel instead.")]
        public void SetViewModel(ChannelStatusViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Measures the root panel at the given width with unlimited height, so the result is the
        /// height its content wants; a desired height of 120.8 returns 120.
        /// </summary>
        public int NeededHeight(int width)
        {
            LayoutRootPanel.Measure(new Size(width, double.MaxValue));
            return (int)LayoutRootPanel.DesiredSize.Height;
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var channelStatusView = (ChannelStatusView)d;
            var channelStatusViewModel = (ChannelStatusViewModel)e.NewValue;
            channelStatusView.UpdateViewModel(channelStatusViewModel);
        }

        private static void ShowPopup(UIElement placementTarget, Popup popup)
        {
            popup.Placement = PlacementMode.Top;
            popup.PlacementTarget = placementTarget;
            popup.PopupAnimation = PopupAnimation.Slide;
            // Capturing the mouse to the popup's subtree, together with StaysOpen false, lets a
            // click outside the popup close it.
            Mouse.Capture(popup, CaptureMode.SubTree);
            popup.StaysOpen = false;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Runs after the property already holds the new value; a null model returns early and
        /// leaves DataContext and event hooks as they are.
        /// </summary>
        private void UpdateViewModel(ChannelStatusViewModel channelStatusViewModel)
        {
            if (channelStatusViewModel == null)
            {
                return;
            }
            if (ViewModel != null)
            {
                // ViewModel already returns the new model here, so removing then adding keeps
                // RefreshFilters attached to it only once.
                ViewModel.RefreshNeeded -= RefreshFilters;
            }
            channelStatusViewModel.RefreshNeeded += RefreshFilters;
            // Assigning the value the property already holds raises no change callback, so this
            // does not recurse.
            ViewModel = channelStatusViewModel;
            DataContext = channelStatusViewModel;
            if (ChannelStatusViewModelChanged != null)
            {
                ChannelStatusViewModelChanged(channelStatusViewModel, System.EventArgs.Empty);
            }
            RefreshFilters(this, System.EventArgs.Empty);
            AppLog.Info("ChannelStatusView.SetViewModel done");
        }

        private void LayoutRootPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width-only size changes are not reported.
            if (e.HeightChanged && ChannelStatusViewHeightChanged != null)
            {
                ChannelStatusViewHeightChanged(this, (int)LayoutRootPanel.ActualHeight);
            }
        }

        /// <summary>
        /// Re-runs VizFilter and VideoFilter on the two resource views; a source whose View does
        /// not exist yet is skipped.
        /// </summary>
        private void RefreshFilters(object sender, System.EventArgs e)
        {
            var view = Resources["VizViewSource"] as CollectionViewSource;
            if (view != null && view.View != null)
            {
                view.View.Refresh();
            }
            view = Resources["VideoViewSource"] as CollectionViewSource;
            if (view != null && view.View != null)
            {
                view.View.Refresh();
            }
        }

        private void VizMouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowPopup(sender as UIElement, PopupViz);
        }

        private void VideoMouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowPopup(sender as UIElement, PopupVideo);
        }

        /// <summary>
        /// Only a left press on an element whose DataContext is an OutputViewModel refreshes that
        /// output's status; anything else is ignored.
        /// </summary>
        private void HandlerPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            var framework = sender as FrameworkElement;
            if (framework == null)
            {
                return;
            }
            var output = framework.DataContext as OutputViewModel;
            if (output == null)
            {
                return;
            }
            output.Model.RefreshStatus();
        }

        /// <summary>
        /// A left press on an element bound to a ChannelViewModel refreshes the status of that
        /// channel's handlers.
        /// </summary>
        private void VizListBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            var framework = sender as FrameworkElement;
            if (framework == null)
            {
                return;
            }
            var channel = framework.DataContext as ChannelViewModel;
            if (channel != null)
            {
                channel.Model.RefreshHandlersStatus();
            }
        }

        /// <summary>
        /// Any item that is not a ChannelViewModel is rejected; VideoFilter applies the same rule
        /// with the video flag.
        /// </summary>
        private void VizFilter(object sender, FilterEventArgs e)
        {
            var channel = e.Item as ChannelViewModel;
            e.Accepted = channel != null && channel.IsVizChannel;
        }

        private void VideoFilter(object sender, FilterEventArgs e)
        {
            var channel = e.Item as ChannelViewModel;
            e.Accepted = channel != null && channel.IsVideoChannel;
        }

        /// <summary>
        /// Clears memory usage on every output of the channel selected in VizListBox; with no
        /// selection nothing happens.
        /// </summary>
        private void PopupVizClosed(object sender, System.EventArgs e)
        {
            var channel = VizListBox.SelectedItem as ChannelViewModel;
            if (channel == null)
            {
                return;
            }
            foreach (var output in channel.Outputs)
            {
                output.ClearMemoryUsage();
            }
        }
    }
}
