/*
 * Mirrors an entry's source data into a dynamic ExternalData object that has one property per
 * field of the playlist's external-data definition, and keeps the two in step both ways. Edits to
 * ExternalData raise PropertyChanged and are written back through SetExternalDataValueOnSource.
 * Source changes arrive through OnSourceDataChanged. The internalEvent flag is set around each
 * write so that neither direction echoes back into the other.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using Selroto.Mse.Playlist.Model;
using Selroto.Mse.Vdf;
using Selroto.Vdf.Modeling;

namespace Selroto.Mse.Playlist
{
    /// <summary>
    /// Specialized external data provider for newsroom playlist
    /// </summary>
    public class ExternalDataProvider
    {
        #region constructors

        /// <summary>
        /// Initialize an playlistEntity external data for recovery externalData information from scheme or comes from production ticker reader
        /// </summary>
        /// <param name="playlistEntry">playlist tab used for recovery scheme external data information</param>
        public ExternalDataProvider( PlaylistEntry playlistEntry )
        {
            Entry = playlistEntry;
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Gets the playlist entry this provider is representing
        /// </summary>
        protected PlaylistEntry Entry { get; private set; }

        #endregion properties

        public void BuildExternalDataFromSourceData()
        {
            // Nothing is built without a definition, or when ExternalData already exists, so
            // repeated calls neither rebuild nor subscribe twice.
            bool empty = (Entry.Playlist.ExternalDataDefinition == null);
            if ( !empty && (Entry.ExternalData == null) )
            {
                Entry.ExternalData = new ExpandoObject();
                IDictionary<string, object> exTemp = (IDictionary<string, object>)Entry.ExternalData;
                foreach ( var field in Entry.Playlist.ExternalDataDefinition.FieldDefinitions )
                {
                    // Values come from the virtual getter, so subclasses choose the source.
                    exTemp[ field.Name ] = GetExternalDataValueFromSource( field.Name );
                }
                ((INotifyPropertyChanged)Entry.ExternalData).PropertyChanged += ExternalData_PropertyChanged;
            }
        }

        /// <summary>
        /// Querys external data information from page template
        /// </summary>
        /// <param name="fieldName">Element name used for getting external data information</param>
        /// <returns>External data information</returns>
        public virtual string GetExternalDataValueFromSource( string fieldName )
        {
            // Both a missing element model and a missing payload give an empty string.
            var elementModel = Entry.GetElementModel();
            if ( elementModel == null )
                return string.Empty;

            return elementModel.ExternalDataPayload != null
                ? elementModel.ExternalDataPayload[fieldName]
                : string.Empty;
        }

        public virtual void SetExternalDataValueOnSource( string fieldName, string newValue )
        {
            if ( internalEvent )
                return;
            var elementModel = Entry.GetElementModel();
            if ( elementModel == null )
                return;
            // A new payload is filled first and attached to the element model only afterwards, and
            // only when none was present.
            var payload = elementModel.ExternalDataPayload ?? new MsePayload();
            internalEvent = true;
            payload[fieldName] = newValue;
            if ( elementModel.ExternalDataPayload == null )
                elementModel.ExternalDataPayload = payload;
            internalEvent = false;
        }

        public virtual void Dispose()
        {
            if ( Entry != null && Entry.ExternalData != null )
            {
                ((INotifyPropertyChanged)Entry.ExternalData).PropertyChanged -= ExternalData_PropertyChanged;
            }
            Entry = null;
        }

        public void OnSourceDataChanged( string fieldName, string newValue )
        {
            if ( internalEvent )
                return;
            // Fields outside the definition are ignored. This expects
            // BuildExternalDataFromSourceData to have created ExternalData already.
            if ( HasFieldName( Entry.Playlist.ExternalDataDefinition, fieldName ) )
            {
                // Setting the ExpandoObject raises PropertyChanged. The flag makes the handler
                // return instead of writing the value back to the source.
                internalEvent = true;
                ((IDictionary<string, object>)Entry.ExternalData)[ fieldName ] = newValue;
                internalEvent = false;
            }
        }

        protected static bool HasFieldName( Selroto.Vdf.Modeling.Model model, string name )
        {
            // Returns false when the model or its field list is null.
            return model != null
                && model.FieldDefinitions != null
                && model.FieldDefinitions.Any( field => field.Name == name );
        }

        private bool internalEvent = false;
        private void ExternalData_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( internalEvent )
                return;

            // Each value is written back to the source as its string form.
            SetExternalDataValueOnSource( e.PropertyName, ((IDictionary<string, object>)Entry.ExternalData)[ e.PropertyName ].ToString() );
        }
    }
}
