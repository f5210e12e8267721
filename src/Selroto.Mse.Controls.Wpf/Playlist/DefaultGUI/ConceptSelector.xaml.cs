using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.Playlist.DefaultGUI
{
    /// <summary>
    /// ConceptSelector is the UI control which lets the user, 
    /// choose which concepts to display, use, etc
    /// </summary>
    public partial class ConceptSelector : UserControl
    {
        /// <summary>
        /// The markup holds only an empty LayoutRoot grid; construction just loads it.
        /// </summary>
        public ConceptSelector()
        {
            InitializeComponent();
        }
    }
}
