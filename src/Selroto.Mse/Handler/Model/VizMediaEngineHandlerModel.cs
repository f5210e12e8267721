using System;
using System.Collections.Generic;
using System.Xml;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Handler.Model
{
    public class VizMediaEngineHandlerModel: NotifyPropertyChangedBase, ICompletable
    {
        /// <summary>
        /// This is the single fixed node for the media engine. GetOrCreate uses it as the key for
        /// the shared instance.
        /// </summary>
        public const string Path = "/scheduler/vme";
        /// <summary>
        /// Path "service_document"
        /// </summary>
        private string _serviceDocumentUriText;
        public event EventHandler<UriChangedEventArgs> ServiceDocumentUriChanged;

        [BindText(SubPath = "service_document")]
        public string ServiceDocument
        {
            get { return _serviceDocumentUriText; }
            set
            {
                // The event fires only when the text really changes. It carries the parsed Uri,
                // which is null when the text is not absolute.
                if (Set(ref _serviceDocumentUriText, value))
                    OnServiceDocumentUriChanged(ServiceDocumentUri);
            }
        }

        private void OnServiceDocumentUriChanged(Uri serviceDocumentUri)
        {
            ServiceDocumentUriChanged?.Invoke(this, new UriChangedEventArgs(serviceDocumentUri));
        }


        private string _status;
        private string _mode;

        private string _userName;
        /// <summary>
        /// The user name used by MSE when accessing the service document URI.
        /// </summary>
        [BindText(SubPath = "username")]
        public string UserName
        {
            get => _userName;
            set => Set(ref _userName, value);
        }

        private string _passWord;
        [BindText(SubPath = "password")]
        public string PassWord
        {
            get => _passWord;
            set => Set(ref _passWord, value);
        }


        /// <summary>
        /// Path "status"
        /// </summary>
        [Bind("status")]
        public string Status
        {
            get { return _status; }
            set { Set(ref _status, value); }

        }

        /// <summary>
        /// Path "mode" which can either be disabled or enabled.
        /// Use IsEnabled for a bool representation. 
        /// </summary>
        [Bind("mode")]
        public string Mode
        {
            get { return _mode; }
            set
            {
                // IsEnabled is derived from Mode, so its change is raised only when Mode actually
                // changes.
                if (Set(ref _mode, value))
                    FirePropertyChanged(nameof(IsEnabled));
            }
        }

        public Uri ServiceDocumentUri
        {
            get
            {
                Uri tempUri;
                // The return value is ignored. On failure tempUri is null, which
                // GetPublishingPoints then rejects.
                Uri.TryCreate(_serviceDocumentUriText, UriKind.Absolute, out tempUri);

                return tempUri;
            }
        }

        /// <summary>
        /// Describes if the Media Engine Stream Provider is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            // Matching is exact and case-sensitive, so any other mode text counts as disabled.
            get { return Mode == "enabled"; }
            // Setting this writes the mode text, and that change also raises IsEnabled.
            set { Mode = value ? "enabled" : "disabled"; }
        }

        private bool _isComplete;

        public bool IsComplete
        {
            get { return _isComplete; }
            set
            {
                Set(ref _isComplete, value);
            }
        }

        /// <summary>
        /// Gets the existing <see cref="VizMediaEngineHandlerModel"/> for the supplied <see cref="MseConnection"/> or creates and registers an empty one.
        /// </summary>
        /// <param name="mse">The <see cref="MseConnection"/> object that represents a connection to an mse server.</param>
        /// <returns>The created or existing <see cref="VizMediaEngineHandlerModel"/>.</returns>
        public static VizMediaEngineHandlerModel GetOrCreate(MseConnection mse)
        {
            return mse.GetOrCreateObject<VizMediaEngineHandlerModel>(Path);
        }

        /// <summary>
        /// Gets the publishing points from the service document if the handler is complete and enabled, otherwise null.
        /// </summary>
        public IList<PublishingPoint> GetPublishingPoints(System.Func<System.Uri, System.Xml.XmlReader> uriToXmlReader)
        {
            // Returns null rather than an empty list while the model is incomplete, disabled or
            // has no valid URI, so callers must check for null.
            if (IsComplete && IsEnabled && ServiceDocumentUri != null)
                return PublishingPoint.GetPublishingPointsFromServiceDocumentUri(ServiceDocumentUri, uriToXmlReader);
            return null;
        }
    }
}
