/*
 * Builds an in-memory schema of tables, sequences and table constraints from a comment-free SQL
 * script. LoadDefinitions makes two passes, each with its own TextPosition. The first pass
 * collects quoted alter table statements as constraints. The second walks the script for create
 * table and create sequence statements and hands each one to SqlParser. Results are appended to
 * the lists, so loading several scripts adds them together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selroto.Data.Management
{
   public class DataDefinition
   {
      public DataDefinition()
      {
         Tables = new List<TableDefinition>();
         Sequences = new List<SequenceDefinition>();
         Constraints = new List<TableConstraintDefinition>();
      }

      public List<TableConstraintDefinition> Constraints { get; private set; }

      public IList<SequenceDefinition> Sequences { get; private set; }

      public IEnumerable<string> TableNames
      {
         // Deferred query over the current Tables list that yields each table's resolved name
         // value.
         get { return from t in Tables select t.Name.Value; }
      }

      public IList<TableDefinition> Tables { get; private set; }

      public void LoadDefinitions(FileInfo sqlScript)
      {
         var content = Content.ReadContent(sqlScript);
         LoadDefinitions(content);
      }

      public void LoadDefinitions(string script)
      {
         var content = Content.ReadContent(script);
         LoadDefinitions(content);
      }

      public void LoadDefinitions(Content content)
      {
         var ts = new TextPosition(content);

         var quotedAlterTablePattern = @"'(?i)alter table\s\w.*'";
         var quotedAlterTableRegex = new System.Text.RegularExpressions.Regex(quotedAlterTablePattern);
         // The regex runs over the raw text, one loop turn per quoted alter table found; without
         // Singleline a match ends at the last quote on its line.
         for (var m = quotedAlterTableRegex.Match(content.Text); m.Success; m = m.NextMatch())
         {
            // The text position moves independently of the regex match. When it can skip a quoted
            // alter table prefix, the statement is parsed as a table body, and its constraints
            // take the parsed table name.
            var skipped = ts.Skip(new Regex(@"'(?i)alter table\W+"));

            if (skipped)
            {
               var parsedTable =  SqlParser.ParseCreateTable(ts, true);
               foreach (var constraint in parsedTable.Constraints)
               {
                  constraint.TableName = parsedTable.Name.ToString();
                  Constraints.Add(constraint);
               }
            }
            else
            {
               // Otherwise the quoted text is kept as raw SQL. For 'alter table orders add
               // constraint pk' the quotes are trimmed and orders is taken as the table name; if
               // no name matches, the table name is left empty.
               var sql = m.Value;
               sql = sql.TrimStart("'".ToCharArray());
               sql = sql.TrimEnd("'".ToCharArray());

               //to get out the table name
               var regex = new Regex(@"(?i)alter table\s\b([A-Z0-9_-]+)");
               var tableM = regex.Match(sql);
               
               const string fallbackTableName = "";
               var tablenameOrFallback = tableM.Success ? tableM.Groups[1].Value : fallbackTableName;

               Constraints.Add(new TableConstraintDefinition
                  {
                     Sql = sql,
                     TableName = tablenameOrFallback
                  }
               );
            }
         }

         // A fresh position restarts the second pass at the beginning of the text.
         ts = new TextPosition(content);

         // Each turn skips whitespace, then either handles a create statement or skips one run of
         // non-whitespace; the loop ends when neither is left.
         while (true)
         {
            ts.Skip(SqlParser.WhitespaceRe);
            if (ts.Skip(new Regex(@"(?i)^create\W+")))
            {
               var keyword = ts.Parse(new Regex(@"^[a-zA-Z]+"));
               if (keyword == null)
               {
                  // A create not followed by letters is passed over, and scanning resumes.
                  continue;
               }
               var what = keyword.ToString().ToLowerInvariant();
               switch (what)
               {
                  case "table":
                     {
                        var table = SqlParser.ParseCreateTable(ts, false);
                        Tables.Add(table);
                     }
                     break;
                  case "sequence":
                     Sequences.Add(SqlParser.ParseCreateSequence(ts));
                     break;
                  default:
                     // Any other create statement, such as create index, is only reported on the
                     // console.
                     Console.WriteLine("Ignoring create " + what);
                     break;
               }
            }
            else if (!ts.Skip(SqlParser.NonWhitespaceRe))
            {
               break;
            }
         }
      }
   }
}
