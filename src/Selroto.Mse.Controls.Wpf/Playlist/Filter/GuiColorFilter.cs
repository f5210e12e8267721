/*
 * Playlist filter that matches every entry and, as its action, colours each entry's background
 * from its GuiColor string. An empty colour gives a transparent brush, and a matched entry gets a
 * frozen SolidColorBrush parsed by WPF's ColorConverter. Unmatched entries keep whatever brush
 * they already had. Brushes are cached per colour string, and DependsOnProperty limits
 * re-evaluation to changes of GuiColor.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.Filters;

namespace Selroto.Mse.Controls.Wpf.Playlist.Filter
{
    public class GuiColorFilter : GenericPlaylistFilter
    {
        public override object Clone()
        {
            var clone = new GuiColorFilter();
            CloneInternals(clone);
            return clone;
        }

        public override bool Matches(PlaylistEntry entry)
        {
            return true;
        }

        public override bool ExecuteFilter(PlaylistEntry entry, bool matchStatus)
        {
            return OnFilterAction(entry, matchStatus);
        }

        public override bool DependsOnProperty(string propertyName)
        {
            return propertyName == "GuiColor";
        }

        protected override bool OnFilterAction(PlaylistEntry entry, bool matchStatus)
        {
            if (string.IsNullOrEmpty(entry.GuiColor)) {
                entry.BackgroundBrush = Brushes.Transparent;
            } else if (matchStatus) {
                // A colour string that ColorConverter rejects with either exception leaves the
                // entry's current brush unchanged instead of failing the filter pass.
                try {
                    entry.BackgroundBrush = BrushForColor(entry.GuiColor);
                } catch (System.FormatException) {
                } catch (System.NotSupportedException) {
                }
            }
            // Leave the entry alone if Match is false.
            return matchStatus;
        }

        /// <summary>
        /// Keyed by the exact string, so "Red" and "red" get separate brushes; a string that fails
        /// to parse throws before it is stored, so it is never cached.
        /// </summary>
        private Dictionary<string, Brush> brushCache = new Dictionary<string, Brush>();
        private Brush BrushForColor(string colorSpec)
        {
            Brush b;
            if (!brushCache.TryGetValue(colorSpec, out b)) {
                b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorSpec));
                // Freezing makes the brush immutable, which lets one cached instance be shared by
                // every entry with that colour.
                b.Freeze();
                brushCache[colorSpec] = b;
            }
            return b;
        }

    }

}
