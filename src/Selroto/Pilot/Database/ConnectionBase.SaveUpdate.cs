/*
 * Implements the read, insert, update and save operations of the database connection by creating
 * named commands, binding their parameters and running them through the class's shared execute
 * helpers. Several lookups return a placeholder with identifier -1, an empty string or an empty
 * list when no row comes back, so callers test for that marker instead of catching an exception.
 * The save methods turn certain sentinel field values (-1, -2, -9999) into either a null parameter
 * or a parameter that is left out. The multi-step saves SaveElement, OverwriteElement and
 * SaveTemplateDesign each run inside one transaction begun on Connection, and the later
 * SaveTemplateDesign steps rely on the template id set by its first step.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    abstract internal partial class ConnectionBase : 	IDatabaseConnection, 
												IDisposable,
												IDatabaseNotifications, 
												IDatabaseArchive
    {
        #region IDataConnection implementation

        /// <summary>
        /// Looks up one variant by its template, concept and variant ids and fills it from the
        /// first row only. When the reader returns no row, the result keeps Identity.Identifier =
        /// -1, which is the not-found marker callers check.
        /// </summary>
        public VariantInfo GetVariantDetails(int templateId, int conceptId, int variantId)
        {
            // Identity is created here with -1 so that the not-found result has an identity object
            // to read, not just a default one.
            var details = new VariantInfo { Identity = new IdentifiedText { Identifier = -1 } };
            using (var command = CreateNamedCommand("GetVariantDetails"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@conceptId", conceptId);
                parameters.AddWithValue("@variantId", variantId);
                using (var reader = ExecuteReader(command))
                {
                    if (reader.Read())
                    {
                        FillVariantDetails(ref details, reader);
                        return details;
                    }
                }
                return details;
            }
        }

        /// <summary>
        /// Builds one VariantInfo per returned row, in reader order. No rows gives an empty list,
        /// never null.
        /// </summary>
        public IVariantInfoList GetVariantDetailsForTemplate(int templateId, int conceptId)
        {
            var result = ListTypes.Create<IVariantInfoList>();
            using (var command = CreateNamedCommand("GetVariantDetailsForTemplate"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@conceptId", conceptId);
                using (var reader = ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        var details = new VariantInfo();
                        FillVariantDetails(ref details, reader);
                        result.Add(details);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Works like GetVariantDetails but keys the lookup on the external id. An id with no match
        /// returns the Identifier = -1 placeholder.
        /// </summary>
        public VariantInfo GetVariantDetailsFromExternalId(int externalId)
        {
            var details = new VariantInfo { Identity = new IdentifiedText { Identifier = -1 } };
            using (var command = CreateNamedCommand("GetVariantDetailsFromExternalId"))
            {
                command.Parameters.AddWithValue("@externalId", externalId);
                using (var reader = ExecuteReader(command))
                {
                    if (reader.Read())
                    {
                        FillVariantDetails(ref details, reader);
                        return details;
                    }
                }
                return details;
            }
        }

        /// <summary>
        /// Reads columns by position, so the query must return the name in column 0, the id in
        /// column 1 and the used count in column 2. The onlyUsed flag is sent as 1 or 0, not as a
        /// boolean.
        /// </summary>
        public IVariantInfoList GetVariantsForTemplateInConcept(int templateId, int conceptId, bool onlyUsed)
        {
            var command = CreateNamedCommand("GetVariantsForTemplateInConcept");
            var parameters = command.Parameters;
            parameters.AddWithValue("@templateId", templateId);
            parameters.AddWithValue("@conceptId", conceptId);
            parameters.AddWithValue("@onlyUsed", onlyUsed ? 1 : 0);
            using (var reader = ExecuteReader(command))
            {
                var result = ListTypes.Create<IVariantInfoList>();
                while (reader.Read())
                {
                    var variant = new VariantInfo();
                    variant.Identity.Text = CastToString(reader[0]);
                    variant.Identity.Identifier = ToInt32(reader[1]);
                    variant.Used = ToInt32(reader[2]);
                    result.Add(variant);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns every row of GetVariantsWithExternalId, filled through the same
        /// FillVariantDetails mapping as the single-variant lookups.
        /// </summary>
        public IVariantInfoList GetVariantsWithExternalId()
        {
            IVariantInfoList result = ListTypes.Create<IVariantInfoList>();
            using (var command = CreateNamedCommand("GetVariantsWithExternalId"))
            {
                using (var reader = ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        var variantInfo = new VariantInfo();
                        FillVariantDetails(ref variantInfo, reader);
                        result.Add(variantInfo);
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Reads configuration parameters. Rows that have more than two columns also supply an XSD
        /// type and a description.
        /// </summary>
        public IConfigParameterList GetVcpParameters()
        {
            var result = ListTypes.Create<IConfigParameterList>();
            using (var command = CreateNamedCommand("GetVcpParameters"))
            {
                using (var reader = ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        var configParameter = new ConfigParameter();
                        configParameter.Name = CastToString(reader["NAME"]);
                        configParameter.Value = CastToString(reader["VALUE"]);
                        const string defaultXsdType = "string";
                        // A result set with only NAME and VALUE leaves XSDTYPE and Description
                        // unset on each item. With four columns, a null XSDTYPE falls back to
                        // "string".
                        if (reader.FieldCount > 2)
                        {
                            string xsdType = CastToString(reader["XSDTYPE"]);
                            configParameter.XSDTYPE = xsdType ?? defaultXsdType;
                            configParameter.Description = CastToString(reader["DESCRIPTION"]);
                        }
                        result.Add(configParameter);
                    }
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the STRDATA column of the first matching row. With no row the result is
        /// string.Empty, so callers cannot tell a missing element from one with empty commands.
        /// </summary>
        public string GetVizCommands(int dataNumber)
        {
            using (var command = CreateNamedCommand("GetVizCommands"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@dataNumber", dataNumber);
                using (var reader = ExecuteReader(command))
                {
                    if (reader.Read())
                    {
                        return CastToString(reader["STRDATA"]);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Passes the template, concept and variant triple to CreateTcvCommand and lets
        /// ReadStringPair turn the result into the pair.
        /// </summary>
        public StringPair GetVizPathVariant(int templateId, int conceptId, int variantId)
        {
            using (var command = CreateTcvCommand("GetVizPathVariant", templateId, conceptId, variantId))
            {
                return ReadStringPair(command);
            }
        }

        /// <summary>
        /// True as soon as the query yields at least one row. The row's content is never read.
        /// </summary>
        public bool HasAssetSearchConfigFromSource(string source)
        {
            using (var command = CreateNamedCommand("HasAssetSearchConfigFromSource"))
            {
                command.Parameters.AddWithValue("@source", source);
                using (var reader = ExecuteReader(command))
                {
                    return reader.Read();
                }
            }
        }

        /// <summary>
        /// Both blobs are dereferenced through .Bytes, so content and hash must be non-null or a
        /// NullReferenceException is thrown before the command runs.
        /// </summary>
        public void InsertScript(string unitName, IBlob content, IBlob hash)
        {
            using (var command = CreateNamedCommand("InsertScript"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@unitname", unitName);
                parameters.AddWithValue("@content", content.Bytes);
                parameters.AddWithValue("@hash", hash.Bytes);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Links an existing control scene to a template. SaveTemplateDesign calls it right after
        /// UpsertControlScene has supplied the scene id.
        /// </summary>
        public void InsertTemplateControlScene(int templateId, int controlSceneId)
        {
            using (var command = CreateNamedCommand("InsertTemplateControlScene"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@controlSceneId", controlSceneId);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Adds one update-script command row. SaveTemplateUpdateScriptCommands calls it once per
        /// action, after it has cleared the old rows.
        /// </summary>
        public void InsertTemplateUpdateScriptCommand(int templateId, string commandName, int timeout)
        {
            using (var command = CreateNamedCommand("InsertTemplateUpdateScriptCommand"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@command", commandName);
                parameters.AddWithValue("@timeout", timeout);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Links a control scene to a specific variant of a template within a concept. For new
        /// templates, SaveTemplateDesign passes variant id 1.
        /// </summary>
        public void InsertVariantControlScene(int templateId, int controlSceneId, int conceptId, int variantId)
        {
            using (var command = CreateNamedCommand("InsertVariantControlScene"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@controlSceneId", controlSceneId);
                parameters.AddWithValue("@conceptId", conceptId);
                parameters.AddWithValue("@variantId", variantId);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Treats any positive scalar as membership. A count of 0 (or a negative value) gives
        /// false.
        /// </summary>
        public bool IsTemplateInConcept(int templateId, int conceptId)
        {
            using (var command = CreateNamedCommand("IsTemplateInConcept"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@conceptId", conceptId);
                return ToInt32(ExecuteScalar(command)) > 0;
            }
        }

        /// <summary>
        /// Maps the first row by column position, 0 through 13, so the LoadDataElement query must
        /// keep that column order. With no row, DataNumber stays -1 to mark the element as missing.
        /// </summary>
        public DataElement LoadDataElement(int dataNumber)
        {
            var command = CreateDataElementCommand(dataNumber, "LoadDataElement");

            var element = new DataElement { DataNumber = -1 };

            using (var reader = ExecuteReader(command))
            {
                if (reader.Read())
                {
                    // DataNumber is set from the argument and not read from the row, because the
                    // row has no column for it.
                    element.DataNumber = dataNumber;
                    element.TemplateIdentifier.Text = CastToString(reader[0]);
                    element.TemplateIdentifier.Identifier = ToInt32(reader[1]);
                    element.ConceptIdentifier = ToInt32(reader[2]);
                    element.VariantIdentifier = ToInt32(reader[3]);
                    element.Description = CastToString(reader[4]);
                    // The direct cast requires column 5 to hold a date. A DBNull there throws an
                    // InvalidCastException.
                    element.SavedDate = (DateTime)reader[5];
                    element.Status = ToInt32(reader[6]);
                    element.LibraryElement = ToInt32(reader[7]);
                    element.CustomStops = ToInt32(reader[8]);
                    // Content goes through ToOptionalString, while the other text columns use
                    // CastToString.
                    element.Content = ToOptionalString(reader[9]);
                    element.VizCommands = CastToString(reader[10]);
                    element.StopPoints = ToInt32(reader[11]);
                    element.CustomCommands = CastToString(reader[12]);
                    element.LiveUpdate = ToInt32(reader[13]);
                }
            }
            return element;
        }

        /// <summary>
        /// Returns the single scalar value of LoadFormData, converted by ToBlob.
        /// </summary>
        public IBlob LoadFormData(int dataNumber)
        {
            var command = CreateDataElementCommand(dataNumber, "LoadFormData");
            return ToBlob(ExecuteScalar(command));
        }

        /// <summary>
        /// Missing playlists come back with Identifier -1. Otherwise the id is taken from the
        /// argument and the other fields from columns 0 to 2.
        /// </summary>
        public Playlist LoadPlaylist(int playlistId)
        {
            var command = CreateNamedCommand("LoadPlaylist");
            command.Parameters.AddWithValue("@playlistId", playlistId);
            using (var reader = ExecuteReader(command))
            {
                var result = new Playlist { Identifier = -1 };
                if (reader.Read())
                {
                    result.Identifier = playlistId;
                    result.Description = CastToString(reader[0]);
                    result.Content = CastToString(reader[1]);
                    result.SavedDate = (DateTime)reader[2];
                }
                return result;
            }
        }

        /// <summary>
        /// Reads the design by column name, so the column order does not matter here. A template
        /// that is not found is returned with Id -1.
        /// </summary>
        public GeneratedTemplate LoadTemplateDesign(int templateId)
        {
            var command = CreateNamedCommand("LoadTemplateDesign");
            command.Parameters.AddWithValue("@templateId", templateId);
            using (var reader = ExecuteReader(command))
            {
                var result = new GeneratedTemplate { Id = -1 };
                if (reader.Read())
                {
                    result.Id = templateId;
                    result.Project = CastToString(reader["PROJECT"]);
                    result.SceneName = CastToString(reader["SCENE_NAME"]);
                    result.Controls = ToBlob(reader["CONTROLS"]);
                    result.CustomLogic = CastToString(reader["CUSTOM_LOGIC"]);
                    return result;
                }
                return result;
            }
        }

        /// <summary>
        /// Updates the element row and then rewrites its commands, stops and form under one
        /// transaction. Commit is reached only when both steps finish, so if either throws, the
        /// transaction is disposed without being committed.
        /// </summary>
        public void OverwriteElement(DataElement element)
        {
            using (var tr = Connection.BeginTransaction())
            {
                using (var command = CreateSetElementDataCommand(element, "UpdateElementData"))
                {
                    // UpdateElementData identifies the row by @dataNumber. The other values are
                    // bound by CreateSetElementDataCommand.
                    command.Parameters.AddWithValue("@dataNumber", element.DataNumber);
                    ExecuteNonQuery(command);
                }
                SaveElementCommandStopsAndForm(element, element.DataNumber);
                tr.Commit();
            }
        }

        /// <summary>
        /// Replaces the description and content of an existing playlist by id. No new id is issued
        /// here, unlike SavePlaylist.
        /// </summary>
        public void OverwritePlaylist(int playlistId, string description, string content)
        {
            using (var command = CreateNamedCommand("OverwritePlaylist"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@playlistId", playlistId);
                parameters.AddWithValue("@description", description);
                parameters.AddWithValue("@content", content);
                ExecuteNonQuery(command);
            }
        }

        public void RenameTag(int tagId, string name)
        {
            using (var command = CreateNamedCommand("RenameTag"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@tagId", tagId);
                parameters.AddWithValue("@name", name);
                ExecuteNonQuery(command);
            }
        }

        public void RenameTemplate(int templateId, string newTemplateName)
        {
            using (var command = CreateNamedCommand("RenameTemplate"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@newTemplateName", newTemplateName);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// A conceptId of -1 means "create". Example: (name, 0, -1, "-1", scene) creates the
        /// concept with material null and returns the new id. Any other id updates that concept in
        /// place and returns the same id.
        /// </summary>
        public int SaveConcept(string conceptName, int used, int conceptId, string material, string defaultScene)
        {
            if (conceptId == -1)
            {
                // The "-1" material text becomes null only on the create path. UpdateConcept
                // receives material unchanged.
                return CreateConcept(conceptName, material == "-1" ? null : material, defaultScene);
            }
            UpdateConcept(conceptName, used, conceptId, material, defaultScene);
            return conceptId;
        }

        /// <summary>
        /// Updates an existing variant. The flags below are true exactly when the matching optional
        /// parameter is added later in this method, so each flag and its check must change
        /// together.
        /// </summary>
        public void SaveEditedVariant(VariantInfo variantInfo)
        {
            // CategoryId -2 and CustomId -9999 mean "leave unchanged". Their parameters are then
            // neither flagged nor added.
            var preprocessOptions = new Dictionary<string, bool>
            {
                {"categoryId", variantInfo.CategoryId != -2},
                {"customId", variantInfo.CustomId != -9999}
            };

            using (var command = CreatePreprocessedCommand(preprocessOptions, "SaveEditedVariant"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@sceneName", variantInfo.SceneName);
                parameters.AddWithValue("@variantName", variantInfo.Identity.Text);
                parameters.AddWithValue("@used", variantInfo.Used);
                // ExternalId -1 is sent as a null parameter; any other value is passed through.
                if (variantInfo.ExternalId == -1)
                {
                    parameters.AddWithValue("@externalId", null);
                }
                else
                {
                    parameters.AddWithValue("@externalId", variantInfo.ExternalId);
                }
                parameters.AddWithValue("@externalName", variantInfo.ExternalName);
                parameters.AddWithValue("@stopPoints", variantInfo.StopPoints);
                if (variantInfo.CustomId != -9999)
                {
                    parameters.AddWithValue("@customId", variantInfo.CustomId);
                }

                // Category has three cases: -2 skips the parameter, -1 sends null, and any other
                // value sends the id. For example, CategoryId 7 binds @categoryId = 7.
                if (variantInfo.CategoryId != -2)
                {
                    if (variantInfo.CategoryId == -1)
                    {
                        parameters.AddWithValue("@categoryId", null);
                    }
                    else
                    {
                        parameters.AddWithValue("@categoryId", variantInfo.CategoryId);
                    }
                }
                parameters.AddWithValue("@customCommands", variantInfo.CustomCommands);
                parameters.AddWithValue("@templateId", variantInfo.TemplateId);
                parameters.AddWithValue("@conceptId", variantInfo.ConceptId);
                // The variant is identified by the template, concept and variant ids bound last,
                // so those three fields must already hold the existing key.
                parameters.AddWithValue("@variantId", variantInfo.Identity.Identifier);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Runs SaveElementInternal in its own transaction and returns the data number it produced,
        /// but only after the commit succeeds.
        /// </summary>
        public int SaveElement(DataElement element)
        {
            using (var tr = Connection.BeginTransaction())
            {
                int dataNumber = SaveElementInternal(element);
                tr.Commit();
                return dataNumber;
            }
        }

        /// <summary>
        /// Inserts a variant whose id the caller has already picked. An Identifier of 0 or below
        /// throws before any command is created.
        /// </summary>
        public void SaveNewVariant(VariantInfo variantInfo)
        {
            if (variantInfo.Identity.Identifier <= 0)
            {
                throw new InvalidOperationException("The new variant id must be supplied in the VariantInfo structure");
            }

            // Only customId is flagged here. Category has no flag and is always bound below.
            var preprocessOptions = new Dictionary<string, bool>
            {
                {"customId", variantInfo.CustomId != -9999}
            };

            using (var command = CreatePreprocessedCommand(preprocessOptions, "SaveNewVariant"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@sceneName", variantInfo.SceneName);
                parameters.AddWithValue("@variantName", variantInfo.Identity.Text);
                parameters.AddWithValue("@used", variantInfo.Used);
                if (variantInfo.ExternalId == -1)
                {
                    parameters.AddWithValue("@externalId", null);
                }
                else
                {
                    parameters.AddWithValue("@externalId", variantInfo.ExternalId);
                }
                parameters.AddWithValue("@externalName", variantInfo.ExternalName);
                // StopPoints -1 is sent as null for new variants. SaveEditedVariant always passes
                // StopPoints as it is.
                if (variantInfo.StopPoints == -1)
                {
                    parameters.AddWithValue("@stopPoints", null);
                }
                else
                {
                    parameters.AddWithValue("@stopPoints", variantInfo.StopPoints);
                }
                // Unlike SaveEditedVariant, @customId is always added. The value -9999 becomes
                // null rather than leaving the parameter out.
                parameters.AddWithValue("@customId", variantInfo.CustomId != -9999 ? (object)variantInfo.CustomId : null);
                parameters.AddWithValue("@customCommands", variantInfo.CustomCommands);
                parameters.AddWithValue("@templateId", variantInfo.TemplateId);
                parameters.AddWithValue("@conceptId", variantInfo.ConceptId);
                parameters.AddWithValue("@variantId", variantInfo.Identity.Identifier);

                // Both -1 and -2 send a null category for a new variant, because there is no
                // earlier value to keep.
                if (variantInfo.CategoryId == -1 || variantInfo.CategoryId == -2)
                {
                    parameters.AddWithValue("@category_id", null);
                }
                else
                {
                    parameters.AddWithValue("@category_id", variantInfo.CategoryId);
                }
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Inserts a playlist and returns the command's scalar result converted by ToInt32. The
        /// method is virtual, so derived connections can replace it.
        /// </summary>
        public virtual int SavePlaylist(string description, string content)
        {
            var command = CreateNamedCommand("InsertPlaylist");
            var parameters = command.Parameters;
            parameters.AddWithValue("description", description);
            parameters.AddWithValue("content", content);
            return ToInt32(ExecuteScalar(command));
        }

        /// <summary>
        /// Returns the scalar result of SaveTag as an int. The method is virtual, so derived
        /// connections can override it.
        /// </summary>
        public virtual int SaveTag(string tagName)
        {
            using (var command = CreateNamedCommand("SaveTag"))
            {
                command.Parameters.AddWithValue("@tagName", tagName);
                return ToInt32(ExecuteScalar(command));
            }
        }

        /// <summary>
        /// The used flag is stored as 1 or 0. scenePath and background are bound as given.
        /// </summary>
        public void SaveTemplate(int templateId, int conceptId, bool used, string scenePath, string background)
        {
            using (var command = CreateNamedCommand("SaveTemplate"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@conceptId", conceptId);
                parameters.AddWithValue("@used", used ? 1 : 0);
                parameters.AddWithValue("@scenePath", scenePath);
                parameters.AddWithValue("@background", background);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Saves a template design and everything attached to it as one unit. Any exception rolls
        /// back the whole transaction and is rethrown with its original stack. New templates must
        /// carry a GUID; that check happens before the transaction begins.
        /// </summary>
        public int SaveTemplateDesign(bool createNew, GeneratedTemplate template, int conceptId, IControlSceneInfoList controlScenes, IScriptUnitList scriptUnits, UpdateInfo updateScript, int tagId)
        {
            if (createNew && String.IsNullOrEmpty(template.GUID))
            {
                throw new ArgumentException("No GUID supplied for the template!");
            }

            using (var tr = Connection.BeginTransaction())
            {
                try
                {
                    // Storing the returned id in template.Id comes first, because every later
                    // step, including SaveTemplateToDefaultConcept, reads template.Id.
                    template.Id = SaveTemplateDesign(createNew, template);

                    // New templates are added to the concept, and each control scene is upserted
                    // and then linked both to the template and to variant 1 of that concept. For
                    // example, two scenes produce two upserts, two template links and two variant
                    // links.
                    if (createNew)
                    {
                        SaveTemplateToDefaultConcept(template, conceptId);
                        if (controlScenes != null)
                        {
                            for (int i = 0; i < controlScenes.Count; i++)
                            {
                                ControlSceneInfo controlSceneItem = controlScenes[i];
                                int controlSceneId = UpsertControlScene(controlSceneItem.TemplateXml, controlSceneItem.SceneName, controlSceneItem.BackgroundScene);
                                InsertTemplateControlScene(template.Id, controlSceneId);
                                const int defaultVariantId = 1;
                                InsertVariantControlScene(template.Id, controlSceneId, conceptId, defaultVariantId);
                            }
                        }
                    }
                    else 
                    {
                        // Existing templates only get their thumbnail refreshed. Control scenes
                        // are upserted only when the list holds at most one entry, and they are
                        // not linked again.
                        UpdateTemplateThumbnailForConcept(template, conceptId);
                        if (controlScenes != null && controlScenes.Count <= 1)
                        {
                            for (int i=0; i<controlScenes.Count; i++)
                            {
                                ControlSceneInfo controlSceneItem = controlScenes[i];
                                UpsertControlScene(controlSceneItem.TemplateXml, controlSceneItem.SceneName, controlSceneItem.BackgroundScene);
                            }
                        }
                    }

                    // These three steps run for both new and existing templates and all use the id
                    // set earlier.
                    UpsertTemplateUpdateScript(template.Id, updateScript);
                    UpsertUsedTemplateScripts(template.Id, scriptUnits);
                    UpdateTagData(template.Id, tagId);
                    tr.Commit();
                    return template.Id;
                }
                catch (Exception)
                {
                    tr.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the template's Id, Project and SceneName, so template.Id must already be assigned.
        /// A null Thumbnail is sent as a null parameter instead of being dereferenced.
        /// </summary>
        public void SaveTemplateToDefaultConcept(GeneratedTemplate template, int conceptId)
        {
            using (var command = CreateNamedCommand("SaveTemplateToDefaultConcept"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("templateId", template.Id);
                parameters.AddWithValue("conceptId", conceptId);
                parameters.AddWithValue("scenePath", template.Project);
                parameters.AddWithValue("sceneName", template.SceneName);
                parameters.AddWithValue("thumbnail", template.Thumbnail != null ? template.Thumbnail.Bytes : null);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Replaces all update-script commands for the template by deleting them first and then
        /// inserting the actions in list order. An empty list just clears them. The method opens no
        /// transaction of its own.
        /// </summary>
        public void SaveTemplateUpdateScriptCommands(int templateId, IUpdateActionList actions)
        {
            DeleteUpdateScriptCommands(templateId);
            for (int i = 0; i < actions.Count; i++)
            {
                UpdateAction updateAction = actions[i];
                InsertTemplateUpdateScriptCommand(templateId, updateAction.Command, updateAction.Timeout);
            }
        }

        /// <summary>
        /// Returns true unconditionally for this connection class.
        /// </summary>
        public bool SupportsCopyTemplate()
        {
            return true;
        }

        /// <summary>
        /// Only checks that the test command can run. The scalar result is ignored, and a failure
        /// surfaces as the exception thrown by ExecuteScalar.
        /// </summary>
        public void TestConnection()
        {
            using (var command = CreateNamedCommand("TestConnection"))
            {
                command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Builds a diagnostic text: the runtime type name, the connection string, the class fields
        /// lastCommandText and lastParameters, and one "Parameter name: value" line per parameter.
        /// When lastParameters is null, the parameter lines are skipped.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append(GetType());
            result.Append("\nConnection string: ");
            result.Append(Connection.ConnectionString);
            result.Append("\nLast command: ");
            result.Append(lastCommandText);

            if (lastParameters != null)
            {
                foreach (DbParameter param in lastParameters)
                {
                    result.Append("\nParameter ");
                    result.Append(param.ParameterName);
                    result.Append(": ");
                    result.Append(param.Value);
                }
            }
            return result.ToString();
        }

        public void UpdateCategory(int categoryId, string categoryName, int channelId)
        {
            if (channelId == -2)
            {
                using (var command = CreateNamedCommand("UpdateCategoryName"))
                {
                    var parameters = command.Parameters;
                    parameters.AddWithValue("@categoryId", categoryId);
                    parameters.AddWithValue("@categoryName", categoryName);
                    ExecuteNonQuery(command);
                }
            }
            else
            {
                using (var command = CreateNamedCommand("UpdateCategoryNameAndChannel"))
                {
                    var parameters = command.Parameters;
                    parameters.AddWithValue("@categoryId", categoryId);
                    parameters.AddWithValue("@categoryName", categoryName);
                    if (channelId == -1)
                    {
                        parameters.AddWithValue("@channelId", null);
                    }
                    else
                    {
                        parameters.AddWithValue("@channelId", channelId);
                    }
                    ExecuteNonQuery(command);
                }
            }
        }

        /// <summary>
        /// Sets the category's channel, where -1 sends a null channel and any other value is bound
        /// as given.
        /// </summary>
        public void UpdateCategoryChannel(int categoryId, int channelId)
        {
            using (var command = CreateNamedCommand("UpdateCategoryChannel"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@categoryId", categoryId);
                if (channelId == -1)
                {
                    parameters.AddWithValue("@channelId", null);
                }
                else
                {
                    parameters.AddWithValue("@channelId", channelId);
                }
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// The active flag is stored as 1 or 0 for the concept.
        /// </summary>
        public void UpdateCheckedConcept(int conceptId, bool active)
        {
            using (var command = CreateNamedCommand("UpdateCheckedConcept"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@conceptId", conceptId);
                parameters.AddWithValue("@active", active ? 1 : 0);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Sets the active flag (1 or 0) for one template within one concept.
        /// </summary>
        public void UpdateCheckedTemplate(int templateId, int conceptId, bool active)
        {
            using (var command = CreateNamedCommand("UpdateCheckedTemplate"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@conceptId", conceptId);
                parameters.AddWithValue("@active", active ? 1 : 0);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Sets the active flag (1 or 0) for one variant, keyed by template, concept and variant
        /// ids.
        /// </summary>
        public void UpdateCheckedVariant(int templateId, int conceptId, int variantId, bool active)
        {
            using (var command = CreateNamedCommand("UpdateCheckedVariant"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@conceptId", conceptId);
                parameters.AddWithValue("@variantId", variantId);
                parameters.AddWithValue("@active", active ? 1 : 0);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Renames the custom channel with the given id.
        /// </summary>
        public void UpdateCustomChannel(int channelId, string channelName)
        {
            using (var command = CreateNamedCommand("UpdateCustomChannel"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@channelId", channelId);
                parameters.AddWithValue("@channelName", channelName);
                ExecuteNonQuery(command);
            }
        }

        public void UpdateHostAuthentication(int id, string uriPrefix, string username, string password)
        {
            using (var command = CreateNamedCommand("UpdateHostAuthentication"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@id", id);
                parameters.AddWithValue("@uri", uriPrefix);
                parameters.AddWithValue("@username", username);
                parameters.AddWithValue("@password", password);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Same bindings as InsertScript, but runs UpdateScript. Content and hash must also be
        /// non-null here.
        /// </summary>
        public void UpdateScript(string unitName, IBlob content, IBlob hash)
        {
            using (var command = CreateNamedCommand("UpdateScript"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@unitname", unitName);
                parameters.AddWithValue("@content", content.Bytes);
                parameters.AddWithValue("@hash", hash.Bytes);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// The active flag is stored as "Y" or "N", not as the 1 or 0 used by the Checked updates
        /// above.
        /// </summary>
        public void UpdateSearchProvider(int id, string uri, string name, string source, bool active)
        {
            using (var command = CreateNamedCommand("UpdateSearchProvider"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@id", id);
                parameters.AddWithValue("@uri", uri);
                parameters.AddWithValue("@name", name);
                parameters.AddWithValue("@source", source);
                parameters.AddWithValue("@active", active ? "Y" : "N");
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Updates the URI of the search provider matched by its source, without needing the
        /// provider id.
        /// </summary>
        public void UpdateSearchProviderFromSource(string source, string uri)
        {
            using (var command = CreateNamedCommand("UpdateSearchProviderFromSource"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@source", source);
                parameters.AddWithValue("@uri", uri);
                ExecuteNonQuery(command);
            }

        }
        #endregion
    }
}
