/*
 * Lets a view choose one MVCP handler from a connection's profile and shows that handler's clip
 * list. Setting Connection rebuilds Handlers from the connection's profile. Setting
 * SelectedHandler replaces Clips with a new MsbClips for the handler's clip-list path, or with
 * null when the selection is cleared.
 */
using System.Collections.ObjectModel;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Clip;
using Selroto.Mse.MseClient;
using Selroto.Mse.Profile;
using Selroto.Collections;

namespace Selroto.Mse.Controls.Wpf.Clip.ViewModels
{
    public class MvcpHandlersClipListViewModel : NotifyPropertyChangedBase
    {
        private MvcpHandler selectedHandler;
        private MsbClips clips;
        private ObservableCollection<MvcpHandler> handlers;
        private MseConnection mse;
        
        /// <summary>
        /// Leaves Connection null, so it has to be set before ConnectedHost is read or a handler is
        /// selected.
        /// </summary>
        public MvcpHandlersClipListViewModel()
        {
        }

        public MvcpHandlersClipListViewModel(MseConnection connection)
            :this()
        {
            this.Connection = connection;
        }

        public MseConnection Connection
        {
            get { return this.mse; }
            set
            {
                this.mse = value;
                // A new profile is created on every set, and SelectedHandler and Clips are left as
                // they were.
                var handlers = Profiles.Create(mse).Handlers;
                this.handlers = handlers.MvcpHandlers;
                FirePropertyChanged("Handlers");
            }
        }

        public MvcpHandler SelectedHandler
        {
            get { return selectedHandler; }
            set
            {
                selectedHandler = value;
                // Clips is replaced, raising its own change notification, before SelectedHandler's
                // notification fires.
                SelectedHandlerChanged(value);
                FirePropertyChanged("SelectedHandler");
            }
        }

        public ObservableCollection<MvcpHandler> Handlers
        {
            get { return this.handlers; }
        }

        public MsbClips Clips
        {
            get { return clips; }
            set { clips = value; FirePropertyChanged("Clips"); }
        }

        public string ConnectedHost
        {
            // Reads through the connection field, so it requires Connection to have been set.
            get { return this.mse.ConnectedHost; }
        }

        private void SelectedHandlerChanged(MvcpHandler handler)
        {
            if (handler == null)
            {
                this.Clips = null;
                return;
            }

            this.Clips = new MsbClips(this.mse, handler.MvcpHandlerModel.ClipListPath);
        }
    }
}
