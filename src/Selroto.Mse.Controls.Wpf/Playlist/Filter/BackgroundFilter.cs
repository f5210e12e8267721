using System;
using System.Windows.Media;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.Filters;

namespace Selroto.Mse.Controls.Wpf.Playlist.Filter
{
    /// <summary>
    /// An implementation of a filter that allows for background recoloring in the playlist view.
    /// </summary>
    public class BackgroundFilter : GenericPlaylistFilter
    {
        /// <summary>
        /// Filter that paints a given brush on matching entries' backgrounds.
        /// </summary>
        Brush backgroundBrush;
        Func<PlaylistEntry, bool> matchFunction;
        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundFilter"/> class.
        /// </summary>
        /// <param name="background">The background to apply when the entryMatcher matches.</param>
        /// <param name="entryMatcher">The match to invoke on each playlist entry.</param>
        public BackgroundFilter(Brush background, Func<PlaylistEntry, bool> entryMatcher)
        {
            backgroundBrush = background;
            matchFunction = entryMatcher;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            // The copy shares the same brush and match delegate; CloneInternals carries over the
            // base filter's state.
            var clone = new BackgroundFilter(this.backgroundBrush, this.matchFunction);
            this.CloneInternals(clone);
            return clone;
        }

        /// <summary>
        /// Whether or not the given entry matches the filter requirements.
        /// </summary>
        /// <param name="entry">The entry to classify.</param>
        /// <returns>true iff the entry matches filter requirements.</returns>
        public override bool Matches(PlaylistEntry entry)
        {
            // The delegate is called directly, so a null matcher throws here.
            return matchFunction(entry);
        }

        public override bool ExecuteFilter(PlaylistEntry entry, bool matchStatus)
        {
            return this.OnFilterAction(entry, matchStatus);
        }

        /// <summary>
        /// Applies the background filter.
        /// </summary>
        /// <param name="entry">The playlist entry to alter.</param>
        /// <param name="matchStatus">Whether or not the entry matched the condition.</param>
        /// <returns></returns>
        protected override bool OnFilterAction(PlaylistEntry entry, bool matchStatus)
        {
            // Entries that do not match keep their current background and are not reset.
            if (matchStatus)
            {
                entry.BackgroundBrush = this.backgroundBrush;
            }

            // The match status is returned unchanged whether or not the brush was applied.
            return matchStatus;
        }
    }
}
