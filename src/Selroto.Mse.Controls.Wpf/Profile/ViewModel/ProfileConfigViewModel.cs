using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using Selroto.Collections;
using Selroto.Mse.Controls.Wpf.Profile.Commands;
using Selroto.Mse.Controls.Wpf.Profile.Views;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.MseClient;
using Selroto.Mse.Profile;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// ViewModel for the XML view of the model of <see cref="Profiles" />,
    /// exposing properties of the whole model.
    /// </summary>
    public class ProfileConfigViewModel : NotifyPropertyChangedBase
    {
        private Profiles profiles;
        private HandlersViewModel handlersViewModel;

        private ObservableCollection<ProfileViewModel> profileViewModels;
        private ProfileViewModel selectedProfile;
        private ChannelViewModel selectedChannel;
        private bool connected;
        private string hostName;
        private MseConnection mseConnection;
        private IList<PublishingPoint> publishingPoints;
        private ICredentials publishingPointCredentials;
        private VizMediaEngineHandlerModel vmeHandler;
        private readonly ICredentials defaultPublishingPointCredentials = new NetworkCredential("SYSTEM+vizmse", "<password>");
        private bool isAboutToUpdatePublishingPoints;
        private IList<PublishingPoint> pendingPublishingPoints;
        private string serviceDocumentForPendingPublishingPoints;

        /// <summary>
        /// Default constructor. You need to set <see cref="HostName" /> to get it connected.
        /// </summary>
        public ProfileConfigViewModel()
        {
        }

        /// <summary>
        /// Connect to a MSE, and fetch the profiles from it.
        /// </summary>
        /// <param name="host">IP or host name of the MSE to connect to.</param>
        public ProfileConfigViewModel(string host)
        {
            this.HostName = host;
        }

        public ProfileConfigViewModel(MseConnection mse)
        {
            this.MseConnection = mse;
        }

        public event EventHandler<ErrorHandledEventArgs> Error;

        /// <summary>
        /// Is the <see cref="MseConnection" /> connected to a MSE.
        /// </summary>
        public bool Connected
        {
            get { return this.connected; }
            set
            {
                this.connected = value;
                this.FirePropertyChanged("Connected");
            }
        }

        public bool HideAllocatedColumn { get; set; }

        /// <summary>
        /// Host name or IP of the MSE.
        /// </summary>
        public string HostName
        {
            get { return this.hostName; }
            set
            {
                this.hostName = value;
                // The connection is tied to the dispatcher of the thread setting HostName, so this
                // must be set on the UI thread.
                var d = new WpfDispatcher(Dispatcher.CurrentDispatcher);
                this.mseConnection = new MseConnection(d);
                // Setup runs before Connect so the ConnectionState handler and the profile model
                // exist before the connection raises any change.
                this.Setup(this.mseConnection);
                this.mseConnection.Connect(this.hostName);
                this.FirePropertyChanged("HostName");
            }
        }

        /// <summary>
        /// The MSE connection to the MSE.
        /// </summary>
        public MseConnection MseConnection
        {
            get { return this.mseConnection; }
            set
            {
                this.mseConnection = value;
                this.Setup(this.mseConnection);
                this.FirePropertyChanged("MseConnection");
            }
        }

        /// <summary>
        /// A list of all available Viz handlers in the given MSE.
        /// </summary>
        public ObservableCollection<VizHandler> VizHandlers
        {
            get { return this.profiles.Handlers.VizHandlers; }
        }


        /// <summary>
        /// A list of all <see cref="ProfileViewModel">profiles</see>, fetched 
        /// from the configured MSE.
        /// </summary>
        public ObservableCollection<ProfileViewModel> Profiles
        {
            get { return this.profileViewModels; }
        }

        /// <summary>
        /// A list of all available Video Sever handlers in the given MSE.
        /// </summary>
        public ObservableCollection<VideoHandler> VideoHandlers
        {
            get { return this.profiles.Handlers.VideoHandlers; }
        }

        /// <summary>
        /// A list of all available MVCP Channel handlers in the given MSE.
        /// </summary>
        public ObservableCollection<MvcpHandler> MvcpHandlers
        {
            get { return this.profiles.Handlers.MvcpHandlers; }
        }

        /// <summary>
        /// The profile selected 
        /// by <see cref="ConnectionDialog.ProfileConfigView.DefaultProfileDropDown">a dropdown</see>.
        /// </summary>
        public ProfileViewModel SelectedProfile
        {
            get { return this.selectedProfile; }
            set
            {
                // CheckPassword may block on a modal password dialog. If it is cancelled, the
                // previous selection is kept and the event below lets the binding revert the
                // dropdown.
                if (CheckPassword(value))
                    this.selectedProfile = value;

                // Note: Fire property changed even if the password check fails. 
                // If it is not a profile with a password, however, we only get one event.
                this.FirePropertyChanged("SelectedProfile");
            }
        }

        /// <summary>
        /// The channel selected in the 
        /// <see cref="Views.ProfileConfigView">profile view</see>,
        /// located in the top right region of the view.        
        /// </summary>
        public ChannelViewModel SelectedChannel
        {
            get { return this.selectedChannel; }
            set
            {
                this.selectedChannel = value;
                this.FirePropertyChanged("SelectedChannel");
            }
        }

        /// <summary>
        /// An input for the Database views, containing all the handlers.
        /// </summary>
        public HandlersViewModel Handlers
        {
            get { return this.handlersViewModel; }
        }

        /// <summary>
        /// Is the viewmodel fetched completely and ready.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return this.profiles.IsComplete;
            }
        }

        /// <summary>
        /// The model the viewmodel encapsulates.
        /// </summary>
        public Profiles Model
        {
            get { return this.profiles; }
        }

        /// <summary>
        /// Gets the profile that is currently marked as active
        /// in the settings file on the MSE.
        /// </summary>
        /// <returns>the active profile</returns>
        public Selroto.Mse.Profile.Profile ActiveProfile
        {
            get
            {
                return this.profiles.ActiveProfile;
            }
        }

        public string PublishingPointsWarningMsg
        {
            get;
            set;
        }

        public IList<PublishingPoint> PublishingPoints
        {
            get { return this.publishingPoints; }
            set
            {
                this.Set(ref this.publishingPoints, value, "PublishingPoints");
            }
        }

        /// <summary>
        /// Network credentials used to lookup <see cref="PublishingPoints">publishing points</see>
        /// at the remote MAM.
        /// </summary>
        /// <remarks>
        /// <para><see cref="PublishingPoints" /> may fallback to the credentials of the
        /// media engine handler, or to default credentials, if not set.</para>
        /// </remarks>
        public ICredentials PublishingPointCredentials
        {
            get
            {
                // Fallback order: explicitly set credentials, then the media engine handler's user
                // name and password, then the built-in default.
                return this.publishingPointCredentials
                    ?? this.GetVmeHandlerCredentials()
                    ?? this.defaultPublishingPointCredentials;
            }
            set
            {
                this.Set(ref this.publishingPointCredentials, value, "PublishingPointCredentials");
            }
        }

        public void SetSelectedProfile(string profileName)
        {
            // Every profile with a matching name is assigned in turn, so the last match wins and
            // each may prompt for a password. With no match, the selection is unchanged.
            foreach (var myProfile in this.Profiles)
            {
                if (myProfile.Name.Equals(profileName))
                {
                    this.SelectedProfile = myProfile;
                }
            }
        }

        /// <summary>
        /// Creates a new profile for the connected MSE.
        /// </summary>
        /// 
        /// <param name="name">name of the profile.</param>
        /// <returns>The newly created profile.</returns>
        public Selroto.Mse.Profile.Profile CreateProfile(string name)
        {
            return this.profiles.CreateNewProfile(name);
        }

        public void RemoveProfile(Selroto.Mse.Profile.Profile p)
        {
            this.profiles.Remove(p);
        }

        public void RemoveProfile(string name)
        {
            // Matches by exact, case-sensitive name and throws ArgumentException when none
            // matches.
            var p = this.Profiles.FirstOrDefault(p1 => p1.Name == name);
            if (p == null)
                throw new ArgumentException("Profile does not exist.");

            this.RemoveProfile(p.Profile);
        }

        /// <summary>
        /// The storage service document URI from which to retrieve list of publishing points.
        /// </summary>
        /// <param name="serviceDocument"></param>
        /// <param name="timeout">not used.</param>
        public void SetMamServiceDocumentUriAndWaitForPublishingPoints(string serviceDocument, int timeout)
        {
            if (serviceDocument == null)
                throw new ArgumentNullException("serviceDocument");
            // An empty URI disables the media engine handler and skips the download entirely.
            if (serviceDocument == string.Empty)
            {
                this.vmeHandler.IsEnabled = false;
                return;
            }

            // Get the contents of the new service document synchronously
            var pointsList = PublishingPoint.GetPublishingPointsFromServiceDocumentUri(
                new Uri(serviceDocument), this.DownloadStringAndCreateXmlReader);

            // Captured before the changes below, because they toggle IsEnabled.
            var vmeIsInitiallyEnabled = this.vmeHandler.IsEnabled;

            // Change the service document while suppressing the change logic
            isAboutToUpdatePublishingPoints = true;
            try
            {
                if (this.vmeHandler.ServiceDocument != serviceDocument)
                {
                    this.vmeHandler.ServiceDocument = serviceDocument;
                    // If the handler was already enabled, it is switched off first, so the
                    // following true is a real change.
                    if (vmeIsInitiallyEnabled)
                    {
                        this.vmeHandler.IsEnabled = false;
                    }

                    // set the target handler to enabled
                    this.vmeHandler.IsEnabled = true;
                }
                else
                {
                    if (!vmeIsInitiallyEnabled)
                    {
                        this.vmeHandler.IsEnabled = true;
                    }
                }
            }
            catch (Exception)
            {
                this.isAboutToUpdatePublishingPoints = false;
                throw;
            }
            this.isAboutToUpdatePublishingPoints = false;

            // Update the list of publishing points synchronously as well
            this.UpdatePublishingPoints(pointsList);

            // Keep the result for the next change notification of the service document
            if (vmeIsInitiallyEnabled)
            {
                this.pendingPublishingPoints = pointsList;
                this.serviceDocumentForPendingPublishingPoints = serviceDocument;
            }
        }

        /// <summary>
        /// Sets the publishing point for all handlers on the given <paramref name="host"/>,
        /// at remote MAM system, identified by <paramref name="publishingPointTitle"/>.
        /// </summary>
        /// <param name="host">the host name for the handlers, on which stores should be changed.</param>
        /// <param name="publishingPointTitle">the title of the publishing point to look for.</param>
        /// <returns>Number of handlers which was set to new values, or -1 if
        /// <see cref="ProfileConfigViewModel.PublishingPoints"/> is <c>null</c> or no
        /// <see cref="PublishingPoint">publishing point</see> has the given title.</returns>
        public int SetAssetStorageForHandlers(string host, string publishingPointTitle)
        {
            // Returns -1 both before any list has loaded and when the handler is disabled, since
            // the list is then null.
            if (this.PublishingPoints == null)
                return -1;

            // SingleOrDefault throws InvalidOperationException if two publishing points share the
            // title.
            var point = this.PublishingPoints.SingleOrDefault(
                e => e.Title == publishingPointTitle);

            if (point == null)
                return -1;

            // The result is whatever count the handlers model reports for the host.
            return this.Handlers.Model.SetPublishingPointForHost(host, point);

        }

        /// <summary>
        /// Updates the <see cref="PublishingPoints">list of publishing points</see>
        /// from the current <see cref="VizMediaEngineHandlerModel.ServiceDocumentUri">MAM service document URI</see>.
        /// </summary>
        public void RefreshPublishingPoints()
        {
            // Cleared first so bindings show no stale list. If the handler is not complete yet,
            // the list stays null until a later IsEnabled change.
            this.PublishingPoints = null;
            if (this.vmeHandler.IsComplete)
            {
                this.OnServiceDocumentUriChanged(
                    this.vmeHandler,
                    new UriChangedEventArgs(this.vmeHandler.ServiceDocumentUri));

            }
        }

        /// <summary>
        /// Detach the event handlers when the viewmodel is no longer needed.
        /// </summary>
        public void Dispose()
        {
            // Detaches only from the current profiles, connection and handler. It requires that
            // HostName or MseConnection was set, otherwise these fields are null.
            this.profiles.PropertyChanged -= this.ProfilesPropertyChanged;
            this.mseConnection.PropertyChanged -= this.MsePropertyChanged;
            this.vmeHandler.ServiceDocumentUriChanged -= this.OnServiceDocumentUriChanged;
            this.vmeHandler.PropertyChanged -= this.VmeHandler_PropertyChanged;
        }

        internal bool ChannelContainsHandler(Channel channel,
            VizAndVideoHandlerBase handler)
        {
            return channel.Outputs.Any(
                output => output.Handler != null
                && output.Handler.Equals(handler));
        }

        internal void AddChannelToSelectedProfile()
        {
            if (this.SelectedProfile != null)
            {
                var channel = this.SelectedProfile.Model.AddChannel(
                    this.SelectedProfile.GetFirstAvailableName());

                this.SetChannelSelectedAndInEditMode(channel);
            }
        }

        internal void AddChannelToSelectedProfile(HandlerViewModel handler)
        {
            if (this.SelectedProfile != null)
            {
                var channel = this.SelectedProfile.Model.AddChannel(handler.Model);
                this.SetChannelSelectedAndInEditMode(channel);
            }
        }

        private static bool CheckPassword(ProfileViewModel value)
        {
            // Clearing the selection, unprotected profiles and already verified profiles never
            // prompt.
            if (value == null || !value.IsPasswordProtected || value.IsPasswordVerified)
                return true;

            return AskUserForPassword(value, false);
        }

        /// <summary>
        /// Each wrong password recurses with the retry flag set. Only a correct password or a
        /// cancelled dialog ends the loop. The comparison is plain, case-sensitive string equality.
        /// </summary>
        private static bool AskUserForPassword(ProfileViewModel profileViewModel, bool isThisARetry)
        {
            var passwordDialog = new PasswordDialog();
            bool? dialogResult = passwordDialog.ShowDialog(isThisARetry);

            if (dialogResult == true)
            {
                if (passwordDialog.Password == profileViewModel.Password)
                {
                    profileViewModel.IsPasswordVerified = true;
                    return true;
                }

                // If user did not press cancel, but the password was wrong, we keep asking (ad infinitum)
                return AskUserForPassword(profileViewModel, true);
            }
            else
            {
                // If the user pressed cancel, we return.
                return false;
            }
        }

        private void Setup(MseConnection mse)
        {
            this.profiles = Selroto.Mse.Profile.Profiles.Create(mse);
            // Raised here because the PropertyChanged handler is attached only afterwards and
            // would miss a model that is already complete.
            if (this.profiles.IsComplete)
            {
                this.FirePropertyChanged("IsComplete");
            }
            this.profiles.PropertyChanged += this.ProfilesPropertyChanged;

            this.handlersViewModel = new HandlersViewModel(this.profiles.Handlers);

            mse.PropertyChanged += this.MsePropertyChanged;

            this.profileViewModels = new ObservableCollection<ProfileViewModel>();
            CollectionWrapper<ProfileViewModel, Selroto.Mse.Profile.Profile>.WrapCollection(
                this.profiles.ProfilesList, this.profileViewModels);

            // If every profile is already wrapped, children get the Profiles reference now.
            // Otherwise this happens when IsComplete is raised.
            if (this.profileViewModels.Count == this.profiles.ProfilesList.Count)
            {
                this.SetupCollectionKnowledgeForChildren();
            }

            // The profile commands are pointed at this instance, so the most recent Setup call
            // determines which view model they act on.
            ProfileCommands.SetProfileViewModelForCommands(this);

            // This uses the field rather than the parameter. Both callers assign the field before
            // calling Setup.
            this.vmeHandler = VizMediaEngineHandlerModel.GetOrCreate(this.mseConnection);
            this.vmeHandler.ServiceDocumentUriChanged += this.OnServiceDocumentUriChanged;
            this.vmeHandler.PropertyChanged += this.VmeHandler_PropertyChanged;

            this.RefreshPublishingPoints();
        }

        private ICredentials GetVmeHandlerCredentials()
        {
            // Credentials come from the handler only when it is complete and both the user name
            // and the password are non-empty. Otherwise the next fallback applies.
            if (!vmeHandler.IsComplete
                || string.IsNullOrEmpty(vmeHandler.UserName)
                || string.IsNullOrEmpty(vmeHandler.PassWord))
            {
                return null;
            }

            return new NetworkCredential(vmeHandler.UserName, vmeHandler.PassWord);
        }

        private void VmeHandler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Enabling or disabling the asset management system reloads or clears the list.
            if (e.PropertyName == "IsEnabled")
            {
                this.RefreshPublishingPoints();
            }
        }

        private void OnServiceDocumentUriChanged(object sender, UriChangedEventArgs args)
        {
            var handler = (VizMediaEngineHandlerModel)sender;

            //  -----  Validate handler properties  -----

            if (handler.IsEnabled)
            {
                // Replaced below if validation fails. Otherwise it stays while the list loads.
                this.PublishingPointsWarningMsg =
                    "Loading publishing points from " + args.Uri;

                if (string.IsNullOrEmpty(handler.ServiceDocument))
                {
                    this.PublishingPointsWarningMsg = "Make sure the service document URI of the asset management system is configured correctly.";
                    return;
                }

                if (args.Uri == null)
                {
                    this.PublishingPointsWarningMsg = "Make sure the service document URI of the asset management system is configured correctly.";
                    return;
                }
            }
            else
            {
                this.PublishingPointsWarningMsg =
                    "Make sure that an asset management system is enabled.";
                // Assigns the field directly, so no PublishingPoints change is raised here.
                this.publishingPoints = null;
                return;
            }

            //  -----  If the call originates in this object:  -----
            //         - Use the result calculated in SetMamServiceDocumentUriAndWaitForPublishingPoints()
            //           to update this.publishingPoints
            
            if (this.isAboutToUpdatePublishingPoints)
            {
                return;
            }

            // The cached list applies only to the document it was fetched for and is consumed
            // once.
            if (pendingPublishingPoints != null
                && serviceDocumentForPendingPublishingPoints != null
                && handler.ServiceDocument == serviceDocumentForPendingPublishingPoints)
            {

                this.UpdatePublishingPoints(pendingPublishingPoints);
                pendingPublishingPoints = null;
                serviceDocumentForPendingPublishingPoints = null;
                return;
            }

            //  -----  Fetch publishing points asynchronously  -----

            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(
                    new DispatcherSynchronizationContext());
            }

            // The download runs on the thread pool. A failure surfaces when the continuation reads
            // task.Result.
            Task
            .Factory
            .StartNew(() => handler.GetPublishingPoints(this.DownloadStringAndCreateXmlReader))
            .ContinueWith(
                UpdatePublishingPoints,
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The whole response is read into a string first, so the returned reader stays usable
        /// after the client is disposed.
        /// </summary>
        private XmlTextReader DownloadStringAndCreateXmlReader(Uri uri)
        {
            using (var client = new CookielessWebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                client.Credentials = this.PublishingPointCredentials;
                string xmlAsString = client.DownloadString(uri);
                return new XmlTextReader(new StringReader(xmlAsString));
            }
        }

        /// <summary>
        /// A zero timeout leaves the request's own default (100 seconds for HttpWebRequest).
        /// Timeouts are in milliseconds.
        /// </summary>
        private class CookielessWebClient : WebClient
        {
            private readonly int timeout;

            public CookielessWebClient(int timeout = 0)
            {
                this.timeout = timeout;
            }

            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest request = base.GetWebRequest(uri);

                if (request != null)
                {
                    // Timeout the request after timeout milliseconds
                    if (timeout != 0)
                        request.Timeout = timeout;

                    // Remove session cookies between requests
                    var httpRequest = request as HttpWebRequest;
                    // With no cookie container, no cookies are stored or sent, so each request
                    // authenticates afresh.
                    if (httpRequest != null)
                        httpRequest.CookieContainer = null;
                }

                return request;
            }
        }

        private void UpdatePublishingPoints(
            Task<IList<PublishingPoint>> task)
        {
            try
            {
                // task.Result rethrows a fault wrapped in AggregateException. HandleException
                // unwraps the inner messages.
                this.UpdatePublishingPoints(task.Result);
            }
            catch (Exception e)
            {
                this.publishingPoints = null;
                this.PublishingPointsWarningMsg =
                    "Error getting the list of storages from the asset "
                    + "management system (" + this.vmeHandler.ServiceDocumentUri
                    + ").\nMake sure the service document URI of the asset "
                    + "management system is configured correctly.";

                this.HandleException(e, this.PublishingPointsWarningMsg);
            }
        }

        private void UpdatePublishingPoints(
            IList<PublishingPoint> newValue)
        {
            // The list always starts with PublishingPoint.Empty. For example, 3 fetched points
            // give 4 entries, and null gives only the empty entry.
            var collection = new List<PublishingPoint> { PublishingPoint.Empty };
            if (newValue != null)
            {
                collection.AddRange(newValue);                
            }

            // Ignore the updated list of storages from MAM, if the target
            // handler is no longer enabled whilst it was loading
            // (by for example the user clearing the service document path)
            this.PublishingPoints = this.vmeHandler.IsEnabled ? collection : null;
        }

        private void HandleException(Exception e, string title)
        {
            string msg = e.Message;
            // Messages from the whole inner-exception chain are joined by newlines. For example,
            // outer "A" with inner "B" gives "A" + newline + "B".
            while (e.InnerException != null)
            {
                e = e.InnerException;
                msg = msg + Environment.NewLine + e.Message;
            }

            // A message box is shown only when no Error subscriber marked the error as handled.
            if (!this.InvokeError(title + Environment.NewLine + msg))
            {
                MessageBox.Show(msg, title);
            }
        }

        private void ProfilesPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Children get the Profiles reference before listeners hear IsComplete.
            if (args.PropertyName.Equals("IsComplete"))
            {
                this.SetupCollectionKnowledgeForChildren();

                this.FirePropertyChanged(args.PropertyName);
            }
        }

        private void SetChannelSelectedAndInEditMode(Channel channel)
        {
            if (channel != null)
            {
                // The view model for the new channel is expected to exist by now. InvokeEditMode
                // then defers the edit state to the dispatcher.
                this.SelectedChannel =
                    this.SelectedProfile.Channels.FindViewModelForModel<ChannelViewModel, Channel>(channel);
                this.SelectedChannel.InvokeEditMode();
            }
        }

        private void MsePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ConnectionState"))
            {
                // Any state other than Connected counts as disconnected.
                this.Connected = this.mseConnection.ConnectionState == ConnectionState.Connected;
            }
        }

        private bool InvokeError(string errorMessage)
        {
            var handler = this.Error;
            if (handler != null)
            {
                var e = new ErrorHandledEventArgs(errorMessage);
                handler(this, e);
                // Subscribers report handling by setting Handled on the shared arguments.
                return e.Handled;
            }
            else
                return false;
        }

        private void SetupCollectionKnowledgeForChildren()
        {
            foreach (var p in this.profileViewModels)
            {
                p.Profiles = this.profiles;
            }
        }
    }
}
