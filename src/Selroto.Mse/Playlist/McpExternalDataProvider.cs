/*
 * Variant of the external-data provider that uses the entry model's CustomAttributes string
 * dictionary as its source instead of the element payload. It subscribes to that dictionary's
 * changes and forwards them through OnSourceDataChanged into ExternalData. Dispose removes both
 * this subscription and the base one.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Selroto.Mse.Playlist.Model;

namespace Selroto.Mse.Playlist
{
    public class McpExternalDataProvider : ExternalDataProvider
    {
        private PlaylistVdomNodeBase model;

        public McpExternalDataProvider(PlaylistEntry playlistEntry)
            : base(playlistEntry)
        {
            // A Model of another type throws here. A null Model leaves the provider with no
            // source, so reads return empty and writes do nothing.
            model = (PlaylistVdomNodeBase)playlistEntry.Model;
            if (model != null)
            {
                model.CustomAttributes.CollectionChanged += CustomAttributesCollectionChanged;
            }
        }

        public override string GetExternalDataValueFromSource(string fieldName)
        {
            // An attribute that is absent reads as an empty string.
            return model != null && model.CustomAttributes.ContainsKey(fieldName)
                ? model.CustomAttributes[fieldName]
                : string.Empty;
        }

        public override void SetExternalDataValueOnSource(string fieldName, string newValue)
        {
            // Only fields named in the playlist's definition are written into the attributes.
            if (model != null && HasFieldName(Entry.Playlist.ExternalDataDefinition, fieldName))
            {
                model.CustomAttributes[fieldName] = newValue;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            if (model != null)
            {
                model.CustomAttributes.CollectionChanged -= CustomAttributesCollectionChanged;
            }
            model = null;
        }

        private void CustomAttributesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset and Move actions are ignored.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (KeyValuePair<string, string> item in e.NewItems)
                    {
                        OnSourceDataChanged(item.Key, item.Value);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    //send empty for remove action, because of template doesn't refresh when change value for element
                    foreach (KeyValuePair<string, string> item in e.OldItems)
                    {
                        OnSourceDataChanged(item.Key, string.Empty);
                    }
                    break;
            }
        }
    }
}
