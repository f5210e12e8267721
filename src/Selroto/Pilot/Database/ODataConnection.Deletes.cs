/*
 * Deletes, looks up, exports and imports template and element records through OData query
 * contexts. Each delete builds a LINQ query on `serviceTracking`, turns the query into a list,
 * marks every row with DeleteObject and sends all of them in one SaveChanges call.
 * `DetachTracking` then clears the context. Some deletes then call a changelog trigger for each
 * removed row. Lookups and counts query `service` instead, and the export methods build `Element`
 * and `Template` objects from several loaders. `ImportAsync` imports all templates before any
 * element on a background task and records how each original id maps to its new id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ODataServerLib.Views;
using Selroto.Pilot.Database.Archive;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database {

    internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive {
        /// <summary>
        /// A value of -1 for templateId or conceptId turns that filter off. Library templates
        /// (lib_template == 1) are never deleted, and only rows saved strictly before savedBefore
        /// qualify. With templateId 5 and conceptId -1, every non-library row of template 5 older
        /// than the cutoff goes, in any concept. GetAffectedByDeleteCount uses the same filters, so
        /// its count matches what this removes.
        /// </summary>
        public void DeleteDataElements(int templateId, int conceptId, DateTime savedBefore) {
            IQueryable<PlakatData> query = serviceTracking.PlakatData.AddQueryOption("cs", "plakat_data/dnr");
            if (templateId != -1) {
                query = from q in query where q.plakat_data.pid == templateId select q;
            }
            if (conceptId != -1) {
                query = from q in query where q.plakat_data.konsept == conceptId select q;
            }
            query = from q in query where q.plakat_data.lib_template != 1 where q.plakat_data.saved_date < savedBefore select q;
            // The query is read into an array so the same entities can still be passed to the
            // changelog trigger after the save and the detach.
            var plakatDatas = query.ToArray();
            foreach (var d in plakatDatas)
                serviceTracking.DeleteObject(d);
            this.serviceTracking.SaveChanges();
            DetachTracking();
            // Changelog entries are written only after SaveChanges has returned, so a failed save
            // raises no delete notifications.
            foreach (var d in plakatDatas)
                PlakatDataChangelogTrg(d, ChangeType.Delete, Guid.Empty);
        }

        /// <summary>
        /// Removes the plakat_info rows for the template. An InvalidOperationException from the
        /// query or the save is ignored, and the context is detached in both cases. The body is the
        /// same as DeleteTemplateTypes, but no status is returned.
        /// </summary>
        public void DeleteTemplate(int templateId)
        {
            try
            {
                var query = from q in serviceTracking.PlakatInfo.AddQueryOption("cs", "plakat_info/pid") where q.plakat_info.pid == templateId select q;
                foreach (var d in query.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException){}
            DetachTracking();
        }


        /// <summary>
        /// Returns 1 on success and 0 when the query, the save or a changelog call throws
        /// InvalidOperationException. The finally block detaches the context on both paths. If no
        /// row matches the id, the method still returns 1.
        /// </summary>
        public int DeleteGenTemplate(int templateId) {
            try {
                var query = from q in serviceTracking.GeneratedTemplates.AddQueryOption("cs", "generated_templates/gid") where q.generated_templates.gid == templateId select q;
                var toDel = query.ToList();
                foreach (var d in toDel)
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
                // Each changelog entry is keyed by the gid of the deleted row.
                foreach (var d in toDel)
                    GenTemplatesChangelogTrg(d.generated_templates.gid, ChangeType.Delete, Guid.Empty);
            } catch (InvalidOperationException) {
                return 0;
            } finally {
                DetachTracking();
            }
            return 1;
        }

        /// <summary>
        /// Uses the same query, delete, save and detach steps as the other single-key deletes, and
        /// ignores InvalidOperationException.
        /// </summary>
        public void DeleteHostAuthentication(int id)
        {
            try
            {
                var query = from q in serviceTracking.PreAuthenticatedHosts.AddQueryOption("cs", "pre_authenticated_hosts/id") where q.pre_authenticated_hosts.id == id select q;
                foreach (var d in query.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException){}
            DetachTracking();
        }

        public void DeletePlaylist(int playlistId)
        {
            try
            {
                var query = from q in serviceTracking.TMsePlaylistXml.AddQueryOption("cs", "t_mse_playlist_xml/sid") where q.t_mse_playlist_xml.sid == playlistId select q;
                foreach (var d in query.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException){}
            DetachTracking();
        }

        /// <summary>
        /// Works in two phases. The t_template_scripts rows that name the unit are removed first,
        /// and only then the t_script_units rows. If the first phase fails, the method detaches and
        /// returns, so the unit itself is kept while its template script rows could not be removed.
        /// </summary>
        public void DeleteScriptUnit(string unitName)
        {
            try
            {
                var query = from q in serviceTracking.TTemplateScripts.AddQueryOption("cs", "t_template_scripts/template_id") where q.t_template_scripts.unitname == unitName select q;
                foreach (var d in query.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException) { DetachTracking(); return; }
            try
            {
                // The second query runs on the context after the first phase's save, so it only
                // proceeds when that save did not throw.
                var query2 = from q in serviceTracking.TScriptUnits.AddQueryOption("cs", "t_script_units/unitname") where q.t_script_units.unitname == unitName select q;
                foreach (var d in query2.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException){}
            DetachTracking();    
        }

        public void DeleteSearchProvider(int id)
        {
            try
            {
                var query = from q in serviceTracking.SearchProviders.AddQueryOption("cs", "search_providers/id") where q.search_providers.id == id select q;
                foreach (var d in query.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException){}
            DetachTracking();
        }

        public void DeleteTag(int id)
        {
            try
            {
                var query = from q in serviceTracking.Tag.AddQueryOption("cs", "tag/id") where q.tag.id == id select q;
                foreach (var d in query.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException){}
            DetachTracking();
        }

        /// <summary>
        /// A row is removed only when both the concept id (kid) and the template id (pid) match.
        /// Only the link between them in plakat_variants is deleted.
        /// </summary>
        public void DeleteTemplateFromConcept(int conceptId, int templateId)
        {
            try
            {
                var query = from q in serviceTracking.PlakatVariants.AddQueryOption("cs", "plakat_variants/pid") where q.plakat_variants.kid == conceptId where q.plakat_variants.pid == templateId select q;
                foreach (var d in query.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException){}
            DetachTracking();
        }

        /// <summary>
        /// Runs the same plakat_info delete as DeleteTemplate but reports the outcome: 0 when
        /// InvalidOperationException was caught, otherwise 1. The finally block detaches in either
        /// case.
        /// </summary>
        public int DeleteTemplateTypes(int templateId)
        {
            try
            {
                var query = from q in serviceTracking.PlakatInfo.AddQueryOption("cs", "plakat_info/pid") where q.plakat_info.pid == templateId select q;
                foreach (var d in query.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException){return 0;}
            finally
            {
                DetachTracking();
            }
            return 1;
        }

        public void DeleteUpdateScriptCommands(int templateId)
        {
            // The public overload deletes with an empty transaction id.
            DeleteUpdateScriptCommands(templateId, Guid.Empty);
        }

        /// <summary>
        /// The deletes carry the transaction ID, so a rollback of that transaction restores the
        /// commands.
        /// </summary>
        private void DeleteUpdateScriptCommands(int templateId, Guid transactionId)
        {
            try
            {
                var query = from q in serviceTracking.TemplateUpdateScriptCommand.AddQueryOption("cs", "template_updatescript_command/template_id") where q.template_updatescript_command.template_id == templateId select q;
                foreach (var d in query.ToList())
                {
                    d.transaction_id = transactionId;
                    serviceTracking.DeleteObject(d);
                }
                serviceTracking.SaveChanges();
            }
            catch(InvalidOperationException){}
            DetachTracking();
        }

        public void DeleteVariant(int templateId, int conceptId, int variantId)
        {
            try
            {
                // A variant row must match all three ids (concept, template and variant) to be
                // deleted.
                var query = from q in serviceTracking.Variant.AddQueryOption("cs", "variant/vid") where q.variant.kid == conceptId where q.variant.pid == templateId where q.variant.vid == variantId select q;
                var toDel = query.ToList();
                foreach (var d in toDel)
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
                // A changelog entry is written for each deleted variant after the save succeeds.
                foreach (var d in toDel)
                    VariantExtIdChangelogTrg(d, ChangeType.Delete, Guid.Empty);
            }
            catch(InvalidOperationException){}
            DetachTracking();
        }

        /// <summary>
        /// Disconnects the changelog notifier only when it reports a connection, so disposing an
        /// unconnected instance does nothing.
        /// </summary>
        public void Dispose() {
            if (changelogNotifier.Connected) {
                changelogNotifier.Disconnect();
            }
        }

        public bool ElementExists(string dataName, int ignoreId) {
            // Only the stored description is upper-cased, so dataName must already be upper-case
            // to match. For example, "News" never matches, because descriptions compare as "NEWS".
            IQueryable<PlakatData> query = (from q in this.service.PlakatData.AddQueryOption("cs", "plakat_data/dnr") where q.plakat_data.description.ToUpper().Equals(dataName) select q);
            // An ignoreId greater than zero excludes that dnr from the check. A value of zero or
            // less excludes nothing.
            if (ignoreId > 0) {
                query = from q in query where q.plakat_data.dnr != ignoreId select q;
            }
            return query.Count() != 0;
        }

        /// <summary>
        /// Loads the element and converts its content and viz commands into blobs. Each ToBlob call
        /// is given a flag saying whether a value is present. A blank viz command string counts as
        /// absent. A null blob or form pack leaves the matching byte field null, and the nested
        /// template is exported from the element's template identifier.
        /// </summary>
        public Element ExportElement(int dnr) {
            DataElement dataElement = this.LoadDataElement(dnr);
            int templateIdentifier = dataElement.TemplateIdentifier.Identifier;
            var templateContent = ToBlob(dataElement.Content.Value, dataElement.Content.HasValue);
            var vizCommandContent = ToBlob(dataElement.VizCommands, !string.IsNullOrWhiteSpace(dataElement.VizCommands));
            var formPack = LoadFormData(dataElement.DataNumber);
           
            return new Element {
                Template = ExportTemplate(templateIdentifier),
                TemplateId = templateIdentifier,
                ConceptId = dataElement.ConceptIdentifier,
                VariantId = dataElement.VariantIdentifier,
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

        /// <summary>
        /// Copies the generated template's fields onto a new Template and then adds the thumbnail,
        /// controls, control XML, update script, tags, script units, scene bindings and concepts. A
        /// null CustomLogic or missing control XML becomes an empty string, and a missing thumbnail
        /// or control blob becomes null.
        /// </summary>
        public Template ExportTemplate(int templateId) {
            var result = new Template();
            var gt = this.GetGeneratedTemplate(templateId);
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
            result.CustomLogic = gt.CustomLogic ?? string.Empty;
            var thumb = GetTemplateThumb(templateId);
            result.Thumbnail = thumb == null ? null : thumb.Bytes;
            var controls = this.GetTemplateControls(templateId);
            result.TemplateStructure = controls.Controls == null ? null : controls.Controls.Bytes;

            var controlXml = this.GetTemplateControlXml(templateId);
            result.TemplateXml = controlXml.HasValue ? controlXml.Value : string.Empty;
            result.UpdateScript = this.GetTemplateUpdateScript(templateId);
            result.Tags = this.GetTagList(templateId);
            result.ScriptUnits = this.GetScriptUnitsUsedByTemplate(templateId);
            result.TemplateControlSceneBindings = this.GetControlSceneBindings(templateId);
            result.TemplateConcepts = this.GetTemplateConcepts(templateId);
            return result;
        }
        /// <summary>
        /// The argument checks run before the task starts, so a null argument throws to the caller
        /// at once and not inside the returned task. The token is also passed to StartNew, so a
        /// token that is already cancelled stops the task before its body runs.
        /// </summary>
        public System.Threading.Tasks.Task<DatabaseImportResult> ImportAsync(IList<Element> elements, IList<Template> templates, IImportCallbacks callbacks, IProgress<DatabaseImportProgress> progress, System.Threading.CancellationToken token) {
            if (elements == null) {
                throw new ArgumentNullException("elements");
            }
            if (templates == null) {
                throw new ArgumentNullException("templates");
            }
            if (callbacks == null) {
                throw new ArgumentNullException("callbacks");
            }
            if (progress == null) {
                throw new ArgumentNullException("progress");
            }
            var result = System.Threading.Tasks.Task<DatabaseImportResult>.Factory.StartNew(() => {
                var templateLookup = new Dictionary<int, int>();
                var elementLookup = new Dictionary<int, int>();
                // total is a float, so current / total is floating-point division and not integer
                // division. With 2 templates and 3 elements, progress is reported as 0, 20, 40, 60
                // and 80 percent, then 100 at the end.
                float total = elements.Count + templates.Count;
                int current = 0;
                foreach (var t in templates)
                {
                    progress.Report(new DatabaseImportProgress((current / total) * 100f, string.Format("Importing template {0} GraphicHub", t.Name)));
                    // A template id that appears twice in the input is imported only once. The
                    // counter still advances for the duplicate, so progress stays in step with the
                    // list.
                    if (!templateLookup.ContainsKey(t.Id)) {
                        this.ImportTemplate(t, callbacks);
                        // Cancellation is checked after each template import. An import already
                        // running therefore finishes before the task stops.
                        token.ThrowIfCancellationRequested();
                        // The new id is read from templateIdMap under the original id after
                        // ImportTemplate has run. If no entry exists for that id, the indexer
                        // throws KeyNotFoundException.
                        templateLookup.Add(t.Id, templateIdMap[t.Id]);
                    }
                    ++current;
                }
                // Elements are imported after every template, and their progress continues from
                // the template count.
                foreach (var element in elements)
                {
                    progress.Report(new DatabaseImportProgress((current / total) * 100f, string.Format("Importing element {0} GraphicHub", element.InstanceName)));
                    // Here the check comes before each element import, so a cancellation stops the
                    // task before the next element is written.
                    token.ThrowIfCancellationRequested();
                    if (!elementLookup.ContainsKey(element.InstanceId)) {
                        int newId = this.ImportDataElement(element, callbacks);
                        elementLookup.Add(element.InstanceId, newId);
                    }
                    ++current;
                }
                progress.Report(new DatabaseImportProgress(100f, string.Format("Imported {0} template and {1} elements to GraphicHub.", templates.Count, elements.Count)));
                // The result carries both maps from original ids to new ids: one for templates and
                // one for elements.
                return new DatabaseImportResult(templateLookup, elementLookup);
            }, token);
            result.ContinueWith(
                antecedent => {
                    var e = antecedent.Exception;
                },
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnCanceled);
            return result;
        }

        /// <summary>
        /// Returns a DataElement with only DataNumber set. The value is -1 when nothing matches or
        /// InvalidOperationException is raised. In the ignoreCase path only the stored description
        /// is upper-cased, so dataName must be upper-case to match.
        /// </summary>
        public DataElement FindDataElement(string dataName, bool ignoreCase) {
            IQueryable<VariantPlakatData> query = service.VariantPlakatData.AddQueryOption("cs", "plakat_data/dnr,plakat_data/saved_date");
            if (ignoreCase) {
                query = from q in query where q.plakat_data.description.ToUpper().Equals(dataName) select q;
            } else {
                query = from q in query where q.plakat_data.description == dataName select q;
            }

            var result = new DataElement() { DataNumber = -1 };
            try {
                // The rows are sorted by saved_date after ToList. When several elements share the
                // description, the newest one wins.
                var dataElement = query.ToList().OrderByDescending(q => q.plakat_data.saved_date).ToArray();
                if (dataElement.Any()) {
                    result.DataNumber = dataElement[0].plakat_data.dnr;
                }
            } catch (InvalidOperationException) {
            }
            return result;
        }
        /// <summary>
        /// Works like FindDataElement, but only rows whose variant has the given externalid are
        /// considered.
        /// </summary>
        public DataElement FindDataElementForExternalId(string dataName, int externalId, bool ignoreCase) {
            var query = from q in this.service.VariantPlakatData.AddQueryOption("cs", "plakat_data/dnr,plakat_data/saved_date") where q.variant.externalid == externalId select q;
            if (ignoreCase) {
                query = from q in query where q.plakat_data.description.ToUpper().Equals(dataName) select q;
            } else {
                query = from q in query where q.plakat_data.description == dataName select q;
            }
            var result = new DataElement() { DataNumber = -1 };
            try {
                var dataElement = query.ToList().OrderByDescending(q => q.plakat_data.saved_date).ToArray();
                if (dataElement.Any()) {
                    result.DataNumber = dataElement[0].plakat_data.dnr;
                }
            } catch (InvalidOperationException) {
            }
            return result;
        }

        /// <summary>
        /// Resolves names in three chained lookups: from the element to its concept, variant,
        /// template name and category id; from the category to its name and channel id; from the
        /// channel to its name. The first lookup uses Single, so zero or several matches throw
        /// InvalidOperationException and an empty AdditionalElementInfo is returned.
        /// </summary>
        public AdditionalElementInfo GetAdditionalElementInfo(int dataNumber) {
            var query1 = from q in this.service.PlakatDataKonseptVariantGeneratedTemplates.AddQueryOption("cs", "plakat_data/konsept,plakat_data/pid,plakat_data/variant,konsept/navn,variant/name,variant/category_id,generated_templates/navn") where q.plakat_data.dnr == dataNumber select q;
            AdditionalElementInfo result = new AdditionalElementInfo();
            int categoryId = -1;
            try {
                var tmp = query1.Single();
                result.ConceptName = tmp.konsept.navn;
                result.VariantName = tmp.variant.name;
                int? catId = tmp.variant.category_id;
                // A null category id becomes 0, and category 0 is then looked up like any other
                // id.
                categoryId = catId.HasValue ? catId.Value : 0;
                result.TemplateName = tmp.generated_templates.navn;
            } catch (InvalidOperationException) {
                return new AdditionalElementInfo();
            }

            // The channel id stays -1 when the category lookup fails. The channel query then runs
            // with -1, and a failed channel lookup leaves ChannelName unset.
            int channelId = -1;

            var query2 = from q in this.service.Category.AddQueryOption("cs", "category/category_name,category/channel_id") where q.category.category_id == categoryId select q;
            try {
                var tmp2 = query2.Single();
                result.CategoryName = tmp2.category.category_name;
                int? chanId = tmp2.category.channel_id;
                channelId = chanId.HasValue ? chanId.Value : 0;
            } catch (InvalidOperationException) {
            }

            var query3 = from q in this.service.OutputChannel.AddQueryOption("cs", "output_channel/channel_name") where q.output_channel.channel_id == channelId select q;
            try {
                var tmp3 = query3.Single();
                result.ChannelName = tmp3.output_channel.channel_name;
            } catch (InvalidOperationException) {
            }
            return result;
        }

        /// <summary>
        /// Applies the same filters as DeleteDataElements but through the non-tracking `service`,
        /// and returns only the count. With conceptId -1, rows from every concept are counted.
        /// </summary>
        public int GetAffectedByDeleteCount(int templateId, int conceptId, DateTime savedBefore) {
            IQueryable<PlakatData> query = this.service.PlakatData.AddQueryOption("cs", "plakat_data/pid");
            if (templateId != -1) {
                query = from q in query where q.plakat_data.pid == templateId select q;
            }
            if (conceptId != -1) {
                query = from q in query where q.plakat_data.konsept == conceptId select q;
            }
            query = from q in query where q.plakat_data.lib_template != 1 where q.plakat_data.saved_date < savedBefore select q;
            return query.Count();
        }

        public IStringList GetAllScenesUsedByTLTemplate(int templateId) {
            IQueryable<VariantControlScenesControlScenes> query = from q in this.service.VariantControlScenesControlScenes.AddQueryOption("cs", "control_scenes/scene_name") where q.variant_control_scenes.template_id == templateId select q;
            
            var result = ListTypes.Create<IStringList>();
            // Adds one scene name per row, so a name that appears in several rows is added more
            // than once.
            foreach (var z in query) {
                result.Add(z.control_scenes.scene_name);
            }
            return result;
        }

      
    }
}
