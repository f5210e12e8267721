/*
 * Keeps track of the attached show and keeps its playlists registered in the shared PlaylistPool
 * singleton. Setting Pagelist drives ShowPlaylist, which connects the show playlist and a
 * companion playlist at its "mastertemplates" sub-path before it disconnects the previous pair.
 * Connecting subscribes change handlers and adds the playlist to the pool, and any partial work is
 * undone if a step fails. GetAllScenePaths reads back from every playlist in the pool, not only
 * the ones this instance connected.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.Model;
using Selroto.Mse.ShowStructure;
using Selroto.Utilities.General;

namespace Selroto.Mse.Show
{
    using Playlist = Selroto.Mse.Playlist.Playlist;

    public class TrioShow : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Pagelist; the setter keeps its Show equal to showPlaylist.
        /// </summary>
        private PageList pagelist;

        /// <summary>
        /// The user-attached playlist, i.e. 'show.mse-playlist'
        /// </summary>
        private Playlist showPlaylist;

        /// <summary>
        /// The Playlist containing all master templates.
        /// </summary>
        private Playlist templates;

        /// <summary>
        /// Null while no show is attached; the ShowPlaylist setter replaces it at the same time as
        /// showPlaylist.
        /// </summary>
        public Playlist MasterTemplateList
        {
            get { return templates; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Finds a PlaylistEntry with the given path. It will search in all known playlists for this playlist. See
        /// PlaylistPool.FindPlaylistEntry for more information.
        /// </summary>
        /// <param name="entryPath">Path to the playlist entry to find.</param>
        /// <returns>The PlaylistEntry or null if no PlaylistEntry with that path was found.</returns>
        public PlaylistEntry FindEntry(String entryPath)
        {
            return PlaylistPool.GetInstance().FindPlaylistEntry(entryPath);
        }

        /// <summary>
        /// Collects non-empty scene and background paths from entries that have a master template
        /// model. The SortedSet merges duplicates, so two templates that use the same scene give
        /// one path, and it returns the paths in sorted order.
        /// </summary>
        public ISet<string> GetAllScenePaths()
        {
            var paths = new SortedSet<string>();
            foreach (var playlist in PlaylistPool.GetInstance().Playlists)
            {
                // Runs the lambda for entries reached from each playlist's invisible root; entries
                // with no master template model add nothing.
                Playlist.EntryAction(playlist.InvisibleRoot, entry =>
                {
                    MasterTemplateModel modelData = entry.GetMasterTemplateModel();
                    if (modelData == null)
                        return;
                    foreach (var ss in modelData.SceneSelectors)
                    {
                        foreach (var sp in from alt in ss.Alternatives select alt.SceneInfo)
                        {
                            if (!string.IsNullOrEmpty(sp.ScenePath))
                            {
                                paths.Add(sp.ScenePath);
                            }

                            if (!string.IsNullOrEmpty(sp.BackgroundScenePath))
                            {
                                paths.Add(sp.BackgroundScenePath);
                            }
                        }
                    }
                });
            }
            return paths;
        }

        public PageList Pagelist
        {
            get
            {
                return pagelist;
            }
            set
            {
                // Throws before any state changes, so a rejected pagelist leaves the current show
                // connected.
                if (value != null && value.Show == null)
                    throw new ArgumentException("Cannot use a pagelist where the show playlist has not been specified.");

                if (value != null)
                {
                    // Runs before pagelist is assigned, so if connecting throws, pagelist keeps
                    // its old value.
                    ShowPlaylist = value.Show;
                }
                else
                {
                    ShowPlaylist = null;
                }

                pagelist = value;

                FirePropertyChanged("Pagelist");
            }
        }

        public Playlist ShowPlaylist
        {
            get { return showPlaylist; }
            private set
            {
                // The check uses reference equality, so assigning the same instance again does
                // nothing and fires no event.
                if (showPlaylist == value)
                    return;

                // DisconnectPlaylist removes from the pool by path. A new instance with the same
                // path is therefore disconnected first, because a later removal by that path would
                // run after the new instance was added. This step leaves showPlaylist null, so the
                // disconnect below is skipped.
                if (value != null && showPlaylist != null && value.Path == showPlaylist.Path)
                {
                    DisconnectShowPlaylist();
                }

                // When the paths differ, the new show is connected before the old one is released,
                // so a failure leaves the previous show still connected.
                Playlist newTemplates = value != null ? ConnectShowPlaylist(value) : null;

                if (showPlaylist != null)
                {
                    DisconnectShowPlaylist();
                }

                showPlaylist = value;
                templates = newTemplates;
                FirePropertyChanged("ShowPlaylist");
            }
        }

        /// <summary>
        /// Requires Concepts to implement INotifyCollectionChanged, or the cast throws and the
        /// catch removes the PropertyChanged subscription again.
        /// </summary>
        private void ConnectPlaylist(Playlist playlist)
        {
            playlist.PropertyChanged += Playlist_PropertyChanged;

            // The flag records whether the concepts handler was attached, so the rollback removes
            // only what was added.
            bool conceptsCollectionChangeListenerAttached = false;
            try
            {
                ((INotifyCollectionChanged)playlist.Concepts).CollectionChanged += PlaylistConcepts_CollectionChanged;
                conceptsCollectionChangeListenerAttached = true;

                PlaylistPool.GetInstance().AddPlaylist(playlist);
            }
            catch
            {
                // Failed to connect the playlist, so undo any possible actions
                if (conceptsCollectionChangeListenerAttached)
                {
                    ((INotifyCollectionChanged)playlist.Concepts).CollectionChanged -= PlaylistConcepts_CollectionChanged;
                }
                playlist.PropertyChanged -= Playlist_PropertyChanged;
                throw;
            }
        }

        private Playlist ConnectShowPlaylist(Playlist value)
        {
            ConnectPlaylist(value);

            try
            {
                // V2+ shows have a set of external playlists linked into the user playlist. One of these playlists is
                // 'mastertemplates' which contains all templates.
                string templatesPath = value.Path.AddPath("mastertemplates");
                var templatesPlaylist = new Playlist(value.MseConnection, templatesPath, true, null);

                ConnectPlaylist(templatesPlaylist);
                return templatesPlaylist;
            }
            catch
            {
                // ConnectPlaylist has already undone the templates playlist's partial work, so
                // only the show playlist still needs to be released.
                DisconnectPlaylist(value);
                throw;
            }
        }

        /// <summary>
        /// Expects showPlaylist to be non-null; it clears both fields so the pair is always
        /// released together.
        /// </summary>
        private void DisconnectShowPlaylist()
        {
            DisconnectPlaylist(showPlaylist);
            if (templates != null)
            {
                DisconnectPlaylist(templates);
            }

            showPlaylist = null;
            templates = null;
        }

        protected void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Removes the playlist from the pool first, then drops both handler subscriptions made in
        /// ConnectPlaylist.
        /// </summary>
        private void DisconnectPlaylist(Playlist playlist)
        {
            PlaylistPool.GetInstance().RemovePlaylist(playlist.Path);
            ((INotifyCollectionChanged)playlist.Concepts).CollectionChanged -= PlaylistConcepts_CollectionChanged;
            playlist.PropertyChanged -= Playlist_PropertyChanged;
        }

        private void Playlist_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void PlaylistConcepts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
    }
}
