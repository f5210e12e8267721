/*
 * Deletes channels after a confirmation prompt whose default button is Cancel. A collection
 * parameter gets one prompt for all its items. Otherwise the parameter, if it is a
 * ChannelViewModel, is deleted, or else the selected channel.
 */
using System.Collections;
using System.Windows;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public class DeleteChannelCommand : ProfileCommandBase
	{
		public DeleteChannelCommand()
		{
			this.Text = "Remove channel";
		}

		protected override void ExecuteInherentLogic(object parameter)
		{
			// if the parameter is a collection, do not ask for each channel - just ask once.
			if (parameter is ICollection)
			{
				DeleteCollectionOfChannels(parameter as ICollection);
				return;
			}

			ChannelViewModel channelForParameter;
			// Delete channel parameter or if this is null, the selected channel
			if (parameter is ChannelViewModel)
			{
				channelForParameter = parameter as ChannelViewModel;
			}
			else
			{
				channelForParameter = ViewModel.SelectedChannel;
			}

			// With no channel parameter and no selection, nothing happens and no prompt appears.
			if (channelForParameter != null)
			{
				if (MessageBox.Show("Are you sure you want to delete the channel: " + channelForParameter.Name + "?",
					"Warning", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) ==
					MessageBoxResult.OK)
				{
					channelForParameter.Delete();
				}
			}
		}

		private static void DeleteCollectionOfChannels(ICollection collection)
		{
			// An empty collection shows no prompt and deletes nothing.
			if (collection.Count > 0
				&& MessageBox.Show("Are you sure you want to delete the selected channels?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
			{
				// A snapshot copy is iterated because deleting channels may remove them from the
				// passed collection, such as a bound selection, while it is being enumerated.
				foreach (var item in new ArrayList(collection))
				{
					(item as ChannelViewModel).Delete();
				}
			}
		}
	}
}
