/*
 * Holds listing data for a data element: text, template identity, save date and links to the
 * element, its payload and thumbnails.
 */
using System;

namespace Selroto.Data.Models
{
    public class DataElementInfo
    {
        /// <summary>
        /// New instances start as control-object based until a caller clears the flag.
        /// </summary>
        public DataElementInfo()
        {
            IsControlObjectBased = true;
        }
        public string Description { get; set; }

        public string TemplateName { get; set; }

        public Uri ThumbnailUri { get; set; }

        public DateTime SavedDate { get; set; }

        public Uri ThumbnailsUri { get; set; }

        public string TemplateId { get; set; } 

        public string InstanceId { get; set; }
        
        public Uri DataElementUri { get; set; }

        public Uri PayloadUri { get; set; }

        public bool IsControlObjectBased { get; set; }

    }
}
