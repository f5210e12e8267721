/*
 * Imports archived templates and their data elements into the OData service, and also holds the
 * notification and lookup helpers the connection uses. ImportTemplate inserts the template and its
 * concepts first, then writes variants, control-scene bindings, script units, the update script
 * and tags under one transaction. It commits on success and rolls back on failure. The
 * dictionaries templateIdMap, conceptIdMap, variantIdMap and tagNameToIdMap map archive ids or tag
 * names to new database ids across calls. ImportDataElement depends on them, so its template must
 * be imported first. Most writes go through serviceTracking and call DetachTracking after
 * SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ODataServerLib.Views;
using Selroto.Pilot.Database.Entities;
using Selroto.Pilot.Database.Boundary;
using Microsoft.Data.OData;
using System.Xml;

namespace Selroto.Pilot.Database
{
    internal partial class ODataConnection : Boundary.IDatabaseConnection, IDisposable, Boundary.IDatabaseNotifications, Boundary.IDatabaseArchive
    {
        /// <summary>
        /// If the script code or the URI is non-empty, this updates or adds the template's
        /// update-script row and replaces its commands; if both are empty, it deletes the entry.
        /// When the caller passes a transaction, the caller owns the commit and the rollback; when
        /// it passes null, this method starts its own transaction, commits it, or rolls it back.
        /// </summary>
        private void UpsertTemplateUpdateScriptInternal(int templateId, UpdateInfo updateScriptInfo, ODataServerLib.Views.Transaction transaction)
        {
            if (!string.IsNullOrEmpty(updateScriptInfo.ScriptCode) || !string.IsNullOrEmpty(updateScriptInfo.UpdateUri))
            {
				// The cs option lists the columns fetched; the filter keeps only rows for this
				// template.
				var updateScripts = (serviceTracking.TemplateUpdateScript
					.AddQueryOption("cs", "template_updatescript/update_script,template_updatescript/update_uri,template_updatescript/runmode,template_updatescript/template_id,template_updatescript/modified_date")
					.Where(q => q.template_updatescript.template_id == templateId)).ToArray();

                // Records whether this method owns the transaction, which decides the commit and
                // rollback below.
                bool useDefaultTransaction = transaction == null;
                var activeTransaction = transaction ?? StartTransaction();

                if (updateScripts.Any())
                {
                    // Only the first matching row is changed; any further rows for the template
                    // are left as they are.
                    var updateScript = updateScripts.First();
                    updateScript.template_updatescript.update_script = ToBase64(updateScriptInfo.ScriptCode);
                    updateScript.template_updatescript.update_uri = updateScriptInfo.UpdateUri;
                    updateScript.template_updatescript.runmode = (short)updateScriptInfo.RunMode;
                    updateScript.template_updatescript.modified_date = DateTime.Now;
                    // Tagging the row with the transaction id puts the change in the active
                    // transaction.
                    updateScript.transaction_id = activeTransaction.transaction_id;
                    serviceTracking.UpdateObject(updateScript);
                }
                else
                {
                    var templateUpdateScript = new TemplateUpdateScript
                    {
                            template_updatescript = new ODataServerLib.Tables.TemplateUpdateScript
                            {
                                template_id = templateId,
                                update_script = ToBase64(updateScriptInfo.ScriptCode),
                                update_uri = updateScriptInfo.UpdateUri,
                                runmode = (short)updateScriptInfo.RunMode,
                                modified_date = DateTime.Now
                            },
                            transaction_id = activeTransaction.transaction_id
                        };

                    serviceTracking.AddToTemplateUpdateScript(templateUpdateScript);
                }

                // Existing commands are removed before saving so the commands inserted below
                // replace them rather than add to them; the deletes belong to the same transaction.
                DeleteUpdateScriptCommands(templateId, activeTransaction.transaction_id);
                
                try
                {
                    serviceTracking.SaveChanges();

                    // A null Actions list leaves the template with no commands after the deletes;
                    // otherwise each command is inserted in list order with its timeout.
                    if (updateScriptInfo.Actions != null)
                    {
                        for (var i = 0; i < updateScriptInfo.Actions.Count; i++)
                        {
                            InsertTemplateUpdateScriptCommandInternal(templateId, updateScriptInfo.Actions[i].Command,
                                                              updateScriptInfo.Actions[i].Timeout, activeTransaction.transaction_id);
                        }
                    }
                }
                catch (Exception)
                {
                    // With a caller-supplied transaction, no rollback happens here; the caller
                    // sees the new exception and must roll back itself.
                    if (useDefaultTransaction)
                    {
                        RollbackTransaction(activeTransaction);
                    }

                    // The original exception is not attached, so its details are lost to the
                    // caller.
                    throw new Exception("Could not Upsert Template Update Script ... succesfully rolled back");
                }
                finally
                {
                    // Runs on both success and failure, after SaveChanges and the command inserts.
                    DetachTracking();
                }

                // The commit happens only after the save and every command insert have succeeded.
                if (useDefaultTransaction)
                {
                    CommitTransaction(activeTransaction);
                }
            }
            else
            {
                DeleteUpdateScriptEntry(templateId);
            }
        }

        /// <summary>
        /// Replaces the template's script links: it removes every t_template_scripts row for the
        /// template, then inserts one link per entry in usedScripts under the active transaction,
        /// following the same ownership rule as UpsertTemplateUpdateScriptInternal.
        /// </summary>
        private void UpsertUsedTemplateScriptsInternal(int templateId, IScriptUnitList usedScripts, ODataServerLib.Views.Transaction transaction)
        {
            bool useDefaultTransaction = transaction == null;
            var activeTransaction = transaction ?? StartTransaction();

			// The deletes are outside the rollback block below; only InvalidOperationException is
			// caught here, and it is rethrown after DetachTracking.
			try
			{
				var tScriptsToDelete = 	(serviceTracking.TTemplateScripts
										.AddQueryOption("cs", "t_template_scripts/template_id,t_template_scripts/unitname")
										.Where(q=> q.t_template_scripts.template_id == templateId)).ToList();

				foreach (var tScripts in tScriptsToDelete)
				{
					serviceTracking.DeleteObject(tScripts);
					// Saving inside the loop sends each delete on its own request, one per linked
					// script.
					serviceTracking.SaveChanges();
				}
			}
			catch(InvalidOperationException)
			{
				DetachTracking();
				throw;
			}
			
			// A null list leaves the template with no script links after the deletes above.
			if(usedScripts == null)
			{
				DetachTracking();
				return;
			}

            try
            {
				for (var i = 0; i < usedScripts.Count; i++)
				{
					// Each link carries the transaction id, so the links commit or roll back
					// together.
					InsertTemplateUsingUnit(templateId, usedScripts[i], activeTransaction.transaction_id);
				}
            }
            catch (Exception)
            {
                if (useDefaultTransaction)
                {
                    RollbackTransaction(activeTransaction);
                }

                throw new Exception("Could not Upsert Used Template Scripts ... succesfully rolled back");
            }
            finally
            {
                DetachTracking();
            }

            if (useDefaultTransaction)
            {
                CommitTransaction(activeTransaction);
            }
        }

        /// <summary>
        /// Adds one script-unit row and saves it at once, storing content and hash as Base64 and
        /// stamping both created_by and modified_by with currentUser. Both blobs must be non-null
        /// because their Bytes are read directly.
        /// </summary>
        private void InsertScriptInternal(string unitName, IBlob content, IBlob hash, Guid transactionId)
        {
			var script  = new TScriptUnits
			{
				t_script_units  = new ODataServerLib.Tables.TScriptUnits 
				{
                    unitname = unitName,
					content = ToBase64(content.Bytes),
					file_hash = ToBase64(hash.Bytes),
					created_by =  currentUser,
					modified_by = currentUser
				},
				transaction_id = transactionId
			};

            serviceTracking.AddToTScriptUnits(script);
            serviceTracking.SaveChanges();
            DetachTracking();
        }

        /// <summary>
        /// Raises NotificationsDisconnected with empty event args; the id, isError and info
        /// arguments are not passed on.
        /// </summary>
        private void FireDisconnectedEvent(string id, bool isError, string info)
        {
            if (NotificationsDisconnected != null)
            {
                NotificationsDisconnected(this, new NotificationsDisconnectedEventArgs());
            }
        }

        private void SendChangeNotification()
        {
            // With no subscribers, the change notification is dropped.
            if (ChangeLogUpdated != null)
            {
                ChangeLogUpdated(this, new ChangeLogUpdatedEventArgs());
            }
        }

        /// <summary>
        /// Only a frame whose Changed header is exactly "changelog" (case-sensitive) raises
        /// ChangeLogUpdated; all other frames are ignored.
        /// </summary>
        private void HandleStompMessage(string id, Stomp.Client.StompFrame frame)
        {
            if (frame.Headers.ContainsKey("Changed"))
            {
                if (frame.Headers["Changed"] == "changelog")
                {
                    SendChangeNotification();
                }
            }
        }

        /// <summary>
        /// Looks the string up in resourceTypes; an unknown key throws ArgumentException rather
        /// than returning a default.
        /// </summary>
        private ResourceType GetResourceType(string str)
        {
            if(resourceTypes.ContainsKey(str))
                return resourceTypes[str];
            else
                throw new ArgumentException("GetChangeLogFragment: ResourceType " + str + " is not suppoted!");
        }

        /// <summary>
        /// Same lookup rule as GetResourceType, against changeTypes.
        /// </summary>
        private ChangeType GetChangeType(string str)
        {
            if(changeTypes.ContainsKey(str))
                return changeTypes[str];
            else
                throw new ArgumentException("GetChangeLogFragment: ChangeType " + str + " is not suppoted!");
        }

        /// <summary>
        /// Adds two SendingRequest2 handlers to the container. Each request is recorded in
        /// lastRequestMessage and gets ghAuth as its Authorization header.
        /// </summary>
        private void InitContainer(Container cont, string ghAuth, bool useFunction = true)
        {
            cont.SendingRequest2 +=
                (sender, args) => { lastRequestMessage = args.RequestMessage; };

            cont.SendingRequest2 +=
                (sender, args) =>
                {
                    args.RequestMessage.SetHeader("Authorization", ghAuth);
                };
        }

        /// <summary>
        /// Builds an element XML for the generated template: its name is the pid and its
        /// description is navn. It holds an empty concept entry under required_alternatives and a
        /// layers entry with one ref per variant that points to that variant's control scene. It
        /// returns null if any variant's scene has no single matching control scene.
        /// </summary>
        private string CreateTemplateXML(PlakatInfoGeneratedTemplates outer, List<VariantPlakatVariantsKonsept> inner)
        {
            var stringBuilder = new StringBuilder();
            using (var xml = XmlWriter.Create(stringBuilder))
            {
                // The returned string comes from el.ToString(), not from the XmlWriter.
                var el = new XElement("element",
                    new XAttribute("name", outer.plakat_info.pid),
                    new XAttribute("description", outer.plakat_info.navn)
                    );
                var requiredAlternatives = new XElement("entry", new XAttribute("name", "required_alternatives"));
                var concept = new XElement("entry", new XAttribute("name", "concept"));
                requiredAlternatives.Add(concept);
                el.Add(requiredAlternatives);
                var layers = new XElement("entry", new XAttribute("name", "layers"));
                var xmlreflist = new XElement("one_of");
                foreach (var icomp in inner)
                {
                    var scenename = string.Empty;
                    // Normalises the scene name to begin with SCENE* and to have exactly one slash
                    // before everest_scene. For example, path News/Lower and scene L3 give
                    // SCENE*News/Lower/L3, and path SCENE*News/ with scene L3 gives SCENE*News/L3.
                    if (icomp.plakat_variants.scene_path.ToUpper().Contains("SCENE*"))
                    {
                        if (icomp.plakat_variants.scene_path.Last() == '/')
                            scenename = icomp.plakat_variants.scene_path + icomp.variant.everest_scene;
                        else
                            scenename = icomp.plakat_variants.scene_path + "/" + icomp.variant.everest_scene;
                    }
                    else
                    {
                        if (icomp.plakat_variants.scene_path.Last() == '/')
                            scenename = "SCENE*" + icomp.plakat_variants.scene_path + icomp.variant.everest_scene;
                        else
                            scenename = "SCENE*" + icomp.plakat_variants.scene_path + "/" + icomp.variant.everest_scene;
                    }

                    // Substring(6) drops the first six characters, which are SCENE* when the
                    // prefix was added above, so SCENE*News/Lower/L3 is looked up as
                    // News/Lower/L3.
                    var query = from q in service.ControlScenes.AddQueryOption("cs","control_scenes/cid") where q.control_scenes.scene_name == scenename.Substring(6) select q;
                    ControlScenes control;
                    try
                    {
                        // Single throws when there are zero or several matches; either case
                        // discards the XML built so far and makes the method return null.
                        control = query.Single();
                    }
                    catch (InvalidOperationException)
                    {
                        return null;
                    }

                    // The ref text is the fixed path prefix followed by the control scene's cid,
                    // for example a cid of 42 gives /external/pilotdb/templates/42.
                    var xmlreflistinner = new XElement("ref",
                            new XAttribute("concept", icomp.konsept.navn),
                            new XAttribute("variant", icomp.variant.name),
                            "/external/pilotdb/templates/" + control.control_scenes.cid
                        );
                    xmlreflist.Add(xmlreflistinner);
                }
                layers.Add(xmlreflist);
                el.Add(layers);
                return el.ToString();
            }
        }

        /// <summary>
        /// Imports one archived template at most once per templateIdMap lifetime. InsertTemplate
        /// and InsertConcept run before the transaction starts, so its rollback does not cover
        /// them. Every later step writes under the transaction id.
        /// </summary>
        private void ImportTemplate(Archive.Template template, IImportCallbacks callbacks)
        {
            if(!templateIdMap.ContainsKey(template.Id))
            {
                var newTemplateId = InsertTemplate(template, callbacks);
                var concepts = InsertConcept(template.TemplateConcepts);
				var transaction = StartTransaction();
				
				try
				{
					InsertConceptVariants(concepts, newTemplateId, template.Id, transaction.transaction_id);
					InsertControlSceneBindings(template.TemplateControlSceneBindings, newTemplateId, template.Id, transaction.transaction_id);
					InsertScriptUnits(template.ScriptUnits, newTemplateId, callbacks, transaction);
					InsertUpdateScript(template.UpdateScript, newTemplateId, transaction);
					InsertTags(template.Tags, newTemplateId, transaction.transaction_id);				
				}
				catch (Exception)
				{
					// After the rollback, this removes the variantIdMap keys for this template's
					// variants so that later lookups cannot resolve to rows that were rolled back.
					// Keys use archive ids, for example template 7, concept 3, variant 12 give
					// 7-3-12. conceptIdMap entries are kept.
					RollbackTransaction(transaction);
					
					foreach (var concept in concepts)
					{
						foreach (var variant in concept.Value.Variants)
						{
                            var key = template.Id + "-" + concept.Value.Concept.Id + "-" + variant.Id;
                            if(variantIdMap.ContainsKey(key))
                            {
                                variantIdMap.Remove(key);
                            }
						}
					}
					
					// The original exception is not attached to the new one.
					throw new Exception("Could not Import Template with id: " + template.Id + " ... successfully rolled back");
				}

				CommitTransaction(transaction);
                // The template id is mapped only after the commit, so a failed import is attempted
                // again on the next call.
                templateIdMap.Add(template.Id, newTemplateId);
            }
        }

		/// <summary>
		/// The template must be mapped before the concept and variant lookups, because importing it
		/// is what fills conceptIdMap and variantIdMap. A missing key throws KeyNotFoundException.
		/// </summary>
		private int ImportDataElement(Archive.Element element, IImportCallbacks callbacks)
		{		
			var newTemplateId = EnsureTemplateIsImported(element.Template, callbacks);
			var newConceptId  = conceptIdMap[element.ConceptId];
			// This key must match the archive-id form template-concept-variant used in
			// ImportTemplate.
			var newVariantId  = variantIdMap[element.TemplateId + "-" + element.ConceptId + "-" + element.VariantId];
			
			var newElement = CreateDataElement(element, newTemplateId, newConceptId, newVariantId);
			
			return SaveElement(newElement);
		}

        /// <summary>
        /// Updates every plakat_variants row for this template (pid) and concept (kid); if none
        /// exists, it adds one. All the changes go out in the single SaveChanges below.
        /// </summary>
        private void InsertConceptVariant(Archive.TemplateConcept templateConcept, int templateId, int conceptId, Guid transactionId)
		{
            var query = (from q in serviceTracking.PlakatVariants
                .AddQueryOption("cs", "plakat_variants/pid,plakat_variants/kid,plakat_variants/variant")
                    where q.plakat_variants.kid == conceptId
                    where q.plakat_variants.pid == templateId select q).ToList();

            if (query.Any())
            {
                foreach (var piv in query)
                {
                    // A null ScenePath or DefaultBackground is stored as an empty string.
                    piv.plakat_variants.scene_path = templateConcept.ScenePath ?? string.Empty;
                    piv.plakat_variants.default_background = templateConcept.DefaultBackground ?? string.Empty;
                    // Used is stored as a short, 1 for true and 0 for false.
                    piv.plakat_variants.used = (short)(templateConcept.Used ? 1 : 0);
                    piv.plakat_variants.thumbnail = ToBase64(templateConcept.Thumbnail);
                    piv.transaction_id = transactionId;
                    serviceTracking.UpdateObject(piv);
                }
            }
            else
            {
                var newItem = new PlakatVariants
                    {
                        plakat_variants = new ODataServerLib.Tables.PlakatVariants
                            {
                                pid = templateId,
                                kid = conceptId,
                                scene_path = templateConcept.ScenePath ?? string.Empty,
                                default_background = templateConcept.DefaultBackground ?? string.Empty,
                                used = (short)(templateConcept.Used ? 1 : 0),
                                thumbnail = ToBase64(templateConcept.Thumbnail)
                            },
                        transaction_id = transactionId
                    };

                serviceTracking.AddToPlakatVariants(newItem);
            }

            serviceTracking.SaveChanges();
            DetachTracking();
        }

        /// <summary>
        /// Matches tag names case-insensitively. If exactly one row matches, its name is rewritten
        /// to the given casing (an existing NEWS becomes News) and its id is returned. Otherwise a
        /// new tag is added and its id is read from the entity after SaveChanges.
        /// </summary>
        private int UpsertTag(string tag)
        {
			var upperTag = tag != null ? tag.ToUpper() : null;
			var query = from q in serviceTracking.Tag.AddQueryOption("cs","tag/id,tag/name") where q.tag.name.ToUpper() == upperTag select q;
            try
            {
                // Single throws InvalidOperationException for no match or several matches, and
                // either case falls through to the insert. An InvalidOperationException from the
                // update's SaveChanges also falls through.
                var newItem = query.Single();
                newItem.tag.name = tag;
                serviceTracking.UpdateObject(newItem);
                serviceTracking.SaveChanges();
           
                DetachTracking();

                return newItem.tag.id;
            }
            catch (InvalidOperationException)
            {}

            var newTag = new ODataServerLib.Views.Tag
            {
                tag = new ODataServerLib.Tables.Tag { name = tag }
            };

            serviceTracking.AddToTag(newTag);
            serviceTracking.SaveChanges();
            
            DetachTracking();

            return newTag.tag.id;
        }

        /// <summary>
        /// Updates the variant that matches template, concept and a case-insensitive name, or
        /// inserts it with Identity.Identifier as vid. An update leaves vid and name unchanged.
        /// Both paths log the change as ChangeType.Insert.
        /// </summary>
        private void UpsertVariant(VariantInfo variantInfo, Guid transactionId)
        {
            // The identifier must be positive, so 0 or a negative value throws before any query
            // runs.
            if (variantInfo.Identity.Identifier <= 0)
            {
                throw new InvalidOperationException("The new variant id must be supplied in the VariantInfo structure");
            }
            int? externalId = null;
            // -1 is the sentinel for no external id and becomes null; StopPoints uses the same
            // rule.
            if (variantInfo.ExternalId != -1)
            {
                externalId = variantInfo.ExternalId;
            }
            int? stoppoints = null;
            if (variantInfo.StopPoints != -1)
            {
                stoppoints = variantInfo.StopPoints;
            }
            short? variantCategory = null;
			// Both -1 and -2 mean no category and store null; for example 5 is stored as short 5.
			if (variantInfo.CategoryId != -1 && variantInfo.CategoryId != -2)
            {
                variantCategory = (short)variantInfo.CategoryId;
            }
			var upperName = variantInfo.Identity.Text != null ? variantInfo.Identity.Text.ToUpper() : null;

			var query =	 		from q in serviceTracking.Variant.AddQueryOption("cs","variant/kid,variant/pid,variant/vid,variant/everest_scene,variant/name,variant/used,variant/externalid,variant/externalname,variant/stop_points,variant/customcommands,variant/custom_id,variant/category_id") 
			where q.variant.pid == variantInfo.TemplateId
			where q.variant.kid == variantInfo.ConceptId
			where q.variant.name.ToUpper() == upperName select q;

			try
			{
				// No match or several matches make Single throw, which sends control to the insert
				// branch; an InvalidOperationException from the update's SaveChanges does the
				// same.
				var newItem = query.Single();
				newItem.variant.everest_scene = variantInfo.SceneName;
				newItem.variant.used = (short)variantInfo.Used;
				newItem.variant.stop_points = stoppoints;
				newItem.variant.customcommands =  variantInfo.CustomCommands;
				newItem.variant.custom_id = variantInfo.CustomId;
				newItem.variant.category_id = variantCategory;
				newItem.variant.externalid = externalId;
				newItem.variant.externalname = variantInfo.ExternalName;
				newItem.transaction_id = transactionId;
				
				serviceTracking.UpdateObject(newItem);
				serviceTracking.SaveChanges();					   
				DetachTracking();
                // The update path also records ChangeType.Insert.
                VariantExtIdChangelogTrg(newItem, ChangeType.Insert, transactionId);
			}
			catch (InvalidOperationException)
			{	
				var newItem = new Variant
				{
					variant = new ODataServerLib.Tables.Variant 
					{
						pid = variantInfo.TemplateId,
						kid = variantInfo.ConceptId,
						vid = variantInfo.Identity.Identifier,
						everest_scene = variantInfo.SceneName,
						name = variantInfo.Identity.Text,
						used = (short)variantInfo.Used,
						stop_points = stoppoints,
						customcommands =  variantInfo.CustomCommands,
						custom_id = variantInfo.CustomId,
						category_id = variantCategory,
						externalid = externalId,
						externalname = variantInfo.ExternalName
					},
					transaction_id = transactionId
				};
				
				serviceTracking.AddToVariant(newItem);
				serviceTracking.SaveChanges();
                VariantExtIdChangelogTrg(newItem, ChangeType.Insert, transactionId);
				DetachTracking();
			}
        }

        /// <summary>
        /// Compares the upper-cased column with categoryName unchanged, so the name matches only if
        /// the caller passes it upper-cased: SPORT finds Sport, but Sport finds nothing. No match,
        /// or several matches, returns an empty Category. A null channel_id becomes 0.
        /// </summary>
        private Entities.Category GetCategoryByName(string categoryName)
		{
            var result = new Entities.Category();
			var query = from q in serviceTracking.Category.AddQueryOption("cs","category/category_id,category/category_name,category/channel_id") where q.category.category_name.ToUpper() == categoryName select q;
			try
			{
                var row = query.Single();
				result.CategoryIdentity = new IdentifiedText {Identifier = row.category.category_id, Text = row.category.category_name};
				result.ChannelIdentifier = row.category.channel_id.GetValueOrDefault();
			}
			catch(InvalidOperationException){}
			
			return result;
		}

        /// <summary>
        /// Loads all concepts through GetConcepts(false, false) and returns the first whose name
        /// equals the argument exactly, case-sensitively.
        /// </summary>
        private Concept GetConceptByName(string name)
        {
            var concepts = GetConcepts(false, false);

            for (var i = 0; i < concepts.Count; ++i)
            {
                if(concepts[i].Name.Equals(name))
                    return concepts[i];
            }

            // When nothing matches, an empty Concept is returned whose Id is below 1, which
            // InsertConcept treats as new.
            return new Concept();
        }

        /// <summary>
        /// Looks up an existing template by GUID. If one exists and the callback declines to
        /// overwrite it, NotSupportedException aborts the import. Otherwise the template is saved
        /// with Guid.Empty as its transaction id, so it is not part of the import transaction.
        /// </summary>
        private int InsertTemplate(Archive.Template template, IImportCallbacks callbacks)
        {
            GeneratedTemplate existingTemplate;
            if(CheckTemplateExists(template.Guid, out existingTemplate))
            {
                if(!callbacks.ShouldOverwriteTemplate(existingTemplate, template))
                    throw new NotSupportedException();
            }

            // An Id of 0 means CheckTemplateExists found nothing, which makes the first argument
            // true so the template is saved as new; otherwise the existing Id is overwritten.
            return SaveTemplateDesignInternal(existingTemplate.Id == 0, new GeneratedTemplate
            {
                Id = existingTemplate.Id,
                TemplateName = template.Name,
                Project = template.Project,
                SceneName = template.SceneName,
                LiveUpdate = template.LiveUpdate,
                GUID = template.Guid,
                Thumbnail = ToBlob(template.Thumbnail),
                Created = template.Created,
                CreatedBy = template.CreatedBy,
                Modified = template.Modified,
                ModifiedBy = template.ModifiedBy,
                CustomLogic = template.CustomLogic,
                Controls = ToBlob(template.TemplateStructure),
				TemplateXml = template.TemplateXml
            }, Guid.Empty);
        }

        /// <summary>
        /// Keys the result by the new concept id. If two archive concepts resolve to the same id,
        /// Dictionary.Add throws ArgumentException.
        /// </summary>
        private Dictionary<int, Archive.TemplateConcept> InsertConcept(IEnumerable<Archive.TemplateConcept> templateConcepts)
        {
            var result = new Dictionary<int, Archive.TemplateConcept>();

            foreach (var item in templateConcepts)
            {
                result.Add(InsertConcept(item.Concept), item);
            }

            return result;
        }

        /// <summary>
        /// For each concept, this first updates or adds its plakat_variants row, then inserts its
        /// variants. The archive template and concept ids are passed along, since they form the
        /// variantIdMap keys used in ImportTemplate and ImportDataElement.
        /// </summary>
        private void InsertConceptVariants(Dictionary<int, Archive.TemplateConcept> concepts, int templateId, int oldTemplateId, Guid transactionId)
        {
            foreach (var concept in concepts)
            {
                InsertConceptVariant(concept.Value, templateId, concept.Key, transactionId);
                InsertVariant(concept.Value.Variants, templateId, concept.Key, oldTemplateId, concept.Value.Concept.Id, transactionId);
            }
        }

        /// <summary>
        /// Each binding's control scenes are inserted before the binding itself. A BindingType
        /// matching neither case gets only its control scenes.
        /// </summary>
        private void InsertControlSceneBindings(IEnumerable<Archive.ControlSceneBinding> controlSceneBindings, int templateId, int oldTemplateId, Guid transactionId)
        {
            foreach (var item in controlSceneBindings)
            {
                InsertControlScenes(item.ControlScenes, transactionId);

                switch (item.BindingType)
                {
                    case Archive.BindingType.TemplateControlScenes:
                        InsertTemplateControlScenes(templateId, item, transactionId);
                        break;
                    case Archive.BindingType.VariantControlScene:
                        InsertVariantControlScenes(templateId, item, oldTemplateId, transactionId);
                        break;
                }
            }
        }

		/// <summary>
		/// Saves each archive script unit immediately, then makes the collected list the template's
		/// script links, using the import transaction so UpsertUsedTemplateScriptsInternal does not
		/// commit on its own.
		/// </summary>
		private void InsertScriptUnits(IEnumerable<Archive.ScriptUnit> scriptUnits, int templateId, IImportCallbacks callbacks, ODataServerLib.Views.Transaction transaction)
		{
			var scriptUnitsList = ListTypes.Create<IScriptUnitList>();
			
			foreach(var scriptUnit in scriptUnits)
			{
				var newScriptUnit = new ScriptUnit
				{
					Content = ToBlob(scriptUnit.Content),
					FileHash = ToBlob(scriptUnit.FileHash),
					Name = scriptUnit.UnitName,
					CreatedBy = scriptUnit.CreatedBy,
					CreatedDate = scriptUnit.CreatedDate,
					ModifiedBy = scriptUnit.ModifiedBy,
					ModifiedDate = scriptUnit.ModifiedDate
				};

				// Only name, content and hash are passed on; the stored created_by and modified_by
				// come from currentUser, not from the archive.
				InsertScriptInternal(newScriptUnit.Name, newScriptUnit.Content, newScriptUnit.FileHash, transaction.transaction_id);
				scriptUnitsList.Add(newScriptUnit);
			}
			
			UpsertUsedTemplateScriptsInternal(templateId, scriptUnitsList, transaction);
		}
		
		private void InsertUpdateScript(Archive.TemplateUpdateScript updateScript, int templateId, ODataServerLib.Views.Transaction transaction)
		{
			// A null update script leaves any existing update-script row untouched.
			if(updateScript == null)
				return;

			var updateActionList = ListTypes.Create<IUpdateActionList>();

			foreach (var action in updateScript.Commands)
			{
				updateActionList.Add(new UpdateAction
				{
					Command = action.Command,
					Timeout = action.Timeout
				});
			}

			// The import transaction is passed on, so the inner method neither commits nor rolls
			// back.
			UpsertTemplateUpdateScriptInternal(templateId, new UpdateInfo
			{
				 RunMode = updateScript.RunMode,
				 ScriptCode = updateScript.UpdateScript,
				 UpdateUri = updateScript.UpdateUri,
				 Actions = updateActionList
			}, transaction
			);
		}
		
		private void InsertTags(IEnumerable<string> tags, int templateId, Guid transactionId)
		{
			// tagNameToIdMap means each tag name is upserted only once across imports; the link to
			// the template is still written for every tag.
			foreach(var tag in tags)
			{
				if(!tagNameToIdMap.ContainsKey(tag))
				{
					tagNameToIdMap[tag] = UpsertTag(tag);
				}
				
				var tagId = tagNameToIdMap[tag];
				UpdateTagDataInternal(templateId, tagId, transactionId);
			}
		}

		/// <summary>
		/// ImportTemplate does nothing when the template is already mapped, so the lookup always
		/// reads the id from the first successful import.
		/// </summary>
		private int EnsureTemplateIsImported(Archive.Template template, IImportCallbacks callbacks)
		{
			ImportTemplate(template, callbacks);
		    return templateIdMap[template.Id];
		}

		/// <summary>
		/// Converts an archive element to a DataElement using the new ids. A null TemplateContent
		/// gives empty content with HasValue false, and so does an empty byte array. A null Vizcmd
		/// becomes an empty string.
		/// </summary>
		private DataElement CreateDataElement(Archive.Element element, int templateId, int conceptId, int variantId)
		{
			var content = element.TemplateContent != null ? System.Text.Encoding.UTF8.GetString(element.TemplateContent) : string.Empty;
			var optionalContent = new OptionalString { Value  = content, HasValue = !string.IsNullOrEmpty(content) };

            var vizcmd  = element.Vizcmd != null ? System.Text.Encoding.UTF8.GetString(element.Vizcmd) : string.Empty;


            return new DataElement
			{
                TemplateIdentifier = new IdentifiedText { Identifier = templateId },
                ConceptIdentifier = conceptId,
				SavedDate = element.SaveDate,
				VariantIdentifier = variantId,
				Description = element.InstanceName,
				CustomStops = element.CustomStops,
				LibraryElement = ToInt32(element.LibraryElement),
				Status  =  element.Status,
				FormData = ToBlob(element.InstanceStructure),
				VizCommands = vizcmd,
				Content = optionalContent
			};
		}

        #region Private methods

        /// <summary>
        /// Fetches all generated templates through GetGeneratedTemplates(-1, false) and scans them
        /// for an exact GUID match. When none matches, it returns false and sets a new
        /// GeneratedTemplate, whose Id InsertTemplate compares with 0.
        /// </summary>
        private bool CheckTemplateExists(string guid, out GeneratedTemplate existingTemplate)
        {
            var list = EntityLists.ToArray(GetGeneratedTemplates(-1, false)).Cast<GeneratedTemplate>();
            foreach (var item in list)
            {
                if (item.GUID == guid)
                {
                    existingTemplate = item;
                    return true;
                }
            }
            existingTemplate = new GeneratedTemplate();
            return false;
        }

        #endregion

        /// <summary>
        /// Returns the cached id when the archive concept was already imported. Otherwise it reuses
        /// a concept with the same name, for example one with Id 4 is saved with 4. If no concept
        /// has that name, it passes -1, which makes SaveConcept create a new one. Either way, the
        /// result is cached in conceptIdMap.
        /// </summary>
        private int InsertConcept(Archive.Concept concept)
        {
            if (conceptIdMap.ContainsKey(concept.Id))
            {
                return conceptIdMap[concept.Id];
            }
            var conceptExist = GetConceptByName(concept.Name);

            var id = conceptExist.Id < 1 ? -1 : conceptExist.Id;

            var newId = SaveConcept(concept.Name, concept.Used, id, concept.DefaultMaterial, concept.DefaultScene);
            conceptIdMap.Add(concept.Id, newId);
            return newId;
        }
    }
}
