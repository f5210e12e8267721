/*
 * Adapts the generic table migration to a Graphic Hub target written through GHSQL from an Oracle
 * source. It renames source columns to target columns, turns some source tables into UPDATEs of
 * rows in other target tables, Base64-encodes chosen text columns, skips chosen rows and treats a
 * missing Oracle table as a warning. The transaction hooks do nothing, so rows are written without
 * a transaction. ghTableColumns is filled by GetColumnNameSet and read when building insert column
 * lists for the same table. Ids of skipped plakat_data rows are used to skip their
 * plakat_data_struct and plakat_data_cmd rows, so plakat_data must come first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Selroto.Data.Management;
using Selroto.GH.SQL;

namespace Selroto.GH.Importer.Library
{
  internal class GraphicHubQuirks : DatabaseQuirks
  {
    /// <summary>
    /// Backs OnlyLibraryElements; when true, plakat_data rows with lib_template 0 are skipped.
    /// </summary>
    private bool _libraryElements = false;
    private Importer importerRef;
    /// <summary>
    /// Source table name to the columns whose values are replaced by Base64 of their UTF-8 bytes.
    /// </summary>
    protected readonly Dictionary<string, List<string>> ToBase64Map = CreateBase64Mapping();
    /// <summary>
    /// Target table name to a map from source column name to target column name; columns not listed
    /// keep their names.
    /// </summary>
    protected readonly Dictionary<string, Dictionary<string, string>> TargetSourceColumnMap = CreateColumnMapping();
    /// <summary>
    /// Target column names of the table last passed to GetColumnNameSet, compared without regard to
    /// case; they stay until the next such call.
    /// </summary>
    private HashSet<string> ghTableColumns = new HashSet<string>();
    /// <summary>
    /// dnr values of plakat_data rows skipped for not being library elements; nothing in this class
    /// clears it, so it grows for the life of the instance.
    /// </summary>
    private List<int> _notImportedElementIds = new List<int>();

    public bool OnlyLibraryElements
    {
      get { return _libraryElements; }
      set { _libraryElements = value; }
    } 
    public GraphicHubQuirks(Importer reference)
    {
      importerRef = reference;
    }

    /// <summary>
    /// Returns no transaction; with the empty commit and dispose hooks, each statement takes effect
    /// on its own.
    /// </summary>
    public override IDbTransaction BeginTransaction(IDbConnection connection)
    {
      return null;
    }

    /// <summary>
    /// Does nothing with the affected-row count, so no count is rejected here.
    /// </summary>
    public override void CheckRowsAffectedBySingleRowInsert(int affected)
    {
    }

    public override void CommitTransaction(IDbTransaction dbTransaction)
    {
    }

    public override void DisposeTransaction(IDbTransaction dbTransaction)
    {
    }

    /// <summary>
    /// Gets the column list for insert statement.
    /// </summary>
    /// <param name="commonColumns">The common columns.</param>
    /// <param name="extraColumns">The extra columns.</param>
    /// <returns></returns>
    public override ColumnList GetColumnListForInsertStatement(string[] commonColumns, string[] extraColumns)
    {
      // First builds the lower-cased, bracketed list of common columns followed by extra columns;
      // it is returned as built when the target table has no entry in TargetSourceColumnMap.
      var sb = new System.Text.StringBuilder();
      List<string> newColumnNames = new List<string>();

      newColumnNames.AddRange(commonColumns);
      newColumnNames.AddRange(extraColumns);
      
      string comma = string.Empty;
      foreach (var cname in commonColumns)
      {
        sb.Append(comma);
        sb.Append("["+cname.ToLowerInvariant() + "]");
        comma = ",";
      }
      foreach (var cname in extraColumns)
      {
        sb.Append(comma);
        sb.Append("["+cname.ToLowerInvariant() + "]");
        comma = ",";
      }

      comma = string.Empty;

      // Finds the target table whose Tables value equals the current TableName; First throws when
      // none matches.
      var table_id = ImporterDataDefinitions.Tables.First(x => x.Value == TableName).Key.ToLowerInvariant();
      if (!TargetSourceColumnMap.ContainsKey(table_id))
        return new ColumnList(newColumnNames, sb.ToString());

      var targetSourceColumnMap = TargetSourceColumnMap[table_id];
      var targetColumnList = new List<string>();
      sb = new System.Text.StringBuilder();
      // For mapped tables the list is rebuilt from ColumnNames, not from the parameters. A column
      // is kept when the target has it or the map renames it, and a mapped name wins. For elements
      // with columns dnr, pid and extra, where extra is not a target column, the result is
      // [element_id],[template_id].
      for (int i = 0; i < ColumnNames.Length; i++)
      {
        if (!ghTableColumns.Contains(ColumnNames[i]) && !targetSourceColumnMap.ContainsKey(ColumnNames[i]))
          continue;

        if (targetSourceColumnMap.ContainsKey(ColumnNames[i]))
        {
          sb.Append(comma);
          sb.Append("[" + targetSourceColumnMap[ColumnNames[i]] + "]");
          comma = ",";
          targetColumnList.Add(targetSourceColumnMap[ColumnNames[i]]);
        }
        else
        {
          // Source and target column have same name;
          sb.Append(comma);
          sb.Append("["+ColumnNames[i] + "]");
          comma = ",";
          targetColumnList.Add(ColumnNames[i]);
        }
      }

      return new ColumnList(targetColumnList, sb.ToString());
    }

    /// <summary>
    /// Gets the column names for the specified table.
    /// </summary>
    /// <param name="tableName">Name of the table to get the column names for.</param>
    /// <param name="connection">Connection to use.</param>
    /// <returns>
    /// ISet(string) containing all column names.
    /// </returns>
    public override ISet<string> GetColumnNameSet(string tableName, IDbConnection connection)
    {
      // Tables without an entry in TableUuiDictionary get an empty set and leave ghTableColumns
      // unchanged.
      string ghtable = ImporterDataDefinitions.Tables.First(x => x.Value == tableName).Key.ToLowerInvariant();

      if (!ImporterDataDefinitions.TableUuiDictionary.ContainsKey(ghtable))
      {
        return new System.Collections.Generic.HashSet<string>();
      }

      // Replaces the shared set read later by GetColumnListForInsertStatement for the same table.
      ghTableColumns = new System.Collections.Generic.HashSet<string>(GetColumnNames(connection, ghtable), StringComparer.OrdinalIgnoreCase);
      return ghTableColumns;
    }

    /// <summary>
    /// Gets the internal insert command statement.
    /// </summary>
    /// <param name="paramList">The parameter list.</param>
    /// <param name="tableName">Name of the table.</param>
    /// <param name="columnStringList">The column string list.</param>
    /// <returns></returns>
    public override string GetInsertCommandText(string paramList, string tableName, string columnStringList)
    {
      // These five source tables hold extra data for rows of elements or templates, so they become
      // UPDATEs instead of INSERTs. As in HandleDefaultValues, @aN refers to the Nth source
      // column, so the key parameter differs between statements.
      if (tableName.ToLowerInvariant() == "plakat_data_struct")
        return "UPDATE [elements] SET [form_data] = @a2 WHERE [element_id] = @a1";
      
      if (tableName.ToLowerInvariant() == "plakat_data_cmd")
        return "UPDATE [elements] SET [viz_commands] = @a2 WHERE [element_id] = @a1";

      if (tableName.ToLowerInvariant() == "template_controls")
        return "UPDATE [templates] SET [controls] = @a2, [template_xml] = @a3 WHERE [template_id] = @a1";

      if (tableName.ToLowerInvariant() == "template_updatescript")
        return "UPDATE [templates] SET [update_script] = @a1, [update_uri] = @a3, [run_mode] = @a4 WHERE [template_id] = @a2";
      
      if (tableName.ToLowerInvariant() == "plakat_info")
        return "UPDATE [templates] SET [info] = @a2, [icon_no] = @a3, [used] = @a4, [has_template] = @a5 WHERE [template_id] = @a1";

      // All other tables use the GHSQL form that puts the bracketed column list before INTO and
      // the given parameter list in VALUES.
      return "INSERT " + columnStringList + " INTO [" + ImporterDataDefinitions.Tables.First(x => x.Value == tableName).Key.ToLowerInvariant() + "] VALUES (" + paramList + ")";
    }

    /// <summary>
    /// Gets the column name select command text and executes it. Needed to determine the source and target database column names.
    /// </summary>
    /// <param name="tableName">Name of the table.</param>
    /// <returns>
    /// Command text.
    /// </returns>
    protected override string GetColumnNameSelectCommandText(string tableName)
    {
      // Column names are taken from the result's column information, not from its rows.
      return "SELECT * FROM [" + tableName + "]";
    }

    /// <summary>
    /// Reads the column names from the column name parameterized command.
    /// </summary>
    /// <param name="reader">The reader for the result of the executed command.</param>
    /// <returns>List containing the column names of the table executed in the command.</returns>
    protected override List<string> ReadColumnNamesFromColumnNameSelect(IDataReader reader)
    {
      var columnNames = new List<string>();
      // The cast requires the GHSQL reader; another IDataReader throws InvalidCastException.
      // Columns are walked until GetNextColumn returns false.
      var ghreader = (GhsqlReader)reader;
      while (ghreader.GetNextColumn())
      {
        columnNames.Add(ghreader.GetInfoName());
      }
      return columnNames;
    }

    /// <summary>
    /// For tables with Base64 columns, reports string values that contain the Unicode replacement character
    /// and removes that character unless the import runs from the import tool. Values of the configured
    /// columns are then converted to Base64.
    /// </summary>
    /// <param name="values">Value list.</param>
    public override void CheckAndModifyRowsToBase64(ref object[] values)
    {
      // Tables missing from ToBase64Map are left untouched, including the replacement-character
      // check.
      if (ToBase64Map.ContainsKey(TableName))
      {
        for (int i = 0; i < values.Length; i++)
        {
          if (values[i] is string)
          {
            // Builds a one-character string holding U+FFFD, the character searched for in each
            // string value.
            var nullchar = int.Parse("FFFD", NumberStyles.AllowHexSpecifier);
            var nullcharBegin = System.Convert.ToChar(nullchar);
            var hexStr = new string(nullcharBegin, 1);
            if (System.Convert.ToString(values[i]).Contains(hexStr))
            {
              // Outside the import tool the character is removed, so the cleaned value is
              // reported; from the import tool the value keeps it.
              if (!importerRef.ImportSettings.FromImportTool)
              {
                values[i] = ((string)values[i]).Replace(hexStr, string.Empty);
              }

              importerRef.SetInvalidUTF8Char(TableName, new Tuple<string, string>(ColumnNames[i], System.Convert.ToString(values[i])));
            }
          }
          // Encoding runs after the cleanup, so the Base64 text covers the cleaned string; DBNull
          // stays DBNull. "ab" becomes bytes 0x61 0x62 and then "YWI=". values and ColumnNames
          // must line up by index.
          if (ToBase64Map[TableName].Contains(ColumnNames[i]) && DBNull.Value != values[i])
          {
            values[i] = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(System.Convert.ToString(values[i])));
          }
        }
      }
    }

    /// <summary>
    /// Maps the given column names back to their source column names.
    /// </summary>
    /// <param name="columnNames">The column names.</param>
    /// <returns></returns>
    public override List<string> GetTargetColumnMapping(IList<string> columnNames)
    {
      List<string> retVal = new List<string>();
      // Inverts the target's map: each name is looked up among the map's values and replaced by
      // its source key. FirstOrDefault gives a null key when none matches, so the name is kept.
      // For elements, element_id and foo give dnr and foo.
      string ghtable = ImporterDataDefinitions.Tables.First(x => x.Value == TableName).Key.ToLowerInvariant();
      if (!TargetSourceColumnMap.ContainsKey(ghtable))
        return new List<string>(columnNames);

      var sourceTargetMap = TargetSourceColumnMap.First(x => x.Key == ghtable).Value;
      foreach (string columnName in columnNames)
      {
        string sourceName = sourceTargetMap.FirstOrDefault(x => x.Value == columnName).Key;
        retVal.Add(string.IsNullOrEmpty(sourceName) ? columnName : sourceName);
      }

      // The result also replaces ColumnNames, which the other hooks in this class index by
      // position.
      ColumnNames = retVal.ToArray();
      return retVal;

    }

    /// <summary>
    /// Returns false to skip the current row and true to write it; for vcp_parameters it may also
    /// replace the command text. Each branch finds its column with IndexOf, which returns -1 when
    /// the column is absent, so that column must be in ColumnNames.
    /// </summary>
    public override bool HandleDefaultValues(object[] values, ref IDbCommand insertCmd)
    {
      int dnrIndex = 0;

      if (TableName.ToLowerInvariant() == "vcp_parameters")
      {
        dnrIndex = ColumnNames.ToList().IndexOf("name");
        // schema_version rows are skipped in any letter case.
        if (values[dnrIndex].ToString().ToLowerInvariant() == "schema_version")
        {
          return false; // Dont check schema version
        }

        // Parameters already listed are updated by name. Indexes are 0-based and @a names 1-based,
        // hence the pre-increments: with columns name, value, description, xsdtype this gives
        // [value] = @a2, [description] = @a3, [xsdtype] = @a4 WHERE [name] = @a1.
        if (ImporterDataDefinitions.VcpParameterList.Contains(values[dnrIndex].ToString()))
        {
          int descriptionIndex = ColumnNames.ToList().IndexOf("description");
          int xsdTypeIndex = ColumnNames.ToList().IndexOf("xsdtype");
          int valueIndex = ColumnNames.ToList().IndexOf("value");

          insertCmd.CommandText = @"UPDATE [vcp_parameters] SET [value] = @a" +  ++valueIndex + ", [description] = @a" + ++descriptionIndex
                            + ", [xsdtype] = @a" + ++xsdTypeIndex + " WHERE [name] = @a" + ++dnrIndex;
        }
        else
        {
          // Other parameters are inserted with every column bracketed and exactly four parameters,
          // so the row is expected to have four columns.
          List<string> newlist = new List<string>(ColumnNames.ToList());
          for (int i = 0; i < newlist.Count; i++)
          {
            newlist[i] = "[" + newlist[i] + "]";
          }

          insertCmd.CommandText = "INSERT " + string.Join(", ", newlist) + " INTO [vcp_parameters] VALUES (@a1, @a2, @a3, @a4)";
        }
      }
      else if (TableName.ToLowerInvariant() == "konsept")
      {
        // konsept rows with kid 0 are not copied.
        dnrIndex = ColumnNames.ToList().IndexOf("kid");
        if (values[dnrIndex].ToString() == "0")
        {
          return false;
        }
      }
      else if (TableName.ToLowerInvariant() == "plakat_info") // #QUIRK skip all rows, where pid is 11 or 12
      {
        dnrIndex = ColumnNames.ToList().IndexOf("pid");
        if (values[dnrIndex].ToString() == "11" || values[dnrIndex].ToString() == "12")
        {
          return false;
        }
      }
      else if (TableName.ToLowerInvariant() == "plakat_variants") // #QUIRK skip all rows, where pid is 11 or 12
      {
        dnrIndex = ColumnNames.ToList().IndexOf("pid");
        if (values[dnrIndex].ToString() == "11" || values[dnrIndex].ToString() == "12")
        {
          return false;
        }
      }
      else if (TableName.ToLowerInvariant() == "variant") // #QUIRK skip all rows, where pid is 11 or 12
      {
        dnrIndex = ColumnNames.ToList().IndexOf("pid");
        if (values[dnrIndex].ToString() == "11" || values[dnrIndex].ToString() == "12")
        {
          return false;
        }
      }
      else if (TableName.ToLowerInvariant() == "plakat_data")
      {
        // When only library elements are imported, rows with lib_template 0 are skipped and their
        // dnr remembered, so the matching plakat_data_struct and plakat_data_cmd rows are skipped
        // too.
        dnrIndex = ColumnNames.ToList().IndexOf("lib_template");
        if (values[dnrIndex].ToString() == "0" && _libraryElements)
        {
          dnrIndex = ColumnNames.ToList().IndexOf("dnr");
          _notImportedElementIds.Add(Convert.ToInt32(values[dnrIndex]));
          return false;
        }
      }
      else if (TableName.ToLowerInvariant() == "plakat_data_struct")
      {
        // Skips rows of elements skipped in plakat_data; this works only if plakat_data was
        // handled earlier by this same instance.
        dnrIndex = ColumnNames.ToList().IndexOf("dnr");
        if (_notImportedElementIds.Contains(Convert.ToInt32(values[dnrIndex])))
          return false;
      }
      else if (TableName.ToLowerInvariant() == "plakat_data_cmd")
      {
        dnrIndex = ColumnNames.ToList().IndexOf("dnr");
        if (_notImportedElementIds.Contains(Convert.ToInt32(values[dnrIndex])))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Accepts any set of column names.
    /// </summary>
    public override bool CheckColumnNames(string[] colNames)
    {
      return true;
    }

    //Check if source table exists, if not then skip it.
    public override void CopyOneDataTable(TabularDataReader reader, IProgress<DataMigration.TableRowProgress> progress, TabularDataWriter writer)
    {
      // Copies through the shared migration code. Only the Oracle error for a missing table
      // becomes a warning, so that table is skipped and the import goes on. Every other Oracle
      // error is rethrown with its stack intact.
      try
      {
        DataMigration.CopyOneDataTable(reader, progress, writer);
      }
      catch (OracleException ex)
      {
        if (ex.Message.Contains("ORA-00942"))
        {//Table doesn't exist
          importerRef.Log("Can not copy data to table " + reader.TableName + "! It does not exist in source database!", Importer.LogLevel.Warning);
        }
        else
          throw;
      }
    }

    /// <summary>
    /// Keys are source table names, matched against TableName in CheckAndModifyRowsToBase64.
    /// </summary>
    private static Dictionary<string, List<string>> CreateBase64Mapping()
    {
      return new Dictionary<string, List<string>>
        {
          {"plakat_data", new List<string> {"content", "default_alternatives", "content_data"}},
          {"control_scenes", new List<string> {"template_xml"}},
          {"t_mse_playlist_xml", new List<string> {"content"}},
          {"template_controls", new List<string> {"template_xml"}},
          {"generated_templates", new List<string> {"custom_logic"}},
          {"plakat_data_cmd", new List<string> {"strdata"}},
          {"template_updatescript", new List<string> {"update_script"}}
        };
    }

    /// <summary>
    /// Outer keys are target table names, and each inner map goes from source column to target
    /// column. The inner maps are read forward when building insert column lists and in reverse by
    /// GetTargetColumnMapping.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> CreateColumnMapping()
    {
      return new Dictionary<string, Dictionary<string, string>>
        {
          {
            "plakat_info", new Dictionary<string, string>
              {
                {"template", "has_template"},
                {"pid", "template_id"},
              }
          },
          {
            "elements", new Dictionary<string, string>
              {
                {"dnr", "element_id"},
                {"pid", "template_id"},
                {"konsept", "concept_id"},
                {"variant", "variant_id"},
                {"saved_date", "modified"},
                {"thumbnail_lastupdated", "thumbnail_modified"}
              }
          },
          {
            "concepts", new Dictionary<string, string>
              {
                {"kid", "concept_id"},
                {"navn", "concept_name"},
              }
          },
          {
            "templates", new Dictionary<string, string>
              {
                {"gid", "template_id"},
                {"navn", "template_name"},
                {"project", "scene_path"},
                {"guid", "archive_id"},
              }
          },
          {
            "template_concepts", new Dictionary<string, string>
              {
                {"pid", "template_id"},
                {"kid", "concept_id"},
                {"variant", "has_variant"},
              }
          },
          {
            "variants", new Dictionary<string, string>
              {
                {"pid", "template_id"},
                {"kid", "concept_id"},
                {"vid", "variant_id"},
                {"name", "variant_name"},
                {"everest_scene", "scene_name"},
                {"externalid", "external_id"},
                {"externalname", "external_name"},
                {"customcommands", "custom_commands"},
              }
          },
          {
            "variant_control_scenes", new Dictionary<string, string>
              {
                {"cid", "control_scene_id"},
              }
          },
          {
            "script_units", new Dictionary<string, string>
              {
                {"unitname", "unit_name"},
                {"modified_date", "modified"},
                {"created_date", "created"},
              }
          },
          {
            "template_scripts", new Dictionary<string, string>
              {
                {"unitname", "unit_name"},
              }
          },
          {
            "control_scenes", new Dictionary<string, string>
              {
                {"cid", "control_scene_id"},
              }
          },
          {
            "template_control_scenes", new Dictionary<string, string>
              {
                {"gid", "template_id"},
                {"cid", "control_scene_id"},
              }
          },
          {
            "element_thumbnails", new Dictionary<string, string>
              {
                {"dnr", "element_id"},
                {"pid", "template_id"},
                {"kid", "concept_id"},
                {"vid", "variant_id"},
              }
          },
          {
            "mse_playlists_xml", new Dictionary<string, string>
              {
                {"sid", "playlist_id"},
                {"saved_date", "modified"},
              }
          },
          {
            "tags", new Dictionary<string, string>
              {
                {"id", "tag_id"},
                {"name", "tag_name"},
                {"updated_date", "modified"},
              }
          },
          {
            "search_providers", new Dictionary<string, string>
              {
                {"id", "search_provider_id"},
                {"name", "search_provider_name"},
              }
          },
          {
            "pre_authenticated_hosts", new Dictionary<string, string>
              {
                {"id", "pre_authenticated_host_id"},
              }
          },
          {
            "changelog", new Dictionary<string, string>
              {
                {"change_id", "changelog_id"},
              }
          },
          {
            "template_updatescript", new Dictionary<string, string>
              {
                {"runmode", "run_mode"},
              }
          },
        };
    }

  }
}
