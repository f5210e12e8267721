/*
 * Code-behind for a compact feed browser user control; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Vdf.Controls.Wpf.FeedBrowser
{
    /// <summary>
    /// Interaction logic for VdfCompactBrowser.xaml
    /// </summary>
    public partial class VdfCompactBrowser : UserControl
    {
        public VdfCompactBrowser()
        {
            InitializeComponent();
        }
    }
}
