/*
 * Model for the "vdcp_client" handler, which binds the port, profile path, primary and fallback
 * collection paths, the directory and yes/no flags. The tricky part is ElementIdentifier, which
 * decides which element attribute serves as the id. When the legacy use_description_as_id element
 * exists, its flag wins. Otherwise the value comes from element_id_attribute/id. Setting
 * ElementIdentifier removes the legacy element through the dispatcher's connection and then writes
 * the bound value. The legacy properties raise "ElementIdentifier" so listeners see changes in the
 * effective value.
 */
namespace Selroto.Mse.Handler.Model
{
    using System;

    using Selroto.Mse.Directory.Model;
    using Selroto.Mse.MseClient;
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Mse.MseClient.XmlBindings.Transformers;
    using Selroto.Mse.MseClient.XmlParser;

    public class VdcpHandlerModel : HandlerBaseModel, IElementCollectionModelParent
    {
        /// <summary>
        /// These are the two values the getter returns for the legacy flag, and the values to
        /// assign to ElementIdentifier.
        /// </summary>
        public static readonly string NameAsElementIdentifier = "name";
        public static readonly string DescriptionAsElementIdentifier = "description";

        private string playlistDescription;
        private string portName;
        private bool forceExtendedModeForStatusCommand;
        /// <summary>
        /// Mirrors the BindExists binding. While it is true, the legacy flag overrides the bound
        /// identifier.
        /// </summary>
        private bool useDescriptionAsIdNodeExists;
        private bool useDescriptionAsId;
        private bool useEightCharacterIds;
        private string profilePath;
        private string collectionPath;
        private string fallbackCollectionPath;
        private string showName;
        private string boundElementIdentifier;

        public VdcpHandlerModel()
        {
            // Goes through the internal setter. A "type" attribute bound later can overwrite this
            // default.
            this.Type = "vdcp_client";
        }

        [Obsolete("Having the playlist description as an attribute on the VDCP handler was invented as a hack to be " +
                  "able to display information about the selected playlist on a user interface without having to " +
                  "look up the collection path in the directory. This solution suffered from the fact that playlists " +
                  "can be renamed and that the attribute might not be present if the handler was configured by a " +
                  "different client. Also, this property can only capture information about the primary collection, " +
                  "and only if it is a playlist. In new code do it properly and look up the directory entry using " +
                  "the Selroto.Mse.Directory.CompositeEntityResolver class.")]
        [Bind("playlist_description")]
        public string PlaylistDescription
        {
            get { return this.playlistDescription; }
            set { this.Set(ref this.playlistDescription, value, "PlaylistDescription"); }
        }

        [BindText(SubPath = "port")]
        public string PortName
        {
            get { return this.portName; }
            set { this.Set(ref this.portName, value, "PortName"); }
        }

        /// <summary>
        /// The element text is converted to a bool by YesNoBooleanTransformer, as it is for
        /// UseEightCharacterIds and UseDescriptionAsId.
        /// </summary>
        [BindText(SubPath = "force_extended_mode_for_status_command", Transformer = typeof(YesNoBooleanTransformer))]
        public bool ForceExtendedModeForStatusCommand
        {
            get { return this.forceExtendedModeForStatusCommand; }
            set { this.Set(ref this.forceExtendedModeForStatusCommand, value, "ForceExtendedModeForStatusCommand"); }
        }

        /// <summary>
        /// Sits under element_id_attribute, next to the "id" child that BoundElementIdentifier
        /// binds.
        /// </summary>
        [BindText(SubPath = "element_id_attribute/eightchars", Transformer = typeof(YesNoBooleanTransformer))]
        public bool UseEightCharacterIds
        {
            get { return this.useEightCharacterIds; }
            set { this.Set(ref this.useEightCharacterIds, value, "UseEightCharacterIds"); }
        }

        [BindText(SubPath = "profile_path")]
        public string ProfilePath
        {
            get { return this.profilePath; }
            set { this.Set(ref this.profilePath, value, "ProfilePath"); }
        }

        [BindText(SubPath = "element_collection")]
        public string CollectionPath
        {
            get { return this.collectionPath; }
            set { this.Set(ref this.collectionPath, value, "CollectionPath"); }
        }

        [BindText(SubPath = "fallback_collection")]
        public string FallbackCollectionPath
        {
            get { return this.fallbackCollectionPath; }
            set { this.Set(ref this.fallbackCollectionPath, value, "FallbackCollectionPath"); }
        }

        /// <summary>
        /// Bound to the "directory" child element despite the property name.
        /// </summary>
        [BindText(SubPath = "directory")]
        public string ShowName
        {
            get { return this.showName; }
            set { this.Set(ref this.showName, value, "ShowName"); }
        }

        public string ElementIdentifier
        {
            get
            {
                // Trace: if the legacy element exists and reads true, the result is "description";
                // if it exists and reads false, "name"; if it is absent, the result is whatever
                // BoundElementIdentifier holds, which may be null.
                if (this.UseDescriptionAsIdNodeExists)
                {
                    return this.useDescriptionAsId ? DescriptionAsElementIdentifier : NameAsElementIdentifier;
                }

                return this.BoundElementIdentifier;
            }

            set
            {
                // Requires Dispatcher to be set. The path bound to UseDescriptionAsId is looked up
                // and removed through the dispatcher's connection, so the legacy element stops
                // overriding the identifier.
                var path = this.Dispatcher.GetFullPathOfProperty("UseDescriptionAsId");
                this.Dispatcher.MseConnection.RemovePath(path, true);

                // The getter returns this value only once UseDescriptionAsIdNodeExists reads
                // false.
                this.BoundElementIdentifier = value;
            }
        }

        [BindText(SubPath = "element_id_attribute/id")]
        internal string BoundElementIdentifier
        {
            get { return this.boundElementIdentifier; }
            set
            {
                // An unchanged value raises nothing.
                if (this.boundElementIdentifier == value)
                {
                    return;
                }

                this.boundElementIdentifier = value;
                this.FirePropertyChanged("BoundElementIdentifier");
                // ElementIdentifier is raised as well because its getter falls back to this value.
                this.FirePropertyChanged("ElementIdentifier");
            }
        }

        /// <summary>
        /// This property is a bit tricky. If the actual used element id is
        /// description we will live with this property being false although
        /// it isn't the case and the reason for this is not letting the event
        /// get triggered if the value is already false.
        /// </summary>
        [Obsolete("The 'use_description_as_id element' is just a shorthand for setting 'element_id_attribute/id' to " +
                  "either 'name' or 'description' and is now considered obsolete in favour of doing it the long way. " +
                  "Use the NameAsElementIdentifier or DescriptionAsElementIdentifier fields to set the value of the " +
                  "ElementIdentifier property as needed. Setting the ElementIdentifier property to any value will " +
                  "automatically remove the 'use_description_as_id' element from VDOM.")]
        [BindText(SubPath = "use_description_as_id", Transformer = typeof(YesNoBooleanTransformer))]
        internal bool UseDescriptionAsId
        {
            get { return this.useDescriptionAsId; }
            // Raises "ElementIdentifier" instead of its own name, because only the derived
            // identifier depends on this flag.
            set { this.Set(ref this.useDescriptionAsId, value, "ElementIdentifier"); }
        }

        [BindExists(SubPath = "use_description_as_id")]
        internal bool UseDescriptionAsIdNodeExists
        {
            get { return this.useDescriptionAsIdNodeExists; }
            // Also raises "ElementIdentifier", since whether the element exists decides which
            // source the getter uses.
            set { this.Set(ref this.useDescriptionAsIdNodeExists, value, "ElementIdentifier"); }
        }
    }
}
