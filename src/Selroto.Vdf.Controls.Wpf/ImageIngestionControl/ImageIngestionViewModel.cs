using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using Selroto.Collections;
using Selroto.Utilities.Wpf;
using Selroto.Web.OpenSearch;
using Selroto.Web.SyndicationService;
using Selroto.Web.Utilities;

namespace Selroto.Vdf.Controls.Wpf.ImageIngestionControl
{
    /// <summary>
    /// View model of the image ingest panel: the upload servers the host configured, an image file
    /// and a title, and the command that posts the image to the chosen server's asset collection.
    /// </summary>
    public class ImageIngestionViewModel : NotifyPropertyChangedBase
    {
        private readonly ObservableCollection<VosServerModel> vosServers = new ObservableCollection<VosServerModel>();
        private VosServerModel selectedVosServer;
        private string imagePath;
        private string title;
        private string status;
        private bool isBusy;
        private ICommand cancelCommand;

        public ImageIngestionViewModel()
        {
            BrowseCommand = new DelegateCommand<object>(_ => Browse(), _ => SelectedVosServer != null && !IsBusy);
            IngestCommand = new DelegateCommand<object>(_ => Ingest(), _ => CanIngest);
        }

        /// <summary>
        /// The servers images can be posted to, one per name.
        /// </summary>
        public ObservableCollection<VosServerModel> VosServers
        {
            get { return vosServers; }
        }

        public VosServerModel SelectedVosServer
        {
            get { return selectedVosServer; }
            set { Set(ref selectedVosServer, value); }
        }

        /// <summary>
        /// The image file to post.
        /// </summary>
        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                if (Set(ref imagePath, value))
                    FirePropertyChanged("IsModified");
            }
        }

        /// <summary>
        /// The name the new asset gets (sent as the Slug header); empty leaves it to the server.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                if (Set(ref title, value))
                    FirePropertyChanged("IsModified");
            }
        }

        /// <summary>
        /// The outcome of the last ingest, or its error.
        /// </summary>
        public string Status
        {
            get { return status; }
            private set { Set(ref status, value); }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            private set { Set(ref isBusy, value); }
        }

        /// <summary>
        /// Whether an image or title was entered and not yet ingested.
        /// </summary>
        public bool IsModified
        {
            get { return !string.IsNullOrEmpty(ImagePath) || !string.IsNullOrEmpty(Title); }
        }

        public bool CanIngest
        {
            get { return SelectedVosServer != null && !IsBusy && File.Exists(ImagePath); }
        }

        public ICommand BrowseCommand { get; private set; }

        public ICommand IngestCommand { get; private set; }

        /// <summary>
        /// Set by the host to close the panel.
        /// </summary>
        public ICommand CancelCommand
        {
            get { return cancelCommand; }
            set { Set(ref cancelCommand, value); }
        }

        /// <summary>
        /// Adds a server, or replaces the one of the same name. With a user name, requests to the
        /// server's address are sent with these credentials. The first server added is selected.
        /// </summary>
        public void AddVosConfig(string vosName, string uri, string userName, string password, Uri postImageUri, List<string> acceptTypes)
        {
            if (!string.IsNullOrEmpty(userName))
                WebRequestUtils.RegisterAuthenticatingWebRequestForPrefix(uri, new NetworkCredential(userName, password));

            var server = new VosServerModel
            {
                Vosname = vosName,
                Uri = uri,
                UserName = userName,
                Password = password,
                PostImageUri = postImageUri,
                AcceptType = acceptTypes
            };
            var existing = vosServers.FirstOrDefault(s => s.Vosname == vosName);
            if (existing != null)
                vosServers[vosServers.IndexOf(existing)] = server;
            else
                vosServers.Add(server);
            if (SelectedVosServer == null || SelectedVosServer == existing)
                SelectedVosServer = server;
        }

        /// <summary>
        /// Clears the image, title and status.
        /// </summary>
        public void Reset()
        {
            ImagePath = null;
            Title = null;
            Status = null;
        }

        /// <summary>
        /// Lets the user pick a file of a type the selected server accepts; the title defaults to
        /// the file's name.
        /// </summary>
        private void Browse()
        {
            var patterns = string.Join(";", (SelectedVosServer.AcceptType ?? Enumerable.Empty<string>()).Select(e => "*" + e));
            var dialog = new OpenFileDialog { Filter = "Images (" + patterns + ")|" + patterns, CheckFileExists = true };
            if (dialog.ShowDialog() != true)
                return;
            ImagePath = dialog.FileName;
            if (string.IsNullOrEmpty(Title))
                Title = Path.GetFileNameWithoutExtension(dialog.FileName);
        }

        /// <summary>
        /// Posts the file's bytes to the server's asset collection; the reply's asset entry gives
        /// the status.
        /// </summary>
        private void Ingest()
        {
            var server = SelectedVosServer;
            var service = new AssetSyndicationServiceAsync(new SyndicationServiceAsync(new Uri(server.Uri)));
            var stream = File.OpenRead(ImagePath);
            IsBusy = true;
            Status = "Ingesting " + Path.GetFileName(ImagePath) + "...";
            service.PostImage(stream, server.PostImageUri, Title)
                .ObserveOnDispatcher()
                .Finally(() =>
                    {
                        stream.Dispose();
                        IsBusy = false;
                    })
                .Subscribe(OnIngested, ex => Status = "Ingest failed: " + ex.Message);
        }

        private void OnIngested(AssetItem item)
        {
            ImagePath = null;
            Title = null;
            Status = "Ingested: " + (item == null ? string.Empty : item.Title);
        }
    }
}
