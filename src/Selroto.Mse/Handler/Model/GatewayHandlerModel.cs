using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Selroto.Collections;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlParser;

namespace Selroto.Mse.Handler.Model
{
    /// <summary>
    /// Exposes the gateway status together with a Running flag derived from the status and the
    /// number of active connections. Running has no stored field, so every change to either input
    /// raises its change here by hand.
    /// </summary>
    public class GatewayHandlerModel : NotifyPropertyChangedBase
    {
        // Expected statuses
        // A handler is either running or shutting down if there are active connections, so "running && handlers.size() > 0" and "shutting down && handlers.size() > 0"
        private string _status;

        public GatewayHandlerModel()
        {
            ActiveConnections = new ObservableDictionary<string, string>();

            // Running reads ActiveConnections, so growing or shrinking the collection has to
            // notify Running as well.
            ActiveConnections.CollectionChanged += ActiveConnections_CollectionChanged;
            PropertyChanged += GatewayHandler_PropertyChanged;
        }

        /// <summary>
        /// Path "status"
        /// </summary>
        [Bind("status")]
        public string Status
        {
            get => _status;
            protected set => Set(ref _status, value);
        }

        /// <summary>
        /// Path "active_connections/*"
        /// </summary>
        [BindChildren(SubPath = "active_connections")]
        public ObservableDictionary<string, string> ActiveConnections { get; set; }

        /// <summary>
        /// This is true if status is running, and there are active connections
        /// </summary>
        public bool Running => Status == "running" && ActiveConnections.Count > 0;

        public void Load(MseConnectionModel mseconnection)
        {
            // The false argument is passed through unchanged to LoadData for the gateway node.
            mseconnection.LoadData(this, "/scheduler/gateway", false);
        }

        /// <summary>
        /// Fires the property change for Running when status is running and we have active connections
        /// </summary>
        private void ActiveConnections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Running can only change when the count moves between 0 and 1, so other adds
                    // and removes raise nothing.
                    if (ActiveConnections.Count == 1)
                        FirePropertyChanged(nameof(Running));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (ActiveConnections.Count == 0)
                        FirePropertyChanged(nameof(Running));
                    break;
                // A Reset, as when the dictionary is cleared, can change the count in either
                // direction, so Running is raised for it and for Replace and Move alike.
                default:
                    FirePropertyChanged(nameof(Running));
                    break;
            }
        }

        /// <summary>
        /// Forwards status changes to the Running property.
        /// </summary>
        private void GatewayHandler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Status))
            {
                // Status has a protected setter, so the server binding is what normally drives
                // this change. The handler forwards it to Running.
                FirePropertyChanged(nameof(Running));
            }
        }
    }
}
