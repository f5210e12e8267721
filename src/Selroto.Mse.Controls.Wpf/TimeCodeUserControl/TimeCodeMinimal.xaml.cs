/*
 * Code-behind for a time code view that only loads its XAML layout and adds no logic.
 */
using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.TimeCodeUserControl
{
    /// <summary>
    /// Interaction logic for TimeCodeMinimal.xaml
    /// </summary>
    public partial class TimeCodeMinimal : UserControl
    {
        public TimeCodeMinimal()
        {
            InitializeComponent();
        }
    }
}
