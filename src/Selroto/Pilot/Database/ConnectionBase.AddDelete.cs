/*
 * Implements database access on the shared ConnectionBase. Each operation takes a command from a
 * named query, binds its values with AddWithValue, and runs it through the ExecuteNonQuery,
 * ExecuteScalar or ExecuteReader helpers. CountNamed and ExecuteNamed cover the many one-parameter
 * queries. Multi-step writes open a transaction on Connection and commit only after every step
 * succeeds. ExportTemplate and ExportElement gather rows from the other loaders into archive
 * objects. ImportAsync replays such objects on a background task, templates first, then elements.
 * Subscribing to change notifications is an empty virtual hook that Dispose calls before the
 * connection is closed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selroto.Pilot.Database.Archive;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    /// <summary>
    /// The members from AddCategory to GetConcept, the change notification and archive entry points
    /// and Dispose. The markers follow ODataConnection, so VerifyingConnection finds both equal.
    /// </summary>
    internal abstract partial class ConnectionBase : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        /// <summary>
        /// Text and parameters of the last command run, for ToString.
        /// </summary>
        private string lastCommandText;
        /// <summary>
        /// CopyTemplateToConcept assigns this field and lastCommandText itself, just before it
        /// calls cmd.ExecuteNonQuery directly.
        /// </summary>
        private DbParameterCollection lastParameters;

        public event EventHandler<ChangeLogUpdatedEventArgs> ChangeLogUpdated;

        /// <summary>
        /// A negative channelId stores a null channel.
        /// </summary>
        public void AddCategory(string categoryName, int channelId)
        {
            using (var cmd = CreateNamedCommand("AddCategory"))
            {
                cmd.Parameters.AddWithValue("@categoryName", categoryName);
                // The (object) cast gives both branches of the conditional a common type. For
                // example, channelId -1 binds null, while 0 binds the number 0.
                cmd.Parameters.AddWithValue("@channelId", channelId < 0 ? (object)null : channelId);
                ExecuteNonQuery(cmd);
            }
        }

        public void AddChangeLogItem(ChangeLogItem item)
        {
            using (var cmd = CreateNamedCommand("AddChangeLogItem"))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@resourceId", item.ResourceId);
                // Enum values are stored as strings. GetChangeLogFragment turns them back with
                // GetResourceType and GetChangeType, so each pair of mappings must stay in step.
                p.AddWithValue("@resourceType", ResourceTypeToString(item.ResourceType));
                p.AddWithValue("@changeType", ChangeTypeToString(item.ChangeType));
                // Stored as given; SendMasterTemplateUpdate passes local DateTime.Now.
                p.AddWithValue("@changed", item.Timestamp);
                ExecuteNonQuery(cmd);
            }
        }

        public void AddCustomChannel(string channelName)
        {
            using (var cmd = CreateNamedCommand("AddCustomChannel"))
            {
                cmd.Parameters.AddWithValue("@channelName", channelName);
                ExecuteNonQuery(cmd);
            }
        }

        public void AddHostAuthentication(string uriPrefix, string username, string password)
        {
            using (var cmd = CreateNamedCommand("AddHostAuthentication"))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@uri", uriPrefix);
                p.AddWithValue("@username", username);
                p.AddWithValue("@password", password);
                ExecuteNonQuery(cmd);
            }
        }

        public void AddSearchProvider(string uri, string name, string source, bool active)
        {
            using (var cmd = CreateNamedCommand("AddSearchProvider"))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@uri", uri);
                p.AddWithValue("@name", name);
                p.AddWithValue("@source", source);
                // The flag is stored as the text "Y" or "N", not as a boolean.
                p.AddWithValue("@active", active ? "Y" : "N");
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// The template, its control scenes and their links to variant 1 are written in one
        /// transaction; a failure rolls all of it back.
        /// </summary>
        public void AddTLTemplateToNewConcept(int templateId, int conceptId, string scenePath, string backgroundScene, IControlSceneInfoList controlScenes, int categoryId)
        {
            using (var tr = Connection.BeginTransaction())
            {
                // The concept link and its default variant come first. Each control scene is then
                // upserted, and the id UpsertControlScene returns is the one linked.
                AddTransitionLogicTemplateToNewConcept(templateId, conceptId, scenePath, backgroundScene, categoryId);
                for (var i = 0; i < controlScenes.Count; i++)
                {
                    var cs = controlScenes[i];
                    var csId = UpsertControlScene(cs.TemplateXml, cs.SceneName, cs.BackgroundScene);
                    // Every scene is linked to variant 1, the default variant added by
                    // AddTransitionLogicTemplateToNewConcept.
                    InsertVariantControlScene(templateId, csId, conceptId, 1);
                }
                // Commit is reached only after all scenes are processed. An exception earlier
                // leaves the transaction uncommitted when the using block disposes it. With an
                // empty controlScenes list, only the concept link is added.
                tr.Commit();
            }
        }

        /// <summary>
        /// Adds the template to the concept with its default variant 1; categoryId -1 stores none.
        /// </summary>
        public void AddTransitionLogicTemplateToNewConcept(int templateId, int conceptId, string scenePath, string backgroundScene, int categoryId)
        {
            using (var cmd = CreateNamedCommand("AddTransitionLogicTemplateToNewConcept"))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@templateId", templateId);
                p.AddWithValue("@conceptId", conceptId);
                p.AddWithValue("@scenePath", scenePath);
                p.AddWithValue("@backgroundScene", backgroundScene);
                // Only exactly -1 maps to null here, unlike AddCategory, which maps every negative
                // channelId. For example, -2 is bound as -2.
                p.AddWithValue("@categoryId", categoryId == -1 ? (object)null : categoryId);
                ExecuteNonQuery(cmd);
            }
        }

        public bool CheckForStoredProcedure(string name)
        {
            // CountNamed returns the query's scalar as an int; any positive count means the
            // procedure was found.
            return CountNamed("CheckForStoredProcedure", "@name", name) > 0;
        }

        public bool CheckIfGeneratedTemplateTableHasGuidColumn()
        {
            using (var cmd = CreateNamedCommand("CheckIfGeneratedTemplateTableHasGuidColumn"))
            {
                return ToInt32(ExecuteScalar(cmd)) > 0;
            }
        }

        public bool CheckIfTableExists(string tableName)
        {
            return CountNamed("CheckIfTableExists", "@tableName", tableName) > 0;
        }

        /// <summary>
        /// The stored name is upper-cased and compared with conceptName as given.
        /// </summary>
        public bool ConceptExists(string conceptName)
        {
            return CountNamed("ConceptExists", "@conceptName", conceptName) != 0;
        }

        /// <summary>
        /// Copies the template's concept row and its first variant to the destination concept.
        /// </summary>
        public void CopyTemplateToConcept(int templateId, int sourceConceptId, int destinationConceptId)
        {
            using (var tr = Connection.BeginTransaction())
            {
                // The two copy queries run in this fixed order, plakat variants first, with the
                // same three ids bound to each.
                foreach (var queryName in new[] { "CopyTemplateToConcept_PlakatVariants", "CopyTemplateToConcept_Variant" })
                {
                    using (var cmd = CreateNamedCommand(queryName))
                    {
                        var p = cmd.Parameters;
                        p.AddWithValue("@templateId", templateId);
                        p.AddWithValue("@sourceConceptId", sourceConceptId);
                        p.AddWithValue("@destinationConceptId", destinationConceptId);
                        // Recorded before execution, so the last command seen for ToString is the
                        // one that failed if ExecuteNonQuery throws.
                        lastCommandText = cmd.CommandText;
                        lastParameters = cmd.Parameters;
                        // If either query affects no rows, this throws before Commit, so the copy
                        // is never committed. For example, plakat rows copied but zero variant
                        // rows still ends in the exception.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            throw new InvalidOperationException("Source object does not exist");
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Counts the rows GetDataList would return.
        /// </summary>
        public int CountDataElements(int templateId, int conceptId, IDateRange dateRange, ElementFilter flags, int numberOfDays)
        {
            // Reuses the GetDataList text with orderByDate switched off, because ordering does not
            // change a count; CreateCountCommand then builds the count from it.
            var text = PreprocessCommandText(new Dictionary<string, bool>
            {
                { "orderByDate", false },
            }, "GetDataList");
            using (var cmd = CreateCountCommand(text))
            {
                PostConfigureCommand(cmd);
                // The same parameter binding as the list query, so the count and the list filter
                // identically on template, concept, dates, flags and days.
                AddDataListParameters(cmd, templateId, conceptId, dateRange, flags, numberOfDays);
                return ToInt32(ExecuteScalar(cmd));
            }
        }

        public int CountDistinctConceptsForTemplateScenes(int templateId)
        {
            return CountNamed("CountDistinctConceptsForTemplateScenes", "@templateId", templateId);
        }

        public int CountTemplateControlsWithXml(int templateId)
        {
            return CountNamed("CountTemplateControlsWithXml", "@templateId", templateId);
        }

        /// <summary>
        /// Counts the rows GetTemplatesAndTagsForAllConcepts would return.
        /// </summary>
        public int CountTemplatesForAllConcepts(bool generatedOnly)
        {
            // Counts over the same query text the list method uses, so paging totals agree with
            // the rows returned.
            using (var cmd = CreateCountCommand(GetCommandText("GetTemplatesAndTagsForAllConcepts")))
            {
                PostConfigureCommand(cmd);
                // BoolToInt binds the flag as an integer, which the query compares numerically.
                cmd.Parameters.AddWithValue("@generatedOnly", BoolToInt(generatedOnly));
                return ToInt32(ExecuteScalar(cmd));
            }
        }

        public int CountTemplatesForConcept(int conceptId, bool generatedOnly)
        {
            using (var cmd = CreateCountCommand(GetCommandText("GetTemplatesAndTagsForConcept")))
            {
                PostConfigureCommand(cmd);
                cmd.Parameters.AddWithValue("@conceptId", conceptId);
                cmd.Parameters.AddWithValue("@generatedOnly", BoolToInt(generatedOnly));
                return ToInt32(ExecuteScalar(cmd));
            }
        }

        /// <summary>
        /// Creates a used and active concept and returns its id.
        /// </summary>
        public virtual int CreateConcept(string conceptName, string defaultMaterial, string defaultScene)
        {
            using (var cmd = CreateNamedCommand("CreateConcept"))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@conceptName", conceptName);
                p.AddWithValue("@defaultMaterial", defaultMaterial);
                p.AddWithValue("@defaultScene", defaultScene);
                // The CreateConcept query returns the new id as its scalar result, which is
                // converted to int.
                return ToInt32(ExecuteScalar(cmd));
            }
        }

        public bool DatabaseHasTags()
        {
            using (var cmd = CreateNamedCommand("DatabaseHasTags"))
            {
                return ToInt32(ExecuteScalar(cmd)) != 0;
            }
        }

        public void DeleteCategory(int categoryId)
        {
            ExecuteNamed("DeleteCategory", "@categoryId", categoryId);
        }

        public void DeleteChangeLog()
        {
            using (var cmd = CreateNamedCommand("DeleteChangeLog"))
            {
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Tells the listeners that the template changed: a template update in the changelog.
        /// </summary>
        public virtual void SendMasterTemplateUpdate(int templateId)
        {
            // The update is recorded only as a changelog row. Listeners pick it up when they next
            // read GetChangeLogFragment. ChangeId is not set here.
            AddChangeLogItem(new ChangeLogItem
            {
                ResourceId = templateId,
                ResourceType = ResourceType.Template,
                ChangeType = ChangeType.Update,
                Timestamp = DateTime.Now
            });
        }

        public void DeleteConcept(int conceptId)
        {
            ExecuteNamed("DeleteConcept", "@conceptId", conceptId);
        }

        public void DeleteConfigParameter(string name)
        {
            ExecuteNamed("DeleteConfigParameter", "@name", name);
        }

        /// <summary>
        /// The channel's categories are moved to channel 0, not deleted.
        /// </summary>
        public void DeleteCustomChannel(int channelId)
        {
            ExecuteNamed("DeleteCustomChannel", "@channelId", channelId);
        }

        /// <summary>
        /// Deletes the element with its commands, stops and form data.
        /// </summary>
        public void DeleteDataElement(int dataNumber)
        {
            ExecuteNamed("DeleteDataElement", "@dataNumber", dataNumber);
        }

        /// <summary>
        /// Deletes elements saved before savedBefore, leaving library elements out; -1 for
        /// templateId or conceptId drops that filter.
        /// </summary>
        public void DeleteDataElements(int templateId, int conceptId, DateTime savedBefore)
        {
            using (var cmd = CreateNamedCommand("DeleteDataElements"))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@templateId", templateId);
                p.AddWithValue("@conceptId", conceptId);
                p.AddWithValue("@savedBefore", savedBefore);
                ExecuteNonQuery(cmd);
            }
        }

        public void DeleteTemplate(int templateId)
        {
            ExecuteNamed("DeleteTemplate", "@templateId", templateId);
        }

        /// <summary>
        /// Returns 1 when the delete ran, even if no row matched.
        /// </summary>
        public int DeleteGenTemplate(int templateId)
        {
            ExecuteNamed("DeleteGenTemplate", "@templateId", templateId);
            // The result is a constant 1; it does not reflect how many rows were removed.
            return 1;
        }

        public void DeleteHostAuthentication(int id)
        {
            ExecuteNamed("DeleteHostAuthentication", "@id", id);
        }

        public void DeletePlaylist(int playlistId)
        {
            ExecuteNamed("DeletePlaylist", "@playlistId", playlistId);
        }

        /// <summary>
        /// The templates' uses of the unit go first, then the unit.
        /// </summary>
        public void DeleteScriptUnit(string unitName)
        {
            ExecuteNamed("DeleteScriptUnit", "@unitName", unitName);
        }

        public void DeleteSearchProvider(int id)
        {
            ExecuteNamed("DeleteSearchProvider", "@id", id);
        }

        public void DeleteTag(int id)
        {
            ExecuteNamed("DeleteTag", "@id", id);
        }

        /// <summary>
        /// Removes only the link of this template to this concept.
        /// </summary>
        public void DeleteTemplateFromConcept(int conceptId, int templateId)
        {
            using (var cmd = CreateNamedCommand("DeleteTemplateFromConcept"))
            {
                cmd.Parameters.AddWithValue("@conceptId", conceptId);
                cmd.Parameters.AddWithValue("@templateId", templateId);
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Same deletion as DeleteTemplate; returns 1 when it ran.
        /// </summary>
        public int DeleteTemplateTypes(int templateId)
        {
            // Runs the DeleteTemplate query, not a query of its own name.
            ExecuteNamed("DeleteTemplate", "@templateId", templateId);
            return 1;
        }

        public void DeleteUpdateScriptCommands(int templateId)
        {
            ExecuteNamed("DeleteUpdateScriptCommands", "@templateId", templateId);
        }

        public void DeleteVariant(int templateId, int conceptId, int variantId)
        {
            // CreateTcvCommand builds the DeleteVariant command with the template, concept and
            // variant ids bound.
            using (var cmd = CreateTcvCommand("DeleteVariant", templateId, conceptId, variantId))
            {
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Stops the notifications and closes the connection.
        /// </summary>
        public void Dispose()
        {
            // Overrides of StopSubscribing are called here while Connection is still open.
            StopSubscribing();
            Connection.Dispose();
        }

        /// <summary>
        /// The stored description is upper-cased and compared with name as given; a positive ignoreId
        /// leaves that element out.
        /// </summary>
        public bool ElementExists(string name, int ignoreId)
        {
            using (var cmd = CreateNamedCommand("ElementExists"))
            {
                cmd.Parameters.AddWithValue("@dataName", name);
                // For example, ElementExists("NEWS", 42) is true only if some element other than
                // number 42 is stored as NEWS. A non-positive ignoreId checks all elements.
                cmd.Parameters.AddWithValue("@ignoreId", ignoreId);
                return ToInt32(ExecuteScalar(cmd)) != 0;
            }
        }

        /// <summary>
        /// The element last saved under that description, or DataNumber -1. With ignoreCase the
        /// upper-cased description is compared with dataName as given.
        /// </summary>
        public DataElement FindDataElement(string dataName, bool ignoreCase)
        {
            // The ignoreCase flag is passed to CreatePreprocessedCommand, which prepares the
            // FindDataElement text for that case before the name is bound.
            using (var cmd = CreatePreprocessedCommand(new Dictionary<string, bool> { { "ignoreCase", ignoreCase } }, "FindDataElement"))
            {
                cmd.Parameters.AddWithValue("@dataName", dataName);
                return ReadFoundElement(cmd);
            }
        }

        public DataElement FindDataElementForExternalId(string dataName, int externalId, bool ignoreCase)
        {
            using (var cmd = CreatePreprocessedCommand(new Dictionary<string, bool> { { "ignoreCase", ignoreCase } }, "FindDataElementForExternalId"))
            {
                cmd.Parameters.AddWithValue("@dataName", dataName);
                cmd.Parameters.AddWithValue("@externalId", externalId);
                return ReadFoundElement(cmd);
            }
        }

        /// <summary>
        /// An empty info when the element is not found.
        /// </summary>
        public AdditionalElementInfo GetAdditionalElementInfo(int dataNumber)
        {
            // Created before the query runs, so a missing element returns this info with its
            // fields left at their defaults.
            var result = new AdditionalElementInfo();
            using (var cmd = CreateDataElementCommand(dataNumber, "GetAdditionalElementInfo"))
            using (var reader = ExecuteReader(cmd))
            {
                // Only the first row is read; any further rows are ignored.
                if (reader.Read())
                {
                    result.ConceptName = CastToString(reader["CONCEPT_NAME"]);
                    result.VariantName = CastToString(reader["VARIANT_NAME"]);
                    result.CategoryName = CastToString(reader["CATEGORY_NAME"]);
                    result.ChannelName = CastToString(reader["CHANNEL_NAME"]);
                    result.TemplateName = CastToString(reader["TEMPLATE_NAME"]);
                }
            }
            return result;
        }

        /// <summary>
        /// Counts with the filters of DeleteDataElements, leaving library elements out.
        /// </summary>
        public int GetAffectedByDeleteCount(int templateId, int conceptId, DateTime savedBefore)
        {
            using (var cmd = CreateNamedCommand("GetAffectedByDeleteCount"))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@templateId", templateId);
                p.AddWithValue("@conceptId", conceptId);
                p.AddWithValue("@savedBefore", savedBefore);
                return ToInt32(ExecuteScalar(cmd));
            }
        }

        /// <summary>
        /// One scene name per variant binding, so a scene can appear more than once.
        /// </summary>
        public IStringList GetAllScenesUsedByTLTemplate(int templateId)
        {
            var result = ListTypes.Create<IStringList>();
            using (var cmd = CreateTemplateQuery(templateId, "GetAllScenesUsedByTLTemplate"))
            using (var reader = ExecuteReader(cmd))
            {
                while (reader.Read())
                {
                    // Each row contributes its first column, so duplicates are kept in row order.
                    result.Add(CastToString(reader[0]));
                }
            }
            return result;
        }

        /// <summary>
        /// Null when the variant has no control scene.
        /// </summary>
        public string GetBackgroundSceneName(int templateId, int conceptId, int variantId)
        {
            using (var cmd = CreateTcvCommand("GetBackgroundSceneName", templateId, conceptId, variantId))
            using (var reader = ExecuteReader(cmd))
            {
                // Reading stops after the first row; no row gives null, while GetChannelName gives
                // an empty string in the same case.
                return reader.Read() ? CastToString(reader[0]) : null;
            }
        }

        /// <summary>
        /// Sorted by upper-cased name; a category without a channel has channel 0.
        /// </summary>
        public ICategoryList GetCategoryList()
        {
            var result = ListTypes.Create<ICategoryList>();
            using (var cmd = CreateNamedCommand("GetCategoryList"))
            using (var reader = ExecuteReader(cmd))
            {
                while (reader.Read())
                {
                    // CategoryIdentity = { ... } is a nested initializer. It sets Identifier and
                    // Text on the instance the new Category already holds and does not assign a
                    // new one.
                    result.Add(new Category
                    {
                        CategoryIdentity = { Identifier = ToInt32(reader["CATEGORY_ID"]), Text = CastToString(reader["CATEGORY_NAME"]) },
                        ChannelIdentifier = ToInt32(reader["CHANNEL_ID"])
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Newest first, at most pageSize items with change ids from lastKnownId up to startId (-1
        /// drops a bound), as in ODataConnection. FirstId is the
        /// highest id in the page and NextId the lowest, both -1 for an empty page. A pageSize of zero
        /// or less gives an empty fragment without items.
        /// </summary>
        public ChangeLogFragment GetChangeLogFragment(long startId, long lastKnownId, int pageSize)
        {
            var fragment = new ChangeLogFragment();
            // Returns before FirstId, NextId and Items are set, so they keep whatever the
            // ChangeLogFragment constructor gives them.
            if (pageSize <= 0)
            {
                return fragment;
            }
            // -1 is the marker for an empty page; it survives only if no row is read.
            fragment.FirstId = -1;
            fragment.NextId = -1;
            fragment.Items = ListTypes.Create<IChangeLogItemList>();
            using (var cmd = CreateNamedCommand("GetChangeLogFragment"))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@startId", startId);
                p.AddWithValue("@lastKnownId", lastKnownId);
                p.AddWithValue("@pageSize", pageSize);
                using (var reader = ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var item = new ChangeLogItem
                        {
                            ChangeId = ToInt64(reader["CHANGE_ID"]),
                            ResourceId = ToInt64(reader["RESOURCE_ID"]),
                            ResourceType = GetResourceType(CastToString(reader["RESOURCE_TYPE"])),
                            ChangeType = GetChangeType(CastToString(reader["CHANGE_TYPE"]))
                        };
                        // A null CHANGED column leaves Timestamp at its default instead of failing
                        // the cast.
                        if (reader["CHANGED"] != DBNull.Value)
                        {
                            item.Timestamp = (DateTime)reader["CHANGED"];
                        }
                        // Overwritten on every row, so it ends as the last row's id. Rows come
                        // newest first, so that is the lowest id. For example, rows 90, 89 and 88
                        // give NextId 88.
                        fragment.NextId = item.ChangeId;
                        fragment.Items.Add(item);
                    }
                }
            }
            if (fragment.Items.Count > 0)
            {
                // The first item is the newest, so rows 90, 89 and 88 give FirstId 90.
                fragment.FirstId = fragment.Items[0].ChangeId;
            }
            return fragment;
        }

        /// <summary>
        /// Sorted by upper-cased name.
        /// </summary>
        public IOutputChannelList GetChannelList()
        {
            var result = ListTypes.Create<IOutputChannelList>();
            using (var cmd = CreateNamedCommand("GetChannelList"))
            using (var reader = ExecuteReader(cmd))
            {
                while (reader.Read())
                {
                    result.Add(new OutputChannel { Id = ToInt32(reader["CHANNEL_ID"]), Name = CastToString(reader["CHANNEL_NAME"]) });
                }
            }
            return result;
        }

        /// <summary>
        /// The channel of the variant's category, or an empty string.
        /// </summary>
        public string GetChannelName(int templateId, int conceptId, int variantId)
        {
            using (var cmd = CreateTcvCommand("GetChannelName", templateId, conceptId, variantId))
            using (var reader = ExecuteReader(cmd))
            {
                // Only the first row counts; no row gives an empty string, never null.
                return reader.Read() ? CastToString(reader[0]) : string.Empty;
            }
        }

        /// <summary>
        /// Id -1 when no concept has that id.
        /// </summary>
        public Entities.Concept GetConcept(int conceptId)
        {
            using (var cmd = CreateNamedCommand("GetConcept"))
            {
                cmd.Parameters.AddWithValue("@conceptId", conceptId);
                using (var reader = ExecuteReader(cmd))
                {
                    // Id starts at -1 so that a missing concept can be recognised. FillConcept
                    // receives the variable by ref when a row is found.
                    var concept = new Entities.Concept { Id = -1 };
                    if (reader.Read())
                    {
                        FillConcept(ref concept, reader);
                    }
                    return concept;
                }
            }
        }

        /// <summary>
        /// Subscribes to changes from the DB; a back end without notifications has nothing to do.
        /// </summary>
        public virtual void StartSubscribing()
        {
        }

        public virtual void StopSubscribing()
        {
        }

        public Element ExportElement(int dnr)
        {
            DataElement dataElement = LoadDataElement(dnr);
            int templateIdentifier = dataElement.TemplateIdentifier.Identifier;
            // A missing content or blank viz command gives a null byte array in the export.
            var templateContent = ToBlob(dataElement.Content.Value, dataElement.Content.HasValue);
            var vizCommandContent = ToBlob(dataElement.VizCommands, !string.IsNullOrWhiteSpace(dataElement.VizCommands));
            // Form data is loaded by the element's own DataNumber; a null result exports
            // InstanceStructure as null.
            var formPack = LoadFormData(dataElement.DataNumber);

            // ExportTemplate runs for every exported element, so the archive repeats a template
            // for each element that uses it.
            return new Element
            {
                Template = ExportTemplate(templateIdentifier),
                TemplateId = templateIdentifier,
                ConceptId = dataElement.ConceptIdentifier,
                VariantId = dataElement.VariantIdentifier,
                InstanceId = dnr,
                InstanceName = dataElement.Description,
                CustomStops = dataElement.CustomStops,
                SaveDate = dataElement.SavedDate,
                Status = dataElement.Status,
                LibraryElement = dataElement.LibraryElement,
                TemplateContent = templateContent == null ? null : templateContent.Bytes,
                Vizcmd = vizCommandContent == null ? null : vizCommandContent.Bytes,
                InstanceStructure = formPack == null ? null : formPack.Bytes
            };
        }

        public Template ExportTemplate(int templateId)
        {
            var result = new Template();
            var gt = GetGeneratedTemplate(templateId);
            result.Id = gt.Id;
            result.Name = gt.TemplateName;
            result.Project = gt.Project;
            result.SceneName = gt.SceneName;
            result.LiveUpdate = gt.LiveUpdate;
            result.Guid = gt.GUID;
            result.Created = gt.Created;
            result.Modified = gt.Modified;
            result.CreatedBy = gt.CreatedBy;
            result.ModifiedBy = gt.ModifiedBy;
            // A null custom logic is exported as an empty string.
            result.CustomLogic = gt.CustomLogic ?? string.Empty;
            var thumb = GetTemplateThumb(templateId);
            result.Thumbnail = thumb == null ? null : thumb.Bytes;
            var controls = GetTemplateControls(templateId);
            // Null when the template has no control blob, matching the thumbnail handling above.
            result.TemplateStructure = controls.Controls == null ? null : controls.Controls.Bytes;
            var controlXml = GetTemplateControlXml(templateId);
            // Missing control XML becomes an empty string rather than null.
            result.TemplateXml = controlXml.HasValue ? controlXml.Value : string.Empty;
            result.UpdateScript = GetTemplateUpdateScript(templateId);
            result.Tags = GetTagList(templateId);
            result.ScriptUnits = GetScriptUnitsUsedByTemplate(templateId);
            result.TemplateControlSceneBindings = GetControlSceneBindings(templateId);
            result.TemplateConcepts = GetTemplateConcepts(templateId);
            return result;
        }

        /// <summary>
        /// Imports the templates, then the elements, reporting progress before each item and 100% at
        /// the end. Null arguments throw at the call. Cancellation is checked after each template and
        /// before each element; what was imported stays.
        /// </summary>
        public Task<DatabaseImportResult> ImportAsync(IList<Element> elements, IList<Template> templates, IImportCallbacks callbacks, IProgress<DatabaseImportProgress> progress, CancellationToken token)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            if (templates == null)
            {
                throw new ArgumentNullException("templates");
            }
            if (callbacks == null)
            {
                throw new ArgumentNullException("callbacks");
            }
            if (progress == null)
            {
                throw new ArgumentNullException("progress");
            }
            // The token is also passed to StartNew, so a token cancelled before the task starts
            // cancels it without running any import.
            return Task<DatabaseImportResult>.Factory.StartNew(() =>
            {
                var templateLookup = new Dictionary<int, int>();
                var elementLookup = new Dictionary<int, int>();
                // total is a float so current / total divides without truncation. For example, 2
                // templates and 3 elements give 40 percent before the third item. With both lists
                // empty, only the final 100 percent report is made.
                float total = elements.Count + templates.Count;
                int current = 0;
                foreach (var t in templates)
                {
                    progress.Report(new DatabaseImportProgress((current / total) * 100f, string.Format("Importing template {0}", t.Name)));
                    // A template Id already imported in this run is skipped, but current still
                    // advances, so progress stays in step with the list.
                    if (!templateLookup.ContainsKey(t.Id))
                    {
                        ImportTemplate(t, callbacks);
                        // Checked after ImportTemplate, so a cancellation keeps the template just
                        // written and throws before it enters the lookup.
                        token.ThrowIfCancellationRequested();
                        // The new id is read from templateIdMap under the archive id after
                        // ImportTemplate has run.
                        templateLookup.Add(t.Id, templateIdMap[t.Id]);
                    }
                    ++current;
                }
                foreach (var element in elements)
                {
                    progress.Report(new DatabaseImportProgress((current / total) * 100f, string.Format("Importing element {0}", element.InstanceName)));
                    // Elements are checked before import, unlike templates, so a cancelled run
                    // writes no further element.
                    token.ThrowIfCancellationRequested();
                    if (!elementLookup.ContainsKey(element.InstanceId))
                    {
                        // ImportDataElement returns the new data number directly; a repeated
                        // InstanceId is imported only once.
                        elementLookup.Add(element.InstanceId, ImportDataElement(element, callbacks));
                    }
                    ++current;
                }
                // Reports the list counts, not how many distinct items were actually imported.
                progress.Report(new DatabaseImportProgress(100f, string.Format("Imported {0} template and {1} elements.", templates.Count, elements.Count)));
                return new DatabaseImportResult(templateLookup, elementLookup);
            }, token);
        }

        /// <summary>
        /// Runs a named query with one bound value and returns its scalar as an int; the Count and
        /// Check methods use it.
        /// </summary>
        private int CountNamed(string queryName, string parameterName, object value)
        {
            using (var cmd = CreateNamedCommand(queryName))
            {
                cmd.Parameters.AddWithValue(parameterName, value);
                return ToInt32(ExecuteScalar(cmd));
            }
        }

        /// <summary>
        /// Runs a named query with one bound value for its effect only; most single-id deletes go
        /// through it.
        /// </summary>
        private void ExecuteNamed(string queryName, string parameterName, object value)
        {
            using (var cmd = CreateNamedCommand(queryName))
            {
                cmd.Parameters.AddWithValue(parameterName, value);
                ExecuteNonQuery(cmd);
            }
        }

        private DataElement ReadFoundElement(DbCommand cmd)
        {
            // Only DataNumber is read from the result; the other DataElement fields keep their
            // defaults, and -1 means no match.
            var result = new DataElement { DataNumber = -1 };
            using (var reader = ExecuteReader(cmd))
            {
                if (reader.Read())
                {
                    result.DataNumber = ToInt32(reader["DNR"]);
                }
            }
            return result;
        }
    }
}
