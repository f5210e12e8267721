namespace Selroto.Pilot.Database
{
    ///<summary>
    /// Class providing details of the Row, where the data is stored.
    ///</summary>
    public class RowInfo
    {
        /// <summary>
        /// Table and Column locate the value; RowId is the Oracle ROWID string of the row.
        /// </summary>
        public string Table
        {
            get;
            set;
        }

        public string Column
        {
            get;
            set;
        }
        public string RowId
        {
            get;
            set;
        }
        public string Data
        {
            get;
            set;
        }
    }
}
