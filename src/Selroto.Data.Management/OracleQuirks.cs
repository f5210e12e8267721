/*
 * Oracle variant of the quirks: it keeps the given per-table WHERE filters and reads column names
 * from USER_TAB_COLUMNS, lowercased and in column order.
 */
using System.Collections.Generic;

namespace Selroto.Data.Management
{
   class OracleQuirks : DatabaseQuirks
   {
      public OracleQuirks(Dictionary<string, List<string>> wheres)
      {
         this.WheresDictionary = wheres;
      }

      protected override string GetColumnNameSelectCommandText(string tableName)
      {
         return "select LOWER(COLUMN_NAME) from USER_TAB_COLUMNS WHERE TABLE_NAME=UPPER(:tableName) ORDER BY COLUMN_ID";
      }
   }
}
