namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View Tag of the service: one row per join of tag.
    /// </summary>
    [EntitySetAttribute("Tag")]
    [DataServiceKeyAttribute("row_id")]
    public class Tag : View
    {
        private ODataServerLib.Tables.Tag _tag;

        public ODataServerLib.Tables.Tag tag
        {
            get { return this._tag ?? (this._tag = new ODataServerLib.Tables.Tag()); }
            set
            {
                this._tag = value;
                this.OnPropertyChanged("tag");
            }
        }
    }
}
