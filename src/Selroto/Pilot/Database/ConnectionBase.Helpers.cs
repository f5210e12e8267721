/*
 * Private helpers for the connection, used in two directions: reading a template's concepts,
 * variants, control scenes, script units, tags and update script into archive objects, and writing
 * an archive template and its data elements back into the database. Raw column values are
 * converted to blobs, optional values and entities, and commands are built from named queries with
 * parameters that must match those queries. Import shares state across calls through
 * templateIdMap, conceptIdMap, variantIdMap and tagNameToIdMap, which map archive ids and tag
 * names to database ids. ImportTemplate adds a template's map entry only after all its parts are
 * inserted, and ImportDataElement imports the template before it reads conceptIdMap and
 * variantIdMap.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Selroto.Pilot.Database.Archive;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    internal abstract partial class ConnectionBase : Boundary.IDatabaseConnection, IDisposable, Boundary.IDatabaseNotifications, Boundary.IDatabaseArchive
    {
        #region Helper

        /// <summary>
        /// Returns null for DBNull, null and a zero-length array, so empty and missing columns look
        /// the same to callers. Any other value is cast to byte[] and copied into a new Blob, so a
        /// 3-byte array gives a blob holding those 3 bytes; a value of another type throws
        /// InvalidCastException.
        /// </summary>
        private static IBlob ToBlob(object value)
        {
            if (value == DBNull.Value || value == null)
            {
                return null;
            }

            var bytes = (byte[]) value;

            if (bytes.Length == 0)
            {
                return null;
            }

            IBlob blob = new Blob();
            blob.CopyFrom(bytes, bytes.Length);
            return blob;
        }

        /// <summary>
        /// When condition is false this returns null without encoding anything. Otherwise the text
        /// is UTF-8 encoded and passed to the object overload, so an empty string gives zero bytes
        /// and therefore null. A null value with condition true throws from Encoding.GetBytes.
        /// </summary>
        private static IBlob ToBlob(string value, bool condition = true)
        {
            if (!condition)
            {
                return null;
            }

            return ToBlob(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Only DBNull maps to null. Every other value goes through Convert.ToInt32, which turns a
        /// C# null into 0 and throws on text that is not a number.
        /// </summary>
        private static int? ToOptionalInt32(object value)
        {
            if (value == DBNull.Value)
            {
                return null;
            }

            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Wraps the inner query as a derived table aliased temp, so the count covers whatever rows
        /// that query returns. The inner text is joined in verbatim, so it must be a complete
        /// SELECT, and any parameters it uses must be added by the caller to the returned command.
        /// </summary>
        private DbCommand CreateCountCommand(string innerCommandText)
        {
            var command = Connection.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM (" + innerCommandText + ") temp";
            return command;
        }

        /// <summary>
        /// The parameter name must match the placeholder in the named query; the same holds for the
        /// other Create*Command helpers.
        /// </summary>
        private DbCommand CreateDataElementCommand(int dataNumber, string queryName)
        {
            var command = CreateNamedCommand(queryName);
            command.Parameters.AddWithValue("@dataNumber", dataNumber);
            return command;
        }

        private DbCommand CreateSqlCommand(string query)
        {
            var command = Connection.CreateCommand();
            command.CommandText = query;
            return command;
        }

        /// <summary>
        /// Binds the three ids that select a single template, concept and variant combination.
        /// </summary>
        private DbCommand CreateTcvCommand(string commandName, int templateId, int conceptId, int variantId)
        {
            var command = CreateNamedCommand(commandName);
            var dbParameterCollection = command.Parameters;
            dbParameterCollection.AddWithValue("@templateId", templateId);
            dbParameterCollection.AddWithValue("@conceptId", conceptId);
            dbParameterCollection.AddWithValue("@variantId", variantId);
            return command;
        }

        private DbCommand CreateTemplateQuery(int templateId, string queryName)
        {
            var command = CreateNamedCommand(queryName);
            command.Parameters.AddWithValue("@templateId", templateId);
            return command;
        }

        /// <summary>
        /// Runs the delete and disposes the command; it returns nothing, so the caller cannot tell
        /// whether a row existed.
        /// </summary>
        private void DeleteUpdateScriptEntry(int templateId)
        {
            using (var cmd = CreateNamedCommand("DeleteTemplateUpdateScript"))
            {
                cmd.Parameters.AddWithValue("@templateId", templateId);
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// variantId is set to 0 before the query so it is assigned even when no rows come back.
        /// Each row overwrites it, so after the loop it holds the VARIANT_ID of the last row read
        /// while every row is still added to the list.
        /// </summary>
        private IControlSceneInfoList GetControlScenes(string sqlCommand, int templateId, int conceptId, out int variantId)
        {
            var controlScenes = ListTypes.Create<IControlSceneInfoList>();
            variantId = 0;
            using (var command = CreateNamedCommand(sqlCommand))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("templateId", templateId);
                parameters.AddWithValue("conceptId", conceptId);
                // The using has no braces and so spans only the while loop; the reader is disposed
                // as soon as the loop ends.
                using (var reader = ExecuteReader(command))
                while (reader.Read())
                {
                    var item = new ControlSceneInfo();
                    variantId = ToInt32(reader["VARIANT_ID"]);
                    item.Id = ToInt32(reader["CID"]);
                    item.SceneName = CastToString(reader["SCENE_NAME"]);
                    item.TemplateXml = CastToString(reader["TEMPLATE_XML"]);
                    item.BackgroundScene = CastToString(reader["BACKGROUND_SCENE"]);
                    controlScenes.Add(item);
                }
            }

            return controlScenes;
        }

        /// <summary>
        /// Maps each resource type to a one-letter code that GetResourceType turns back, so
        /// Template becomes "t" and "t" becomes Template again. Any other enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string ResourceTypeToString(ResourceType resource)
        {
            switch (resource)
            {
                case ResourceType.DataElement:
                    return "e";
                case ResourceType.Template:
                    return "t";
                case ResourceType.SceneInfo:
                    return "s";
                case ResourceType.ExternalId:
                    return "x";
                default:
                    throw new ArgumentOutOfRangeException("resource");
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "T" or "" throws ArgumentException, whose
        /// message holds the value that was received.
        /// </summary>
        private ResourceType GetResourceType(string resource)
        {
            if (resource == "e")
            {
                return ResourceType.DataElement;
            }
            if (resource == "t")
            {
                return ResourceType.Template;
            }
            if (resource == "s")
            {
                return ResourceType.SceneInfo;
            }
            if (resource == "x")
            {
                return ResourceType.ExternalId;
            }
            throw new ArgumentException("Resource = " + resource);
        }

        /// <summary>
        /// Gives the one-letter code for a change; the inverse is GetChangeType. Values outside the
        /// three cases throw.
        /// </summary>
        private string ChangeTypeToString(ChangeType change)
        {
            switch (change)
            {
                case ChangeType.Insert:
                    return "i";
                case ChangeType.Update:
                    return "u";
                case ChangeType.Delete:
                    return "d";
                default:
                    throw new ArgumentOutOfRangeException("change");
            }
        }

        /// <summary>
        /// Case-sensitive like GetResourceType, so "I" is rejected, and the exception message lists
        /// the accepted codes.
        /// </summary>
        private ChangeType GetChangeType(string change)
        {
            if (change == "i")
            {
                return ChangeType.Insert;
            }
            if (change == "u")
            {
                return ChangeType.Update;
            }
            if (change == "d")
            {
                return ChangeType.Delete;
            }
            throw new ArgumentException("change = " + change + "\r\nValid values are 'i', 'u', 'd'");
        }

        /// <summary>
        /// The named command returns one scalar, which is converted to int and used as the id of
        /// the template being inserted.
        /// </summary>
        private int GetNewTemplateId()
        {
            using (var command = CreateNamedCommand("GetNewTemplateId"))
            {
                return ToInt32(ExecuteScalar(command));
            }
        }

        /// <summary>
        /// The order matters: the element is saved first to obtain its id, and only then are its
        /// command stops and form saved under that id.
        /// </summary>
        private int SaveElementInternal(DataElement element)
        {
            var elementId = SaveElementToPlakatData(element);
            SaveElementCommandStopsAndForm(element, elementId);
            return elementId;
        }

        /// <summary>
        /// Id starts at -1 so callers can tell that no row matched. If several rows match, each
        /// overwrites the last, so the final row wins.
        /// </summary>
        private ControlSceneInfo GetControlSceneFromScenePath(string sceneToFind)
        {
            var returnScene = new ControlSceneInfo {Id = -1};
            using (var command = CreateNamedCommand("GetControlSceneFromSceneName"))
            {
                command.Parameters.AddWithValue("sceneName", sceneToFind);
                using (var reader = ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        returnScene.Id = ToInt32(reader["CID"]);
                        returnScene.SceneName = CastToString(reader["SCENE_NAME"]);
                        returnScene.TemplateXml = CastToString(reader["TEMPLATE_XML"]);
                        returnScene.BackgroundScene = CastToString(reader["BACKGROUND_SCENE"]);
                    }
                }
            }

            return returnScene;
        }

        /// <summary>
        /// Joins path and name with "/" unless the path already ends in "/" or "*", then strips a
        /// leading "SCENE*" (6 characters). For example, "SCENE*Folder" and "Main" give
        /// "SCENE*Folder/Main", which becomes "Folder/Main", while "SCENE*" and "Main" give "Main".
        /// An empty path returns the name untouched, so no prefix is stripped in that case.
        /// </summary>
        private string GetSceneNameWithoutPrefix(string scenePath, string sceneName)
        {
            if (string.IsNullOrEmpty(scenePath))
            {
                return sceneName;
            }

            var returnValue = scenePath;
            if (returnValue.EndsWith("/") || returnValue.EndsWith("*"))
            {
                returnValue += sceneName;
            }
            else
            {
                returnValue = returnValue + "/" + sceneName;
            }

            if (returnValue.StartsWith("SCENE*"))
            {
                return returnValue.Substring(6);
            }

            return returnValue;
        }

        /// <summary>
        /// Builds one item per row. The return inside the using blocks still disposes the reader
        /// and the command.
        /// </summary>
        private List<ConceptVariantSceneInfo> GetSceneInfosForExternalId(int externalId)
        {
            var returnList = new List<ConceptVariantSceneInfo>();
            using (var command = CreateNamedCommand("GetSceneInfosForExternalId"))
            {
                command.Parameters.AddWithValue("externalId", externalId);
                using (var reader = ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        var item = new ConceptVariantSceneInfo();
                        item.Id = ToInt32(reader["CID"]);
                        item.ConceptName = CastToString(reader["CONCEPT_NAME"]);
                        item.VariantName = CastToString(reader["VARIANT_NAME"]);
                        item.ConceptValue = ToInt64(reader["CONCEPT_VALUE"]);
                        item.VariantValue = ToInt64(reader["VARIANT_VALUE"]);
                        item.TemplateXml = CastToString(reader["TEMPLATE_XML"]);
                        item.LayerName = CastToString(reader["LAYER_NAME"]);
                        item.LayerValue = CastToString(reader["LAYER_VALUE"]);
                        returnList.Add(item);
                    }

                    return returnList;
                }
            }
        }

        /// <summary>
        /// The template is imported first so that its new id exists in templateIdMap. The concept
        /// is looked up by its archive id, and the variant by a key made of the archive template,
        /// concept and variant ids joined by "-", such as "12-3-7". A missing key throws
        /// KeyNotFoundException before anything is saved.
        /// </summary>
        private int ImportDataElement(Archive.Element element, Boundary.IImportCallbacks callbacks)
        {
            var templateId = EnsureTemplateIsImported(element.Template, callbacks);
            var conceptId = conceptIdMap[element.ConceptId];
            var variantId = variantIdMap[element.TemplateId + "-" + element.ConceptId + "-" + element.VariantId];
            var dataElement = CreateDataElement(element, templateId, conceptId, variantId);
            return SaveElementInternal(dataElement);
        }

        /// <summary>
        /// Safe to call again for the same template, because ImportTemplate returns early when the
        /// archive id is already mapped.
        /// </summary>
        private int EnsureTemplateIsImported(Archive.Template template, Boundary.IImportCallbacks callbacks)
        {
            ImportTemplate(template, callbacks);
            return templateIdMap[template.Id];
        }

        /// <summary>
        /// A null TemplateContent or Vizcmd becomes an empty string. Content.HasValue is false for
        /// both null and empty content, so an empty array and a missing one give the same result.
        /// </summary>
        private DataElement CreateDataElement(Archive.Element element, int templateId, int conceptId, int variantId)
        {
            var templateContent = element.TemplateContent != null ? Encoding.UTF8.GetString(element.TemplateContent) : string.Empty;
            var content = new OptionalString {Value = templateContent, HasValue = !string.IsNullOrEmpty(templateContent)};

            var vizCommands = element.Vizcmd != null ? Encoding.UTF8.GetString(element.Vizcmd) : string.Empty;

            return new DataElement
                {
                    TemplateIdentifier =
                        new IdentifiedText
                            {
                                Identifier = templateId
                            },
                    ConceptIdentifier = conceptId,
                    SavedDate = element.SaveDate,
                    VariantIdentifier = variantId,
                    Description = element.InstanceName,
                    CustomStops = element.CustomStops,
                    LibraryElement = ToInt32(element.LibraryElement),
                    Status = element.Status,
                    FormData = ToBlob(element.InstanceStructure),
                    VizCommands = vizCommands,
                    Content = content
                };
        }

        /// <summary>
        /// Combines the variant details with the category name looked up by CategoryId. Every null
        /// string is replaced by an empty string, so the archive variant has no null text fields.
        /// </summary>
        private Variant GetVariant(int templateId, int conceptId, int variantId)
        {
            var variantInfo = GetVariantDetails(templateId, conceptId, variantId);

            var categoryName = GetCategoryNameById(variantInfo.CategoryId);

            return new Variant
                {
                    Id = variantInfo.Identity.Identifier,
                    Name = variantInfo.Identity.Text ?? string.Empty,
                    CategoryName = categoryName ?? string.Empty,
                    CustomCommands = variantInfo.CustomCommands ?? string.Empty,
                    CustomId = variantInfo.CustomId,
                    ExternalId = variantInfo.ExternalId,
                    ExternalName = variantInfo.ExternalName ?? string.Empty,
                    Material = variantInfo.Material ?? string.Empty,
                    SceneName = variantInfo.SceneName ?? string.Empty,
                    StopPoints = variantInfo.StopPoints,
                    Used = variantInfo.Used
                };
        }

        /// <summary>
        /// Depends on GetCategoryById having found a row, because it reads CategoryIdentity
        /// directly.
        /// </summary>
        private string GetCategoryNameById(int categoryId)
        {
            return GetCategoryById(categoryId).CategoryIdentity.Text;
        }

        /// <summary>
        /// Columns are read by position: 0 is the id, 1 is the name, and 2 is the channel. With no
        /// row, the new Category is returned with none of these set.
        /// </summary>
        private Category GetCategoryById(int categoryId)
        {
            using (var command = CreateNamedCommand("GetCategoryById"))
            {
                command.Parameters.AddWithValue("@id", categoryId);
                using (var reader = ExecuteReader(command))
                {
                    var result = new Category();
                    if (reader.Read())
                    {
                        result.CategoryIdentity = new IdentifiedText
                            {
                                Identifier = ToInt32(reader[0]),
                                Text = (string) reader[1]
                            };
                        result.ChannelIdentifier = ToInt32(reader[2]);
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// The template-level binding always comes first, followed by one binding for each variant
        /// that has control scenes.
        /// </summary>
        private IEnumerable<ControlSceneBinding> GetControlSceneBindings(int id)
        {
            var returnList = new List<ControlSceneBinding> {GetTemplateControlScenesBinding(id)};
            returnList.AddRange(GetVariantControlSceneBindings(id));
            return returnList;
        }

        /// <summary>
        /// Runs one query for each variant of each concept. Variants without scenes give null and
        /// are left out, so the list can be shorter than the number of variants.
        /// </summary>
        private IEnumerable<ControlSceneBinding> GetVariantControlSceneBindings(int id)
        {
            var returnList = new List<ControlSceneBinding>();
            foreach (var conceptId in EntityLists.ToArray(GetConceptsForTemplate(id, false)).Cast<IdentifiedText>().Select(i => i.Identifier))
            {
                foreach (var variantId in EntityLists.ToArray(GetVariantsForTemplateInConcept(id, conceptId, false)).Cast<VariantInfo>().Select(v => v.Identity.Identifier))
                {
                    var binding = GetVariantControlSceneBinding(id, conceptId, variantId);
                    if (binding != null)
                    {
                        returnList.Add(binding);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Unlike the per-variant method, this always returns a binding, even when ControlScenes is
        /// empty.
        /// </summary>
        private ControlSceneBinding GetTemplateControlScenesBinding(int id)
        {
            var controlScenes = new List<ControlScene>();
            using (var command = CreateNamedCommand("GetControlScenesFromTemplateControlScenesByTemplateId"))
            {
                command.Parameters.AddWithValue("@templateId", id);
                controlScenes.AddRange(ReadControlScenesFromCommand(command));
            }

            return new ControlSceneBinding
                {
                    BindingType = BindingType.TemplateControlScenes,
                    ControlScenes = controlScenes
                };
        }

        /// <summary>
        /// Both binding queries must return the CID, SCENE_NAME, TEMPLATE_XML and BACKGROUND_SCENE
        /// columns. The unbraced using disposes the reader once the loop ends.
        /// </summary>
        private List<ControlScene> ReadControlScenesFromCommand(DbCommand command)
        {
            var returnList = new List<ControlScene>();
            using (var reader = ExecuteReader(command))
            while (reader.Read())
            {
                returnList.Add(new ControlScene
                    {
                        Id = ToInt32(reader["CID"]),
                        SceneName = CastToString(reader["SCENE_NAME"]),
                        TemplateXml = CastToString(reader["TEMPLATE_XML"]),
                        BackgroundScene = CastToString(reader["BACKGROUND_SCENE"])
                    });
            }
            return returnList;
        }

        /// <summary>
        /// Returns null when the variant has no scenes, which is how GetVariantControlSceneBindings
        /// knows to skip it.
        /// </summary>
        private ControlSceneBinding GetVariantControlSceneBinding(int id, int conceptId, int variantId)
        {
            var controlScenes = new List<ControlScene>();
            using (var command = CreateNamedCommand("GetControlScenesFromVariantControlScenesPerVariant"))
            {
                var parameters = command.Parameters;
                parameters.AddWithValue("@templateId", id);
                parameters.AddWithValue("@conceptId", conceptId);
                parameters.AddWithValue("@variantId", variantId);
                controlScenes.AddRange(ReadControlScenesFromCommand(command));
            }

            if (!controlScenes.Any())
            {
                return null;
            }

            return new ControlSceneBinding
                {
                    BindingType = BindingType.VariantControlScene,
                    ConceptId = conceptId,
                    VariantId = variantId,
                    ControlScenes = controlScenes
                };
        }

        /// <summary>
        /// Every column except UNITNAME is cast directly, so a DBNull in CONTENT, FILE_HASH, the
        /// dates or the user names throws InvalidCastException instead of giving null.
        /// </summary>
        private IEnumerable<Archive.ScriptUnit> GetScriptUnitsUsedByTemplate(int id)
        {
            var returnList = new List<Archive.ScriptUnit>();
            using (var command = CreateNamedCommand("GetScriptUnitsUsedByTemplate"))
            {
                command.Parameters.AddWithValue("@templateId", id);
                using (var reader = ExecuteReader(command))
                while (reader.Read())
                {
                    returnList.Add(new Archive.ScriptUnit
                        {
                            UnitName = CastToString(reader["UNITNAME"]),
                            Content = (byte[]) reader["CONTENT"],
                            FileHash = (byte[]) reader["FILE_HASH"],
                            CreatedDate = (DateTime) reader["CREATED_DATE"],
                            CreatedBy = (string) reader["CREATED_BY"],
                            ModifiedDate = (DateTime) reader["MODIFIED_DATE"],
                            ModifiedBy = (string) reader["MODIFIED_BY"]
                        });
                }
            }

            return returnList;
        }

        /// <summary>
        /// An Identifier of -1 means the template has no tag, so the list holds either nothing or
        /// exactly one tag.
        /// </summary>
        private IEnumerable<string> GetTagList(int id)
        {
            var returnList = new List<string>();
            var tag = GetTagForTemplate(id);
            if (tag.Identifier != -1)
            {
                returnList.Add(tag.Text);
            }
            return returnList;
        }

        /// <summary>
        /// A RunMode of -1 means no update script exists, so null is returned and the archive
        /// carries none.
        /// </summary>
        private TemplateUpdateScript GetTemplateUpdateScript(int id)
        {
            var updateInfo = GetTemplateUpdateScriptInfo(id);
            if (updateInfo.RunMode == -1)
            {
                return null;
            }

            var returnValue = new TemplateUpdateScript
                {
                    RunMode = updateInfo.RunMode,
                    UpdateScript = updateInfo.ScriptCode,
                    UpdateUri = updateInfo.UpdateUri
                };

            // Cast and Select are deferred, so Commands is a query rather than a list, and each
            // enumeration builds new command objects from the fetched actions.
            var actionList = EntityLists.ToArray(GetTemplateUpdateScriptCommands(id)).Cast<UpdateAction>();
            returnValue.Commands = actionList.Select(a => new TemplateUpdateScriptCommand
                {
                    Command = a.Command,
                    Timeout = a.Timeout
                });
            return returnValue;
        }

        /// <summary>
        /// For each concept this makes separate calls for the variant ids, the concept, the
        /// template-concept row and each variant. The variants are materialized with ToList. The
        /// flags are converted in opposite directions: the concept's bool Used becomes 1 or 0, and
        /// the template-concept's int Used becomes true only when it equals 1.
        /// </summary>
        private IEnumerable<TemplateConcept> GetTemplateConcepts(int id)
        {
            var returnList = new List<TemplateConcept>();
            foreach (var conceptId in EntityLists.ToArray(GetConceptsForTemplate(id, false)).Cast<IdentifiedText>().Select(i => i.Identifier))
            {
                var variantIds = EntityLists.ToArray(GetVariantsForTemplateInConcept(id, conceptId, false)).Cast<VariantInfo>().Select(v => v.Identity.Identifier);
                var concept = GetConcept(conceptId);
                var templateConcept = GetTemplate(id, conceptId);
                var variants = variantIds.Select(variantId => GetVariant(id, conceptId, variantId)).ToList();
                var thumbnail = templateConcept.Thumbnail;
                returnList.Add(new TemplateConcept
                    {
                        Concept = new Archive.Concept
                            {
                                Id = concept.Id,
                                Name = concept.Name,
                                Active = concept.Active,
                                DefaultMaterial = concept.DefaultMaterial ?? string.Empty,
                                DefaultScene = concept.DefaultScene ?? string.Empty,
                                Used = concept.Used ? 1 : 0
                            },
                        ScenePath = templateConcept.ScenePath ?? string.Empty,
                        DefaultBackground = templateConcept.DefaultBackground ?? string.Empty,
                        Used = templateConcept.Used == 1,
                        Thumbnail = thumbnail == null ? null : templateConcept.Thumbnail.Bytes,
                        Variants = variants
                    });
            }

            return returnList;
        }

        /// <summary>
        /// Links one script unit to the template by unit name; the unit itself must already have
        /// been stored.
        /// </summary>
        private void InsertTemplateUsingUnit(int templateId, Entities.ScriptUnit usedScript)
        {
            using (var cmd = CreateNamedCommand("InsertTemplateUsingUnits"))
            {
                var parameters = cmd.Parameters;
                parameters.AddWithValue("@templateId", templateId);
                parameters.AddWithValue("@unitName", usedScript.Name);
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Column 0 is the text and column 1 is the id, the reverse of GetCategoryById. The text is
        /// cast directly, so a DBNull there throws.
        /// </summary>
        private IIdentifiedTextList ReadIdentifiedTexts(DbCommand cmd)
        {
            using (var reader = ExecuteReader(cmd))
            {
                var returnList = ListTypes.Create<IIdentifiedTextList>();
                while (reader.Read())
                {
                    returnList.Add(new IdentifiedText
                        {
                            Text = (string) reader[0],
                            Identifier = ToInt32(reader[1])
                        });
                }
                return returnList;
            }
        }

        /// <summary>
        /// Only column 0 of the first row is read. With no row, the freshly constructed
        /// OptionalString is returned.
        /// </summary>
        private OptionalString ReadOptionalString(DbCommand command)
        {
            var returnValue = new OptionalString();
            using (var reader = ExecuteReader(command))
            {
                if (reader.Read())
                {
                    returnValue = ToOptionalString(reader[0]);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads only the first row; both columns go through CastToString.
        /// </summary>
        private StringPair ReadStringPair(DbCommand command)
        {
            var returnValue = new StringPair();
            using (var reader = ExecuteReader(command))
            {
                if (reader.Read())
                {
                    returnValue.First = CastToString(reader[0]);
                    returnValue.Second = CastToString(reader[1]);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// First is cast directly and so must be a non-null string column, while Second goes
        /// through CastToString.
        /// </summary>
        private IStringPairList ReadStringPairs(DbCommand cmd)
        {
            var returnList = ListTypes.Create<IStringPairList>();

            using (var reader = ExecuteReader(cmd))
            {
                while (reader.Read())
                {
                    returnList.Add(new StringPair
                        {
                            First = (string) reader[0],
                            Second = CastToString(reader[1])
                        });
                }
            }

            return returnList;
        }

        /// <summary>
        /// HasValue is set for any value other than DBNull, so an empty string still counts as
        /// present.
        /// </summary>
        private OptionalString ToOptionalString(object value)
        {
            var converted = new OptionalString();
            if (value != DBNull.Value)
            {
                converted.HasValue = true;
                converted.Value = CastToString(value);
            }

            return converted;
        }

        /// <summary>
        /// The material string "-1" is sent as null, while any other value is passed through as it
        /// is.
        /// </summary>
        private void UpdateConcept(string conceptName, int used, int conceptId, string material, string defaultScene)
        {
            using (var cmd = CreateNamedCommand("UpdateConcept"))
            {
                var parameters = cmd.Parameters;
                parameters.AddWithValue("@conceptId", conceptId);
                parameters.AddWithValue("@conceptName", conceptName);
                parameters.AddWithValue("@used", used);
                parameters.AddWithValue("@material", material == "-1" ? null : material);
                parameters.AddWithValue("@defaultScene", defaultScene);

                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Returns at once if this archive template was already imported. Otherwise it inserts the
        /// template to get a new id, then adds concepts, bindings, script units, the update script
        /// and tags under that id. The map entry is added last, so if any step throws, no entry
        /// exists and a later call inserts the template again.
        /// </summary>
        private void ImportTemplate(Archive.Template template, Boundary.IImportCallbacks callbacks)
        {
            if (templateIdMap.ContainsKey(template.Id))
            {
                return;
            }

            var templateId = InsertTemplate(template, callbacks);

            InsertConcept(template.TemplateConcepts, templateId, template.Id);
            
            // Receives both the new id and the archive id, like InsertConcept above.
            InsertControlSceneBindings(template.TemplateControlSceneBindings, templateId, template.Id);

            InsertScriptUnits(template.ScriptUnits, templateId, callbacks);
            
            InsertUpdateScript(template.UpdateScript, templateId);
            
            InsertTags(template.Tags, templateId);

            templateIdMap.Add(template.Id, templateId);
        }

        /// <summary>
        /// Tag ids are cached by name for the whole import, so each distinct tag is upserted once
        /// even when many templates share it. Every tag is then linked to the template, and a tag
        /// listed twice is linked twice.
        /// </summary>
        private void InsertTags(IEnumerable<string> tags, int templateId)
        {
            foreach (var tag in tags)
            {
                if (!tagNameToIdMap.ContainsKey(tag))
                {
                    tagNameToIdMap[tag] = UpsertTag(tag);
                }

                var tagId = tagNameToIdMap[tag];

                UpdateTagData(templateId, tagId);
            }
        }

        /// <summary>
        /// Does nothing for a template without an update script. Otherwise the archive commands are
        /// copied into an action list and saved together with the script in one upsert.
        /// </summary>
        private void InsertUpdateScript(TemplateUpdateScript updateScript, int templateId)
        {
            if (updateScript == null)
            {
                return;
            }

            var actionList = ListTypes.Create<IUpdateActionList>();
            foreach (var action in updateScript.Commands)
            {
                actionList.Add(new UpdateAction
                    {
                        Command = action.Command,
                        Timeout = action.Timeout
                    });
            }

            UpsertTemplateUpdateScript(templateId, new UpdateInfo
                {
                    RunMode = updateScript.RunMode,
                    ScriptCode = updateScript.UpdateScript,
                    UpdateUri = updateScript.UpdateUri,
                    Actions = actionList
                });
        }

        /// <summary>
        /// Each unit is stored with InsertScript as it is read, and empty content or hash arrays
        /// become null blobs. The whole list is then recorded as the template's used scripts in a
        /// single call, and this happens even when the list is empty.
        /// </summary>
        private void InsertScriptUnits(IEnumerable<Archive.ScriptUnit> scriptUnits, int templateId, Boundary.IImportCallbacks callbacks)
        {
            var usedScripts = ListTypes.Create<IScriptUnitList>();
            foreach (var unit in scriptUnits)
            {
                var script = new Entities.ScriptUnit
                    {
                        Content = ToBlob(unit.Content),
                        FileHash = ToBlob(unit.FileHash),
                        Name = unit.UnitName,
                        CreatedBy = unit.CreatedBy,
                        CreatedDate = unit.CreatedDate,
                        ModifiedBy = unit.ModifiedBy,
                        ModifiedDate = unit.ModifiedDate
                    };

                InsertScript(script.Name, script.Content, script.FileHash);
                usedScripts.Add(script);
            }

            UpsertUsedTemplateScripts(templateId, usedScripts);
        }

        #endregion
    }
}
