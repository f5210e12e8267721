using System;

using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Wpf.ViewModels
{
    /// <summary>
    /// Defines the <see cref="SortingMenuItemViewModel"/>
    /// </summary>
#pragma warning disable S3881 // "IDisposable" should be implemented correctly
    public class SortingMenuItemViewModel : MenuItemViewModel, ISortingMenuItemViewModel
#pragma warning restore S3881 // "IDisposable" should be implemented correctly
    {
        /// <summary>
        /// Defines the isDescending
        /// </summary>
        private bool isDescending;

        /// <summary>
        /// Initializes a new instance of the <see cref="SortingMenuItemViewModel"/> class.
        /// </summary>
        public SortingMenuItemViewModel()
        {
            // Sorting entries toggle on and off in the menu, so each one starts out checkable.
            IsCheckable = true;
        }

        /// <summary>
        /// Gets the ColumnHeader
        /// </summary>
        public string ColumnHeader { get; internal set; }

        /// <summary>
        /// Gets the SortMode
        /// </summary>
        public BrowserSortMode SortMode { get; internal set; }

        /// <summary>
        /// Gets or sets the IsDescending
        /// </summary>
        public bool IsDescending
        {
            get
            {
                return isDescending;
            }
            set
            {
                // Set raises PropertyChanged only when the direction really changes, so the menu
                // redraws just for a real flip.
                Set(ref isDescending, value);
            }
        }

        /// <summary>
        /// Gets or sets the Clicked
        /// </summary>
        internal Action<MenuItemViewModel> Clicked { get; set; }

        /// <summary>
        /// The Click
        /// </summary>
        public void Click()
        {
            // Click does nothing when no handler is attached; the owner wires Clicked internally.
            if (Clicked != null)
            {
                Clicked(this);
            }

        }
    }
}
