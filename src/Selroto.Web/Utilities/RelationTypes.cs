namespace Selroto.Web.Utilities
{
    /// <summary>
    /// The defined relation types.
    /// </summary>
    public static class RelationTypes
    {
        /// <summary>
        /// LinkManager writes "self", "alternate" and "template" as literals instead of using these
        /// constants. A change here must also be made there.
        /// </summary>
        public const string Self = "self";
        public const string Alternate = "alternate";
        public const string Related = "related";
        public const string Enclosure = "enclosure";
        public const string Via = "via";
        public const string Down = "down";
        public const string Up = "up";
        public const string First = "first";
        public const string Next = "next";
        public const string Previous = "previous";
        public const string Last = "last";
        /// <summary>
        /// Post or put metadata
        /// </summary>
        public const string Edit = "edit";
        /// <summary>
        /// Post or put media
        /// </summary>
        public const string EditMedia = "edit-media";
        /// <summary>
        /// Get payload.
        /// </summary>
        public const string Payload = "payload";
        /// <summary>
        /// Get model
        /// </summary>
        public const string Model = "model";
        /// <summary>
        /// Get thumbnail
        /// </summary>
        public const string Thumbnail = "thumbnail";
         /// <summary>
        /// Get thumbnail collection
        /// </summary>
        public const string ThumbnailFeed = "thumbnailfeed";
        public const string Template = "template";
        public const string Templates = "templates";
        public const string Element = "element";
        public const string Elements = "elements";
        /// <summary>
        /// Relation values are matched as exact strings. This one is camelCase, unlike the rest,
        /// and clients must receive it exactly as written.
        /// </summary>
        public const string SaveDataElement = "saveDataElement";
        public const string Updatescript = "updatescript";
        public const string Search = "search";
        public const string Describedby = "describedby";
        /// <summary>
        /// The constant name does not match its value. Search for "overlay-timeline" when tracing
        /// its use.
        /// </summary>
        public const string PlayableRelativeTimeline ="overlay-timeline";
        /// <summary>
        /// AssetCrop Ingests
        /// </summary>
        public const string CropIngest = "crop_ingest";
        /// <summary>
        /// Transfer Media functionality
        /// </summary>
        public const string TransferMedia = "transfer-media";

        /// <summary>
        /// Atompub Link relationship for Synchronized metadata to person.
        /// </summary>
        public const string Person = "person";
        /// <summary>
        /// Atompub Link relationship for synchronized social media images.
        /// </summary>
        public const string Images = "images";
    }
}
