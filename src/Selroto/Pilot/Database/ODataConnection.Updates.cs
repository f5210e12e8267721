/*
 * Writes data through an OData service: it inserts and updates variants, playlists, tags,
 * templates, categories, channels, concepts, hosts, script units, search providers and
 * configuration parameters, subscribes to change notifications and tests connectivity. Most
 * updates follow one pattern: query serviceTracking for the matching row, with a "cs" option
 * naming the columns to fetch, change the first result, mark it with UpdateObject, call
 * SaveChanges, then call DetachTracking whether or not a row was found. Template design and
 * update-script commands are saved inside a transaction from StartTransaction, which is rolled
 * back on any failure and committed only after every step succeeds. Sentinel integers such as -1,
 * -2 and -9999 are turned into null or "no change" before they reach the tables. StartSubscribing
 * and StopSubscribing share the subscribed flag and changelogNotifier to attach and detach the
 * Stomp handlers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Services.Client;
using System.Linq;
using System.Resources;
using System.Text;
using Microsoft.Data.OData;
using ODataServerLib.Views;
using Stomp.Client;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    /// <summary>
    /// Methods that have been implemented in class as method names or property names may be wrong due to C# naming requirenments...
    /// the actual implemented methods may vary than specified in documentation.
    /// </summary>
    internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        #region IDatabaseConnection members

        /// <summary>
        /// Inserts one variant row built from variantInfo, outside any transaction, and then passes
        /// the inserted object to the changelog step.
        /// </summary>
        public void SaveNewVariant(VariantInfo variantInfo)
        {
            #region Check and/or set defaults

            // The variant id is not generated here. The caller must supply a positive id, so a
            // zero or negative identifier stops the insert before anything is sent.
            if (variantInfo.Identity.Identifier <= 0) throw new InvalidOperationException("The new variant id must be supplied in the VariantInfo structure");
            int? externalId = null;
            // A value of -1 means "no external id" and is stored as null. Any other value, for
            // example 42, is stored as 42.
            if (variantInfo.ExternalId != -1) externalId = variantInfo.ExternalId;
            short? categoryId = null;
            // Both -1 and -2 leave the category null. A value such as 5 is cast and stored as
            // category 5.
            if (variantInfo.CategoryId != -1 && variantInfo.CategoryId != -2) categoryId = (short?)variantInfo.CategoryId;
            int? stopPoints = null;
            // -1 means "no stop points" and becomes null.
            if (variantInfo.StopPoints != -1) stopPoints = variantInfo.StopPoints;

            #endregion
            // The entity wraps the table row. The custom id sentinel -9999 becomes null, and pid,
            // kid and vid tie the variant to its template, concept and its own id.
            var newVariant = new Variant
            {
                variant = new ODataServerLib.Tables.Variant
                {
                    everest_scene = variantInfo.SceneName,
                    name = variantInfo.Identity.Text,
                    used = (short)variantInfo.Used,
                    externalid = externalId,
                    externalname = variantInfo.ExternalName,
                    stop_points = stopPoints,
                    custom_id = variantInfo.CustomId != -9999 ? variantInfo.CustomId : (int?)null,
                    customcommands = variantInfo.CustomCommands,
                    pid = variantInfo.TemplateId,
                    kid = variantInfo.ConceptId,
                    vid = variantInfo.Identity.Identifier,
                    category_id = categoryId
                }
            };
            // The new object is queued on the tracking context and sent by SaveChanges.
            // DetachTracking then clears the tracked items, so later saves do not resend this one.
            serviceTracking.AddToVariant(newVariant);
            serviceTracking.SaveChanges();
            DetachTracking();
            // Runs after the save so the inserted variant exists before the change is recorded.
            // Guid.Empty marks that no transaction is involved.
            VariantExtIdChangelogTrg(newVariant, ChangeType.Insert, Guid.Empty);
        }

        /// <summary>
        /// Inserts a playlist and returns the id the service assigns to it.
        /// </summary>
        public int SavePlaylist(string descriptionValue, string contentValue)
        {
            // The XML content is stored Base64-encoded through ToBase64, not as plain text.
            var newPlaylist = new TMsePlaylistXml
            {
                t_mse_playlist_xml = new ODataServerLib.Tables.TMsePlaylistXml
                {
                    description = descriptionValue,
                    content = ToBase64(contentValue, false)
                }
            };
            serviceTracking.AddToTMsePlaylistXml(newPlaylist);
            serviceTracking.SaveChanges();
            DetachTracking();
            // sid is read only after SaveChanges, because the id comes back from the service with
            // the insert.
            return newPlaylist.t_mse_playlist_xml.sid;
        }

        /// <summary>
        /// Inserts a tag by name and returns its new id, read after the save in the same way as
        /// SavePlaylist.
        /// </summary>
        public int SaveTag(string tagName)
        {
            var newTag = new ODataServerLib.Views.Tag
            {
                tag = new ODataServerLib.Tables.Tag
                {
                    name = tagName
                }
            };
            serviceTracking.AddToTag(newTag);
            serviceTracking.SaveChanges();
            DetachTracking();
            return newTag.tag.id;
        }

        /// <summary>
        /// Upserts the template/concept row in plakat_variants, using the pair (templateId,
        /// conceptId) as the key.
        /// </summary>
        public void SaveTemplate(int templateId, int conceptId, bool used, string scenePath, string background)
        {
            // The query fetches every row for this pair. If there is more than one, only the first
            // is changed.
            var plakatVariants =
                serviceTracking.PlakatVariants
                    .AddQueryOption("cs", "plakat_variants/pid,plakat_variants/kid,plakat_variants/scene_path,plakat_variants/default_background,plakat_variants/used,plakat_variants/variant,plakat_variants/thumbnail")
                    .Where(q => q.plakat_variants.pid == templateId)
                    .Where(q => q.plakat_variants.kid == conceptId)
                    .ToArray();
            if (plakatVariants.Any())
            {
                // Only scene path, background and the used flag change. The other fetched columns,
                // such as variant and thumbnail, keep their values.
                PlakatVariants updatePlakatVariant = plakatVariants.First();
                updatePlakatVariant.plakat_variants.scene_path = scenePath;
                updatePlakatVariant.plakat_variants.default_background = background;
                // The bool is stored as a short: 1 for true, 0 for false.
                updatePlakatVariant.plakat_variants.used = (short)(used ? 1 : 0);
                serviceTracking.UpdateObject(updatePlakatVariant);
                serviceTracking.SaveChanges();
            }
            else
            {
                // With no existing row, a new one is built from the same five values and inserted.
                var newPlakatVariant = new PlakatVariants
                {
                    plakat_variants = new ODataServerLib.Tables.PlakatVariants
                    {
                        kid = conceptId,
                        pid = templateId,
                        scene_path = scenePath,
                        default_background = background,
                        used = (short)(used ? 1 : 0)
                    }
                };
                serviceTracking.AddToPlakatVariants(newPlakatVariant);
                serviceTracking.SaveChanges();
            }

            DetachTracking(); //process saved items
        }

        /// <summary>
        /// Saves a template design and everything tied to it in one transaction, and returns the
        /// template id.
        /// </summary>
        public int SaveTemplateDesign(bool createNew, GeneratedTemplate template, int conceptId, IControlSceneInfoList controlScenes, IScriptUnitList scriptUnits, UpdateInfo updateScript, int tagId)
        {
            // A new template must carry a GUID. The check runs before any transaction is started,
            // so no rollback is needed.
            if (createNew && string.IsNullOrEmpty(template.GUID)) throw new ArgumentException("No GUID supplied for the template!");
            Transaction transaction = StartTransaction();
            try
            {
                // The id from this save is written back to template.Id, and every later step uses
                // it to link rows to the template.
                template.Id = SaveTemplateDesignInternal(createNew, template, transaction.transaction_id);
                if (createNew)
                {
                    // For a new template, each control scene is upserted and then linked both to
                    // the template and to the variant under conceptId. The value 1 is passed
                    // as-is.
                    SaveTemplateToDefaultConceptInternal(template, conceptId, transaction);
                    if (controlScenes != null)
                    {
                        for (int i = 0; i < controlScenes.Count; i++)
                        {
                            ControlSceneInfo controlScene = controlScenes[i];
                            int controlSceneId = UpsertControlSceneInternal(controlScene.TemplateXml, controlScene.SceneName, controlScene.BackgroundScene, transaction.transaction_id);
                            InsertTemplateControlSceneInternal(template.Id, controlSceneId, transaction.transaction_id);
                            InsertVariantControlSceneInternal(template.Id, controlSceneId, conceptId, 1, transaction.transaction_id);
                        }
                    }
                } else
                {
                    // When editing, only the thumbnail for this concept is updated, and control
                    // scenes are upserted without new links.
                    UpdateTemplateThumbnailForConceptInternal(template, conceptId, transaction.transaction_id);
                    // The null check must come first so Count is never read on null. With Count 0
                    // or 1 the loop runs at most once, and with two or more scenes nothing is
                    // saved here.
                    if (controlScenes != null && controlScenes.Count <= 1) //controlScenes can only be added or removed if no variants are defined, in that case we need to save control scenes (must use default...)
                    {
                        for (int i = 0; i < controlScenes.Count; i++)
                        {
                            ControlSceneInfo controlScene = controlScenes[i];
                            UpsertControlSceneInternal(controlScene.TemplateXml, controlScene.SceneName, controlScene.BackgroundScene, transaction.transaction_id);
                            //there is no change to F_TEMPLATE_CONTROL_SCENE or F_VARIANT_CONTROL_SCENE (the control is already associated with the default concept)
                        }
                    }
                }
                // Update script, script units and tag link are saved for both new and edited
                // templates, in this order and in the same transaction.
                UpsertTemplateUpdateScriptInternal(template.Id, updateScript, transaction);
                UpsertUsedTemplateScriptsInternal(template.Id, scriptUnits, transaction);
                UpdateTagDataInternal(template.Id, tagId, transaction.transaction_id);
            }
            catch (Exception)
            {
                // Any failure in the steps above rolls back the whole design. The caller receives
                // a new Exception with a fixed message and no inner exception.
                RollbackTransaction(transaction);
                throw new Exception("Could not save template design ... successfully rolled back");
            }
            finally
            {
                // Tracked items are cleared on both success and failure, before the commit runs.
                DetachTracking(); //process saved items
            }
            // The commit is reached only when the try block finished without an exception.
            CommitTransaction(transaction);
            return template.Id;
        }

        /// <summary>
        /// Same default-concept save as in SaveTemplateDesign, but outside a transaction, so a null
        /// transaction is passed.
        /// </summary>
        public void SaveTemplateToDefaultConcept(GeneratedTemplate template, int conceptId)
        {
            const Transaction transaction = null; //not inside a transaction
            SaveTemplateToDefaultConceptInternal(template, conceptId, transaction);
        }

        /// <summary>
        /// Replaces all update-script commands of a template with the given actions, keeping them
        /// in list order.
        /// </summary>
        public void SaveTemplateUpdateScriptCommands(int templateId, IUpdateActionList actions)
        {
            // The transaction starts outside the try, so a failure to start it is not followed by
            // a rollback.
            Transaction transaction = StartTransaction();
            try
            {
                // The old commands are deleted and the new ones inserted in the same transaction,
                // so a failure midway rolls back to the old commands.
                DeleteUpdateScriptCommands(templateId, transaction.transaction_id);
                // Each action becomes one command row with its command text and timeout, inserted
                // in index order.
                for (int i = 0; i < actions.Count; i++)
                {
                    var action = actions[i];
                    InsertTemplateUpdateScriptCommandInternal(templateId, action.Command, action.Timeout, transaction.transaction_id);
                }
            }
            catch (Exception)
            {
                // A failure while deleting or inserting, including a null actions list, rolls back
                // and is rethrown as a generic Exception.
                RollbackTransaction(transaction);
                throw new Exception("Could not save template update script commands ... successfully rolled back");
            }
            CommitTransaction(transaction);
        }

        /// <summary>
        /// Connects changelogNotifier to the "changelog" topic and attaches the message and
        /// disconnect handlers.
        /// </summary>
        public void StartSubscribing()
        {
            // Any subscription this instance already holds is dropped first, so the handlers are
            // never attached twice.
            StopSubscribing();
            // After StopSubscribing, the notifier is still connected only if this instance had not
            // subscribed itself. In that case the method returns without subscribing, attaching
            // handlers or setting subscribed.
            if (changelogNotifier.Connected) return; //no need to connect to Stomp and subscribe...
            changelogNotifier.Connect();
            changelogNotifier.Subscribe("changelog");
            changelogNotifier.OnMessageReceived += HandleStompMessage;
            changelogNotifier.OnDisconnected += FireDisconnectedEvent;
            // The flag lets StopSubscribing tell whether it has handlers to detach.
            subscribed = true;
        }

        /// <summary>
        /// Undoes StartSubscribing in reverse order: unsubscribe, detach both handlers, disconnect,
        /// clear the flag. Without a subscription it does nothing.
        /// </summary>
        public void StopSubscribing()
        {
            if (!subscribed) return;
            changelogNotifier.Unsubscribe("changelog");
            changelogNotifier.OnMessageReceived -= HandleStompMessage;
            changelogNotifier.OnDisconnected -= FireDisconnectedEvent;
            changelogNotifier.Disconnect();
            subscribed = false;
        }

        public bool SupportsCopyTemplate()
        {
            return true;
        }

        /// <summary>
        /// Checks connectivity by reading the server's current timestamp through the untracked
        /// service.
        /// </summary>
        public void TestConnection()
        {
            var test = service.Test.AddQueryOption("cs", "test/current_timestamp");
            try
            {
                // Single throws InvalidOperationException if the query returns zero rows or more
                // than one. A year before 2000 also counts as no connectivity.
                if (test.Single().sys_current_timestamp.current_timestamp.Year < 2000) throw new InvalidOperationException("No connectivity to Viz GH REST or Viz Graphic Hub. Invalid timestamp!");
            }
            catch (InvalidOperationException e)
            {
                // Both cases reach the caller as one InvalidOperationException whose message
                // includes the inner message.
                throw new InvalidOperationException("No connectivity to Viz GH REST or Viz Graphic Hub: " + e.Message);
            }
        }

        /// <summary>
        /// Builds a text dump of the connection: type name, connection string, method and URL of
        /// lastRequestMessage, and one line for each header of that request.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(GetType());
            builder.Append("\nConnection string: ");
            builder.Append(connectionString);
            builder.Append("\nLast command: ");
            builder.Append(lastRequestMessage.Method);
            builder.Append(" ");
            builder.Append(lastRequestMessage.Url);
            foreach (KeyValuePair<string, string> header in lastRequestMessage.Headers)
            {
                builder.Append("\n");
                builder.Append(header.Key);
                builder.Append(": ");
                builder.Append(header.Value);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Renames a category and can change its channel. If no category has this id, nothing is
        /// saved.
        /// </summary>
        public void UpdateCategory(int categoryId, string categoryName, int channelId)
        {
            var categories = serviceTracking.Category
                .AddQueryOption("cs", "category/category_id,category/category_name,category/channel_id,category/created,category/created_by,category/modified,category/modified_by")
                .Where(q => q.category.category_id == categoryId)
                .ToArray();
            if (categories.Any())
            {
                ODataServerLib.Views.Category updateCategory = categories.First();
                if (channelId != -2) //-2 means don't change, -1 means "Unselected", but that is not the MSE concept terminology.
                {
                    // For example, channelId 7 is stored as 7 and -1 is stored as null.
                    if (channelId == -1) updateCategory.category.channel_id = null;
                    else updateCategory.category.channel_id = (short)channelId;
                }
                updateCategory.category.category_name = categoryName;
                serviceTracking.UpdateObject(updateCategory);
                serviceTracking.SaveChanges();
            }
            DetachTracking(); //process saved items
        }

        /// <summary>
        /// Sets the category channel, with -1 stored as null. Unlike UpdateCategory, -2 has no
        /// special meaning here and is written as -2.
        /// </summary>
        public void UpdateCategoryChannel(int categoryId, int channelId)
        {
            short? channel = null;
            if (channelId != -1) channel = (short)channelId;
            var categories = serviceTracking.Category
                .AddQueryOption("cs", "category/category_id,category/category_name,category/channel_id,category/created,category/created_by,category/modified,category/modified_by")
                .Where(q => q.category.category_id == categoryId)
                .ToArray();
            if (categories.Any())
            {
                ODataServerLib.Views.Category updateCategory = categories.First();
                updateCategory.category.channel_id = channel;
                serviceTracking.UpdateObject(updateCategory);
                serviceTracking.SaveChanges();
            }

            DetachTracking();
        }

        /// <summary>
        /// Sets the concept's used flag to 1 or 0. The active column is fetched but left unchanged.
        /// </summary>
        public void UpdateCheckedConcept(int conceptId, bool isActive)
        {
            var concepts =
                serviceTracking.Konsept
                    .AddQueryOption("cs", "konsept/kid,konsept/navn,konsept/used,konsept/active,konsept/default_material,konsept/default_scene,konsept/audit_date")
                    .Where(q => q.konsept.kid == conceptId)
                    .ToArray();
            if (concepts.Any())
            {
                Konsept concept = concepts.First();
                concept.konsept.used = (short)(isActive ? 1 : 0);
                serviceTracking.UpdateObject(concept);
                serviceTracking.SaveChanges();
            }

            DetachTracking();
        }

        /// <summary>
        /// Sets the used flag of the first plakat_variants row for this template and concept. If
        /// there is no row, nothing is saved.
        /// </summary>
        public void UpdateCheckedTemplate(int templateId, int conceptId, bool isActive)
        {
            var plakatVariants =
                serviceTracking.PlakatVariants
                .AddQueryOption("cs", "plakat_variants/pid,plakat_variants/kid,plakat_variants/scene_path,plakat_variants/default_background,plakat_variants/used,plakat_variants/variant,plakat_variants/thumbnail")
                .Where(q => q.plakat_variants.kid == conceptId)
                .Where(q => q.plakat_variants.pid == templateId)
                .ToArray();
            if (plakatVariants.Any())
            {
                PlakatVariants var = plakatVariants.First();
                var.plakat_variants.used = (short)(isActive ? 1 : 0);
                serviceTracking.UpdateObject(var);
                serviceTracking.SaveChanges();
            }
            DetachTracking();
        }

        /// <summary>
        /// Sets the used flag of the variant matched by concept, template and variant id. If there
        /// is no match, nothing is saved.
        /// </summary>
        public void UpdateCheckedVariant(int templateId, int conceptId, int variantId, bool isActive)
        {
            var variants = 
                serviceTracking.Variant
                    .AddQueryOption("cs", "variant/pid,variant/kid,variant/vid,variant/everest_scene,variant/name,variant/used,variant/material,variant/externalid,variant/externalname,variant/stop_points,variant/customcommands,variant/custom_id,variant/category_id")
                    .Where(q => q.variant.kid == conceptId)
                    .Where(q => q.variant.pid == templateId)
                    .Where(q => q.variant.vid == variantId)
                    .ToArray();
            if (variants.Any())
            {
                Variant variant = variants.First();
                variant.variant.used = (short)(isActive ? 1 : 0);
                serviceTracking.UpdateObject(variant);
                serviceTracking.SaveChanges();
            }
            DetachTracking();
        }

        /// <summary>
        /// Renames an output channel. An unknown id leaves everything unchanged.
        /// </summary>
        public void UpdateCustomChannel(int channelId, string channelName)
        {
            var channels = serviceTracking.OutputChannel
                .AddQueryOption("cs", "output_channel/channel_id,output_channel/channel_name")
                .Where(q => q.output_channel.channel_id == channelId)
                .ToArray();
            if (channels.Any())
            {
                ODataServerLib.Views.OutputChannel channel = channels.First();
                channel.output_channel.channel_name = channelName;
                serviceTracking.UpdateObject(channel);
                serviceTracking.SaveChanges();
            }

            DetachTracking(); //process saved items
        }

        /// <summary>
        /// Overwrites URI prefix, username and password of the host with this id. No row is
        /// inserted for an unknown id.
        /// </summary>
        public void UpdateHostAuthentication(int id, string uriPrefix, string username, string password)
        {
            var hosts = 
                serviceTracking.PreAuthenticatedHosts
                    .AddQueryOption("cs", "pre_authenticated_hosts/id,pre_authenticated_hosts/password,pre_authenticated_hosts/uri,pre_authenticated_hosts/username")
                    .Where(q => q.pre_authenticated_hosts.id == id)
                    .ToArray();
            if (hosts.Any())
            {
                PreAuthenticatedHosts host = hosts.First();
                host.pre_authenticated_hosts.uri = uriPrefix;
                host.pre_authenticated_hosts.username = username;
                host.pre_authenticated_hosts.password = password;
                serviceTracking.UpdateObject(host);
                serviceTracking.SaveChanges();
            }
            
            DetachTracking(); //process saved items
        }

        /// <summary>
        /// Replaces the content and hash of an existing script unit, both Base64-encoded, and sets
        /// modified_by to currentUser. An unknown unit name is skipped, not inserted.
        /// </summary>
        public void UpdateScript(string unitName, IBlob content, IBlob hash)
        {
            var scripts = 
                serviceTracking.TScriptUnits
                    .AddQueryOption("cs", "t_script_units/unitname,t_script_units/content,t_script_units/file_hash,t_script_units/created_by,t_script_units/created_date,t_script_units/modified_by,t_script_units/modified_date")
                    .Where(q => q.t_script_units.unitname == unitName)
                    .ToArray();
            if (scripts.Any())
            {
                TScriptUnits script = scripts.First();
                script.t_script_units.content = ToBase64(content.Bytes, false);
                script.t_script_units.file_hash = ToBase64(hash.Bytes, false);
                script.t_script_units.modified_by = currentUser;
                serviceTracking.UpdateObject(script);
                serviceTracking.SaveChanges();
            }
            DetachTracking();
        }

        public void UpdateSearchProvider(int id, string uri, string name, string source, bool active)
        {
            var searchProviders = 
                serviceTracking.SearchProviders
                    .AddQueryOption("cs", "search_providers/id,search_providers/name,search_providers/uri,search_providers/source,search_providers/active")
                    .Where(q => q.search_providers.id == id)
                    .ToArray();
            if (searchProviders.Any())
            {
                SearchProviders searchProvider = searchProviders.First();
                searchProvider.search_providers.uri = uri;
                searchProvider.search_providers.name = name;
                searchProvider.search_providers.source = source;
                // The bool is stored as the text "Y" or "N".
                searchProvider.search_providers.active = active ? "Y" : "N";
                serviceTracking.UpdateObject(searchProvider);
                serviceTracking.SaveChanges();
            }
            DetachTracking(); //process saved items
        }

        /// <summary>
        /// Changes the URI of only the first provider whose source matches. Other providers with
        /// the same source keep their URI.
        /// </summary>
        public void UpdateSearchProviderFromSource(string source, string uri)
        {
            var providers = 
                serviceTracking.SearchProviders
                    .AddQueryOption("cs", "search_providers/id,search_providers/name,search_providers/uri,search_providers/source,search_providers/active")
                    .Where(q => q.search_providers.source == source)
                    .ToArray();
            if (providers.Any())
            {
                SearchProviders provider = providers.First();
                provider.search_providers.uri = uri;
                serviceTracking.UpdateObject(provider);
                serviceTracking.SaveChanges();
            }
            DetachTracking(); //process saved items
        }

        /// <summary>
        /// Relinks the tag outside a transaction, marked by Guid.Empty.
        /// </summary>
        public void UpdateTagData(int templateId, int tagId)
        {
            UpdateTagDataInternal(templateId, tagId, Guid.Empty);
        }

        /// <summary>
        /// Removes all tag links of the template, then adds one link to tagId if tagId is positive.
        /// A tagId of zero or less leaves the template with no tag.
        /// </summary>
        public void UpdateTagDataInternal(int templateId, int tagId, Guid transactionId)
        {
            try //Unfortunately, we have to delete always. There may be more id pairs if an older version of the columnX template has been imported
            {
                var tagTemplates = serviceTracking.TagTemplate.AddQueryOption("cs", "tag_template/tag_id,tag_template/template_id")
                    .Where(q => q.tag_template.template_id == templateId).ToList();
                foreach (TagTemplate tagTemplate in tagTemplates)
                {
                    // All links are queued for deletion and sent by one SaveChanges. An
                    // InvalidOperationException from this step is ignored, and the method goes on
                    // to relink.
                    serviceTracking.DeleteObject(tagTemplate);
                }
                serviceTracking.SaveChanges();
            }
            catch (InvalidOperationException)
            {
            }

            // update reference
            if (tagId > 0)
            {
                IQueryable<TagTemplate> query = serviceTracking.TagTemplate.AddQueryOption("cs", "tag_template/tag_id,tag_template/template_id")
                 .Where(q => q.tag_template.template_id == templateId);
                query = query.Where(q => q.tag_template.tag_id == tagId);
                try
                {
                    // Single succeeds only when exactly one link already exists. In that case
                    // nothing is inserted and the method returns after detaching.
                    query.Single();
                    DetachTracking();
                    return;
                }
                catch (InvalidOperationException)
                {
                }
                // Reached when the lookup finds no link or more than one. Only this new row
                // carries transactionId.
                var newTagTemplate = new TagTemplate
                {
                    tag_template = new ODataServerLib.Tables.TagTemplate
                    {
                        tag_id = tagId,
                        template_id = templateId
                    },
                    transaction_id = transactionId
                };
                serviceTracking.AddToTagTemplate(newTagTemplate);
                serviceTracking.SaveChanges();
            }
            DetachTracking();
        }

        /// <summary>
        /// Updates the thumbnail outside a transaction, marked by Guid.Empty.
        /// </summary>
        public void UpdateTemplateThumbnailForConcept(GeneratedTemplate template, int conceptId)
        {
            UpdateTemplateThumbnailForConceptInternal(template, conceptId, Guid.Empty);
        }

        /// <summary>
        /// Sets the value of a configuration parameter by name, and inserts the parameter if it
        /// does not exist.
        /// </summary>
        public void UpsertConfigParameter(string parameterName, string parameterValue)
        {
            var parameters = serviceTracking.VCPParameters
                .AddQueryOption("cs", "vcp_parameters/name,vcp_parameters/value,vcp_parameters/description,vcp_parameters/xsdtype")
                .Where(q => q.vcp_parameters.name == parameterName)
                .ToArray();
            if (parameters.Any())
            {
                VCPParameters updateParm = parameters.First();
                updateParm.vcp_parameters.value = parameterValue;
                serviceTracking.UpdateObject(updateParm);
                serviceTracking.SaveChanges();
            }
            else
            {
                // A new parameter gets only its name and value. Description and xsdtype are left
                // unset.
                var newParameter = new VCPParameters
                {
                    vcp_parameters = new ODataServerLib.Tables.VCPParameters {name = parameterName, value = parameterValue}
                };
                serviceTracking.AddToVCPParameters(newParameter);
                serviceTracking.SaveChanges();
            }
            DetachTracking(); //process saved items
        }

        #endregion
    }
}
