using System.Collections.Generic;

namespace Selroto.Data.Management
{
    /// <summary>
    /// Describes one table constraint. KeyType keeps the matched keyword text as written, including
    /// any leading whitespace.
    /// </summary>
    public class TableConstraintDefinition : TableElement
    {
        public string CheckStatement { get; set; }

        public List<string> KeyColumn { get; set; }

        public string KeyName { get; set; }

        public string KeyType { get; set; }

        /// <summary>
        /// Indication that the table should be processed (constrains included)
        /// </summary>
        public bool Process { get; set; }

        /// <summary>
        /// Referenced table columns
        /// </summary>
        public List<string> RefTableColumns { get; set; }

        /// <summary>
        /// Referenced table make sure that it is created before this table ;)
        /// </summary>
        public string ReferenceTable { get; set; }

        /// <summary>
        /// SQL statements that would be executed to apply constraint.
        /// </summary>
        public string Sql { get; set; }

        /// <summary>
        /// Table name
        /// </summary>
        public string TableName { get; set; }

    }
}
