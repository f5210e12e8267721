using System;
using System.Windows.Input;

using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Wpf.ViewModels
{
    /// <summary>
    /// Defines the <see cref="MenuItemViewModel" />
    /// </summary>
    public class MenuItemViewModel : BaseViewModel, IMenuItemViewModel
    {
        /// <summary>
        /// Defines the isChecked
        /// </summary>
        private bool isChecked;
        private ICommand command;
        /// <summary>
        /// Items start enabled, so a plain menu item is usable until something turns it off.
        /// </summary>
        private bool isEnabled = true;
        private bool isCheckable;

        /// <summary>
        /// Gets the Header
        /// </summary>
        public string Header { get; internal set; }

        /// <summary>
        /// Gets or sets the IsCheckable
        /// </summary>
        public bool IsCheckable
        {
            get
            {
                return isCheckable;
            }
            set
            {
                Set(ref isCheckable, value);
            }
        }
        public bool IsEnabled {
            get {
                return isEnabled;
            }
            set {
                Set(ref isEnabled, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the IsChecked
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                // Checked fires only when Set reports a real change, so setting the same value
                // twice gives no second callback.
                if (Set(ref isChecked, value) && Checked != null)
                {
                    // The handler gets the new state as well, so it need not read IsChecked back.
                    Checked(this, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the InputGestureText
        /// </summary>
        public string InputGestureText { get; set; }

        /// <summary>
        /// Gets or sets the Command
        /// </summary>
        public ICommand Command {
            get {
                return command;
            }
            set {
                Set(ref command, value);
            }
        }

        /// <summary>
        /// Gets or sets the Checked
        /// </summary>
        internal Action<IMenuItemViewModel, bool> Checked { get; set; }
    }
}
