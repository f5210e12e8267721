/*
 * Builds a bindable list of outputs for the selected profile, taking every output of every channel
 * that passes an optional predicate. The connection is made here from a host name or passed in,
 * and Profiles is created from it. Setting a non-null SelectedProfile or calling ShowAllOutputs
 * rebuilds the list; HideOutput removes one item until the next rebuild.
 */
using System;
using System.Collections.ObjectModel;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.Profile;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.TimeCodeUserControl
{
	public class TimeCodeUserControlViewModel : NotifyPropertyChangedBase
	{
		private readonly MseConnection mse;
		private Selroto.Mse.Profile.Profile selectedProfile;

		public TimeCodeUserControlViewModel(string mseHost)
		{
			Outputs = new ObservableCollection<Output>();
			mse = new MseConnection(new Utilities.Wpf.WpfDispatcher());
			mse.Connect(mseHost);
			Profiles = Profiles.Create(mse);
		}

		public TimeCodeUserControlViewModel(MseConnection mseConnection)
		{
			Outputs = new ObservableCollection<Output>();
			mse = mseConnection;
			Profiles = Profiles.Create(mse);
		}

		public event Action ShowAll;

		public MseConnection Mse
		{
			get { return mse; }
		}

		public Profiles Profiles { get; private set; }

		public Predicate<Output> ShouldBeVisible { get; set; }

		public Selroto.Mse.Profile.Profile SelectedProfile
		{
			get { return selectedProfile; }
			set
			{
				// Change notification happens before the null check, so clearing the selection
				// notifies but leaves Outputs as it was.
				Set(ref selectedProfile, value, "SelectedProfile");
				if (value == null)
					return;
				BuildOutputs();
			}
		}

		public ObservableCollection<Output> Outputs { get; private set; }

		public void HideOutput(Output output)
		{
			if (output != null) Outputs.Remove(output);
		}

		public void ShowAllOutputs()
		{
			if (ShowAll != null) ShowAll();
			// Handlers run before the rebuild, so anything they change, such as ShouldBeVisible,
			// already applies to it.
			BuildOutputs();
		}

		private void BuildOutputs()
		{
			if (SelectedProfile == null)
				return;

			// Cleared and refilled in place rather than replaced, so the same collection instance
			// is kept.
			Outputs.Clear();

			foreach (Channel channel in SelectedProfile.Channels)
			{
				foreach (Output output in channel.Outputs)
				{
					bool shouldBeVisible = true;

					// Honor optional predicate
					if (ShouldBeVisible != null)
						shouldBeVisible = ShouldBeVisible(output);

					// Apply criteria
					if (shouldBeVisible)
						Outputs.Add(output);
				}
			}
		}
	}
}
