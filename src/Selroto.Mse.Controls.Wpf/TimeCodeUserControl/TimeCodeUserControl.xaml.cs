/*
 * Code-behind for a time code view that passes its Hide and Show All button clicks to the
 * TimeCodeUserControlViewModel held in its data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.TimeCodeUserControl
{
    /// <summary>
    /// Interaction logic for TimeCodeUserControl.xaml
    /// </summary>
    public partial class TimeCodeUserControl : UserControl
    {
        public TimeCodeUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is a direct cast, so a data context of another type throws InvalidCastException
        /// when a button is clicked.
        /// </summary>
        private TimeCodeUserControlViewModel ViewModel
        {   
            get
            {
                return (TimeCodeUserControlViewModel)this.DataContext;
            }
        }

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, or the selection is not an Output, null is passed to
            // HideOutput.
            this.ViewModel.HideOutput(this.lstOutputs.SelectedItem as Mse.Profile.Output);
        }

        private void ShowAll_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.ShowAllOutputs();
        }

    }
}
