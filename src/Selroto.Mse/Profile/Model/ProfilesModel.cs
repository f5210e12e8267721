using System.Collections.ObjectModel;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Predicates;

namespace Selroto.Mse.Profile.Model
{
	// Utilize NotifyPropertyChangedBase in the mse/config/profiles object to indicate network activity is complete
	// Cleanly separates the contents of the profiles from the status of the actions taken on the object
	public class ProfilesModel : NotifyPropertyChangedBase, ICompletable
	{
		private readonly ObservableCollection<ProfileModel> profileList = new ObservableCollection<ProfileModel>();

		/// <summary>
		/// Loading starts in the constructor. IsComplete is what tells watchers when the profile
		/// list has been filled.
		/// </summary>
		public ProfilesModel(MseConnectionModel mseConnection)
		{
			mseConnection.LoadData(this, "/config/profiles", true);
		}

		[BindChildren(BindPredicate = typeof(IsEntry))]
		public ObservableCollection<ProfileModel> ProfileList
		{
			get { return profileList; }
		}

		private bool isComplete;

		public bool IsComplete
		{
			get { return isComplete; }
			set
			{
				// This raises the event on every set, even when the value is unchanged, so waiters
				// always see completion.
				isComplete = value;
				FirePropertyChanged("IsComplete");
			}
		}
	}
}
