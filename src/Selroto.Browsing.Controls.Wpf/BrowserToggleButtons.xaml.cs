/*
 * Code-behind for a toggle-buttons control whose constructor only loads the XAML-defined content,
 * adding no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Selroto.Browsing.Core;
using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Controls.Wpf
{
    /// <summary>
    /// Interaction logic for BrowserToggleButtons.xaml
    /// </summary>
    public partial class BrowserToggleButtons : UserControl
    {
        public BrowserToggleButtons()
        {
            InitializeComponent();
        }
    }
}
