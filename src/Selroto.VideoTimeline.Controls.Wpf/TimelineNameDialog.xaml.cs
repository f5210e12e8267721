using System.Windows;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Asks for the timeline name; OK closes with DialogResult true and the name in TimelineName.
    /// </summary>
    public partial class TimelineNameDialog
    {
        public TimelineNameDialog(string timelineName)
        {
            InitializeComponent();
            TimelineName.Text = timelineName ?? string.Empty;
            TimelineName.SelectAll();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
