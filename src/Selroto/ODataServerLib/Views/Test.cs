/*
 * Models one row of the Test view entity set, keyed by row_id, whose only member is the
 * sys_current_timestamp row typed as Tables.Test.
 */
namespace ODataServerLib.Views
{
    using System.Data.Services.Common;

    /// <summary>
    /// View Test of the service: one row per join of sys_current_timestamp.
    /// </summary>
    [EntitySetAttribute("Test")]
    [DataServiceKeyAttribute("row_id")]
    public class Test : View
    {
        private ODataServerLib.Tables.Test _sys_current_timestamp;

        public ODataServerLib.Tables.Test sys_current_timestamp
        {
            // The getter never returns null: a missing or null-assigned row is replaced by a new
            // empty Tables.Test the first time it is read.
            get { return this._sys_current_timestamp ?? (this._sys_current_timestamp = new ODataServerLib.Tables.Test()); }
            set
            {
                this._sys_current_timestamp = value;
                this.OnPropertyChanged("sys_current_timestamp");
            }
        }
    }
}
