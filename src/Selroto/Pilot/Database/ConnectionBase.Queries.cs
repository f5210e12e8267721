/*
 * Reads playlists, host credentials, scene and template data, script units, search providers,
 * access rights, tags and table row counts from the database, and copies each result row into
 * entity objects gathered in lists made by ListTypes.Create. Most methods follow one path: get a
 * command from CreateNamedCommand, bind parameters, run it with ExecuteReader or ExecuteScalar,
 * and convert columns with ToInt32, CastToString or ToBlob. Some methods chain queries.
 * GetSceneInfosForTemplate and GetScenesForTLTemplateConcept choose which command to run from an
 * earlier result, and GetTemplateControlLoadMethod parses the XML returned by
 * GetTemplateControlXml. The two GetTemplatesAndTags methods do not read any rows themselves; they
 * hand the open command and reader to a TemplateInfoEnumerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Data.Common;
using Selroto.Pilot.Database.Entities;
using System.IO;

namespace Selroto.Pilot.Database
{
	abstract internal partial class ConnectionBase : Boundary.IDatabaseConnection, IDisposable, Boundary.IDatabaseNotifications, Boundary.IDatabaseArchive
	{
		/// <summary>
		/// Shared connection. GetSectionsAndSKeysForGroupsAndProgram builds its own command
		/// directly from it, so it must be set before that call.
		/// </summary>
		protected DbConnection Connection { get; set; }

	    /// <summary>
	    /// Columns are read by position: 0 is the id, 1 the description, 2 the saved date. The
	    /// direct casts throw InvalidCastException if the description or date is DBNull.
	    /// </summary>
	    public IPlaylistList GetPlaylists() {
			var query = CreateNamedCommand("GetPlaylists");
				using(var reader = ExecuteReader(query)) {
						var playlists = ListTypes.Create<IPlaylistList>();
					while(reader.Read()) {
						var playlist = new Playlist {
							Identifier = ToInt32(reader[0]),
							Description = (string)reader[1],
							SavedDate = (DateTime) reader[2]
						};
						playlists.Add(playlist);
					}

					// Returning inside the using block disposes the reader only after the whole
					// list is built.
					return playlists;
				}
		}

        /// <summary>
        /// Columns are read by name. DBNull.ToString() gives an empty string, so a null URI, user
        /// name or password becomes "" rather than null.
        /// </summary>
        public IHostAuthenticationList GetPreAuthenticatedHosts()
        {
            var results = ListTypes.Create<IHostAuthenticationList>();
            using (var query = CreateNamedCommand("GetPreAuthenticatedHosts"))
            using (var reader = ExecuteReader(query))
            {
                while (reader.Read())
                {
                    var pair = new HostAuthentication
                    {
                        Id = ToInt32(reader["ID"]),
                        Uri = reader["URI"].ToString(),
                        UserName = reader["USERNAME"].ToString(),
                        Password = reader["PASSWORD"].ToString(),
                    };
                    results.Add(pair);
                }
            }
            return results;
        }

        /// <summary>
        /// Returns TEMPLATE_XML from the first row for the control scene id. The as-cast turns
        /// DBNull into an empty string, so a scene with null XML and a missing scene both return
        /// "".
        /// </summary>
        public string GetSceneInfo(int controlSceneId) {
			using (var query = CreateNamedCommand("GetSceneInfo")) {
				query.Parameters.AddWithValue("@cid", controlSceneId);
				using (var reader = ExecuteReader(query)) {
					if (reader.Read()) {
						return reader["TEMPLATE_XML"] as string ?? String.Empty;
					}
				}
				return string.Empty;
			}
		}

		public IConceptVariantSceneInfoList GetSceneInfosForTemplate(int templateId) {
			var result = ListTypes.Create<IConceptVariantSceneInfoList>();
			// A load method of exactly "object" selects the variant control scene query. Any other
			// value, including null when the template has no control XML or no load entry, selects
			// the scene-based query.
			var commandName = GetTemplateControlLoadMethod(templateId) == "object"
				? "GetSceneInfoFromVariantControlScenes"
				: "GetSceneInfoForSceneBasedTemplate"; 
			using (DbCommand query = CreateNamedCommand(commandName)) {
				query.Parameters.AddWithValue("@templateId", templateId);
				using (DbDataReader reader = ExecuteReader(query)) {
					while (reader.Read()) {
						var conceptVariantScene = new ConceptVariantSceneInfo();
						conceptVariantScene.Id = ToInt32(reader["CID"]);
						conceptVariantScene.ConceptName = CastToString(reader["CONCEPT_NAME"]);
						conceptVariantScene.VariantName = CastToString(reader["VARIANT_NAME"]);
						// Concept and variant values are read as 64-bit, while the scene id is
						// 32-bit.
						conceptVariantScene.ConceptValue = ToInt64(reader["CONCEPT_VALUE"]);
						conceptVariantScene.VariantValue = ToInt64(reader["VARIANT_VALUE"]);
						conceptVariantScene.TemplateXml = CastToString(reader["TEMPLATE_XML"]);
						conceptVariantScene.LayerName = CastToString(reader["LAYER_NAME"]);
						conceptVariantScene.LayerValue = CastToString(reader["LAYER_VALUE"]);
						result.Add(conceptVariantScene);
					}
				}
			}
			return result;
		}

		public StringPair GetSceneLoadedSceneName(int templateId, int conceptId, int variantId) {
			// CreateTcvCommand binds the template, concept and variant ids, and ReadStringPair
			// turns the command's result into the returned pair.
			using (var query = CreateTcvCommand("GetSceneLoadedSceneName", templateId, conceptId, variantId)) {
				return ReadStringPair(query);
			}
		}

		/// <summary>
		/// A count query decides which helper runs, and variantId comes from whichever helper is
		/// chosen.
		/// </summary>
		public IControlSceneInfoList GetScenesForTLTemplateConcept(int conceptId, int templateId, out int variantId) {
			int hasVariants;
			using (var q = CreateNamedCommand("GetVariantControlScenesCount")) {
				var parameters = q.Parameters;
				parameters.AddWithValue("templateId", templateId);
				parameters.AddWithValue("conceptId", conceptId);
				hasVariants = ToInt32(ExecuteScalar(q));
			}
			// Any count above zero takes the variant control scene path. Zero falls through to the
			// template control scene path.
			if (hasVariants > 0)
				return GetControlScenesFromVariantControlScenes(templateId, conceptId, out variantId);
			return GetControlScenesFromTemplateControlScenes(templateId, conceptId, out variantId);
		}

		public IScriptUnitList GetScriptUnits() {
			var result = ListTypes.Create<IScriptUnitList>();
			using (var query = CreateNamedCommand("GetScriptUnits")) {
				using (var reader = ExecuteReader(query)) {
					while (reader.Read()) {
						var script = new ScriptUnit();
						script.Name = CastToString(reader["UNITNAME"]);
						// The nullable as-cast turns DBNull dates into default(DateTime), which is
						// DateTime.MinValue. The CREATED_BY and MODIFIED_BY casts still throw on
						// DBNull.
						script.CreatedDate = reader["CREATED_DATE"] as DateTime? ?? default(DateTime);
						script.CreatedBy = (string)reader["CREATED_BY"];
						script.ModifiedDate = reader["MODIFIED_DATE"] as DateTime? ?? default(DateTime);
						script.ModifiedBy = (string)reader["MODIFIED_BY"];
						result.Add(script);
					}
				}
			}
			return result;
		}

	    /// <summary>
	    /// Columns are read by position 0 to 6 in this order: name, content, file hash, created by,
	    /// created date, modified by, modified date.
	    /// </summary>
	    public IScriptUnitList GetScripts(string unitName)
	    {
	        var query = CreateNamedCommand("GetScripts");
	        // Null and empty unit names are both bound as null, so the query sees only one kind of
	        // "no unit".
	        query.Parameters.AddWithValue("@unitName", String.IsNullOrEmpty(unitName) ? null : unitName);
	        using (var reader = ExecuteReader(query))
	        {
	            var scripts = ListTypes.Create<IScriptUnitList>();
	            while (reader.Read())
	            {
	                var script = new ScriptUnit
	                {
	                    Name = (string)reader[0],
	                    Content = ToBlob(reader[1]),
                        FileHash = ToBlob(reader[2]),
	                    CreatedBy = (string)reader[3],
	                    CreatedDate = reader[4] as DateTime? ?? default(DateTime),
	                    ModifiedBy = (string)reader[5],
	                    ModifiedDate = reader[6] as DateTime? ?? default(DateTime)
	                };
                    scripts.Add(script);
	            }
	            return scripts;
	        }
	    }

	    /// <summary>
	    /// The pairs come from ReadStringPairs on the named command.
	    /// </summary>
	    public IStringPairList GetSearchProviderList() {
			return ReadStringPairs(CreateNamedCommand("GetSearchProviderList"));
		}

		public ISearchProviderList GetSearchProviders(){
			var result = ListTypes.Create<ISearchProviderList>();

			using (var query = CreateNamedCommand("GetSearchProviders")) {
				using (var reader = ExecuteReader(query)) {
					while (reader.Read()) {
						var searchProvider = new SearchProvider();
						searchProvider.Id = ToInt32(reader["ID"]);
						searchProvider.Name = CastToString(reader["NAME"]);
						searchProvider.Uri = CastToString(reader["URI"]);
						// A row with more than five columns is treated as a different result
						// shape. Its Source is fixed to "configui" and it counts as active.
						// Otherwise SOURCE is read, and Active is true only when ACTIVE
						// upper-cases to "Y", so "y" also counts.
						if (reader.FieldCount > 5)
						{
							searchProvider.Source = "configui";
							searchProvider.Active = true;
						}
						else
						{
							searchProvider.Source = CastToString(reader["SOURCE"]);
							searchProvider.Active = CastToString(reader["ACTIVE"]).ToUpper() == "Y";
						}

						result.Add(searchProvider);
					}

					return result;
				}
			}	
		}

		/// <summary>
		/// Builds one placeholder per group and binds the group names as parameters instead of
		/// putting them in the SQL text. The program name is compared case-insensitively through
		/// upper() on both sides.
		/// </summary>
		public IStringPairList GetSectionsAndSKeysForGroupsAndProgram(IStringList userGroups, string accessProgram) {
			var userGroupsClause = string.Empty;
			for (int j = 0; j < userGroups.Count; j++) {
				// For three groups this loop yields "@group0,@group1,@group2,"; the trailing comma
				// is removed next.
				userGroupsClause = userGroupsClause + "@group" + j + ",";
			}
			userGroupsClause = userGroupsClause.TrimEnd(',');
			using (var cmd = Connection.CreateCommand()) {
				// The formatted SQL passes through PreProcessQueryString before it becomes the
				// command text.
				cmd.CommandText = PreProcessQueryString(String.Format(
					"SELECT a.section, a.skey " +
					"FROM t_group_access_rights a, t_access_group b, t_pilot_program c " +
					"WHERE groupname in ({0}) " +
					"and a.accessid = b.accessid " +
					"and upper(c.programname) = upper(@accessProgram) " +
					"and c.programid = a.programid", userGroupsClause));
				// Parameter names must match the placeholders built above, using the same index j
				// for each group.
				for (int j = 0; j < userGroups.Count; j++) {
					cmd.Parameters.AddWithValue("@group" + j, userGroups[j]);
				}
				cmd.Parameters.AddWithValue("@accessProgram", accessProgram);
				return ReadStringPairs(cmd);
			}
		}

		/// <summary>
		/// Returns the first column of the first row of the named query, cast to string.
		/// </summary>
		public string GetServerEncoding() {
			var query = CreateNamedCommand("GetServerEncoding");
			return (string)ExecuteScalar(query);
		}

		/// <summary>
		/// Works in two passes. The first collects the table names, and the second runs one
		/// COUNT(*) per table to fill in TableInfo.Count.
		/// </summary>
		public ITableInfoList GetTableInfoList() {
			var result = ListTypes.Create<ITableInfoList>();
			using (var cmd = CreateNamedCommand("GetListOfTables")) {
				using (var dr = ExecuteReader(cmd))
				while (dr.Read()) {
					result.Add(new TableInfo { Name = CastToString(dr["table_name"]) });
				}
			}

			// The first reader is disposed before this loop, so no other reader on the connection
			// is open while each count query runs.
			for (var i = 0; i < result.Count; i++) {
				var tableInfo = result[i];
				// The table name is formatted into the SQL text because a table name cannot be
				// bound as a parameter. The COUNT alias is read back as "count".
				using (var cmd = CreateSqlCommand(String.Format("SELECT COUNT(*) COUNT FROM {0}", tableInfo.Name))) {
					cmd.Parameters.AddWithValue("table", tableInfo.Name);

					using (var dr = ExecuteReader(cmd))
					while (dr.Read()) {
						tableInfo.Count = ToInt32(dr["count"]);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Id "-1" marks "not found" when no row comes back. The template count is parsed from its
		/// string form, so a DBNull count becomes "" and Int32.Parse throws FormatException.
		/// </summary>
		public Tag GetTag(string tagId) {
			var result = new Tag { Id = "-1" };
			using (var query = CreateNamedCommand("GetTagWithTemplateCount")) {
				query.Parameters.AddWithValue("@tagId", tagId);
				using (var reader = ExecuteReader(query)) {
					if (reader.Read()) {
						result.Id = reader["id"].ToString();
						result.Name = reader["name"].ToString();
						result.TemplatesCount = Int32.Parse(reader["template_count"].ToString());
						// updated_date is read only when the result has at least four columns and
						// the value is not DBNull, so the same mapping also works for results
						// without that column.
						if (reader.FieldCount >= 4 && reader["updated_date"] != DBNull.Value) {
							result.UpdatedDate = (DateTime)reader["updated_date"];
						}
						return result;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// When no tag is linked to the template, the result has Identifier -1 and a null Text.
		/// </summary>
		public IdentifiedText GetTagForTemplate(int templateId) {
			var query = CreateNamedCommand("GetTagForTemplate");
			query.Parameters.AddWithValue("templateId", templateId);

			using (var reader = ExecuteReader(query)) {
				if (reader.Read()) {
					var result = new IdentifiedText();
					result.Text = (string)reader["NAME"];
					result.Identifier = ToInt32(reader["ID"]);
					return result;
				}
			}
			return new IdentifiedText { Identifier = -1 };
		}

		public IIdentifiedTextList GetTagList() {
			var query = CreateNamedCommand("GetTagList");

			using (var reader = ExecuteReader(query)) {
				var tags = ListTypes.Create<IIdentifiedTextList>();
				while (reader.Read()) {
					// The NAME cast throws on DBNull, while ID goes through ToInt32.
					tags.Add(new IdentifiedText { Text = (string) reader["NAME"], Identifier = ToInt32(reader["ID"])});
				}

				return tags;
			}
		}

		public ITagList GetTags() {
			var result = ListTypes.Create<ITagList>();
			using (var query = CreateNamedCommand("GetTagsWithTemplateCount")) {
				using (var reader = ExecuteReader(query)) {
					while (reader.Read()) {
						// Each row uses the same mapping as GetTag, including the four-column
						// check for updated_date.
						var tag = new Tag();
						tag.Id = reader["id"].ToString();
						tag.Name = reader["name"].ToString();
						tag.TemplatesCount = Int32.Parse(reader["template_count"].ToString());
						if (reader.FieldCount >= 4 && reader["updated_date"] != DBNull.Value) {
							tag.UpdatedDate = (DateTime)reader["updated_date"];
						}
						result.Add(tag);
					}
				}
			}
			return result;

		}

		public TemplateConceptInfo GetTemplate(int templateId, int conceptId) {
			// TemplateId and ConceptId stay -1 when no row matches; the other fields keep their
			// defaults.
			var result = new TemplateConceptInfo { TemplateId = -1, ConceptId = -1 };
			using (var query = CreateNamedCommand("GetTemplate")) {
				var parameters = query.Parameters;
				parameters.AddWithValue("@templateId", templateId);
				parameters.AddWithValue("@conceptId", conceptId);
				using (var reader = ExecuteReader(query)) {
					if (reader.Read()) {
						result.TemplateId = ToInt32(reader["PID"]);
						result.ConceptId = ToInt32(reader["KID"]);
						result.ScenePath = CastToString(reader["SCENE_PATH"]);
						result.DefaultBackground = CastToString(reader["DEFAULT_BACKGROUND"]);
						result.Used = ToInt32(reader["USED"]);
						result.Thumbnail = ToBlob(reader["THUMBNAIL"]);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null when the template has no control XML. XDocument.Parse throws on malformed
		/// XML.
		/// </summary>
		public string GetTemplateControlLoadMethod(int templateId) {
			var controlXml = GetTemplateControlXml(templateId).Value;
			if (controlXml == null)
				return null;

			// Elements("element") matches only a root named "element". Entries then narrows to
			// "viz" and then to "load", and the first match's value is the load method. For
			// example, the value "object" makes GetSceneInfosForTemplate use variant control
			// scenes.
			var loadMethod = Entries(Entries(XDocument.Parse(controlXml).Elements("element"), "viz"), "load").FirstOrDefault();
			return loadMethod == null ? null : loadMethod.Value;
		}

		public IControlSceneInfoList GetTemplateControlScenes(int templateId, int conceptId) {
			var result = ListTypes.Create<IControlSceneInfoList>();
			using (DbCommand query = CreateNamedCommand("GetTemplateControlScenes")) {
				DbParameterCollection parameters = query.Parameters;
				parameters.AddWithValue("@templateId", templateId);
				parameters.AddWithValue("@conceptId", conceptId);
				using (DbDataReader reader = ExecuteReader(query)) {
					while (reader.Read()) {
						var conceptVarScene = new ControlSceneInfo();
						conceptVarScene.Id = ToInt32(reader["CID"]);
						conceptVarScene.TemplateXml = CastToString(reader["TEMPLATE_XML"]);
						result.Add(conceptVarScene);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A null Value means no control XML, and GetTemplateControlLoadMethod relies on that.
		/// </summary>
		public OptionalString GetTemplateControlXml(int templateId) {
			var query = CreateTemplateQuery(templateId, "GetTemplateControlXml");
			return ReadOptionalString(query);
		}

		/// <summary>
		/// Column 0 holds the controls blob and column 1 the modified date. If no row comes back, a
		/// default TemplateControls is returned.
		/// </summary>
		public TemplateControls GetTemplateControls(int templateId) {
			var query = CreateTemplateQuery(templateId, "GetTemplateControls");
			var result = new TemplateControls();
			using (var reader = ExecuteReader(query)) {
				if (reader.Read()) {
					result.Controls = ToBlob(reader[0]);
					result.Modified = (DateTime) reader[1];
				}
			}

			return result;
		}
        
		/// <summary>
		/// Groups rows by LAYER_NAME and skips null or empty names. Each distinct layer gets one
		/// TemplateLayer that collects every LAYER_VALUE in row order, keeping duplicates. For
		/// example, rows (A,x), (B,y), (A,z) give A:[x,z] and B:[y].
		/// </summary>
		public ITemplateLayerList GetTemplateLayers(int templateId) {
			var indexMap = new Dictionary<string, TemplateLayer>();
			using(var command = CreateNamedCommand("GetTemplateLayers")) {
				command.Parameters.AddWithValue("@templateId", templateId);
				using(var reader = ExecuteReader(command)) {
					while(reader.Read()) {
                        var layerName = CastToString(reader["LAYER_NAME"]);
                        if (String.IsNullOrEmpty(layerName))
						    continue;

						if(!indexMap.ContainsKey(layerName)) {
							var item = new TemplateLayer
							           	{
							           		Name = layerName,
							           		AlternativeValues = ListTypes.Create<IStringList>()
							           	};
							indexMap.Add(layerName, item);
						}
                        indexMap[layerName].AlternativeValues.Add((string)reader["LAYER_VALUE"]);
					}
				}
			}
			var result = ListTypes.Create<ITemplateLayerList>();
			// Layers are added in the dictionary's enumeration order.
			foreach(var kv in indexMap) result.Add(kv.Value);
			return result;
		}

		public ITemplateInfoList GetTemplateList(int conceptId, bool generatedOnly) {
			// A concept id of -1 means all concepts. Only the per-concept query has a thumbnail,
			// in column 2.
			var includeConceptIdInQuery = conceptId != -1;
			var queryName = includeConceptIdInQuery
			                	? "GetTemplateListForConcept"
			                	: "GetTemplateListForAllConcepts";
			using(var query = CreateNamedCommand(queryName)) {
				if(includeConceptIdInQuery)
					query.Parameters.AddWithValue("@conceptId", conceptId);

				// The flag is bound as the integer 1 or 0.
				query.Parameters.AddWithValue("@generatedOnly", generatedOnly ? 1 : 0);
				using(var reader = ExecuteReader(query)) {
					var result = ListTypes.Create<ITemplateInfoList>();
					while(reader.Read()) {
						// (Int32)(Int64) unboxes column 0, so the column must come back as a
						// 64-bit integer; any other boxed type throws InvalidCastException. The
						// nested initializer writes into an Identity that the new TemplateInfo
						// already holds.
						var templateInfo = new TemplateInfo {
						                                    	Identity =
						                                    		{
						                                    			Identifier = (Int32) (Int64) reader[0],
						                                    			Text = (string) reader[1],
						                                    		}
						                                    };


						if(includeConceptIdInQuery)
							templateInfo.Thumbnail = ToBlob(reader[2]);
						result.Add(templateInfo);
					}

					return result;
				}
			}
		}
        
		/// <summary>
		/// Reads the NAVN column and returns null when no row matches.
		/// </summary>
		public string GetTemplateNameById(int templateId) {
			using(var query = CreateNamedCommand("GetTemplateNameById")) {
				query.Parameters.AddWithValue("@templateId", templateId);
				using(var reader = ExecuteReader(query)) {
					if(reader.Read())
						return CastToString(reader["NAVN"]);
				}
			}
			return null;
		}

		public IIdentifiedTextList GetTemplatePage(int templateId) {
			return ReadIdentifiedTexts(CreateTemplateQuery(templateId, "GetTemplatePage"));
		}

		public IBlob GetTemplateThumb(int templateId) {
			var query = CreateNamedCommand("GetTemplateThumb");
			query.Parameters.AddWithValue("@templateId", templateId);
			using(var reader = ExecuteReader(query)) {
				if(reader.Read())
					return ToBlob(reader["THUMBNAIL"]);
			}

			return null;
		}

		public IBlob GetTemplateThumbConcept(int templateId, int conceptId) {
			// A concept id of -1 or below falls back to the template-only thumbnail.
			if (conceptId <= -1)
				return GetTemplateThumb(templateId);

			using (var query = CreateNamedCommand("GetTemplateThumbConcept")) {
				var parameters = query.Parameters;
				parameters.AddWithValue("@templateId", templateId);
				parameters.AddWithValue("@conceptId", conceptId);
				using (var reader = ExecuteReader(query)) {
					if (reader.Read())
						return ToBlob(reader["THUMBNAIL"]);
				}
			}

			return null;
		}

        public ITemplateInfoList GetTemplateTypes()
        {
            var result = ListTypes.Create<ITemplateInfoList>();
            using (var query = CreateNamedCommand("GetTemplateTypes"))
            using (var reader = ExecuteReader(query))
            {
                while (reader.Read())
                {
                    // Each row becomes a TemplateInfo with its PID, NAVN and USED columns.
                    var typeInfo = new TemplateInfo
                    {
                        Identity =
                            new IdentifiedText
                            {
                                Identifier = ToInt32(reader["PID"]),
                                Text = CastToString(reader["NAVN"])
                            },
                        Used = ToInt32(reader["USED"])
                    };

                    result.Add(typeInfo);
                }
            }
            return result;
        }

		public IUpdateActionList GetTemplateUpdateScriptCommands(int templateId) {
			var result = ListTypes.Create<IUpdateActionList>();
			using (var query = CreateNamedCommand("GetTemplateUpdateScriptCommands")) {
				query.Parameters.AddWithValue("@templateId", templateId);
				using (var reader = ExecuteReader(query))
				while (reader.Read()) {
					// Each row becomes one command name with its timeout.
					result.Add(new UpdateAction {
						Command = CastToString(reader["COMMAND_NAME"]), 
						Timeout = ToInt32(reader["TIMEOUT"]) 
					});
				}
			}
			return result;
		}

		public UpdateInfo GetTemplateUpdateScriptInfo(int templateId) {
			var query = CreateTemplateQuery(templateId, "GetTemplateUpdateScriptInfo");
			var result = new UpdateInfo();
			using(var reader = ExecuteReader(query)) {
				// RunMode -1 marks "no update script info". In that case ScriptCode and UpdateUri
				// keep their defaults.
				if(reader.Read()) {
					result.ScriptCode = CastToString(reader[0]);
					result.UpdateUri = CastToString(reader[1]);
					result.RunMode = ToInt32(reader[2]);
				}
				else result.RunMode = -1;
			}
			return result;
		}

		public TemplateInfo GetTemplateWithXmlTags(int templateId) {
			// Identifier -1 marks "not found". When a row exists, Used is set to 1 no matter what
			// the row holds.
			var result = new TemplateInfo {Identity = new IdentifiedText{Identifier = -1}};
			using(var query = CreateNamedCommand("GetTemplateWithXmlTags")) {
				query.Parameters.AddWithValue("@templateId", templateId);
				using(var reader = ExecuteReader(query)) {
					if(reader.Read()) {
						result.Identity = new IdentifiedText
						                  	{
						                  		Identifier = ToInt32(reader["ID"]),
						                  		Text = CastToString(reader["NAME"])
						                  	};
						result.Used = 1;
						result.LastModified = (DateTime)reader["MODIFIED"];
						result.TagsXml = CastToString(reader["TAGS_XML"]);
						// An empty TAGS element, written either as a pair of tags or self-closed,
						// becomes an empty string.
						if(result.TagsXml == "<TAGS></TAGS>" || result.TagsXml == "<TAGS/>")
							result.TagsXml = string.Empty;
						// Each flag is true only when the column's text is exactly "1". DBNull
						// gives "" and therefore false.
						result.IsObjectBased = reader["CONTROL_OBJECT_BASED"].ToString() == "1";
                        result.HasUpdateScript = reader["HAS_UPDATESCRIPT"].ToString() == "1";
					}
				}
			}
			return result;
		}

    	public ITemplateInfoList GetTemplates(int conceptId) {
    		var result = ListTypes.Create<ITemplateInfoList>();
    		using(var query = CreateNamedCommand("GetTemplates")) {
    			query.Parameters.AddWithValue("@conceptId", conceptId);
    			using(var reader = ExecuteReader(query)) {
    				while (reader.Read()) {
    					var templateInfo = new TemplateInfo {
    						                                    	Identity =
    						                                    		new IdentifiedText {
    						                                    		                   		Identifier = ToInt32(reader["PID"]),
    						                                    		                   		Text = CastToString(reader["NAVN"])
    						                                    		                   	},
    						                                    	Used = ToInt32(reader["USED"])
    						                                    };
    					result.Add(templateInfo);
    				}
    			}
    		}
    		return result;
    	}

		/// <summary>
		/// The command and reader stay open after this returns. Both are handed to the enumerator,
		/// so rows are read only as the caller moves through it.
		/// </summary>
		public ITemplateInfoEnumerator GetTemplatesAndTagsForAllConcepts(bool generatedOnly) {
			var query = CreateNamedCommand("GetTemplatesAndTagsForAllConcepts");
			query.Parameters.AddWithValue("@generatedOnly", BoolToInt(generatedOnly));
			var reader = ExecuteReader(query);
			return new TemplateInfoEnumerator(query, reader);
		}

    	/// <summary>
    	/// This has the same ownership hand-off as the all-concepts version, with the concept id
    	/// bound as well.
    	/// </summary>
    	public ITemplateInfoEnumerator GetTemplatesAndTagsForConcept(int conceptId, bool generatedOnly) {
			var query = CreateNamedCommand("GetTemplatesAndTagsForConcept");
			var parameters = query.Parameters;
			parameters.AddWithValue("@conceptId", conceptId);
			parameters.AddWithValue("@generatedOnly", BoolToInt(generatedOnly));
			var reader = ExecuteReader(query);
			return new TemplateInfoEnumerator(query, reader);
    	}

		public ITemplateInfoList GetTemplatesUsingScriptUnit(string unitName) {
			var result = ListTypes.Create<ITemplateInfoList>();
			using(var query = CreateNamedCommand("GetTemplatesUsingScriptUnit")) {
				query.Parameters.AddWithValue("@unitName", unitName);
				using(var reader = ExecuteReader(query)) {
					while(reader.Read()) {
						var tmplInfo = new TemplateInfo();
						// This writes into Identity directly, so a new TemplateInfo must already
						// hold an Identity object.
						tmplInfo.Identity.Identifier = ToInt32(reader["PID"]);
						tmplInfo.Identity.Text = CastToString(reader["NAVN"]);
						result.Add(tmplInfo);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The mapping matches GetTemplateWithXmlTags per row, but without HAS_UPDATESCRIPT, so
		/// HasUpdateScript is not set here.
		/// </summary>
		public ITemplateInfoList GetTemplatesWithXmlTags(int conceptId) {
			var result = ListTypes.Create<ITemplateInfoList>();
			using(var query = CreateNamedCommand("GetTemplatesWithXmlTags")) {
				query.Parameters.AddWithValue("@conceptId", conceptId);
				using(var reader = ExecuteReader(query)) {
					while(reader.Read()) {
						var tmplInfo = new TemplateInfo();
						tmplInfo.Identity = new IdentifiedText {
						                                       	Identifier = ToInt32(reader["ID"]),
						                                       	Text = CastToString(reader["NAME"]),
						                                       };
						tmplInfo.Used = 1;
						tmplInfo.LastModified = (DateTime) reader["MODIFIED"];
						tmplInfo.TagsXml = CastToString(reader["TAGS_XML"]);
						if (tmplInfo.TagsXml == "<TAGS></TAGS>" || tmplInfo.TagsXml == "<TAGS/>")
							tmplInfo.TagsXml = string.Empty;
						tmplInfo.IsObjectBased = reader["CONTROL_OBJECT_BASED"].ToString() == "1";
						result.Add(tmplInfo);
					}
				}
			}
			return result;
		}

		public int GetUniqueVariantIndex() {
			using(var query = CreateNamedCommand("GetUniqueVariantIndex")) {
				// The scalar result is converted by ToInt32.
				return ToInt32( ExecuteScalar(query));
			}
		}
	}
}
