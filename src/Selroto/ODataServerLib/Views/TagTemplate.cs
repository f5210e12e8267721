namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View TagTemplate of the service: one row per join of tag_template.
    /// </summary>
    [EntitySetAttribute("TagTemplate")]
    [DataServiceKeyAttribute("row_id")]
    public class TagTemplate : View
    {
        private ODataServerLib.Tables.TagTemplate _tag_template;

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
