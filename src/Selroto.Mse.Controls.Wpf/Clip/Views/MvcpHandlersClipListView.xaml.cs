/*
 * A WPF user control whose data context is an MvcpHandlersClipListViewModel, and which exposes
 * that model's connection, handlers, clips and selected handler. It also builds a second
 * ClipListViewModel for the inner clip list from the host string and clips. Setting Connection
 * pushes the new host to that inner model, and a "Clips" change on the outer model pushes the new
 * clip collection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Selroto.Mse.Controls.Wpf.Clip.ViewModels;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Clip;
using Selroto.Mse.MseClient;

namespace Selroto.Mse.Controls.Wpf.Clip.Views
{
    /// <summary>
    /// Interaction logic for MvcpHandlersClipListView.xaml
    /// </summary>
    public partial class MvcpHandlersClipListView : UserControl
    {
        // View model
        private readonly MvcpHandlersClipListViewModel viewModel;

        /// <summary>
        /// Bound only to the inner clipListView, so it does not follow the outer model by itself;
        /// the setters and handler below assign its host and clips.
        /// </summary>
        private readonly ClipListViewModel clipListViewModel;

        public MvcpHandlersClipListView() : this(new MvcpHandlersClipListViewModel())
        {
        }

        public MvcpHandlersClipListView(MvcpHandlersClipListViewModel model)
        {
            viewModel = model;
            DataContext = viewModel;
            model.PropertyChanged+=ViewModel_PropertyChanged;
            InitializeComponent();
            // Built from the outer model's current connection and clips, so a model without a
            // connection starts with an empty host.
            clipListViewModel = new ClipListViewModel(MseHost, Clips);
            clipListView.DataContext = clipListViewModel; 
        }

        #region Public members

        /// <summary>
        /// Gets or sets the MSE connection object.
        /// </summary>
        public MseConnection Connection
        {
            get { return viewModel.Connection; }
            set
            {
                viewModel.Connection = value;
                // Must come after the assignment above so MseHost reads the new connection's host
                // string.
                clipListViewModel.MseHost = MseHost;
            }
        }

        public ObservableCollection<MvcpHandler> Handlers
        {
            get { return viewModel.Handlers; }
        }

        public MsbClips Clips
        {
            get { return viewModel.Clips; }

        }

        public MvcpHandler SelectedHandler
        {
            get { return viewModel.SelectedHandler;  }
            set { viewModel.SelectedHandler = value; }
        }

        #endregion Public members

        #region Private members

        private string MseHost
        {
            get
            {
                // A missing connection yields an empty host string.
                if (Connection == null) return string.Empty;
                return Connection.HostString;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only clip changes are forwarded; other property changes are ignored here.
            if (e.PropertyName == "Clips")
            {
                clipListViewModel.Clips = viewModel.Clips;
            }
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Preselects the first server entry each time the combo box loads.
            cbMvcpServers.SelectedIndex = 0;
        }
        
        #endregion Private members
    }
}
