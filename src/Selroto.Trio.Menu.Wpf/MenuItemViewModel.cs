using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Selroto.Browsing.Wpf;
using Selroto.Browsing.Wpf.ViewModels;

namespace Selroto.Trio.Menu.Wpf
{
    /// <summary>
    /// One entry of the main menu. Choosing it raises its macro command through the owning
    /// <see cref="MainMenuViewModel"/>; its enabled and checked state follow the named boolean
    /// properties of the owner's TrioState.
    /// </summary>
    public class MenuItemViewModel : BaseViewModel
    {
        private readonly MainMenuViewModel owner;

        public MenuItemViewModel(MainMenuViewModel owner)
        {
            this.owner = owner;
            Command = new RelayCommand(_ => owner.FireExecuteTrioMacroCommand(TrioMacroCommand));
            owner.TrioState.PropertyChanged += TrioStatePropertyChanged;
        }

        /// <summary>
        /// The text shown.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Where the item docks in the menu bar; null leaves it to the view.
        /// </summary>
        public Dock? Dock { get; set; }

        /// <summary>
        /// The items of this item's submenu; null when it has none.
        /// </summary>
        public IList<MenuItemViewModel> SubMenuItems { get; set; }

        /// <summary>
        /// The macro command raised when the item is chosen, e.g. "gui:open_shows".
        /// </summary>
        public string TrioMacroCommand { get; set; }

        /// <summary>
        /// True for a separator line, which has no header or command.
        /// </summary>
        public bool IsSeparator { get; set; }

        /// <summary>
        /// Name of the TrioState property that enables the item; null keeps it enabled.
        /// </summary>
        public string IsEnabledTrioStatePropertyName { get; set; }

        /// <summary>
        /// Name of the TrioState property that checks the item; null leaves it unchecked.
        /// </summary>
        public string IsCheckedTrioStatePropertyName { get; set; }

        /// <summary>
        /// Raises <see cref="TrioMacroCommand"/> through the owner.
        /// </summary>
        public ICommand Command { get; private set; }

        public bool IsEnabled
        {
            get { return IsEnabledTrioStatePropertyName == null || ReadTrioState(IsEnabledTrioStatePropertyName); }
        }

        public bool IsChecked
        {
            get { return IsCheckedTrioStatePropertyName != null && ReadTrioState(IsCheckedTrioStatePropertyName); }
        }

        private bool ReadTrioState(string propertyName)
        {
            return (bool)owner.TrioState.GetType().GetProperty(propertyName).GetValue(owner.TrioState);
        }

        private void TrioStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsEnabledTrioStatePropertyName)
            {
                FirePropertyChanged("IsEnabled");
            }
            if (e.PropertyName == IsCheckedTrioStatePropertyName)
            {
                FirePropertyChanged("IsChecked");
            }
        }
    }
}
