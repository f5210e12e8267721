/*
 * Joins a tag row and a tag_template row into one entity of the TagTemplateTag set, keyed by
 * row_id. Each property creates its row lazily and stores an assignment before raising
 * OnPropertyChanged with its name.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View TagTemplateTag of the service: one row per join of tag, tag_template.
    /// </summary>
    [EntitySetAttribute("TagTemplateTag")]
    [DataServiceKeyAttribute("row_id")]
    public class TagTemplateTag : View
    {
        /// <summary>
        /// Both fields start null, and only the properties below fill them.
        /// </summary>
        private ODataServerLib.Tables.Tag _tag;
        private ODataServerLib.Tables.TagTemplate _tag_template;

        public ODataServerLib.Tables.Tag tag
        {
            // Reading tag on a new view creates and keeps an empty Tag. Assigning null later makes
            // the next read create another one.
            get { return this._tag ?? (this._tag = new ODataServerLib.Tables.Tag()); }
            set
            {
                this._tag = value;
                this.OnPropertyChanged("tag");
            }
        }

        public ODataServerLib.Tables.TagTemplate tag_template
        {
            get { return this._tag_template ?? (this._tag_template = new ODataServerLib.Tables.TagTemplate()); }
            set
            {
                this._tag_template = value;
                this.OnPropertyChanged("tag_template");
            }
        }
    }
}
