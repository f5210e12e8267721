/*
 * Keeps a WPF window and a Windows Forms tray icon in step: the window starts minimized and
 * hidden, and minimizing it hides it again. The tray's "Show Trio" item toggles the window, and
 * its check mark tracks whether the window is not minimized. "Quit" closes the window, and closing
 * unhooks both window handlers and disposes the tray icon. Every visibility change goes through
 * UpdateMainWindowVisibility, which refreshes the check mark last.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using WinForms = System.Windows.Forms;

namespace Selroto.Trio.Core
{
    public class TrioNleTrayIcon
    {
        internal readonly MenuItem ShowTrioMenuItem;

        internal readonly NotifyIcon NotifyIcon = new WinForms.NotifyIcon();

        private readonly Window mainWindow;

        public TrioNleTrayIcon(Window mainWindow, Icon icon)
        {
            if (mainWindow == null)
                throw new ArgumentNullException(nameof(mainWindow));
            this.mainWindow = mainWindow;

            this.mainWindow.StateChanged += MainWindowStateChanged;
            this.mainWindow.Closed += MainWindowClosed;

            if (icon == null)
                throw new ArgumentNullException(nameof(icon));

            NotifyIcon.Icon = icon;
            NotifyIcon.Visible = true;

            // Create the context menu items
            ShowTrioMenuItem = new MenuItem("Show Trio", ShowTrioClick);
            var quitMenuItem = new MenuItem("Quit", QuitClick);

            // Create the context menu and add the menu items
            NotifyIcon.ContextMenu = new ContextMenu(new [] { ShowTrioMenuItem, quitMenuItem });


            // Update the actual visibility of the trio window etc
            UpdateMainWindowVisibility(false);
        }

        private void QuitClick(object sender, EventArgs eventArgs)
        {
            mainWindow.Close();
        }

        private void ShowTrioClick(object sender, EventArgs eventArgs)
        {
            // Checked means the window is showing, so a click on a checked item hides it and a
            // click on an unchecked item shows it.
            UpdateMainWindowVisibility(!ShowTrioMenuItem.Checked);
        }

        private void MainWindowClosed(object sender, EventArgs eventArgs)
        {
            mainWindow.StateChanged -= MainWindowStateChanged;
            mainWindow.Closed -= MainWindowClosed;

            NotifyIcon.Visible = false;
            NotifyIcon.Dispose();
        }

        private void MainWindowStateChanged(object sender, EventArgs eventArgs)
        {
            // Minimized -> window closed
            // Else, restore main window
            UpdateMainWindowVisibility(mainWindow.WindowState != WindowState.Minimized);
        }

        private void UpdateMainWindowVisibility(bool visible)
        {
            if(visible)
            {
                mainWindow.Show();
                // Show alone leaves a minimized window minimized, so the state is restored as
                // well.
                if (mainWindow.WindowState == WindowState.Minimized)
                    mainWindow.WindowState = WindowState.Normal;
            }
            else
            {
                // Minimizing before hiding makes the check mark, which reads WindowState, come out
                // unchecked.
                mainWindow.WindowState = WindowState.Minimized;
                mainWindow.Hide();
            }

            UpdateShowTrioMenuItemState();
        }

        private void UpdateShowTrioMenuItemState()
        {
            ShowTrioMenuItem.Checked = (mainWindow.WindowState != WindowState.Minimized);
        }
    }
}
