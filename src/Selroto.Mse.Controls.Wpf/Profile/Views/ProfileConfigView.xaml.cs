/*
 * Hosts the profile configuration view. Ctrl+N runs ProfileCommands.CreateProfile, and key-up
 * events go to ProfileConfigKeyboardManager. ShowProfileList opens or collapses the profile list
 * column, and a right-click on a profile entry makes it the selected profile.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selroto.Mse.Controls.Wpf.Profile.Commands;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Views
{
	/// <summary>
	/// Interaction logic for ProfileConfigView.xaml
	/// </summary>
	public partial class ProfileConfigView : UserControl
	{
		public ProfileConfigView()
		{
			InitializeComponent();
			SetupKeyboardBinding();
		}

		public string HeaderInfo
		{
			get
			{
				return "Profile Configuration";
			}
		}

		private InputBinding addNewProfileInputBinding;
		private bool showProfileList = true;
		public bool ShowProfileList
		{
			get { return showProfileList; }
			set
			{
				// When false, Width and MaxWidth are both 0, so the column cannot be widened
				// again. When true, it gets a width of 144 and no upper limit.
				ProfileListColumn.Width = new GridLength(value ? 144 : 0);
				ProfileListColumn.MaxWidth = value ? double.PositiveInfinity : 0;
				showProfileList = value;
			}
		}

		private void SetupKeyboardBinding()
		{
			addNewProfileInputBinding = new InputBinding(ProfileCommands.CreateProfile, new KeyGesture(Key.N, ModifierKeys.Control));
			InputBindings.Add(addNewProfileInputBinding);

			PreviewKeyUp += ProfileConfigKeyboardManager.ProfileConfig_KeyUp;
		}

		private void ProfileListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Both the clicked element's DataContext and this view's DataContext must have the
			// expected types, otherwise nothing changes.
			if(((sender is FrameworkElement) == true) && ((sender as FrameworkElement).DataContext is ProfileViewModel) && (this.DataContext is ProfileConfigViewModel))
			{
				(this.DataContext as ProfileConfigViewModel).SelectedProfile = (sender as FrameworkElement).DataContext as ProfileViewModel;
			}
		}
	}
}
