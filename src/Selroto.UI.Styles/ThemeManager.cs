using System;
using System.Windows;

namespace Selroto.UI.Styles
{
    /// <summary>
    /// Class responsible for managing changing and applying <c>Theme</c>
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// The internal manager for the application resources.
        /// </summary>
        static InternalThemeManager manager;

        static ThemeManager()
        {
            // Runs on first use of ThemeManager and reads Application.Current.Resources, so an
            // Application must exist by then.
            manager = new InternalThemeManager();
            // Subscribed after construction, so a theme found while building the manager raises no
            // ThemeChanged.
            manager.PropertyChanged += Manager_PropertyChanged;
        }

        /// <summary>
        /// Even fired whene the <c>Theme</c> property changes.
        /// </summary>
        public static event EventHandler ThemeChanged;

        /// <summary>
        /// Determines the current Theme
        /// </summary>
        public static Theme Theme
        {
            get { return manager.Theme; }
            set { manager.Theme = value; }
        }

        /// <summary>
        /// PropertyChanged event handler for the internal manager.
        /// </summary>
        /// <param name="sender">The internal manager.</param>
        /// <param name="e">The changed property.</param>
        static void Manager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Theme" && ThemeChanged != null)
            {
                // The sender is null because the class is static.
                ThemeChanged(null, EventArgs.Empty);
            }
        }
        

    }
}
