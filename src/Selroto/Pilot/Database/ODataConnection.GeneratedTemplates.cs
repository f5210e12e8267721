/*
 * Reads template, concept, variant and host records from the OData service and turns them into the
 * list and record types the rest of the program uses. Each method builds one or more queries on
 * the shared service object. The queries pick columns with the "cs" option and add Where filters,
 * and the rows are usually sorted in memory after ToList. Lookups by id call Single and catch
 * InvalidOperationException, so a missing or duplicated row gives a default or an Id of -1 instead
 * of an error. Several methods chain into one another: GetGeneratedTemplates calls
 * GetFirstPlakatVariantThumbnail, and GetMSETemplateByExtId and GetMasterTemplate combine several
 * helpers into one result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ODataServerLib.Views;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        /// <summary>
        ///     Return all external ids from all Everest templates.
        /// </summary>
        public IVariantInfoList GetExternalIds()
        {
            // The result holds one entry per joined row that passes every filter below. A template
            // used in several concepts therefore appears once per concept.
            var result = ListTypes.Create<IVariantInfoList>();
            // A row is kept only when the variant, the konsept and the plakat_variants record all
            // have used == 1 and the variant has both an external id and an external name. The
            // column list must include every field that FillVariantDetails reads.
            var query = service.VariantPlakatVariantsKonsept.AddQueryOption("cs",
                "variant/vid,variant/name,plakat_variants/pid,konsept/kid,konsept/navn," +
                "plakat_variants/used,variant/everest_scene,plakat_variants/scene_path," +
                "variant/externalid,variant/externalname,variant/stop_points,variant/customcommands," +
                "variant/custom_id,variant/category_id,variant/material")
                .Where(q => q.variant.used == 1)
                .Where(q => q.variant.externalid != null)
                .Where(q => q.variant.externalname != null)
                .Where(q => q.konsept.used == 1)
                .Where(q => q.plakat_variants.used == 1);
            // Sorting happens in memory after ToList, so it uses the ordering of the externalid
            // values as they come back, not the server's.
            foreach (var v in query.ToList().OrderBy(q => q.variant.externalid))
            {
                // FillVariantDetails copies the variant fields into a new info object. The concept
                // name is set separately because it comes from the joined konsept row.
                var info = FillVariantDetails(v);
                info.ConceptName = v.konsept.navn;
                result.Add(info);
            }
            return result;
        }

        /// <summary>
        /// Returns the thumbnail of the plakat_variants row with the lowest kid that has one, or
        /// null when the template has no rows or every thumbnail is null or empty.
        /// </summary>
        public IBlob GetFirstPlakatVariantThumbnail(int templateId)
        {
            var query = service.PlakatVariants.AddQueryOption("cs", "plakat_variants/thumbnail,plakat_variants/kid")
                .Where(q => q.plakat_variants.pid == templateId);
            // Ascending kid order makes the choice stable: with rows kid 4 (empty thumbnail) and
            // kid 9 (filled), the kid 9 thumbnail is returned.
            foreach (var data in query.ToList().OrderBy(m => m.plakat_variants.kid))
            {
                var thumbnail = data.plakat_variants.thumbnail;
                // Empty thumbnails are skipped rather than returned, so ToBlob is only ever given
                // a non-empty string.
                if (string.IsNullOrEmpty(thumbnail)) continue;
                return ToBlob(thumbnail);
            }
            return null;
        }

        /// <summary>
        /// Fetches only the name, project, scene name and live-update flag for one generated
        /// template. Id is not set on the returned object.
        /// </summary>
        public GeneratedTemplate GetGenTemplateInfo(int templateId)
        {
            var query = service.GeneratedTemplates.AddQueryOption("cs",
                "generated_templates/navn,generated_templates/project,generated_templates/scene_name," +
                "generated_templates/live_update")
                .Where(q => q.generated_templates.gid == templateId);
            GeneratedTemplates template;
            try
            {
                // Single throws InvalidOperationException when no row or more than one row matches
                // the gid. The catch below turns both cases into an empty GeneratedTemplate.
                template = query.Single();
                return new GeneratedTemplate
                {
                    TemplateName = template.generated_templates.navn,
                    Project = template.generated_templates.project,
                    SceneName = template.generated_templates.scene_name,
                    LiveUpdate = template.generated_templates.live_update.GetValueOrDefault()
                };
            }
            catch (InvalidOperationException)
            {
            }
            // Unlike the two methods below, the fallback leaves Id at its default instead of
            // setting it to -1, so callers cannot tell a miss apart by Id == -1.
            return new GeneratedTemplate();
        }

        /// <summary>
        /// Returns the full record for one gid, or an object whose Id is -1 when the gid matches no
        /// row or more than one row.
        /// </summary>
        public GeneratedTemplate GetGeneratedTemplate(int templateId)
        {
            // Id -1 is the "not found" marker that callers check. It survives whenever Single
            // throws, because result is only replaced after Single succeeds.
            GeneratedTemplate result = new GeneratedTemplate { Id = -1 };
            var query = service.GeneratedTemplates.AddQueryOption("cs",
                    "generated_templates/gid,generated_templates/navn,generated_templates/project," +
                    "generated_templates/scene_name,generated_templates/live_update," +
                    "generated_templates/guid,generated_templates/created,generated_templates/modified," +
                    "generated_templates/created_by,generated_templates/modified_by")
                .Where(q => q.generated_templates.gid == templateId);

            try
            {
                var template = query.Single();
                // Convert.ToInt32 and Convert.ToDateTime turn a null live_update into 0 and a null
                // date into DateTime.MinValue, the same values the ?? defaults give in
                // GetGeneratedTemplateComplete.
                result = new GeneratedTemplate
                {
                    Id = template.generated_templates.gid,
                    TemplateName = template.generated_templates.navn,
                    Project = template.generated_templates.project,
                    SceneName = template.generated_templates.scene_name,
                    LiveUpdate = Convert.ToInt32(template.generated_templates.live_update),
                    GUID = template.generated_templates.guid,
                    Created = Convert.ToDateTime(template.generated_templates.created),
                    Modified = Convert.ToDateTime(template.generated_templates.modified),
                    CreatedBy = template.generated_templates.created_by,
                    ModifiedBy = template.generated_templates.modified_by
                };
            }
            catch (InvalidOperationException)
            {
            }
            // Holds either the filled record or the Id -1 placeholder.
            return result;
        }

        /// <summary>
        ///     This is a copy of GetGeneratedTemplate but with CustomLogic added
        /// </summary>
        public GeneratedTemplate GetGeneratedTemplateComplete(int templateId)
        {
            // Same -1 marker as GetGeneratedTemplate. Here the catch also rebuilds it explicitly.
            var result = new GeneratedTemplate { Id = -1 };
            var query =
                service.GeneratedTemplates.AddQueryOption("cs",
                                                          "generated_templates/navn,generated_templates/project,generated_templates/scene_name," +
                                                          "generated_templates/live_update,generated_templates/guid,generated_templates/created," +
                                                          "generated_templates/modified,generated_templates/created_by,generated_templates/modified_by," +
                                                          "generated_templates/custom_logic")
                       .Where(q => q.generated_templates.gid == templateId);

            try
            {
                // The column list does not include gid, which is why the Id below is copied from
                // the templateId argument instead of from the row.
                var template = query.Single();
                // custom_logic is stored Base64-encoded and is decoded with Base64ToString. Null
                // dates fall back to new DateTime(), which equals DateTime.MinValue.
                result = new GeneratedTemplate
                         {
                             Id = templateId,
                             TemplateName = template.generated_templates.navn,
                             Project = template.generated_templates.project,
                             SceneName = template.generated_templates.scene_name,
                             LiveUpdate = template.generated_templates.live_update ?? 0,
                             GUID = template.generated_templates.guid,
                             Created = template.generated_templates.created ?? new DateTime(),
                             Modified = template.generated_templates.modified ?? new DateTime(),
                             CreatedBy = template.generated_templates.created_by,
                             ModifiedBy = template.generated_templates.modified_by,
                             CustomLogic = Base64ToString(template.generated_templates.custom_logic)
                         };
            }
            catch (InvalidOperationException)
            {
                // Any Single failure (zero or several rows) yields a record with only Id -1 set,
                // so the other fields keep their defaults.
                result = new GeneratedTemplate
                         {
                             Id = -1
                         };
            }

            return result;
        }

        /// <summary>
        /// conceptId chooses the source: -2 lists templates that have no plakat_variants rows, -1
        /// lists every template joined with its plakat variants, and any other value lists
        /// templates whose plakat variant has kid equal to conceptId. fetchImages adds one
        /// thumbnail query per template.
        /// </summary>
        public IGeneratedTemplateList GetGeneratedTemplates(int conceptId, bool fetchImages)
        {
            var templates = new List<GeneratedTemplate>();
            // The three branches build the same GeneratedTemplate shape. They differ only in the
            // joined view and the filter, so a new field must be added in all three.
            switch (conceptId)
            {
                // -2 uses a view without plakat_variants and then drops every template that still
                // has a plakat_variants row with a matching pid.
                case -2:
                    {
                        var query =
                            service.TemplateControlsGeneratedTemplates.AddQueryOption("cs",
                                                                                      "generated_templates/gid," +
                                                                                      "generated_templates/navn,generated_templates/project," +
                                                                                      "generated_templates/scene_name," +
                                                                                      "generated_templates/live_update," +
                                                                                      "generated_templates/guid,generated_templates/created," +
                                                                                      "generated_templates/created_by,template_controls/controls," +
                                                                                      "generated_templates/modified,generated_templates/modified_by")
                                   .AddQueryOption("dc", "generated_templates/gid");
                        // Names are sorted case-insensitively with ordinal comparison, so "alpha"
                        // and "Alpha" sort together ahead of "beta".
                        foreach (var res in query.ToList().OrderBy(q => q.generated_templates.navn, StringComparer.OrdinalIgnoreCase))
                        {
                            // One extra PlakatVariants query runs per template. A template with
                            // even one row for its gid is skipped, so only unassigned templates
                            // remain.
                            if (
                                service.PlakatVariants.AddQueryOption("cs", "plakat_variants/kid").Where(
                                                                                                         q =>
                                                                                                         q.plakat_variants.pid ==
                                                                                                         res.generated_templates.gid).ToList().Count !=
                                0) continue;
                            // Size stays 0 when the template has no controls data.
                            var size = 0;
                            // Size is the Length of the blob divided by 1024 and rounded.
                            // Math.Round rounds halves to even, so a Length of 1536 gives 2, 2560
                            // gives 2 and 3584 gives 4.
                            if (!String.IsNullOrEmpty(res.template_controls.controls))
                                size = (int)Math.Round((ToBlob(res.template_controls.controls).Length / 1024f));

                            // created and modified are read with .Value, so every listed row must
                            // have both dates set. A null there throws InvalidOperationException,
                            // which this method does not catch.
                            templates.Add(new GeneratedTemplate
                                          {
                                              Id = res.generated_templates.gid,
                                              TemplateName = res.generated_templates.navn,
                                              Project = res.generated_templates.project,
                                              SceneName =
                                                  res.generated_templates.scene_name,
                                              LiveUpdate =
                                                  res.generated_templates.live_update ?? 0,
                                              GUID = res.generated_templates.guid,
                                              Created = res.generated_templates.created.Value,
                                              CreatedBy =
                                                  res.generated_templates.created_by,
                                              Size = size,
                                              Modified = res.generated_templates.modified.Value,
                                              ModifiedBy = res.generated_templates.modified_by
                                          });
                        }
                        break;
                    }
                // -1 applies no filter on the joined view.
                case -1:
                    {
                        // The joined view can return a template once per plakat variant; the "dc"
                        // option on gid is passed along with the column list.
                        var query =
                            service.GeneratedTemplatesTemplateControlsPlakatVariants.AddQueryOption("cs",
                                                                                                    "generated_templates/gid," +
                                                                                                    "generated_templates/navn,generated_templates/project," +
                                                                                                    "generated_templates/scene_name," +
                                                                                                    "generated_templates/live_update," +
                                                                                                    "generated_templates/guid," +
                                                                                                    "generated_templates/created," +
                                                                                                    "generated_templates/created_by" +
                                                                                                    ",template_controls/controls," +
                                                                                                    "generated_templates/modified," +
                                                                                                    "generated_templates/modified_by")
                                   .AddQueryOption("dc", "generated_templates/gid");
                        // Same case-insensitive ordinal name sort as the -2 branch.
                        foreach (var res in query.ToList().OrderBy(q => q.generated_templates.navn, StringComparer.OrdinalIgnoreCase))
                        {
                            var size = 0;
                            if (!String.IsNullOrEmpty(res.template_controls.controls))
                                size = (int)Math.Round((ToBlob(res.template_controls.controls).Length / 1024f));

                            templates.Add(new GeneratedTemplate
                                          {
                                              Id = res.generated_templates.gid,
                                              TemplateName = res.generated_templates.navn,
                                              Project = res.generated_templates.project,
                                              SceneName =
                                                  res.generated_templates.scene_name,
                                              LiveUpdate =
                                                  res.generated_templates.live_update ?? 0,
                                              GUID = res.generated_templates.guid,
                                              Created = res.generated_templates.created.Value,
                                              CreatedBy =
                                                  res.generated_templates.created_by,
                                              Size = size,
                                              Modified = res.generated_templates.modified.Value,
                                              ModifiedBy = res.generated_templates.modified_by
                                          });
                        }
                        break;
                    }
                // Any conceptId other than -2 and -1 is treated as a konsept kid and matched
                // against plakat_variants.kid.
                default:
                    {
                        // This is the same view and column list as the -1 branch, plus the kid
                        // filter.
                        var query =
                            service.GeneratedTemplatesTemplateControlsPlakatVariants.AddQueryOption("cs",
                                                                                                    "generated_templates/gid," +
                                                                                                    "generated_templates/navn,generated_templates/project," +
                                                                                                    "generated_templates/scene_name," +
                                                                                                    "generated_templates/live_update," +
                                                                                                    "generated_templates/guid," +
                                                                                                    "generated_templates/created," +
                                                                                                    "generated_templates/created_by," +
                                                                                                    "template_controls/controls," +
                                                                                                    "generated_templates/modified," +
                                                                                                    "generated_templates/modified_by")
                                   .AddQueryOption("dc", "generated_templates/gid")
                                   .Where(q => q.plakat_variants.kid == conceptId);
                        // The concept filter is applied by the service. Only the name sort runs in
                        // memory.
                        foreach (var res in query.ToList().OrderBy(q => q.generated_templates.navn, StringComparer.OrdinalIgnoreCase))
                        {
                            var size = 0;
                            if (!String.IsNullOrEmpty(res.template_controls.controls))
                                size = (int)Math.Round((ToBlob(res.template_controls.controls).Length / 1024f));

                            templates.Add(new GeneratedTemplate
                                          {
                                              Id = res.generated_templates.gid,
                                              TemplateName = res.generated_templates.navn,
                                              Project = res.generated_templates.project,
                                              SceneName =
                                                  res.generated_templates.scene_name,
                                              LiveUpdate =
                                                  res.generated_templates.live_update ?? 0,
                                              GUID = res.generated_templates.guid,
                                              Created = res.generated_templates.created.Value,
                                              CreatedBy =
                                                  res.generated_templates.created_by,
                                              Size = size,
                                              Modified = res.generated_templates.modified.Value,
                                              ModifiedBy = res.generated_templates.modified_by
                                          });
                        }
                        break;
                    }
            }

            // Thumbnails are fetched after the list is built, so each template costs one more
            // GetFirstPlakatVariantThumbnail query. A template with no thumbnail gets null.
            if (fetchImages)
            {
                for (var i = 0; i < templates.Count; i++)
                {
                    var template = templates[i];
                    // Fetch the first plakat variant thumbnail of this item
                    template.Thumbnail = GetFirstPlakatVariantThumbnail(template.Id);
                    // Writing the element back keeps the list correct whether GeneratedTemplate is
                    // a class or a struct.
                    templates[i] = template;
                }
            }

            // The plain list is copied into the list type that callers expect, keeping the name
            // order.
            var result = ListTypes.Create<IGeneratedTemplateList>();
            foreach (var template in templates)
            {
                result.Add(template);
            }
            return result;
        }

        /// <summary>
        /// Returns the active concepts that the template is assigned to through plakat_variants,
        /// sorted by name.
        /// </summary>
        public IConceptList GetGlobalConceptForTemplate(int templateId)
        {
            // Collects every kid linked to the template. A kid can appear more than once, which
            // does not change the result because only membership is checked.
            var query =
                service.PlakatVariants.AddQueryOption("cs", "plakat_variants/kid")
                       .Where(q => q.plakat_variants.pid == templateId);
            var ids = new List<int>();
            // Enumerating the query runs it directly without ToList, and the kids are kept in the
            // order the service returns them.
            foreach (var row in query)
                ids.Add(row.plakat_variants.kid);

            // Only concepts with active == 1 are fetched, so a linked but inactive concept is left
            // out of the result.
            var query2 =
                service.Konsept.AddQueryOption("cs",
                                               "konsept/kid,konsept/navn,konsept/used,konsept/active,konsept/default_material," +
                                               "konsept/default_scene,konsept/audit_date")
                       .Where(q => q.konsept.active == 1);

            var result = ListTypes.Create<IConceptList>();
            // Ordinal comparison is case-sensitive, so "Zulu" sorts before "alpha".
            foreach (var c in query2.ToList().OrderBy(q => q.konsept.navn, StringComparer.Ordinal))
            {
                // A concept is kept only when the template links to it. Iterating the concept rows
                // means each one is added at most once.
                if (ids.Contains(c.konsept.kid))
                    result.Add(FillConcept(c));
            }
            return result;
        }

        /// <summary>
        /// Returns one HostAuthentication per pre_authenticated_hosts row, with the uri, username
        /// and password copied as stored. No filter or sort is applied.
        /// </summary>
        public IHostAuthenticationList GetHostAuthenticationList()
        {
            var result = ListTypes.Create<IHostAuthenticationList>();
            var query =
                service.PreAuthenticatedHosts.AddQueryOption("cs",
                                                             "pre_authenticated_hosts/uri,pre_authenticated_hosts/username,pre_authenticated_hosts/password");
            foreach (var host in query)
            {
                result.Add(new HostAuthentication
                           {
                               Uri = host.pre_authenticated_hosts.uri,
                               UserName = host.pre_authenticated_hosts.username,
                               Password =
                                   host.pre_authenticated_hosts.password
                           });
            }
            return result;
        }

        /// <summary>
        /// Returns the highest dnr among the template's plakat_data rows, or -1 when it has none.
        /// </summary>
        public int GetLastSavedInstanceIdForTemplate(int templateId)
        {
            var query =
                service.PlakatData.AddQueryOption("cs", "plakat_data/dnr,plakat_data/saved_date")
                       .Where(q => q.plakat_data.pid == templateId);
            try
            {
                // Descending order makes the first item the largest dnr. With dnr 3, 7 and 5 the
                // loop returns 7 on its first pass.
                foreach (var data in query.ToList().OrderByDescending(q => q.plakat_data.dnr))
                {
                    // The loop never reaches a second item. It only serves to return the first
                    // element or fall through when the sequence is empty.
                    return data.plakat_data.dnr;
                }
            }
            catch (InvalidOperationException)
            {
                // The method name is looked up through reflection and written to standard error,
                // and then the method falls through to return -1.
                Console.Error.WriteLine(
                    System.Reflection.MethodBase.GetCurrentMethod().Name + " did not return a single value");
            }
            // Reached when the template has no plakat_data rows or when the query threw.
            return -1;
        }

        /// <summary>
        /// Builds an XML "entry" element named templates for an external id. It holds one ref per
        /// matching scene, an optional viz_program attribute and a continue_count attribute, and it
        /// returns null when no scene can be found.
        /// </summary>
        public string GetMSETemplateByExtId(int externalId)
        {
            // For two scene infos with Id 5 and 7 and three stop points, the result is an entry
            // element with ref children "/external/pilotdb/templates/5" and
            // "/external/pilotdb/templates/7" and continue_count="3".
            var root = new XElement("entry", new XAttribute("name", "templates"));
            // The variant details supply the scene path, category, template, concept and stop
            // points used below. They are fetched even when the scene infos are found.
            var variantInfo = GetVariantDetailsFromExternalId(externalId);
            var conceptVariantSceneInfos = GetSceneInfosForExternalId(externalId);

            // Scene infos tied to the external id take priority, and the control-scene search runs
            // only when there are none.
            if (conceptVariantSceneInfos.Any())
            {
                // We found one or more concept_variant_scenes records:
                foreach (var csInfo in conceptVariantSceneInfos)
                {
                    // Each ref path ends in a numeric Id, so the same prefix serves both this
                    // branch and the fallback.
                    root.Add(new XElement("ref",
                                          String.Concat("/external/pilotdb/templates/", csInfo.Id)));
                }
            }
            else
            {
                // There where no concept_variant_scene records; we need to run the search
                // againt the control_scenes table:
                var scenePathWithoutPrefix = GetSceneNameWithoutPrefix(variantInfo.ScenePath,
                                                                       variantInfo.SceneName);
                // The scene path is stripped of its prefix with the scene name first, and the
                // lookup then matches that stripped path.
                var controlSceneInfo = GetControlSceneFromScenePath(scenePathWithoutPrefix);
                // GetControlSceneFromScenePath marks a miss with Id -1.
                if (controlSceneInfo.Id != -1)
                {
                    root.Add(new XElement("ref",
                                          String.Concat("/external/pilotdb/templates/", controlSceneInfo.Id)));
                }
                else
                {
                    root.Add(new XAttribute("db_error",
                                            "control_scene not found. Searched for: " + scenePathWithoutPrefix));
                    // A missing control scene returns null to the caller instead of the XML text.
                    return null;
                }
            }
            // Only a CategoryId above zero triggers the channel lookup. A zero or negative
            // category leaves out the viz_program attribute.
            if (variantInfo.CategoryId > 0)
            {
                // This concept is assigned to a channel
                var programName = GetChannelName(variantInfo.TemplateId,
                                                 variantInfo.ConceptId, variantInfo.Identity.Identifier);
                // An empty or null channel name also leaves out the attribute rather than writing
                // an empty one.
                if (!String.IsNullOrEmpty(programName))
                {
                    root.Add(new XAttribute("viz_program", programName));
                }
            }
            // StopPoints is always written, even when it is zero.
            root.Add(new XAttribute("continue_count", variantInfo.StopPoints));
            // XElement.ToString returns the formatted XML text with the root element included.
            return root.ToString();
        }

        /// <summary>
        /// Chooses how the master template is built from the load method stored for the template's
        /// controls.
        /// </summary>
        public string GetMasterTemplate(int templateId)
        {
            // The comparison below is exact and case-sensitive, so any value other than "object"
            // or "scene", including null, takes the old-style path.
            var loadMethod = GetTemplateControlLoadMethod(templateId);
            switch (loadMethod)
            {
                case "object":

                    // If there is no concept assigned still this template may work but lets check that we 
                    // at least have a record in the VARIANT_CONTROL_SCENES table otherwise Caspar will crash.
                    if (GetVariantControlScenesCountNoConcept(templateId) == 0)
                    {
                        throw new
                            Exception(
                                "Transition logic template with no records in the VARIANT_CONTROL_SCENES table!");
                    }

                    // loadMethod is passed on so the variant-control-scenes builder knows it was
                    // called for an object-based template.
                    return GetMasterTemplateFromVariantControlScenes(templateId, loadMethod);
                case "scene":
                    // Scene-based templates skip the VARIANT_CONTROL_SCENES count check.
                    return GetMasterTemplateForSceneBasedTemplate(templateId);
                default:
                    // Any unrecognised load method falls back to the old-style builder.
                    return GetMasterTemplateForOldStyleTemplate(templateId);
            }
        }

        /// <summary>
        /// Returns the material of the one variant matching template, concept and variant id, or
        /// null when none or more than one matches.
        /// </summary>
        public string GetMaterial(int templateId, int conceptId, int variantId)
        {
            var query =
                service.Variant.AddQueryOption("cs", "variant/material")
                       .Where(q => q.variant.pid == templateId)
                       .Where(q => q.variant.kid == conceptId)
                       .Where(q => q.variant.vid == variantId);
            try
            {
                // Single throws InvalidOperationException for zero or several matches. The empty
                // catch turns that into the null below.
                return query.Single().variant.material;
            }
            catch (InvalidOperationException)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the konsept's default_material, or null when the kid matches no row or more than
        /// one row.
        /// </summary>
        public string GetMaterialPath(int conceptId)
        {
            var query =
                service.Konsept.AddQueryOption("cs", "konsept/default_material")
                       .Where(q => q.konsept.kid == conceptId);
            try
            {
                // A matching row whose default_material is null also returns null, so callers
                // cannot tell it apart from a missing concept.
                return query.Single().konsept.default_material;
            }
            catch (InvalidOperationException)
            {
            }
            return null;
        }
    }
}
