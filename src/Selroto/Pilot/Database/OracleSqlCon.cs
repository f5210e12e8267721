/*
 * Runs the shared named queries against an Oracle database and supplies the Oracle-specific pieces
 * the base class leaves open. Several overrides turn '@' markers into ':' bind markers, and
 * PostConfigureCommand makes commands bind by name, which matches the names AddWithValue produces
 * by stripping '@'. Insert and upsert methods return the new id from an Int32 output parameter
 * through GetIntParameterValue. StartSubscribing and StopSubscribing share the dependency and
 * subscriptionCmd fields, and each Oracle change notification is passed on as one
 * SendChangeNotification call.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    internal class OracleSqlCon : ConnectionBase
    {
        /// <summary>
        /// StartSubscribing sets both fields. StopSubscribing disposes and clears subscriptionCmd
        /// but only detaches the handler from dependency, so a non-null dependency does not mean a
        /// subscription is active.
        /// </summary>
        private OracleDependency dependency;
        private OracleCommand subscriptionCmd;

        public OracleSqlCon(string connectString)
        {
            // The connection is opened in the constructor. On failure it throws a plain Exception
            // whose message carries the inner message and stack trace as text; the
            // inner exception itself is not attached.
            Connection = new OracleConnection(connectString);
            try
            {
                Connection.Open();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not connect to the Oracle database: {0}\n{1}",
                    e.Message, e.StackTrace));
            }
        }


        /// <summary>
        /// Returns one RowInfo per returned row, not per column. Each table and column pair from
        /// GetAllVarchar2Columns gets its own GetRowsWithNonUTF8data query, and every row that
        /// query yields is recorded with its table, column, ROWID and column text. For example, two
        /// columns whose queries return three rows and none give three entries, and no columns give
        /// an empty list.
        /// </summary>
        public List<RowInfo> GetNonUTF8VarcharColumns()
        {
            var result = new List<RowInfo>();
            var columns = GetAllVarchar2Columns();
            foreach (var column in columns)
            {
                var oneColumn = new RowInfo();
                oneColumn.Table = column.Item1;
                oneColumn.Column = column.Item2;
                using (var command = CreateNamedCommand("GetRowsWithNonUTF8data"))
                {
                    // The names are put into the text in place of the :table and :column markers
                    // rather than bound as parameters. Because CreateNamedCommand is called again
                    // for each column, the markers are still present for every pass.
                    command.CommandText = command.CommandText.Replace(":table", oneColumn.Table);
                    command.CommandText = command.CommandText.Replace(":column", oneColumn.Column);
                    using (var reader = ExecuteReader(command))
                    {
                        while (reader.Read())
                        {
                            var oneRow = new RowInfo { Table = oneColumn.Table, Column = oneColumn.Column };
                            oneRow.RowId = CastToString(reader["ROWID"]);
                            // The value is read by the column's own name, so the query must return
                            // that column under its unchanged name next to ROWID.
                            oneRow.Data = CastToString(reader[oneColumn.Column]);
                            result.Add(oneRow);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Binds the three values, runs the statement and returns what it wrote to the KID output.
        /// GetIntParameterValue turns a NULL output into -1.
        /// </summary>
        public override int CreateConcept(string conceptName, string defaultMaterial, string defaultScene)
        {
            using (var command = CreateNamedCommand("CreateConcept"))
            {
                var cmdParams = command.Parameters;
                cmdParams.AddWithValue("@conceptName", conceptName);
                cmdParams.AddWithValue("@defaultMaterial", defaultMaterial);
                cmdParams.AddWithValue("@defaultScene", defaultScene);
                var returnValue = new OracleParameter(":KID", OracleDbType.Int32, System.Data.ParameterDirection.Output);
                cmdParams.Add(returnValue);
                ExecuteNonQuery(command);

                return GetIntParameterValue(returnValue);
            }
        }


        /// <summary>
        /// Only the first row is read, and further rows are ignored; with no row the result is an
        /// empty string. GetMasterTemplate and GetMSETemplateByExtId below follow the same pattern.
        /// </summary>
        public override string GetDataElementXml(int elementId)
        {
            using (var command = CreateNamedCommand("GetDataElementXml"))
            {
                var cmdParams = command.Parameters;
                cmdParams.AddWithValue("@elementId", elementId);
                using (var reader = ExecuteReader(command))
                {
                    if (reader.Read())
                    {
                        return CastToString(reader["XML"]);
                    }
                }
            }
            return string.Empty;
        }
        public override string GetMasterTemplate(int templateId)
        {
            using (var command = CreateNamedCommand("GetMasterTemplate"))
            {
                var cmdParams = command.Parameters;
                cmdParams.AddWithValue("@templateId", templateId);
                using (var reader = ExecuteReader(command))
                {
                    if (reader.Read())
                    {
                        return CastToString(reader["XML"]);
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Runs the statement only for its effect; nothing is read back.
        /// </summary>
        public override void SendMasterTemplateUpdate(int templateId)
        {
            using (var command = CreateNamedCommand("SendMasterTemplateUpdate"))
            {
                var cmdParams = command.Parameters;
                cmdParams.AddWithValue("@templateId", templateId);
                ExecuteNonQuery(command);
            }
        }
        public override string GetMSETemplateByExtId(int externalId)
        {
            using (var command = CreateNamedCommand("GetMSETemplateByExtIdUsingSP"))
            {
                var cmdParams = command.Parameters;
                cmdParams.AddWithValue("@externalId", externalId);
                using (var reader = ExecuteReader(command))
                {
                    if (reader.Read())
                    {
                        return CastToString(reader["XML"]);
                    }
                }
            }
            return string.Empty;
        }
        public override int SavePlaylist(string description, string content)
        {
            using (var command = CreateNamedCommand("InsertPlaylist"))
            {
                var cmdParams = command.Parameters;
                cmdParams.AddWithValue("description", description);
                cmdParams.AddWithValue("content", content);
                var returnValue = new OracleParameter(":playlistId", OracleDbType.Int32, System.Data.ParameterDirection.Output);
                cmdParams.Add(returnValue);
                ExecuteNonQuery(command);

                return GetIntParameterValue(returnValue);
            }
        }

        public override int SaveTag(string tagName)
        {
            using (var command = CreateNamedCommand("SaveTag"))
            {
                var cmdParams = command.Parameters;
                cmdParams.AddWithValue("@tagName", tagName);
                var returnValue = new OracleParameter(":TAG_ID", OracleDbType.Int32, System.Data.ParameterDirection.Output);
                cmdParams.Add(returnValue);
                ExecuteNonQuery(command);

                return GetIntParameterValue(returnValue);
            }
        }

        /// <summary>
        /// StopSubscribing runs first, so a repeated call does not leave two handlers attached. The
        /// GetChangeLog command is wrapped in an OracleDependency and hooked to DepOnOnChange
        /// before it is executed, and that execution registers the notification. IsNotifiedOnce
        /// false keeps the registration after the first change, so later changes raise OnChange as
        /// well.
        /// </summary>
        public override void StartSubscribing()
        {
            StopSubscribing();

            // The cast assumes CreateNamedCommand returns an OracleCommand; the command is kept in
            // a field so StopSubscribing can dispose it.
            subscriptionCmd = (OracleCommand)CreateNamedCommand("GetChangeLog");
            dependency = new OracleDependency(subscriptionCmd);
            subscriptionCmd.Notification.IsNotifiedOnce = false;
            dependency.OnChange += DepOnOnChange;
            subscriptionCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Does nothing when no subscription exists, which lets StartSubscribing call it
        /// unconditionally. The handler is detached before the command is disposed.
        /// </summary>
        public override void StopSubscribing()
        {
            if (dependency != null)
            {
                dependency.OnChange -= DepOnOnChange;
            }

            if (subscriptionCmd != null)
            {
                subscriptionCmd.Dispose();
                subscriptionCmd = null;
            }
        }

        /// <summary>
        /// Returns the ACID output after the upsert, or -1 when it comes back NULL.
        /// </summary>
        public override int UpsertControlScene(string sceneXml, string sceneName, string backgroundScene)
        {
            var command = CreateNamedCommand("UpsertControlScene");
            var cmdParams = command.Parameters;
            cmdParams.AddWithValue("@xml", sceneXml);
            cmdParams.AddWithValue("@sceneName", sceneName);
            cmdParams.AddWithValue("@backgroundScene", backgroundScene);
            var returnValue = new OracleParameter(":ACID", OracleDbType.Int32, System.Data.ParameterDirection.Output);
            cmdParams.Add(returnValue);
            ExecuteNonQuery(command);

            return GetIntParameterValue(returnValue);
        }

        /// <summary>
        /// Fills the #CRITERIAS_FROM_CODE# marker with AND conditions built here. A -1 template or
        /// concept id means no filter on that id, and only when both are -1 does the
        /// PLAKAT_DATA.PID branch join the required-flags group. The date filter comes from
        /// numberOfDays above zero, else the Last24Hours flag, else dateRange; with none of these
        /// no date condition is added. For example, templateId 5, conceptId -1 and numberOfDays 7
        /// add the flags group, "AND PLAKAT_INFO.PID = 5" and "AND SAVED_DATE &gt;= SYSDATE - 7".
        /// </summary>
        protected override void AddDataListParameters(DbCommand command, int templateId, int conceptId, IDateRange dateRange, ElementFilter flags, int numberOfDays)
        {
            // BoolToInt turns the flag into 0 or 1, because AddWithValue throws on bool values.
            command.Parameters.AddWithValue("@getThumbnails", BoolToInt(flags.HasFlag(ElementFilter.GetThumbnails)));

            // dynamic SQL statements - conditions    
            var myConditions = new System.Text.StringBuilder();
            if (flags.HasFlag(ElementFilter.OnlyNotFinished))
            {
                myConditions.AppendLine(" AND PLAKAT_DATA.STATUS = 0");
            }
            if (flags.HasFlag(ElementFilter.OnlyLibraryItems))
            {
                myConditions.AppendLine("  AND PLAKAT_DATA.LIB_TEMPLATE = 1");
            }
            // The outer parentheses keep the optional OR branch inside one group, so it cannot
            // cancel the AND conditions around it.
            myConditions.AppendLine("    AND (");
            myConditions.AppendLine("            (");
            myConditions.AppendLine("                KONSEPT.USED             = 1");
            myConditions.AppendLine("                AND KONSEPT.ACTIVE       = 1");
            myConditions.AppendLine("                AND PLAKAT_INFO.USED     = 1");
            myConditions.AppendLine("                AND PLAKAT_VARIANTS.USED = 1");
            myConditions.AppendLine("                AND VARIANT.USED         = 1");
            myConditions.AppendLine("            )");
            if (conceptId == -1 && templateId == -1) // Load audio and video objects independent of active conceptId and templade, where concept = no_concept and template = audiovideo.
            {
                myConditions.AppendLine("        OR");
                myConditions.AppendLine("        (");
                myConditions.AppendLine("            PLAKAT_DATA.PID = 12");
                myConditions.AppendLine("        )");
            }
            myConditions.AppendLine("        )");

            if (templateId != -1)
            {
                myConditions.AppendLine("AND PLAKAT_INFO.PID = " + templateId);
            }
            if (conceptId != -1)
            {
                myConditions.AppendLine("AND PLAKAT_DATA.KONSEPT = " + conceptId);
            }

            // In Oracle date arithmetic SYSDATE minus a number subtracts that many days, so 7
            // keeps rows saved during the last seven days.
            if (numberOfDays > 0)
            {
                myConditions.AppendLine("AND SAVED_DATE >= SYSDATE - " + numberOfDays);
            }
            else if (flags.HasFlag(ElementFilter.Last24Hours))
            {
                // Both bounds are cut to the minute, so the window runs from the same minute one
                // day back to the current minute, inclusive at both ends.
                myConditions.AppendLine(" AND (TRUNC(SAVED_DATE, 'MI') >= TRUNC(CURRENT_TIMESTAMP - 1, 'MI'))");
                myConditions.AppendLine(" AND (TRUNC(SAVED_DATE, 'MI') <= TRUNC(CURRENT_TIMESTAMP, 'MI'))");
            }
            else if (dateRange != null)
            {
                // A missing Start or End falls back to the default DateTime of year 1. As a lower
                // bound that admits every row, and as an upper bound it admits none.
                var fromDate = dateRange?.Start ?? new DateTime();
                var toDate = dateRange?.End ?? new DateTime();
                // DateToString writes a two-digit day, a two-digit month and a four-digit year,
                // the layout the 'DD-MM-YYYY' mask parses. TRUNC on both sides compares whole
                // days, so both end days are included.
                myConditions.AppendLine("AND TRUNC(SAVED_DATE) >= TRUNC(TO_DATE('" + DateToString(fromDate) + "','DD-MM-YYYY'))");
                myConditions.AppendLine("AND TRUNC(SAVED_DATE) <= TRUNC(TO_DATE('" + DateToString(toDate) + "','DD-MM-YYYY'))");
            }
            // If the query text has no #CRITERIAS_FROM_CODE# marker, Replace leaves it unchanged
            // and none of these filters apply.
            command.CommandText = command.CommandText.Replace("#CRITERIAS_FROM_CODE#", myConditions.ToString());
        }

        /// <summary>
        /// IDictionary.Add throws on a duplicate key, so _oracle must not already be in ifTags when
        /// the base call returns.
        /// </summary>
        protected override void AddSqlProcessDirectives(IDictionary<string, bool> ifTags)
        {
            base.AddSqlProcessDirectives(ifTags);
            ifTags.Add("_oracle", true);
        }

        protected override System.IO.StreamReader CreateCommandTextReader(string queryName)
        {
            // Looks for "Selroto.Pilot.Database.OracleQueries.<name>.ora" and falls back to the
            // base reader when no Oracle-specific resource exists.
            var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Selroto.Pilot.Database.OracleQueries." + queryName + ".ora");
            if (stream == null)
                return base.CreateCommandTextReader(queryName);

            return new System.IO.StreamReader(stream);
        }

        /// <summary>
        /// Every '@' becomes ':', so the query text may hold '@' only as a parameter marker; one
        /// inside a string literal would be changed too.
        /// </summary>
        protected override string GetCommandText(string queryName)
        {
            var query = base.GetCommandText(queryName);
            query = query.Replace('@', ':');
            return query;
        }

        /// <summary>
        /// Oracle commands bind by position unless BindByName is set. With it, parameters match
        /// their ':name' markers, so output parameters added last need not follow the text order.
        /// </summary>
        protected override void PostConfigureCommand(DbCommand command)
        {
            var cmd = (OracleCommand)command;
            cmd.BindByName = true;
        }

        protected override string PreProcessQueryString(string query)
        {
            return query.Replace('@', ':');
        }

        protected override string PreprocessCommandText(IDictionary<string, bool> ifTags, string queryName)
        {
            return base.PreprocessCommandText(ifTags, queryName).Replace('@', ':');
        }

        /// <summary>
        /// Adds a NEWDNR output to the InsertElementData command built by
        /// CreateSetElementDataCommand and returns its value, or -1 when NULL.
        /// </summary>
        protected override int SaveElementToPlakatData(DataElement element)
        {
            using (var command = CreateSetElementDataCommand(element, "InsertElementData"))
            {
                var returnValue = new OracleParameter(":NEWDNR", OracleDbType.Int32, System.Data.ParameterDirection.Output);
                command.Parameters.Add(returnValue);
                ExecuteNonQuery(command);

                return GetIntParameterValue(returnValue);
            }
        }

        protected override int UpsertTag(string tag)
        {
            using (var command = CreateNamedCommand("UpsertTag"))
            {
                var cmdParams = command.Parameters;
                cmdParams.AddWithValue("@name", tag);
                var returnValue = new OracleParameter(":tagId", OracleDbType.Int32, System.Data.ParameterDirection.Output);
                cmdParams.Add(returnValue);
                ExecuteNonQuery(command);

                return GetIntParameterValue(returnValue);
            }
        }

        protected override int UpsertVariant(VariantInfo variantInfo)
        {
            var conditions = new Dictionary<string, bool>() { { "customId", variantInfo.CustomId != -9999 } };
            using (var command = CreatePreprocessedCommand(conditions, "UpsertVariant"))
            {
                var cmdParams = command.Parameters;
                cmdParams.AddWithValue("@sceneName", variantInfo.SceneName);
                cmdParams.AddWithValue("@variantName", variantInfo.Identity.Text);
                cmdParams.AddWithValue("@used", variantInfo.Used);
                if (variantInfo.ExternalId < 1)
                {
                    cmdParams.AddWithValue("@externalId", null);
                }
                else
                {
                    cmdParams.AddWithValue("@externalId", variantInfo.ExternalId);
                }
                cmdParams.AddWithValue("@externalName", variantInfo.ExternalName);
                if (variantInfo.StopPoints == -1)
                {
                    cmdParams.AddWithValue("@stopPoints", null);
                }
                else
                {
                    cmdParams.AddWithValue("@stopPoints", variantInfo.StopPoints);
                }
                // Casting to int? gives the conditional one type; a null int? boxes to plain null
                // and takes the nullable Varchar2 path in AddWithValue.
                cmdParams.AddWithValue("@customId", variantInfo.CustomId != -9999 ? variantInfo.CustomId : (int?)null);
                cmdParams.AddWithValue("@customCommands", variantInfo.CustomCommands);
                cmdParams.AddWithValue("@templateId", variantInfo.TemplateId);
                cmdParams.AddWithValue("@conceptId", variantInfo.ConceptId);
                cmdParams.AddWithValue("@variantId", variantInfo.Identity.Identifier);
                if (variantInfo.CategoryId == -1 || variantInfo.CategoryId == -2)
                    cmdParams.AddWithValue("@category_id", null);
                else
                    cmdParams.AddWithValue("@category_id", variantInfo.CategoryId);
                var returnValue = new OracleParameter(":newVariantId", OracleDbType.Int32, System.Data.ParameterDirection.Output);
                cmdParams.Add(returnValue);
                ExecuteNonQuery(command);

                return GetIntParameterValue(returnValue);
            }
        }

        /// <summary>
        /// Output parameters typed Int32 come back holding an OracleDecimal, which is unwrapped
        /// here. A NULL value gives -1, so callers cannot tell it apart from a real -1.
        /// </summary>
        protected int GetIntParameterValue(OracleParameter parameter)
        {
            var value = (OracleDecimal)parameter.Value;
            if (value.IsNull)
            {
                return -1;
            }
            return value.ToInt32();
        }

        /// <summary>
        /// Reads all pairs into memory first, so this reader is closed before
        /// GetNonUTF8VarcharColumns runs one query per column on the same connection.
        /// </summary>
        private List<Tuple<string, string>> GetAllVarchar2Columns()
        {
            var result = new List<Tuple<string, string>>();
            using (var command = CreateNamedCommand("GetAllVarchar2Columns"))
            {
                using (var reader = ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        string table = CastToString(reader["TABLE_NAME"]);
                        string column = CastToString(reader["COLUMN_NAME"]);
                        result.Add(new Tuple<string, string>(table, column));
                    }
                }
            }
            return result;
        }

        private Object DateToString(DateTime date)
        {
            return date.ToString("dd-MM-yyyy");
        }

        /// <summary>
        /// The event arguments are ignored: every notification, whatever changed, becomes one
        /// SendChangeNotification call.
        /// </summary>
        private void DepOnOnChange(object sender, OracleNotificationEventArgs eventArgs)
        {
            SendChangeNotification();
        }
    }
}
