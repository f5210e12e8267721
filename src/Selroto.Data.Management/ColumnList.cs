/*
 * Pairs the column names of an insert with their joined column-list text; both are stored as given
 * and never checked against each other.
 */
using System.Collections.Generic;

namespace Selroto.Data.Management
{
   public class ColumnList
   {
      private readonly List<string> columnNames;
      private readonly string columnListString;

      public ColumnList(List<string> columnNames, string columnListString)
      {
         this.columnNames = columnNames;
         this.columnListString = columnListString;
      }

      public List<string> ColumnNames
      {
         get { return columnNames; }
      }

      public string ColumnListString
      {
         get { return columnListString; }
      }
   }
}
