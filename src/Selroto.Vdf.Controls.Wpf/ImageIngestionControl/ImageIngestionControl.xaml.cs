using System.Windows.Controls;

namespace Selroto.Vdf.Controls.Wpf.ImageIngestionControl
{
    /// <summary>
    /// The image ingest panel; its DataContext is the <see cref="ImageIngestionViewModel"/> it is
    /// created with.
    /// </summary>
    public partial class ImageIngestionControl : UserControl
    {
        private readonly ImageIngestionViewModel viewModel;

        public ImageIngestionControl(ImageIngestionViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
        }

        /// <summary>
        /// Puts the panel back as it was before anything was entered.
        /// </summary>
        public void GotoOriginalState()
        {
            viewModel.Reset();
        }
    }
}
