/*
 * Splits parsed table elements into columns and constraints by runtime type. OfType is deferred,
 * so both properties re-filter the given sequence each time they are enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selroto.Data.Management
{
    [System.Diagnostics.DebuggerDisplay("Table {Name.Value}")]
    public class TableDefinition
    {
        public TableDefinition(ResolvedValue<string> name, IEnumerable<TableElement> columns)
        {
            Name = name;
            Columns = columns.OfType<ColumnDefinition>();
            Constraints = columns.OfType<TableConstraintDefinition>();
        }

        public IEnumerable<ColumnDefinition> Columns { get; private set; }

        public IEnumerable<TableConstraintDefinition> Constraints { get; private set; }

        public ResolvedValue<string> Name { get; private set; }
    }
}
