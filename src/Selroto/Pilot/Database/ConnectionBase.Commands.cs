/*
 * Builds, runs and reads back the database commands behind template, tag, configuration, scene,
 * variant and element storage. Every command takes its SQL from an embedded .pgsql resource named
 * after the query. PreprocessCommandText keeps or drops conditional lines in that text by tag
 * values, and virtual hooks let subclasses add tags or further configure each command. Parameters
 * are then bound by name. Each command runs through ExecuteNonQuery, ExecuteReader or
 * ExecuteScalar, which record the command text and parameters first. Further helpers map reader
 * rows onto entities with DBNull-aware conversions and build master template XML from stored
 * scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
	/// <summary>
	/// Base class for database connections.
	/// </summary>
	internal abstract partial class ConnectionBase : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
	{
		#region Public API (IDatabaseConnection)

		#region Updates

		/// <summary>
		/// Binds the template and tag ids to the UpdateTagData query and runs it without reading a
		/// result.
		/// </summary>
		public void UpdateTagData(int templateId, int tagId)
		{
			using (DbCommand cmd = CreateNamedCommand("UpdateTagData"))
			{
				DbParameterCollection p = cmd.Parameters;
				p.AddWithValue("@templateId", templateId);
				p.AddWithValue("@tagId", tagId);
				ExecuteNonQuery(cmd);
			}
		}

		public void UpdateTemplateThumbnailForConcept(GeneratedTemplate template, int conceptId)
		{
			// A positive conceptId targets that concept's row; zero or a negative id picks the
			// _IfOnlyOneConcept query instead, which still receives the same conceptId value.
			string cmdText = conceptId > 0
								? "UpdateTemplateThumbnailForConcept"
								: "UpdateTemplateThumbnailForConcept_IfOnlyOneConcept";

			using (DbCommand cmd = CreateNamedCommand(cmdText))
			{
				DbParameterCollection p = cmd.Parameters;

				p.AddWithValue("templateId", template.Id);
				p.AddWithValue("conceptId", conceptId);
				// A template without a thumbnail binds a null thumbnail value rather than failing
				// on Bytes.
				p.AddWithValue("thumbnail", template.Thumbnail != null ? template.Thumbnail.Bytes : null);
				
				ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Runs UpsertConfigParameter with the name and value; the caller gets no result back.
		/// </summary>
		public void UpsertConfigParameter(string name, string value)
		{
			DbCommand cmd = CreateNamedCommand("UpsertConfigParameter");
			DbParameterCollection p = cmd.Parameters;

			p.AddWithValue("@name", name);
			p.AddWithValue("@value", value);

			ExecuteNonQuery(cmd);
		}

		public void UpsertConfigParameterAndDescription(string name, string value, string description, string xsdtype)
		{
			// A null description falls back to the plain name/value upsert, so xsdtype is ignored
			// in that case; an empty description still takes the full path.
			if (description == null)
			{
				UpsertConfigParameter(name, value);
			}
			else
			{
				DbCommand cmd = CreateNamedCommand("UpsertConfigParameterAndDescription");
				DbParameterCollection p = cmd.Parameters;

				p.AddWithValue("@name", name);
				p.AddWithValue("@value", value);
				p.AddWithValue("@description", description);
				p.AddWithValue("@xsdtype", xsdtype);

				ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Parses sceneXml, whose root may be either &lt;element&gt; or &lt;entry&gt;, and reads
		/// the viz layer entry, the root's name attribute and the viz load entry. The upsert
		/// returns a scalar, converted to int with DBNull mapped to 0.
		/// </summary>
		public virtual int UpsertControlScene(string sceneXml, string sceneName, string backgroundScene)
		{
			// XDocument.Parse throws on malformed XML, so nothing is sent to the database for an
			// invalid scene.
			XDocument scene = XDocument.Parse(sceneXml);
			// Each XPath lists both root shapes with a union, so a scene with either root is
			// handled.
			XElement layer = scene.XPathSelectElement("/element/entry[@name='viz']/entry[@name='layer']|/entry/entry[@name='viz']/entry[@name='layer']");
			XElement pidParent = scene.XPathSelectElement("/element|/entry");
			XAttribute pid = pidParent != null ? pidParent.Attribute(XName.Get("name")) : null;
			XElement loadMethod = scene.XPathSelectElement("/element/entry[@name='viz']/entry[@name='load']|/entry/entry[@name='viz']/entry[@name='load']");

			DbCommand cmd = CreateNamedCommand("UpsertControlScene");
			DbParameterCollection p = cmd.Parameters;
			p.AddWithValue("@xml", sceneXml);
			p.AddWithValue("@sceneName", sceneName);
			p.AddWithValue("@backgroundScene", backgroundScene);
			// A missing layer or load entry is bound as an empty string, not as a database null.
			p.AddWithValue("@layerName", layer != null ? layer.Value : string.Empty);
			// @layerValue takes the root's name attribute, not the layer's value, and it is read
			// only when a layer entry exists; a root without a name gives an empty string.
			p.AddWithValue("@layerValue", layer != null && pid != null ? pid.Value : string.Empty);
			p.AddWithValue("@loadMethod", loadMethod != null ? loadMethod.Value : string.Empty);

			return ToInt32(ExecuteScalar(cmd));
		}

		public void UpsertTemplateUpdateScript(int templateId, UpdateInfo updateScriptInfo)
		{
			// When both the script code and the update URI are null or empty, the template's
			// update script entry is removed instead of being stored.
			if (string.IsNullOrEmpty(updateScriptInfo.ScriptCode) && string.IsNullOrEmpty(updateScriptInfo.UpdateUri))
			{
				DeleteUpdateScriptEntry(templateId);
			}
			else
			{
				using (DbCommand cmd = CreateNamedCommand("UpsertTemplateUpdateScript"))
				{
					DbParameterCollection p = cmd.Parameters;

					p.AddWithValue("@templateId", templateId);
					// A null script is stored as an empty string, but a null URI is passed through
					// as is.
					p.AddWithValue("@script", updateScriptInfo.ScriptCode ?? string.Empty);
					p.AddWithValue("@uri", updateScriptInfo.UpdateUri);
					p.AddWithValue("@runmode", updateScriptInfo.RunMode);

					ExecuteNonQuery(cmd);
				}

				// The stored command list is replaced wholesale: all existing commands are
				// deleted, then each action is inserted in list order with its command and
				// timeout.
				DeleteUpdateScriptCommands(templateId);
				if (updateScriptInfo.Actions != null)
				{
					for (int i = 0; i < updateScriptInfo.Actions.Count; ++i)
					{
						InsertTemplateUpdateScriptCommand(
							templateId, updateScriptInfo.Actions[i].Command, updateScriptInfo.Actions[i].Timeout);
					}
				}
			}
		}

		/// <summary>
		/// Replaces the template's used script units: the delete always runs first, so passing null
		/// leaves the template with no units.
		/// </summary>
		public void UpsertUsedTemplateScripts(int templateId, IScriptUnitList usedScripts)
		{
			// Delete existing ones first
			using (DbCommand cmd = CreateNamedCommand("DeleteTemplateUsedUnits"))
			{
				cmd.Parameters.AddWithValue("@templateId", templateId);
				ExecuteNonQuery(cmd);
			}

			// Insert new ones
			if (usedScripts == null)
				return;

			for (int i = 0; i < usedScripts.Count; ++i)
			{
				// Units are inserted one by one in list order through InsertTemplateUsingUnit.
				InsertTemplateUsingUnit(templateId, usedScripts[i]);
			}
		}

		/// <summary>
		/// Runs ValidateTLTemplate for one template id without reading a result.
		/// </summary>
		public void ValidateTLTemplate(int templateId)
		{
			using (DbCommand cmd = CreateNamedCommand("ValidateTLTemplate"))
			{
				cmd.Parameters.AddWithValue("@templateId", templateId);
				ExecuteNonQuery(cmd);
			}
		}

		#endregion

		#region 'Get' Operations

		/// <summary>
		/// Reads the first row of GetGeneratedTemplate. With no row the returned template keeps Id
		/// -1, which callers can test; otherwise Id is set to the requested templateId and the
		/// columns are copied.
		/// </summary>
		public GeneratedTemplate GetGeneratedTemplateComplete(int templateId)
		{
			DbCommand cmd = CreateNamedCommand("GetGeneratedTemplate");
			cmd.Parameters.AddWithValue("@templateId", templateId);

			using (DbDataReader reader = ExecuteReader(cmd))
			{
				GeneratedTemplate template = new GeneratedTemplate() {Id = -1};

				if (reader.Read())
				{
					template.Id = templateId;
					template.TemplateName = CastToString(reader["NAVN"]);
					template.Project = CastToString(reader["PROJECT"]);
					template.SceneName = CastToString(reader["SCENE_NAME"]);
					template.LiveUpdate = ToInt32(reader["LIVE_UPDATE"]);
					template.GUID = CastToString(reader["GUID"]);
					// CREATED and MODIFIED are cast directly, so these columns are expected to be
					// non-null; the string columns map NULL to null.
					template.Created = (DateTime) reader["CREATED"];
					template.Modified = (DateTime) reader["MODIFIED"];
					template.CreatedBy = CastToString(reader["CREATED_BY"]);
					template.ModifiedBy = CastToString(reader["MODIFIED_BY"]);
					template.CustomLogic = CastToString(reader["CUSTOM_LOGIC"]);
				}

				return template;
			}
		}

		#endregion

		/// <summary>
		/// Inserts a new template or overwrites an existing one and returns its id.
		/// </summary>
		public int SaveTemplateDesign(bool createNew, GeneratedTemplate template)
		{
			// A new template must carry a GUID; the check runs before an id is allocated, so a
			// missing GUID costs no id.
			if (createNew && string.IsNullOrEmpty(template.GUID))
			{
				throw new ArgumentException("No GUID supplied for the template!");
			}

			string cmdText = createNew ? "SaveTemplateDesign" : "SaveTemplateDesign_overwrite";
			// For a new template the id comes from GetNewTemplateId and is written back into the
			// caller's object before the insert runs.
			if (createNew)
				template.Id = GetNewTemplateId();

			using (DbCommand cmd = CreateNamedCommand(cmdText))
			{
				DbParameterCollection p = cmd.Parameters;

				p.AddWithValue("templateId", template.Id);
				p.AddWithValue("name", template.TemplateName);
				p.AddWithValue("project", template.Project);
				p.AddWithValue("sceneName", template.SceneName);
				p.AddWithValue("liveUpdate", template.LiveUpdate);
				// Only the insert query takes a guid parameter; the overwrite query keeps the
				// stored GUID.
				if (createNew)
				{
					p.AddWithValue("guid", template.GUID);
				}
				// An empty custom logic string is stored as null, so later reads see no custom
				// logic.
				p.AddWithValue("customLogic", string.IsNullOrEmpty(template.CustomLogic) ? null : template.CustomLogic);
				// Controls must be non-null here, because its Bytes are read without a check.
				p.AddWithValue("controls", template.Controls.Bytes);
				p.AddWithValue("templateXml", template.TemplateXml);

				ExecuteNonQuery(cmd);
			}

			return template.Id;
		}

		#endregion

		#region Public API (IDatabaseNotifications)

		public void SendChangeNotification()
		{
			// The event delegate is copied to a local first, so a handler removed after the null
			// check cannot cause a null invocation.
			EventHandler<ChangeLogUpdatedEventArgs> handler = ChangeLogUpdated;
			if (handler != null)
				handler(this, new ChangeLogUpdatedEventArgs());
		}

		#endregion

		/// <summary>
		/// Thin wrapper that hands the template-level query name to GetControlScenes along with the
		/// ids and the out variantId.
		/// </summary>
		internal IControlSceneInfoList GetControlScenesFromTemplateControlScenes(int templateId, int conceptId, out int variantId)
		{
			return GetControlScenes("GetControlScenesFromTemplateControlScenes", templateId, conceptId, out variantId);
		}

		/// <summary>
		/// Same as above but uses the variant-level control scene query.
		/// </summary>
		internal IControlSceneInfoList GetControlScenesFromVariantControlScenes(int templateId, int conceptId, out int variantId)
		{
			return GetControlScenes("GetControlScenesFromVariantControlScenes", templateId, conceptId, out variantId);
		}

		#region Private Helpers

		protected static int BoolToInt(bool value)
		{
			return value ? 1 : 0;
		}

		/// <summary>
		/// Maps DBNull to null and casts anything else to string; a null argument also yields null,
		/// while a non-string value throws InvalidCastException.
		/// </summary>
		protected static string CastToString(object fieldValue)
		{
			if (fieldValue is DBNull)
				return null;

			return (string) fieldValue;
		}

		/// <summary>
		/// null and DBNull give null; any other value must be a byte[] and is returned
		/// Base64-encoded.
		/// </summary>
		protected static string ToBase64(object value)
		{
			if (value == DBNull.Value || value == null)
			{
				return null;
			}
			return Convert.ToBase64String((byte[]) value);
		}

		protected static int ToInt32(object value)
		{
			// DBNull maps to 0; other values go through Convert.ToInt32, so a long 42 becomes 42
			// and an out-of-range value throws OverflowException.
			return value == DBNull.Value ? 0 : Convert.ToInt32(value);
		}

		protected static long ToInt64(object value)
		{
			return value == DBNull.Value ? 0L : Convert.ToInt64(value);
		}

		
		/// <summary>
		/// Upserts a tag by name and returns the query's scalar as an int, 0 if it is DBNull.
		/// </summary>
		protected virtual int UpsertTag(string tag)
		{
			using (DbCommand upsertCmd = CreateNamedCommand("UpsertTag"))
			{
				upsertCmd.Parameters.AddWithValue("@name", tag);
				return ToInt32(ExecuteScalar(upsertCmd));
			}
		}

		protected virtual void AddDataListParameters(
			DbCommand command, int templateId, int conceptId, IDateRange dateRange, ElementFilter flags,
			int numberOfDays)
		{
			DbParameterCollection p = command.Parameters;
			p.AddWithValue("@templateId", templateId);
			p.AddWithValue("@conceptId", conceptId);
			p.AddWithValue("@useDates", BoolToInt(dateRange != null));
			p.AddWithValue("@startDate", dateRange != null ? dateRange.Start : default(DateTime));
			p.AddWithValue("@endDate", dateRange != null ? dateRange.End : default(DateTime));
			p.AddWithValue("@onlyNotFinished", BoolToInt(flags.HasFlag(ElementFilter.OnlyNotFinished)));
			p.AddWithValue("@last24Hours", BoolToInt(flags.HasFlag(ElementFilter.Last24Hours)));
			p.AddWithValue("@getThumbnails", BoolToInt(flags.HasFlag(ElementFilter.GetThumbnails)));
			p.AddWithValue("@onlyLibraryItems", BoolToInt(flags.HasFlag(ElementFilter.OnlyLibraryItems)));
			p.AddWithValue("@numberOfDays", numberOfDays);
		}

		/// <summary>
		/// Hook called at the start of PreprocessCommandText; the base adds no tags, and subclasses
		/// may add entries to the dictionary the caller passed in.
		/// </summary>
		protected virtual void AddSqlProcessDirectives(IDictionary<string, bool> ifTags) { }

		/// <summary>
		/// Opens the embedded query text; for example, queryName UpsertTag reads resource
		/// Selroto.Pilot.Database.PgQueries.UpsertTag.pgsql. An unknown name gives a null stream,
		/// and the StreamReader constructor then throws ArgumentNullException.
		/// </summary>
		protected virtual StreamReader CreateCommandTextReader(string queryName)
		{
			string commandTextFileNamePattern = "Selroto.Pilot.Database.PgQueries." + queryName + ".pgsql";
			Stream commandTextStream =
				Assembly.GetExecutingAssembly().GetManifestResourceStream(commandTextFileNamePattern);
			return new StreamReader(commandTextStream);
		}

		/// <summary>
		/// Creates a command on the class's Connection with preprocessed text and then applies
		/// PostConfigureCommand; the caller owns and disposes the result.
		/// </summary>
		protected DbCommand CreateNamedCommand(string queryName)
		{
			var ret = Connection.CreateCommand();
			ret.CommandText = GetCommandText(queryName);
			PostConfigureCommand(ret);
			return ret;
		}

		/// <summary>
		/// Same steps as the overload above, but on a connection the caller supplies.
		/// </summary>
		protected DbCommand CreateNamedCommand(DbConnection connection, string queryName)
		{
			var ret = connection.CreateCommand();
			ret.CommandText = GetCommandText(queryName);
			PostConfigureCommand(ret);
			return ret;
		}

		protected DbCommand CreateSetElementDataCommand(DataElement element, string commandName)
		{
			DbCommand cmd = CreateNamedCommand(commandName);
			DbParameterCollection p = cmd.Parameters;

			p.AddWithValue("@templateId", element.TemplateIdentifier.Identifier);
			p.AddWithValue("@conceptId", element.ConceptIdentifier);
			p.AddWithValue("@variantId", element.VariantIdentifier);
			p.AddWithValue("@description", element.Description);
			p.AddWithValue("@status", element.Status);
			p.AddWithValue("@libTemplate", element.LibraryElement);
			p.AddWithValue("@customStops", element.CustomStops);
			// Content without a value is bound as null and also passed to ContentParser as null.
			p.AddWithValue("@content", element.Content.HasValue ? element.Content.Value : null);

			Concept concept = GetConcept(element.ConceptIdentifier);
			VariantInfo variantDetails = GetVariantDetails(element.TemplateIdentifier.Identifier,
			                                               element.ConceptIdentifier,
			                                               element.VariantIdentifier);
			ContentParser parser = new ContentParser(element.Content.HasValue ? element.Content.Value : null, concept.Name, variantDetails.Identity.Text);
			string defaultAlternatives = parser.DefaultAlternatives;
			string contentData = parser.ContentData;

			p.AddWithValue("@defaultAlternatives", defaultAlternatives);
			p.AddWithValue("@contentData", contentData);

			return cmd;
		}

		protected void ExecuteNonQuery(DbCommand cmd)
		{
			// The command text and parameters are stored before execution, so they still name the
			// failing command if the call throws.
			lastCommandText = cmd.CommandText;
			lastParameters = cmd.Parameters;
			cmd.ExecuteNonQuery();
		}

		protected DbDataReader ExecuteReader(DbCommand cmd)
		{
			lastCommandText = cmd.CommandText;
			lastParameters = cmd.Parameters;
			return cmd.ExecuteReader();
		}

		protected object ExecuteScalar(DbCommand cmd)
		{
			lastCommandText = cmd.CommandText;
			lastParameters = cmd.Parameters;
			return cmd.ExecuteScalar();
		}

		/// <summary>
		/// Uses an empty tag dictionary, so only tags added by AddSqlProcessDirectives can be true;
		/// underscore tags that stay absent exclude their lines.
		/// </summary>
		protected virtual string GetCommandText(string queryName)
		{
			return this.PreprocessCommandText(new Dictionary<string, bool>(), queryName);
		}

		/// <summary>
		/// Copies a concept row into the struct passed by ref. USED and ACTIVE are true only when
		/// the column equals 1, so 2 or NULL read as false.
		/// </summary>
		private static void FillConcept(ref Concept concept, DbDataReader reader)
		{
			concept.Id = ToInt32(reader["KID"]);
			concept.Name = CastToString(reader["NAVN"]);
			concept.Used = ToInt32(reader["USED"]) == 1;
			concept.Active = ToInt32(reader["ACTIVE"]) == 1;
			concept.DefaultMaterial = CastToString(reader["DEFAULT_MATERIAL"]);
			concept.DefaultScene = CastToString(reader["DEFAULT_SCENE"]);

			if (reader["AUDIT_DATE"] != DBNull.Value)
			{
				concept.AuditDate = (DateTime) reader["AUDIT_DATE"];
			}
			else
			{
				// A NULL AUDIT_DATE is replaced by this fixed fallback date rather than left as
				// default(DateTime).
				concept.AuditDate = new DateTime(1899, 12, 30);
			}
		}

		/// <summary>
		/// Copies a variant row. Nullable columns get sentinels: ExternalId, StopPoints and
		/// CategoryId become -1, and CustomId becomes -9999. UpsertVariant turns these sentinels
		/// back into nulls.
		/// </summary>
		private static void FillVariantDetails(ref VariantInfo info, DbDataReader reader)
		{
			info.Identity.Identifier = ToInt32(reader["VID"]);
			info.Identity.Text = CastToString(reader["NAME"]);
			info.TemplateId = ToInt32(reader["PID"]);
			info.ConceptId = ToInt32(reader["KID"]);
			info.Used = ToInt32(reader["USED"]);
			info.SceneName = CastToString(reader["EVEREST_SCENE"]);
			info.ScenePath = CastToString(reader["SCENE_PATH"]);
			info.ExternalId = ToOptionalInt32(reader["EXTERNALID"]) ?? -1;
			info.ExternalName = CastToString(reader["EXTERNALNAME"]);
			info.StopPoints = ToOptionalInt32(reader["STOP_POINTS"]) ?? -1;
			info.CustomCommands = CastToString(reader["CUSTOMCOMMANDS"]);
			info.CustomId = ToOptionalInt32(reader["CUSTOM_ID"]) ?? -9999;
			info.CategoryId = ToOptionalInt32(reader["CATEGORY_ID"]) ?? -1;
			info.Material = CastToString(reader["MATERIAL"]);
		}

		/// <summary>
		/// Returns the first column of the first row; no row or a NULL value throws, so callers
		/// always get XML text.
		/// </summary>
		protected string GetMasterTemplateForOldStyleTemplate(int templateId)
		{
			string masterTemplateXml = null;
			using (DbCommand getCmd = CreateNamedCommand("GetMasterTemplateForOldStyleTemplate"))
			{
				getCmd.Parameters.AddWithValue("@templateId", templateId);
				using (DbDataReader reader = ExecuteReader(getCmd))
				{
					if (reader.Read())
					{
						masterTemplateXml = CastToString(reader[0]);
					}
				}
			}

			if (masterTemplateXml == null)
			{
				throw new Exception(
					"Unable to get master template for templateId=" + templateId);
			}

			return masterTemplateXml;
		}

		/// <summary>
		/// Same lookup as the old-style variant, and it throws the same way on no row or NULL. The
		/// template's custom logic, if any, is then parsed and appended as the last child of the
		/// master template root.
		/// </summary>
		protected string GetMasterTemplateForSceneBasedTemplate(int templateId)
		{
			string masterTemplateXml = null;
			using (DbCommand getCmd = CreateNamedCommand("GetMasterTemplateForSceneBasedTemplate"))
			{
				getCmd.Parameters.AddWithValue("@templateId", templateId);
				using (DbDataReader reader = ExecuteReader(getCmd))
				{
					if (reader.Read())
					{
						masterTemplateXml = CastToString(reader[0]);
					}
				}
			}

			if (masterTemplateXml == null)
			{
				throw new Exception(
					"Unable to get master template for templateId=" + templateId);
			}

			// Now add any custom logic
			GeneratedTemplate template = GetGeneratedTemplateComplete(templateId);
			var outputDoc = XElement.Parse(masterTemplateXml);
			if (!string.IsNullOrEmpty(template.CustomLogic))
			{
				outputDoc.Add(XElement.Parse(template.CustomLogic));
			}

			return outputDoc.ToString();
		}

		/// <summary>
		/// Builds a master template from the template's scene infos. The root element holds
		/// description and name; a required_alternatives entry holds a concept entry; a layers
		/// entry holds one one_of per distinct layer name. Each scene becomes a ref with concept, a
		/// layer-named attribute, variant and a template path.
		/// </summary>
		protected string GetMasterTemplateFromVariantControlScenes(int templateId)
		{
			var template = GetGeneratedTemplateComplete(templateId);
			var sceneInfos = GetSceneInfosForTemplate(templateId);

			// Create Selroto output
			var masterTemplate = new XElement("element",
				new XAttribute("description", template.TemplateName),
				new XAttribute("name", template.Id)
				);

			var requiredAlternatives = new XElement("entry",
				new XAttribute("name", "required_alternatives"),
				new XElement("entry",
					new XAttribute("name", "concept")
					));

			masterTemplate.Add(requiredAlternatives);

			// Make a copy of the SceneInfos so that we can use Linq and group by the layer name (easier than SQL queries)
			var layerGrouping = new List<ConceptVariantSceneInfo>();
		    for (int i = 0; i < sceneInfos.Count; ++i)
		    {
		        layerGrouping.Add(sceneInfos[i]);
		    }

		    // Groups keep the order in which each layer name first appears. For example, infos
		    // with layers A, B, A yield two one_of elements, A with two refs and B with one.
		    var layerLevel = (from info in layerGrouping
                             group info by info.LayerName into g
									// Create an anonymous object with LayerName and the list of SceneInfo contained in this grouping
                             select new
                             {
                                 LayerName = g.Key,
                                 SceneInfos = g.ToList()
                             });

			// Now go through each group (layer) and add the 'one_of...'
			var layers = new XElement("entry",
				new XAttribute("name", "layers"));
			masterTemplate.Add(layers);

			foreach (var grouping in layerLevel)
			{
				var oneOf = new XElement("one_of",
					new XAttribute("layer_alternative", grouping.LayerName));

				// Now go through the scene infos (filtered by the grouping) and add the alternatives
				foreach (var siForGroup in grouping.SceneInfos)
				{
					// The second attribute is named after the layer itself, so the layer name must
					// be a valid XML name or XAttribute throws.
					oneOf.Add(new XElement("ref",
						new XAttribute("concept", siForGroup.ConceptName),
						new XAttribute(siForGroup.LayerName, siForGroup.LayerValue),
						new XAttribute("variant", siForGroup.VariantName),
						"/external/pilotdb/templates/" + siForGroup.Id));
				}

				layers.Add(oneOf);
			}

			return masterTemplate.ToString();
		}

		/// <summary>
		/// Returns the count scalar as an int, 0 when DBNull.
		/// </summary>
		protected int GetVariantControlScenesCountNoConcept(int templateId)
		{
			using (DbCommand cmd = CreateNamedCommand("GetVariantControlScenesCountNoConcept"))
			{
				cmd.Parameters.AddWithValue("templateId", templateId);

				return ToInt32(ExecuteScalar(cmd));
			}
		}

		/// <summary>
		/// Runs on every command after its text is set; the base does nothing.
		/// </summary>
		protected virtual void PostConfigureCommand(DbCommand command) { }

		/// <summary>
		/// The base returns the query unchanged.
		/// </summary>
		protected virtual string PreProcessQueryString(string query) { return query; }

		/// <summary>
		/// Copies the query text line by line. A line that starts with "-- " and contains "--#if "
		/// is kept only when every space-separated tag after the marker matches; a matching line
		/// loses its first three characters and becomes live SQL. Other lines are copied as is.
		/// </summary>
		protected virtual string PreprocessCommandText(IDictionary<string, bool> ifTags, string queryName)
		{
			AddSqlProcessDirectives(ifTags);
			var output = new StringBuilder();
			StreamReader commandTextReader = CreateCommandTextReader(queryName);
			while (true)
			{
				string line = commandTextReader.ReadLine();
				if (line == null)
					break;
				if (line.StartsWith("-- "))
				{
					int ifPos = line.IndexOf("--#if ", StringComparison.Ordinal);
					if (ifPos != -1)
					{
						// Example: with customId true, "-- AND x = @customId --#if customId"
						// becomes "AND x = @customId --#if customId"; with customId false the line
						// is dropped.
						string[] tags = line.Substring(ifPos + 6).Split(' ');
						bool include = true;
						foreach (string unprocessedTag in tags)
						{
							// A leading "!" inverts the test, so "!tag" matches when the tag is
							// false.
							bool sense = !unprocessedTag.StartsWith("!");
							string tag = sense ? unprocessedTag : unprocessedTag.Substring(1);
							
							// Support case when key doesn't exist, initialise to false because, for example, 
							//--#if _useDates !_noDates
							if (tag.StartsWith("_"))
							{
								if (ifTags.ContainsKey(tag))
								{
									include &= ifTags[tag] == sense;
								}
								else
								{
									include = false;
								}
							}
							else
							{
								// Tags without a leading underscore must be present in ifTags, or
								// the indexer throws KeyNotFoundException.
								include &= ifTags[tag] == sense;
							}
						}

						if (!include)
							continue;

						line = line.Substring(3);
					}
				}

				output.AppendLine(line);
			}
			return output.ToString();
		}

		/// <summary>
		/// Writes the element's commands, stop events and form data as three separate commands in
		/// that order, each keyed by dataNumber; missing stop events or form data are stored as
		/// null.
		/// </summary>
		protected virtual void SaveElementCommandStopsAndForm(DataElement element, int dataNumber)
		{
			using (DbCommand cmdSaveCmd = CreateNamedCommand("SaveElementCommand"))
			{
				DbParameterCollection p = cmdSaveCmd.Parameters;

				p.AddWithValue("@dataNumber", dataNumber);
				p.AddWithValue("@vizCommands", element.VizCommands);
				ExecuteNonQuery(cmdSaveCmd);
			}

			using (DbCommand stopsCmd = CreateNamedCommand("SaveElementStops"))
			{
				DbParameterCollection p = stopsCmd.Parameters;

				p.AddWithValue("@dataNumber", dataNumber);
				p.AddWithValue("@stopEvents", element.StopEvents != null ? element.StopEvents.Bytes : null);
				ExecuteNonQuery(stopsCmd);
			}

			using (DbCommand formCmd = CreateNamedCommand("SaveFormData"))
			{
				DbParameterCollection p = formCmd.Parameters;

				p.AddWithValue("@dataNumber", dataNumber);
				p.AddWithValue("@formData", element.FormData != null ? element.FormData.Bytes : null);
				ExecuteNonQuery(formCmd);
			}
		}

		/// <summary>
		/// Runs InsertElementData with the element's fields and returns its scalar as an int.
		/// </summary>
		protected virtual int SaveElementToPlakatData(DataElement element)
		{
			using (var insertCmd = CreateSetElementDataCommand(element, "InsertElementData"))
			{
				return ToInt32(ExecuteScalar(insertCmd));
			}
		}

		protected virtual int UpsertVariant(VariantInfo variantInfo)
		{
			// The customId tag has no underscore, so it must always be supplied; it is true unless
			// CustomId holds the -9999 sentinel set by FillVariantDetails.
			Dictionary<string, bool> ifTags = new Dictionary<string, bool> {{"customId", variantInfo.CustomId != -9999}};

			using (DbCommand cmd = CreatePreprocessedCommand(ifTags, "UpsertVariant"))
			{
				DbParameterCollection p = cmd.Parameters;
				p.AddWithValue("@sceneName", variantInfo.SceneName);
				p.AddWithValue("@variantName", variantInfo.Identity.Text);
				p.AddWithValue("@used", variantInfo.Used);
				// Any ExternalId below 1, including 0 and the -1 sentinel, is stored as null.
				if (variantInfo.ExternalId < 1)
				{
					p.AddWithValue("@externalId", null);
				}
				else
				{
					p.AddWithValue("@externalId", variantInfo.ExternalId);
				}
				p.AddWithValue("@externalName", variantInfo.ExternalName);
				if (variantInfo.StopPoints == -1)
				{
					p.AddWithValue("@stopPoints", null);
				}
				else
				{
					p.AddWithValue("@stopPoints", variantInfo.StopPoints);
				}
				p.AddWithValue("@customId", variantInfo.CustomId != -9999 ? (object) variantInfo.CustomId : null);
				p.AddWithValue("@customCommands", variantInfo.CustomCommands);
				p.AddWithValue("@templateId", variantInfo.TemplateId);
				p.AddWithValue("@conceptId", variantInfo.ConceptId);
				p.AddWithValue("@variantId", variantInfo.Identity.Identifier);

				// CategoryId values -1 and -2 are both stored as null.
				if (variantInfo.CategoryId == -1 || variantInfo.CategoryId == -2)
				{
					p.AddWithValue("@category_id", null);
				}
				else
				{
					p.AddWithValue("@category_id", variantInfo.CategoryId);
				}

				return ToInt32(ExecuteScalar(cmd));
			}
		}

		/// <summary>
		/// Like CreateNamedCommand, but the SQL is preprocessed with the caller's tags;
		/// AddSqlProcessDirectives may add more to that dictionary.
		/// </summary>
		protected DbCommand CreatePreprocessedCommand(IDictionary<string, bool> ifTags, string queryName)
		{
			var ret = Connection.CreateCommand();
			ret.CommandText = PreprocessCommandText(ifTags, queryName);
			PostConfigureCommand(ret);
			return ret;
		}

		#endregion

		#region (private)

		private static IEnumerable<XElement> Entries(IEnumerable<XElement> elements, string name)
		{
			// Selects the child entry elements whose name attribute equals name; an entry without
			// the attribute yields null and so matches no non-null name.
			return elements.Elements("entry").Where(el => (string)el.Attribute("name") == name);
		}

		#endregion
	}
}
