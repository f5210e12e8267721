/*
 * Builds the main window at startup and loads the saved settings. It picks one of three layouts:
 * borderless maximized for full screen, plain maximized, or the saved position and size. It then
 * applies the scale and shows the window.
 */
using System.Windows;
using Selroto.Mse.Controls.Wpf;

namespace TCMonitor
{
    public partial class App : Application
    {
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            var window = new MainWindow();
            var settings = TcMonitorSettings.Load();

            window.Settings = settings;

            //determine value of FullScreen switch
            if (settings.WindowStyle == ViewWindowStyle.FullScreen)
            {
                // No border plus a maximized state fills the screen, and the saved bounds are
                // ignored.
                window.WindowStyle = System.Windows.WindowStyle.None;
                window.WindowState = System.Windows.WindowState.Maximized;
            }
            else if( settings.WindowState == System.Windows.WindowState.Maximized )
            {
                window.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                // The saved bounds are applied only when the window is neither full screen nor
                // maximized.
                window.Left = settings.WindowLeft;
                window.Top = settings.WindowTop;
                window.Width = settings.WindowWidth;
                window.Height = settings.WindowHeight;
            }
            // Scale is set in all three cases.
            window.Scale = settings.Scale;
            //make window visible
            window.Show();
        }
    }
}
