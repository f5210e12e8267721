/*
 * Reads and writes rows for data elements, playlists, templates, tags, variants and control-scene
 * links through two OData service contexts. Reads go through `service`. Writes go through
 * `serviceTracking`, and each writing path ends with DetachTracking. The two element writers wrap
 * their work in a transaction: SaveElement and OverwriteElement start it, save the row, then save
 * commands, stops and form through SaveElementCommandStopsAndForm. If any of that fails they roll
 * back and raise a new exception; otherwise they run the plakat_data changelog trigger and commit.
 * Lookups mostly use Single inside a catch for InvalidOperationException, so a missing row gives a
 * default result rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ODataServerLib.Views;
using System.IO.Compression;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    internal partial class ODataConnection : IDatabaseConnection
    {
        // ReSharper disable InconsistentNaming
        public string GetVizCommands(int dataNumber)
        {
            // ReSharper restore InconsistentNaming

            try
            {
                // The "cs" query option lists the table/column paths to fetch, here only strdata.
                // Single throws InvalidOperationException unless exactly one row matches dnr.
                var query = (from q in service.PlakatDataCmd.AddQueryOption("cs",
                    "plakat_data_cmd/strdata")
                             where q.plakat_data_cmd.dnr == dataNumber
                             select q).Single();

                // The stored command text goes through Base64ToString before it is returned.
                return Base64ToString(query.plakat_data_cmd.strdata);
            }
            catch (InvalidOperationException)
            {
                // No unique command row for this data number gives null. LoadDataElement stores
                // that null directly in VizCommands.
                return null;
            }
        }

        /// <summary>
        /// Looks up the scene path of a template/concept pair (pid, kid) together with the
        /// variant's everest_scene for one variant id.
        /// </summary>
        public StringPair GetVizPathVariant(int templateId, int conceptId, int variantId)
        {
            var query = (from q in service.VariantPlakatVariants.AddQueryOption("cs",
                "plakat_variants/scene_path,variant/everest_scene")
                         where q.plakat_variants.pid == templateId
                         where q.plakat_variants.kid == conceptId
                         where q.variant.vid == variantId
                         select q);

            // Default result: both strings are empty. It is returned unchanged when the lookup
            // does not yield exactly one row.
            var result = new StringPair
            {
                First = string.Empty,
                Second = string.Empty,
            };

            try
            {
                // Single runs the query. Zero or several matches throw and leave the empty pair in
                // place.
                var first = query.Single();

                result = new StringPair
                {
                    First = first.plakat_variants.scene_path,
                    Second = first.variant.everest_scene,
                };
            }
            catch (InvalidOperationException)
            {
            }
            // For example, a missing variant id returns First = "" and Second = "", never null
            // strings from this method.
            return result;
        }

        /// <summary>
        /// Answers whether any search_providers row has this exact source value, fetching only ids.
        /// </summary>
        public bool HasAssetSearchConfigFromSource(string source)
        {
            var query = (from q in service.SearchProviders.AddQueryOption("cs", "search_providers/id")
                         where q.search_providers.source == source
                         select q);

            try
            {
                // ToArray materialises all matching ids. Only the count matters here.
                var rows = query.ToArray();
                return rows.Length != 0;
            }
            catch (InvalidOperationException)
            {
            }
            // Reached only when the query itself throws InvalidOperationException.
            return false;
        }

        /// <summary>
        /// Public entry point. It passes Guid.Empty as the transaction id, while the Internal
        /// variant accepts a caller's transaction id.
        /// </summary>
        public void InsertScript(string unitName, IBlob content, IBlob hash)
        {
            // Guid.Empty is stored as transaction_id on whatever InsertScriptInternal writes.
            InsertScriptInternal(unitName, content, hash, Guid.Empty);
        }

        /// <summary>
        /// Links a control scene to a template outside any caller transaction by passing
        /// Guid.Empty.
        /// </summary>
        public void InsertTemplateControlScene(int templateId, int controlSceneId)
        {
            InsertTemplateControlSceneInternal(templateId, controlSceneId, Guid.Empty);
        }

        /// <summary>
        /// Adds a template_control_scenes link (gid, cid) unless the lookup finds it. The row is
        /// tagged with transactionId so a surrounding transaction can cover it.
        /// </summary>
        public void InsertTemplateControlSceneInternal(int templateId, int controlSceneId, Guid transactionId)
        {
            // The lookup uses serviceTracking because an insert may follow on the same context.
            var query = (from q in serviceTracking.TemplateControlScenes.AddQueryOption("cs",
                "template_control_scenes/gid")
                         where q.template_control_scenes.gid == templateId
                         where q.template_control_scenes.cid == controlSceneId
                         select q);

            // When exactly one matching row exists the method does nothing. Otherwise Single
            // throws and the catch block performs the insert.
            try
            {
                // ReSharper disable once UnusedVariable
                var first = query.Single();
            }
            catch (InvalidOperationException)
            {
                // The new row carries only the two keys plus the transaction id.
                var item = new TemplateControlScenes
                {
                    template_control_scenes = new ODataServerLib.Tables.TemplateControlScenes
                    {
                        gid = templateId,
                        cid = controlSceneId,
                    },

                    transaction_id = transactionId,
                };

                // Queued on the tracking context, written by SaveChanges, then detached so later
                // calls on this context start clean.
                serviceTracking.AddToTemplateControlScenes(item);
                serviceTracking.SaveChanges();
                DetachTracking();
            }
        }

        /// <summary>
        /// Convenience wrapper that passes Guid.Empty as the transaction id to the Internal
        /// variant.
        /// </summary>
        public void InsertTemplateUpdateScriptCommand(int templateId, string commandName, int timeout)
        {
            InsertTemplateUpdateScriptCommandInternal(templateId, commandName, timeout, Guid.Empty);
        }

        /// <summary>
        /// Wrapper for the variant-level control-scene link, again with Guid.Empty as the
        /// transaction id.
        /// </summary>
        public void InsertVariantControlScene(int templateId, int controlSceneId, int conceptId, int variantId)
        {
            InsertVariantControlSceneInternal(templateId, controlSceneId, conceptId, variantId, Guid.Empty);
        }

        /// <summary>
        /// Same pattern as the template-level insert, but keyed by template, concept, variant and
        /// control scene together. All four must match for the row to count as existing.
        /// </summary>
        public void InsertVariantControlSceneInternal(int templateId, int controlSceneId, int conceptId, int variantId, Guid transactionId)
        {
            var query = (from q in serviceTracking.VariantControlScenes.AddQueryOption("cs",
                "variant_control_scenes/cid")
                         where q.variant_control_scenes.template_id == templateId
                         where q.variant_control_scenes.concept_id == conceptId
                         where q.variant_control_scenes.variant_id == variantId
                         where q.variant_control_scenes.cid == controlSceneId
                         select q);

            // A single existing match skips the insert. Any other result of Single falls into the
            // catch.
            try
            {
                // ReSharper disable once UnusedVariable
                var first = query.Single();
            }
            catch (InvalidOperationException)
            {
                // Builds the link row from all four keys, tagged with the caller's transaction id.
                var item = new VariantControlScenes
                {
                    variant_control_scenes = new ODataServerLib.Tables.VariantControlScenes
                    {
                        template_id = templateId,
                        concept_id = conceptId,
                        variant_id = variantId,
                        cid = controlSceneId,
                    },

                    transaction_id = transactionId,
                };

                // Writes the new link immediately and detaches it, so it is saved before the
                // caller's transaction commits.
                serviceTracking.AddToVariantControlScenes(item);
                serviceTracking.SaveChanges();
                DetachTracking();
            }
        }

        /// <summary>
        /// True when the template has at least one plakat_variants row under the concept.
        /// </summary>
        public bool IsTemplateInConcept(int templateId, int conceptId)
        {
            var query = from q in service.PlakatVariants.AddQueryOption("cs", "plakat_variants/kid")
                        where q.plakat_variants.pid == templateId
                        where q.plakat_variants.kid == conceptId
                        select q;

            // Count is evaluated against the query. A result of zero means the template does not
            // appear in that concept.
            return query.Count() != 0;
        }

        /// <summary>
        /// Builds a DataElement from one joined plakat_data/plakat_info/variant row, plus the
        /// template's live_update flag and the element's command text.
        /// </summary>
        public DataElement LoadDataElement(int dataNumber)
        {
            // One request fetches template name, element fields, content and the variant's stop
            // points and custom commands.
            var query = (from q in service.PlakatDataPlakatInfoVariant.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn,plakat_data/konsept,plakat_data/variant,plakat_data/description,plakat_data/saved_date,plakat_data/status,plakat_data/lib_template,plakat_data/custom_stops,plakat_data/content,variant/stop_points,variant/customcommands")
                         where q.plakat_data.dnr == dataNumber
                         select q);

            // DataNumber -1 marks "not found" for callers.
            var element = new DataElement {DataNumber = -1};

            try
            {
                // Throws InvalidOperationException unless exactly one joined row matches. The
                // outer catch turns that into the dummy element.
                var result = query.Single();
                var el = result;

                // live_update comes from generated_templates keyed by the template id (pid), which
                // is separate from the element row.
                var genQuery = (from e in service.GeneratedTemplates.AddQueryOption("cs",
                    "generated_templates/live_update")
                                where e.generated_templates.gid == el.plakat_info.pid
                                select e);

                // Defaults to 0 when the template has no generated_templates row or its value is
                // null.
                short liveUpdate = 0;
                try
                {
                    var genTmp = genQuery.Single();
                    liveUpdate = genTmp.generated_templates.live_update.GetValueOrDefault();
                }
                catch (InvalidOperationException)
                {
                }
                // Nullable columns fall back to their type defaults through GetValueOrDefault, so
                // a null status becomes 0 rather than an error.
                element = new DataElement
                {
                    DataNumber = dataNumber,

                    TemplateIdentifier =
                    {
                        Identifier = el.plakat_info.pid,
                        Text = el.plakat_info.navn,
                    },

                    ConceptIdentifier = el.plakat_data.konsept,
                    VariantIdentifier = el.plakat_data.variant,

                    Description = el.plakat_data.description,
                    SavedDate = el.plakat_data.saved_date.GetValueOrDefault(),
                    Status = el.plakat_data.status.GetValueOrDefault(),
                    LibraryElement = el.plakat_data.lib_template.GetValueOrDefault(),
                    CustomStops = el.plakat_data.custom_stops.GetValueOrDefault(),

                    Content =
                    {
                        HasValue = !string.IsNullOrEmpty(el.plakat_data.content),
                        Value = Base64ToString(el.plakat_data.content),
                    },

                    VizCommands = GetVizCommands(dataNumber),

                    StopPoints = el.variant.stop_points.GetValueOrDefault(),
                    CustomCommands = el.variant.customcommands,
                    LiveUpdate = liveUpdate,
                };
            }
            // Directly return dummy object when there is no element
            catch (InvalidOperationException)
            {
                // Only InvalidOperationException from the main lookup or from GetVizCommands lands
                // here. The inner live_update lookup has its own catch.
                return new DataElement {DataNumber = -1};
            }
           


            // Reached only after the object initializer completed for the one matching row.
            return element;
        }

        /// <summary>
        /// Returns the plakat_data_struct form data for one data number as a blob, or null when
        /// there is no unique row.
        /// </summary>
        public IBlob LoadFormData(int dataNumber)
        {


            // Only the data column is requested.
            var query = (from q in service.PlakatDataStructPlakatData.AddQueryOption("cs", "plakat_data_struct/data")
                         where q.plakat_data_struct.dnr == dataNumber
                         select q);

            try
            {
                var result = query.Single();
                // The raw column value goes through ToBlob. That conversion runs only for a single
                // matching row.
                return ToBlob(result.plakat_data_struct.data);
            }
            catch (InvalidOperationException)
            {
            }

            // Null means no form data was found for this data number.
            return null;
        }

        /// <summary>
        /// Loads a playlist by sid. Identifier stays -1 when no row matches.
        /// </summary>
        public Playlist LoadPlaylist(int playlistId)
        {
            var result = new Playlist { Identifier = -1, };

            // Enumerated with foreach rather than Single, so no matching row is not an exception.
            var query = (from q in service.TMsePlaylistXml.AddQueryOption("cs",
                "t_mse_playlist_xml/sid,t_mse_playlist_xml/description,t_mse_playlist_xml/content,t_mse_playlist_xml/saved_date")
                         where q.t_mse_playlist_xml.sid == playlistId
                         select q);

            // Each row overwrites the same fields, so with several matches the values of the last
            // one enumerated are kept.
            foreach (var r in query)
            {
                result.Identifier = r.t_mse_playlist_xml.sid;
                result.Description = r.t_mse_playlist_xml.description;
                // Content is stored encoded and returned through Base64ToString.
                result.Content = Base64ToString(r.t_mse_playlist_xml.content);
                // A null saved_date becomes DateTime's default value.
                result.SavedDate = r.t_mse_playlist_xml.saved_date.GetValueOrDefault();
            }

            // Returned even when empty, so callers must check Identifier against -1.
            return result;
        }

        /// <summary>
        /// Loads a template's design from the joined template_controls/generated_templates view.
        /// There is no catch, so a missing or duplicated template surfaces as
        /// InvalidOperationException from Single.
        /// </summary>
        public GeneratedTemplate LoadTemplateDesign(int templateId)
        {
            var query = (from q in service.TemplateControlsGeneratedTemplates.AddQueryOption("cs",
                "generated_templates/gid,generated_templates/project,generated_templates/scene_name,template_controls/controls,generated_templates/custom_logic")
                         where q.template_controls.gid == templateId
                         select q).Single();

            // Controls are converted with ToBlob, and custom_logic through Base64ToString.
            return new GeneratedTemplate
            {
                Id = query.generated_templates.gid,
                Project = query.generated_templates.project,
                SceneName = query.generated_templates.scene_name,
                Controls = ToBlob(query.template_controls.controls),

                CustomLogic = Base64ToString(query.generated_templates.custom_logic),
            };
        }

        /// <summary>
        /// Rewrites an existing plakat_data row and its dependent commands, stops and form inside
        /// one transaction. It throws when the data number is absent.
        /// </summary>
        public void OverwriteElement(DataElement element)
        {
            // Every column is requested so the tracked entity is complete when UpdateObject sends
            // it back.
            var query = (from q in serviceTracking.PlakatData.AddQueryOption("cs",
                "plakat_data/dnr,plakat_data/pid,plakat_data/konsept,plakat_data/gruppe,plakat_data/description,plakat_data/saved_date,plakat_data/variant,plakat_data/status,plakat_data/lib_template,plakat_data/custom_stops,plakat_data/content,plakat_data/thumbnail,plakat_data/default_alternatives,plakat_data/content_data")
                         where q.plakat_data.dnr == element.DataNumber
                         select q).ToArray();

            // With no row the method skips straight to the exception at the end without starting a
            // transaction.
            if (query.Any())
            {
                // The transaction id is stamped onto the row and passed to the dependent saves, so
                // RollbackTransaction can undo them as a unit.
                var transaction = StartTransaction();

                // Concept and variant names feed ContentParser. It derives default_alternatives
                // and content_data from the element content, which is passed as null when HasValue
                // is false.
                var concept = GetConcept(element.ConceptIdentifier);
                var variant = GetVariantDetails(element.TemplateIdentifier.Identifier, element.ConceptIdentifier, element.VariantIdentifier);

                var contentParser = new ContentParser(element.Content.HasValue ? element.Content.Value : null, concept.Name, variant.Identity.Text);

                var defaultAlternatives = contentParser.DefaultAlternatives;
                var contentData = contentParser.ContentData;

                // Matches are on dnr and only the first is edited.
                var item = query.First();

                item.plakat_data.pid = element.TemplateIdentifier.Identifier;
                item.plakat_data.konsept = element.ConceptIdentifier;
                item.plakat_data.variant = element.VariantIdentifier;
                item.plakat_data.description = element.Description;
                // Convert.ToInt16 throws OverflowException for values outside -32768..32767. That
                // happens before the try, so no rollback runs for it.
                item.plakat_data.status = Convert.ToInt16(element.Status);
                item.plakat_data.lib_template = Convert.ToInt16(element.LibraryElement);
                item.plakat_data.custom_stops = element.CustomStops;
                // Content stays null when the element has none. The derived fields are always
                // written with the second ToBase64 argument set to true.
                item.plakat_data.content = element.Content.HasValue ? ToBase64(element.Content.Value, false) : null;
                // The saved date is always reset to the local current time, whatever SavedDate the
                // element carried.
                item.plakat_data.saved_date = DateTime.Now;
                item.plakat_data.default_alternatives = ToBase64(defaultAlternatives, true);
                item.plakat_data.content_data = ToBase64(contentData, true);
                item.transaction_id = transaction.transaction_id;

                // Any failure in the update, the save or the dependent saves rolls back and is
                // replaced by a generic exception, which drops the original exception.
                try
                {
                    serviceTracking.UpdateObject(item);
                    serviceTracking.SaveChanges();

                    //Elementens commands
                    SaveElementCommandStopsAndForm(element, element.DataNumber, transaction);
                }
                catch (Exception)
                {
                    RollbackTransaction(transaction);
                    throw new Exception("Could not overwrite DataElement ... successfully rolled back!");
                }
                finally
                {
                    // Runs on both success and failure, so the tracking context is cleared before
                    // the changelog and commit steps.
                    DetachTracking();
                }

                // The changelog trigger runs after tracking is detached and before commit. The
                // trigger receives Guid.Empty rather than the transaction id.
                PlakatDataChangelogTrg(item, ChangeType.Update, Guid.Empty);
                CommitTransaction(transaction);

                return;
            }

            // Thrown only when no plakat_data row has this data number.
            throw new Exception("Element does not exist in database");
        }

        /// <summary>
        /// Upsert for playlists: it updates description and content when the sid exists and
        /// otherwise adds a new row.
        /// </summary>
        public void OverwritePlaylist(int playlistId, string description, string content)
        {
            var query = (from q in serviceTracking.TMsePlaylistXml.AddQueryOption("cs",
                "t_mse_playlist_xml/sid,t_mse_playlist_xml/description,t_mse_playlist_xml/content,t_mse_playlist_xml/saved_date")
                         where q.t_mse_playlist_xml.sid == playlistId
                         select q).ToArray();

            // Matching rows are materialised first so Any and First do not re-run the query.
            if (query.Any())
            {
                var item = query.First();
                item.t_mse_playlist_xml.description = description;
                // saved_date is not touched here, only description and encoded content.
                item.t_mse_playlist_xml.content = ToBase64(content, false);
                serviceTracking.UpdateObject(item);
                serviceTracking.SaveChanges();
            }
            else
            {
                // The insert branch sets description and content only, so playlistId is not
                // written into the new row.
                var item = new TMsePlaylistXml
                {
                    t_mse_playlist_xml = new ODataServerLib.Tables.TMsePlaylistXml
                    {
                        description = description,
                        content = ToBase64(content, false),
                    },
                };

                serviceTracking.AddToTMsePlaylistXml(item);
                serviceTracking.SaveChanges();
            }

            // Detaches after either branch, so the next write starts from an empty tracking
            // context.
            DetachTracking();
        }

        /// <summary>
        /// Renames a tag by id. An unknown id changes nothing and raises no error.
        /// </summary>
        public void RenameTag(int tagId, string name)
        {
            var query = (from q in serviceTracking.Tag.AddQueryOption("cs", "tag/id,tag/name,tag/updated_date")
                         where q.tag.id == tagId
                         select q).ToArray();

            if (query.Any())
            {
                var item = query.First();
                item.tag.name = name;

                // Only name is changed. updated_date is fetched but left as it was.
                serviceTracking.UpdateObject(item);
                serviceTracking.SaveChanges();
            }

            DetachTracking();
        }

        /// <summary>
        /// Renames a template in both generated_templates and plakat_info, saved together in one
        /// SaveChanges, then fires the generated-templates changelog.
        /// </summary>
        public void RenameTemplate(int templateId, string newTemplateName)
        {
            var genQuery = (from q in serviceTracking.GeneratedTemplates.AddQueryOption("cs", "generated_templates/gid,generated_templates/navn,generated_templates/project,generated_templates/scene_name,generated_templates/live_update,generated_templates/guid,generated_templates/thumbnail,generated_templates/created,generated_templates/created_by,generated_templates/modified,generated_templates/modified_by,generated_templates/custom_logic")
                            where q.generated_templates.gid == templateId
                            select q).ToArray();

            // The generated_templates row must exist. Tracking is detached before throwing so
            // nothing half-prepared stays on the context.
            if (!genQuery.Any())
            {
                DetachTracking();
                throw new InvalidOperationException("Template not found");
            }
            var genTmp = genQuery.First();
            genTmp.generated_templates.navn = newTemplateName;
            // modified_by records the connection's currentUser. The modified timestamp is not set
            // here.
            genTmp.generated_templates.modified_by = currentUser;
            serviceTracking.UpdateObject(genTmp);

            var plakatQuery = (from q in serviceTracking.PlakatInfo.AddQueryOption("cs", "plakat_info/pid,plakat_info/navn,plakat_info/info,plakat_info/icon_no,plakat_info/used,plakat_info/has_template")
                               where q.plakat_info.pid == templateId
                               select q).ToArray();

            // If the plakat_info row is missing, the generated_templates update already queued is
            // detached and never saved.
            if (!plakatQuery.Any())
            {
                DetachTracking();
                throw new InvalidOperationException("Template not found");
            }
            var plakatInfo = plakatQuery.First();
            plakatInfo.plakat_info.navn = newTemplateName;
            serviceTracking.UpdateObject(plakatInfo);

            // A single SaveChanges sends both updates, so either rename happens only once both
            // rows were found.
            serviceTracking.SaveChanges();
            DetachTracking();

            // Trigger info to GenTemp's that property has changed.
            GenTemplatesChangelogTrg(genTmp.generated_templates.gid, ChangeType.Update, Guid.Empty);
        }

        // ReSharper disable once InconsistentNaming
        public int SaveConcept(string conceptName, int used, int conceptId, string material, string defaultScene)
        {
            // -1 means a new concept, and its new id is returned. Any other id is updated and
            // returned unchanged.
            if (conceptId == -1)
            {
                // A material of "-1" is stored as null on creation. For example, ("News", 0, -1,
                // "-1", "s") creates a concept with no material.
                return CreateConcept(conceptName, material == "-1" ? null : material, defaultScene);
            }

            // The update path passes material through unchanged, including "-1".
            UpdateConcept(conceptName, used, conceptId, material, defaultScene);
            return conceptId;
        }



        /// <summary>
        /// Updates one variant row identified by template, concept and variant id. Several fields
        /// use sentinel values to mean "leave unchanged" or "clear".
        /// </summary>
        public void SaveEditedVariant(VariantInfo variantInfo)
        {
            var variantQuery =
                (from q in serviceTracking.Variant.AddQueryOption("cs", "variant/pid,variant/kid,variant/vid,variant/everest_scene,variant/name,variant/used,variant/material,variant/externalid,variant/externalname,variant/stop_points,variant/customcommands,variant/custom_id,variant/category_id")
                 where q.variant.pid == variantInfo.TemplateId
                 where q.variant.kid == variantInfo.ConceptId
                 where q.variant.vid == variantInfo.Identity.Identifier
                 select q);

            // ToArray executes the query once for the existence check, and First executes it again
            // to get the row to edit.
            if (variantQuery.ToArray().Any())
            {
                var item = variantQuery.First();
                item.variant.everest_scene = variantInfo.SceneName;
                item.variant.name = variantInfo.Identity.Text;
                item.variant.used = (short)variantInfo.Used;

                // RC-Con, set to deleted before updating with new value
                VariantExtIdChangelogTrg(item, ChangeType.Delete, Guid.Empty);

                // An ExternalId of -1 clears the column, and no Insert changelog entry follows.
                if (variantInfo.ExternalId == -1)
                {
                    item.variant.externalid = null;
                }
                else
                {
                    item.variant.externalid = variantInfo.ExternalId;

                    // RC-Con, set to insert for this new value.
                    VariantExtIdChangelogTrg(item, ChangeType.Insert, Guid.Empty);
                }

                item.variant.externalname = variantInfo.ExternalName;

                item.variant.stop_points = variantInfo.StopPoints;

                // CustomId -9999 leaves custom_id as stored. Any other value, including -1, is
                // written as it is.
                if (variantInfo.CustomId != -9999)
                {
                    item.variant.custom_id = variantInfo.CustomId;
                }
                // CategoryId -2 leaves category_id unchanged and -1 sets it to null. For example,
                // 7 is stored as (short)7, and a value above 32767 wraps in the unchecked cast.
                if (variantInfo.CategoryId != -2)
                {
                    if (variantInfo.CategoryId == -1)
                    {
                        item.variant.category_id = null;
                    }
                    else
                    {
                        item.variant.category_id = (short)variantInfo.CategoryId;
                    }
                }
                item.variant.customcommands = variantInfo.CustomCommands;

                // The changelog triggers above run before this SaveChanges writes the variant.
                serviceTracking.UpdateObject(item);
                serviceTracking.SaveChanges();
            }

            // Runs whether or not the variant existed. A missing variant is silently ignored.
            DetachTracking();
        }

        /// <summary>
        /// Inserts a new data element under a fresh id from GetNewDataId, saves its commands, stops
        /// and form in the same transaction, and returns the new id.
        /// </summary>
        public int SaveElement(DataElement e)
        {
            // As in OverwriteElement, the concept and variant lookups and content parsing happen
            // before the try, so their failures are not rolled back here.
            var transaction = StartTransaction();

            var concept = GetConcept(e.ConceptIdentifier);
            var variant = GetVariantDetails(e.TemplateIdentifier.Identifier, e.ConceptIdentifier, e.VariantIdentifier);
            var contentParser = new ContentParser(e.Content.HasValue ? e.Content.Value : null, concept.Name, variant.Identity.Text);

            var defaultAlternatives = contentParser.DefaultAlternatives;
            var contentData = contentParser.ContentData;

            // Create data entry
            var entry = new PlakatData
            {
                plakat_data = new ODataServerLib.Tables.PlakatData
                {
                    dnr = GetNewDataId(),

                    pid = e.TemplateIdentifier.Identifier,
                    konsept = e.ConceptIdentifier,
                    gruppe = null,

                    description = e.Description,
                    saved_date = e.SavedDate == ComDefaultDate ? DateTime.Now : e.SavedDate, // check if default datetime...then save it as new saved date time NOW            
                    variant = e.VariantIdentifier, // only use variant and not variant name
                    status = (short)e.Status,
                    lib_template = (short)e.LibraryElement,
                    custom_stops = e.CustomStops,
                    content = e.Content.HasValue ? ToBase64(e.Content.Value, false) : null,
                    thumbnail = null,

                    default_alternatives = ToBase64(defaultAlternatives, true),
                    content_data = ToBase64(contentData, true),
                },

                transaction_id = transaction.transaction_id,
            };

            try
            {

                // The row is written first because SaveElementCommandStopsAndForm needs the new
                // dnr that the dependent rows refer to.
                serviceTracking.AddToPlakatData(entry);
                serviceTracking.SaveChanges();

                //save stops and commands
                SaveElementCommandStopsAndForm(e, entry.plakat_data.dnr, transaction);
            }
            catch (Exception)
            {
                // Any failure undoes all rows tagged with this transaction and raises a generic
                // exception in place of the original.
                RollbackTransaction(transaction);
                throw new Exception("Could not save DataElement ... successfully rolled back!");
            }
            finally
            {
                DetachTracking();
            }

            // Here the commit precedes the changelog trigger, which reverses the order used in
            // OverwriteElement.
            CommitTransaction(transaction);

            PlakatDataChangelogTrg(entry, ChangeType.Insert, Guid.Empty);

            // The id is the value assigned from GetNewDataId before the insert.
            return entry.plakat_data.dnr;
        }
    }
}
