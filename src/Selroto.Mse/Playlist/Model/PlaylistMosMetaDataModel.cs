using System.ComponentModel;
using Selroto.Collections;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;

using Selroto.Utilities.Logging;

namespace Selroto.Mse.Playlist.Model
{
	/// <summary>
	/// Model which contains data related to MOS playlists. It's connected to /flashforward/mos_meta.
	/// </summary>
	public class PlaylistMosMetaDataModel : NotifyPropertyChangedBase, IDispatcherHolder
	{
		/// <summary>
		/// Model bound to the mos_meta node of the playlist. Exists depends on the dispatcher, not
		/// on Active.
		/// </summary>
		private readonly GatewayHandlerModel gatewayHandler = new GatewayHandlerModel();
		private string host;
		private string start;
		private string duration;
		private bool active;
		private ElementDispatcher dispatcher;

		/// <summary>
		/// Initializes this model.
		/// </summary>
		public PlaylistMosMetaDataModel()
		{
			gatewayHandler.PropertyChanged += GatewayHandler_PropertyChanged;
		}

        /// <summary>
        /// If MOS meta-data is provided true is returned, otherwise it returns false.
        /// </summary>
        [BindText(SubPath = "active")]
        public bool Active 
        {
            get { return active; }
            set
            {
				AppLog.Debug("Event: mos_meta/active: " + value);
                Set(ref active, value, "Active");
            }
        }
        
        /// <summary>
		/// The host of the playlist.
		/// </summary>
		[BindText(SubPath = "host")]
		public string Host
		{
			get { return host; }
			set { Set(ref host, value, "Host"); }
		}

		/// <summary>
		/// The start of the playlist.
		/// </summary>
		[BindText(SubPath = "start")]
		public string Start
		{
			get { return start; }
			set { Set(ref start, value, "Start"); }
		}

		/// <summary>
		/// The duration of the playlist.
		/// </summary>
		[BindText(SubPath = "duration")]
		public string Duration
		{
			get { return duration; }
			set { Set(ref duration, value, "Duration"); }
		}

		/// <summary>
		/// The dispatcher used to notify about changes to /flashforward/mos_meta changes.
		/// </summary>
		public ElementDispatcher Dispatcher
		{
			get { return dispatcher; }
			set
			{
				dispatcher = value;
				// Assigning a new dispatcher does not unsubscribe from the previous one. A null
				// assignment leaves the old handler attached.
				if(dispatcher != null)
				{
					dispatcher.PropertyChanged += Dispatcher_PropertyChanged;
				}
			}
		}

		/// <summary>
		/// States whether the MOS-gateway is running.
		/// </summary>
		public bool GatewayRunning
		{
			get { return gatewayHandler.Running; }
		}

		/// <summary>
		/// States whether /flashforward/mos_meta exists on MSE-side.
		/// </summary>
		public bool Exists
		{
			// False until a dispatcher is assigned. After that it mirrors the dispatcher's own
			// existence flag.
			get { return Dispatcher != null && Dispatcher.Exists; }
		}

		/// <summary>
		/// Loads all elements under /flashforward/mos_meta.
		/// </summary>
		/// <param name="path">The path to /flashforward/mos_meta.</param>
		/// <param name="mseConnection">The connection to MSE.</param>
		public void Load(string path, MseConnectionModel mseConnection)
		{
			// Loading with the last argument set to false is kept separate from the gateway
			// handler, which loads from the same connection afterwards.
			mseConnection.LoadData(this, path, false);
			gatewayHandler.Load(mseConnection);
		}

		private void GatewayHandler_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "Running")
			{
				FirePropertyChanged("GatewayRunning");
			}
		}

		private void Dispatcher_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "Exists")
			{
                // Forwards Exists under the same name so PlaylistModel can raise IsMosPlaylist.
                FirePropertyChanged(e.PropertyName);
			}
		}
	}
}
