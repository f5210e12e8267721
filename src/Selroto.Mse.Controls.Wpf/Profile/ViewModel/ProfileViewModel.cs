using System;
using System.Collections.ObjectModel;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Profile view model. Wraps a <see cref="Selroto.Mse.Profile.Profile"/> and its channels, and
    /// keeps the password check of the profile configuration.
    /// </summary>
    public class ProfileViewModel : ViewModelBase<Selroto.Mse.Profile.Profile>
    {
        private bool isPasswordVerified;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileViewModel"/> class.
        /// </summary>
        /// <param name="model">The profile.</param>
        public ProfileViewModel(Selroto.Mse.Profile.Profile model)
        {
            Model = model;
            Channels = new ObservableCollection<ChannelViewModel>();
            var wrapper = CollectionWrapper<ChannelViewModel, Channel>.WrapCollection(model.Channels, Channels);
            // Channels wrapped before the handlers are attached are hooked here.
            foreach (var channel in Channels)
            {
                channel.VisiblePropertyChanged += ChannelVisiblePropertyChanged;
            }
            wrapper.ItemAdded += channel => channel.VisiblePropertyChanged += ChannelVisiblePropertyChanged;
            wrapper.ItemRemoved += channel => channel.VisiblePropertyChanged -= ChannelVisiblePropertyChanged;
        }

        /// <summary>
        /// Occurs when a property of a channel that changes how it is shown has changed.
        /// </summary>
        public event EventHandler VisibleChannelPropertyChanged;

        /// <summary>
        /// Gets the profile.
        /// </summary>
        public Selroto.Mse.Profile.Profile Profile
        {
            get { return Model; }
        }

        /// <summary>
        /// Gets or sets the name of the profile.
        /// </summary>
        public string Name
        {
            get { return Model.Name; }
            set { Model.Name = value; }
        }

        /// <summary>
        /// Gets the channels of the profile.
        /// </summary>
        public ObservableCollection<ChannelViewModel> Channels { get; private set; }

        /// <summary>
        /// Gets or sets the password of the profile; empty when it has none.
        /// </summary>
        public string Password
        {
            get { return Model.Password; }
            set { Model.Password = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the profile has a password.
        /// </summary>
        public bool IsPasswordProtected
        {
            get { return !string.IsNullOrEmpty(Password); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user has given the password of the profile
        /// in this session.
        /// </summary>
        public bool IsPasswordVerified
        {
            get { return isPasswordVerified; }
            set
            {
                isPasswordVerified = value;
                FirePropertyChanged("IsPasswordVerified");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the profile is not a legacy profile.
        /// </summary>
        public bool IsNotLegacyProfile
        {
            get { return !Model.IsLegacyProfile; }
        }

        /// <summary>
        /// Gets or sets all profiles of the MSE this profile belongs to.
        /// </summary>
        public Profiles Profiles { get; set; }

        /// <summary>
        /// Gets the first channel name not in use in the profile: "Channel", then "Channel#2",
        /// "Channel#3" and so on.
        /// </summary>
        public string GetFirstAvailableName()
        {
            const string baseName = "Channel";
            var name = baseName;
            var count = 1;
            while (Channels.Any(channel => channel.Name == name))
            {
                name = baseName + "#" + ++count;
            }
            return name;
        }

        private void ChannelVisiblePropertyChanged(object sender, System.EventArgs e)
        {
            var handler = VisibleChannelPropertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
