using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Selroto.Collections;
using System.ComponentModel;
using Selroto.Mse.Handler;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.Profile.Model;
using Selroto.Mse.Profile.PlayoutSlots;

namespace Selroto.Mse.Profile {
    /// <summary>
    /// A class that holds a list of <see cref="Profile"/>s.
    /// This class uses a singleton pattern, one instance per <see cref="MseConnection"/>.
    /// </summary>
    public class Profiles : NotifyPropertyChangedBase, ICompletable
    {
        /// <summary>
        /// Profiles are read from this path. If no model is found there, an empty one is created
        /// for the connection.
        /// </summary>
        private const string ProfilesPath = "/config/profiles";

        /// <summary>
        /// Holds one instance per connection, keyed by the connection object. Nothing is ever
        /// removed, and access is not synchronized.
        /// </summary>
        private static readonly Dictionary<MseConnection, Profiles> ProfilesMap = new Dictionary<MseConnection, Profiles>();

        private readonly Handlers handlers;
        private readonly PlayoutSlots.PlayoutSlots playoutSlots;

        private ProfilesModel profilesModel;
        private ObservableCollection<Profile> profilesList;
        private CollectionWrapper<Profile, ProfileModel> wrapper;
        private Profile activeProfile;

        private class ProfileFactory : IViewModelFactory<Profile, ProfileModel> {
            private readonly Handlers handlers;
            public ProfileFactory(Handlers handlers) {
                this.handlers = handlers;
            }
            public Profile CreateViewModel(ProfileModel model) {
                return new Profile(model, handlers);
            }
        }

        /// <summary>
        /// Loads the profiles from MSE, given the specified <see cref="MseConnection"/> object.
        /// </summary>
        /// <param name="mse">The <see cref="MseConnection"/> object used to connect to MSE.</param>
        private Profiles(MseConnection mse)
        {
            handlers = new Handlers(mse);
            // Profiles must load before the handler is attached, since profilesModel is null until
            // LoadProfiles runs.
            LoadProfiles(mse);

            profilesModel.PropertyChanged += ProfilesPropertyChanged;
            handlers.PropertyChanged += HandlersPropertyChanged;

            playoutSlots = new PlayoutSlots.PlayoutSlots();
            // The handler is attached before Load so that slots added during loading are matched
            // to profiles.
            playoutSlots.Profiles.CollectionChanged += ProfilePlayoutSlots_CollectionChanged;
            playoutSlots.Load(mse);
        }

        public ObservableCollection<Profile> ProfilesList {
            get {
                // The view model list is built lazily on first access, wrapping
                // profilesModel.ProfileList through ProfileFactory.
                if (profilesList == null)
                    CreateProfilesList();
                return profilesList;
            }
        }
        public Handlers Handlers {
            get { return handlers; }
        }
        public Profile ActiveProfile {
            get { return activeProfile; }
            set {
                // Changed schema leaves some empty profiles at MSE database, which we need to keep for conversion to work.
                // Even if profile is empty we allow it to serve as an ActiveProfile.
                if (ReferenceEquals(activeProfile, value)) return;
                activeProfile = value;
                FirePropertyChanged("ActiveProfile");
            }
        }
        /// <summary>
        /// Indicates whether all properties on this object have been sent to MSE without problems.
        /// </summary>
        public bool IsComplete
        {
            // This is false until the profiles model exists and both it and the handlers report
            // complete.
            get { return profilesModel != null && profilesModel.IsComplete && handlers.IsComplete; }
            set
            {
                throw new NotSupportedException("Changing of the value of the IsComplete property is not allowed externally, " +
                                                "as this object manages its own state.");
            }
        }

        /// <summary>
        /// Returns the <see cref="Profiles"/> object for the given connection, creating it if needed.
        /// </summary>
        /// <param name="mse">The <see cref="MseConnection"/> object that the <see cref="ProfilesModel"/> will be fetched from.</param>
        /// <returns>Returns the <see cref="Profiles"/> object belonging to the connection.</returns>
        public static Profiles Create(MseConnection mse) {
            // Repeated calls with the same connection return the cached instance and do not
            // reload.
            if (ProfilesMap.ContainsKey(mse))
                return ProfilesMap[mse];

            var prof = new Profiles(mse);
            ProfilesMap.Add(mse, prof);
            return prof;
        }

        public Profile CreateNewProfile(string name) {
            ProfileModel pm = CreateNewProfileModel(name);
            //Since this is a profile the user has created from scratch - it *cannot* be a legacy one
            //Setting here, void of observables
            pm.IsLegacyProfile = false;
            // The returned view model is looked up by exact name. If several profiles share the
            // name, the first one in the list is returned.
            return FindProfile(pm.Name);
        }

        public Profile Find(string key, bool fuzzy = false) {
            // A null or empty key never matches.
            if (string.IsNullOrEmpty(key)) return null;
            if(fuzzy) {
                // In fuzzy mode the key and each profile's path and name are trimmed and
                // lowercased before an exact comparison. For example, " Main " matches "main".
                key = key.Trim().ToLower();
            }
            foreach (var profile in ProfilesList) {
                var p = profile.Path;
                var n = profile.Name;
                if(fuzzy) {
                    if(!string.IsNullOrEmpty(p)) {
                        p = p.Trim().ToLower();
                    }
                    if(!string.IsNullOrEmpty(n)) {
                        n = n.Trim().ToLower();
                    }
                }
                // A key can match either the path or the name. The first profile in list order
                // wins.
                if (key == p || key == n) return profile;
            }
            return null;
        }

        public void Remove(Profile p) {
            // Only the model is removed here. The view model list follows through the wrapper,
            // which clears ActiveProfile if it was removed.
            profilesModel.ProfileList.Remove(p.Model);
            FirePropertyChanged("ProfileRemoved");
        }

        public void Add(Profile p) {
            AddProfileModel(p.Model);
            FirePropertyChanged("ProfileAdded");
        }

        private ProfileModel CreateNewProfileModel(string name) {
            var newProfile = new ProfileModel { Name = name };
            AddProfileModel(newProfile);
            return newProfile;
        }

        private void AddProfileModel(ProfileModel pm) {
            profilesModel.ProfileList.Add(pm);
            // Other profiles that reference this one by name through ConvertedProfile are updated
            // when it is renamed.
            pm.ProfileModelRenamed += ModelProfileModelRenamed;
        }

        /// <summary>
        /// Every profile whose ConvertedProfile equals the old name is repointed to the new name.
        /// </summary>
        private void ModelProfileModelRenamed(string oldName, string newName) {
            foreach(var pm in profilesModel.ProfileList) {
                if(pm.ConvertedProfile == oldName) {
                    pm.ConvertedProfile = newName;
                }
            }
        }

        private void ProfilesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsComplete") && IsComplete)
            {
                // Rename handlers are attached to the loaded profiles only once the model reports
                // complete. Each later "IsComplete" notification while complete attaches another
                // handler to the same profile.
                foreach( var p in profilesModel.ProfileList )
                {
                    p.ProfileModelRenamed += ModelProfileModelRenamed;
                }
                FirePropertyChanged("IsComplete");
            }
        }

        private void HandlersPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsComplete") && IsComplete)
            {
                FirePropertyChanged("IsComplete");
            }
        }

        private void CreateProfilesList()
        {
            profilesList = new ObservableCollection<Profile>();
            wrapper = new CollectionWrapper<Profile, ProfileModel>(profilesModel.ProfileList, profilesList, new ProfileFactory(Handlers));
            profilesList.CollectionChanged += ProfilesListCollectionChanged;
        }

        private void ProfilesListCollectionChanged( object sender, NotifyCollectionChangedEventArgs e ) {
            switch ( e.Action ) {
                // Removing or resetting the active profile clears ActiveProfile, so it never
                // points at a profile that is no longer in the list.
                case NotifyCollectionChangedAction.Remove:
                    foreach ( Profile profile in e.OldItems ) {
                        if ( ReferenceEquals( profile, ActiveProfile ) ) {
                            ActiveProfile = null;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ActiveProfile = null;
                    break;
            }
        }

        private Profile FindProfile(string name) {
            foreach (var profile in ProfilesList)
                if (profile.Name.Equals(name))
                    return profile;
            return null;
        }

        private void LoadProfiles(MseConnection mse) {
            // lookup/create profiles
            profilesModel = mse.GetObjectAt(ProfilesPath) as ProfilesModel;
            if (profilesModel == null)
                profilesModel = new ProfilesModel(mse.MseConnectionModel);
        }

        private void ProfilePlayoutSlots_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add) {
                foreach (ProfilePlayoutSlot p in e.NewItems) {
                    var profile = FindProfile(p.Name);
                    // An unmatched slot is skipped, so later slots in the same batch are still
                    // assigned.
                    if (profile == null)
                        continue;
                    profile.PlayoutSlots = p;
                }
            }
        }
    }
}
