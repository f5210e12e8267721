/*
 * Implements the OData back end's notification, archive-export and archive-import helpers on top
 * of the `service` and `serviceTracking` data contexts. The export side reads template control
 * scenes, variant control scenes, script units, update scripts and concept/variant rows, and turns
 * them into `Archive` objects. The import side writes archive objects back while recording
 * old-to-new ids in `variantIdMap`, `controlSceneIdMap` and `conceptIdMap`. `InsertVariant` and
 * `InsertControlScenes` must run before `InsertTemplateControlScenes` and
 * `InsertVariantControlScenes`, because those read the maps with the indexer. A missing key there
 * throws `KeyNotFoundException`. `conceptIdMap` must already hold each binding's old concept id.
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
    /// <summary>
    /// The OData versions of the helpers the SQL back ends have in ConnectionBase.Helpers and ConnectionBase.ArchiveImport.
    /// </summary>
    internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        /// <summary>
        /// Tells the listeners that the template changed: a template update in the changelog, as
        /// the SQL back ends write it.
        /// </summary>
        public void SendMasterTemplateUpdate(int templateId)
        {
            // `ChangeId` is left at its default of 0 here, and the timestamp is local time from
            // `DateTime.Now`.
            AddChangeLogItem(new ChangeLogItem
            {
                ResourceId = templateId,
                ResourceType = ResourceType.Template,
                ChangeType = ChangeType.Update,
                Timestamp = DateTime.Now
            });
        }

        private static string ToBase64(string stringdata)
        {
            // Both one-argument overloads forward with the second argument fixed to `true`, so
            // callers in this class never choose it.
            return ToBase64(stringdata, true);
        }

        private static string ToBase64(byte[] bytes)
        {
            return ToBase64(bytes, true);
        }

        /// <summary>
        /// lookup names the SQL query the SQL back ends run: the template's control scenes, or
        /// the variant control scenes of the template in the concept. variantId is the variant of
        /// the last row read, 0 for template control scenes or no rows.
        /// </summary>
        private IControlSceneInfoList GetControlScenes(string lookup, int templateId, int conceptId, out int variantId)
        {
            var result = ListTypes.Create<IControlSceneInfoList>();
            variantId = 0;
            // An exact, case-sensitive comparison: any other value, null included, takes the
            // template branch.
            if (lookup == "GetControlScenesFromVariantControlScenes")
            {
                // Rows must match both the template and the concept; a match on the template alone
                // is not enough.
                var query = from q in service.VariantControlScenesControlScenes
                            where q.variant_control_scenes.template_id == templateId && q.variant_control_scenes.concept_id == conceptId
                            select q;
                // `ToList` runs the query once before iterating. If the rows belong to several
                // variants, `variantId` ends as the last row's variant, because each row
                // overwrites it.
                foreach (var q in query.ToList())
                {
                    variantId = q.variant_control_scenes.variant_id;
                    result.Add(ToControlSceneInfo(q.control_scenes));
                }
            }
            else
            {
                // Here the template id is matched against `gid`; `variantId` stays 0 in this
                // branch.
                var query = from q in service.TemplateControlScenesControlScenes where q.template_control_scenes.gid == templateId select q;
                foreach (var q in query.ToList())
                {
                    result.Add(ToControlSceneInfo(q.control_scenes));
                }
            }
            return result;
        }

        private static ControlSceneInfo ToControlSceneInfo(ODataServerLib.Tables.ControlScenes cs)
        {
            // `TemplateXml` is decoded from base64 here, whereas `ToArchiveControlScene` keeps the
            // stored value as it is for the archive.
            return new ControlSceneInfo { Id = cs.cid, SceneName = cs.scene_name, TemplateXml = Base64ToString(cs.template_xml), BackgroundScene = cs.background_scene };
        }

        private void DeleteUpdateScriptEntry(int templateId)
        {
            try
            {
                // Every matching row is marked for deletion, and all are removed together by the
                // single `SaveChanges` call.
                var query = from q in serviceTracking.TemplateUpdateScript.AddQueryOption("cs", "template_updatescript/template_id") where q.template_updatescript.template_id == templateId select q;
                foreach (var d in query.ToList())
                    serviceTracking.DeleteObject(d);
                serviceTracking.SaveChanges();
            }
            catch (InvalidOperationException) { }
            // Reached both on success and after an `InvalidOperationException` was swallowed; any
            // other exception propagates and skips it.
            DetachTracking();
        }

        private static VariantInfo FillVariantInfo(VariantPlakatVariants res)
        {
            // Null columns get fixed defaults: used 0, `ExternalId` and `StopPoints` -1,
            // `CustomId` -9999, `CategoryId` -1. Empty scene name and scene path become null.
            return new VariantInfo
            {
                Identity = new IdentifiedText { Identifier = res.variant.vid, Text = res.variant.name },
                TemplateId = res.variant.pid,
                ConceptId = res.variant.kid,
                Used = res.variant.used ?? 0,
                SceneName = string.IsNullOrEmpty(res.variant.everest_scene) ? null : res.variant.everest_scene,
                ScenePath = string.IsNullOrEmpty(res.plakat_variants.scene_path) ? null : res.plakat_variants.scene_path,
                ExternalId = res.variant.externalid ?? -1,
                ExternalName = res.variant.externalname,
                StopPoints = res.variant.stop_points ?? -1,
                CustomCommands = res.variant.customcommands,
                CustomId = res.variant.custom_id ?? -9999,
                CategoryId = res.variant.category_id ?? -1,
                Material = res.variant.material
            };
        }

        /// <summary>
        /// Identity.Identifier -1 when not exactly one row matches.
        /// </summary>
        private static VariantInfo FillVariantInfoSingle(IQueryable<VariantPlakatVariants> query)
        {
            try
            {
                // `Single` throws `InvalidOperationException` for zero rows and for more than one
                // row; both cases take the catch below. The other fields of the returned value
                // then keep their defaults.
                return FillVariantInfo(query.Single());
            }
            catch (InvalidOperationException)
            {
                return new VariantInfo { Identity = new IdentifiedText { Identifier = -1 } };
            }
        }

        /// <summary>
        /// The old-style master template: one ref a variant, as CreateTemplateXML builds it.
        /// </summary>
        private string CreateTemplateXMLOld(PlakatInfoGeneratedTemplates outer, List<VariantPlakatVariantsKonsept> inner)
        {
            // Forwards unchanged, so old-style and current template XML come out the same.
            return CreateTemplateXML(outer, inner);
        }

        private IEnumerable<string> GetTagList(int id)
        {
            var tag = GetTagForTemplate(id);
            // An identifier of -1 is treated as "no tag", so the list has either zero entries or
            // one.
            return tag.Identifier != -1 ? new List<string> { tag.Text } : new List<string>();
        }

        private Archive.TemplateUpdateScript GetTemplateUpdateScript(int id)
        {
            var updateInfo = GetTemplateUpdateScriptInfo(id);
            // A `RunMode` of -1 means the template has no update script, and the archive then
            // carries null.
            if (updateInfo.RunMode == -1)
            {
                return null;
            }
            // Only `Command` and `Timeout` of each `UpdateAction` are copied into the archive
            // command.
            var actions = EntityLists.ToArray(GetTemplateUpdateScriptCommands(id)).Cast<UpdateAction>();
            return new Archive.TemplateUpdateScript
            {
                RunMode = updateInfo.RunMode,
                UpdateScript = updateInfo.ScriptCode,
                UpdateUri = updateInfo.UpdateUri,
                Commands = actions.Select(a => new Archive.TemplateUpdateScriptCommand { Command = a.Command, Timeout = a.Timeout }).ToList()
            };
        }

        private IEnumerable<Archive.ScriptUnit> GetScriptUnitsUsedByTemplate(int id)
        {
            var query = from q in service.TScriptUnitsTTemplateScripts where q.t_template_scripts.template_id == id select q;
            // `ToBlob` is called twice per blob field: once for the null test and once for the
            // bytes. Null dates are replaced by `ComDefaultDate`.
            return query.ToList().Select(q => new Archive.ScriptUnit
            {
                UnitName = q.t_script_units.unitname,
                Content = ToBlob(q.t_script_units.content) == null ? null : ToBlob(q.t_script_units.content).Bytes,
                FileHash = ToBlob(q.t_script_units.file_hash) == null ? null : ToBlob(q.t_script_units.file_hash).Bytes,
                CreatedDate = q.t_script_units.created_date ?? ComDefaultDate,
                CreatedBy = q.t_script_units.created_by,
                ModifiedDate = q.t_script_units.modified_date ?? ComDefaultDate,
                ModifiedBy = q.t_script_units.modified_by
            }).ToList();
        }

        /// <summary>
        /// The template binding first, then each variant with control scenes.
        /// </summary>
        private IEnumerable<Archive.ControlSceneBinding> GetControlSceneBindings(int id)
        {
            var result = new List<Archive.ControlSceneBinding>
            {
                new Archive.ControlSceneBinding
                {
                    // The template binding is always the first entry, even when the template has
                    // no control scenes.
                    BindingType = Archive.BindingType.TemplateControlScenes,
                    ControlScenes = (from q in service.TemplateControlScenesControlScenes where q.template_control_scenes.gid == id select q)
                        .ToList().Select(q => ToArchiveControlScene(q.control_scenes)).ToList()
                }
            };
            var variantScenes = (from q in service.VariantControlScenesControlScenes where q.variant_control_scenes.template_id == id select q).ToList();
            // One binding per distinct (concept, variant) pair. For example, rows for (2,7), (2,7)
            // and (3,7) give two bindings, the first with two scenes. Variants without control
            // scenes produce no binding.
            foreach (var g in variantScenes.GroupBy(q => new { q.variant_control_scenes.concept_id, q.variant_control_scenes.variant_id }))
            {
                result.Add(new Archive.ControlSceneBinding
                {
                    BindingType = Archive.BindingType.VariantControlScene,
                    ConceptId = g.Key.concept_id,
                    VariantId = g.Key.variant_id,
                    ControlScenes = g.Select(q => ToArchiveControlScene(q.control_scenes)).ToList()
                });
            }
            return result;
        }

        private static Archive.ControlScene ToArchiveControlScene(ODataServerLib.Tables.ControlScenes cs)
        {
            return new Archive.ControlScene { Id = cs.cid, SceneName = cs.scene_name, TemplateXml = cs.template_xml, BackgroundScene = cs.background_scene };
        }

        private IEnumerable<Archive.TemplateConcept> GetTemplateConcepts(int id)
        {
            var result = new List<Archive.TemplateConcept>();
            // Each concept the template is linked to yields one `TemplateConcept`, built from the
            // concept row, the template-in-concept row and that concept's variants.
            foreach (var conceptId in EntityLists.ToArray(GetConceptsForTemplate(id, false)).Cast<IdentifiedText>().Select(i => i.Identifier))
            {
                var concept = GetConcept(conceptId);
                var templateConcept = GetTemplate(id, conceptId);
                var variants = EntityLists.ToArray(GetVariantDetailsForTemplate(id, conceptId)).Cast<VariantInfo>().Select(v => new Archive.Variant
                {
                    Id = v.Identity.Identifier,
                    Name = v.Identity.Text ?? string.Empty,
                    CategoryName = v.CategoryId > 0 ? GetCategoryList().Sort().Where(c => c.CategoryIdentity.Identifier == v.CategoryId).Select(c => c.CategoryIdentity.Text).FirstOrDefault() ?? string.Empty : string.Empty,
                    CustomCommands = v.CustomCommands ?? string.Empty,
                    CustomId = v.CustomId,
                    ExternalId = v.ExternalId,
                    ExternalName = v.ExternalName ?? string.Empty,
                    Material = v.Material ?? string.Empty,
                    SceneName = v.SceneName ?? string.Empty,
                    StopPoints = v.StopPoints,
                    Used = v.Used
                }).ToList();
                // `Used` flips type in both directions: the concept's bool becomes 1 or 0, and the
                // template-concept's int becomes `true` only when it equals 1.
                result.Add(new Archive.TemplateConcept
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
                    Thumbnail = templateConcept.Thumbnail == null ? null : templateConcept.Thumbnail.Bytes,
                    Variants = variants
                });
            }
            return result;
        }

        /// <summary>
        /// Variant 1 keeps its id, the others get a new one; each is recorded under
        /// "oldTemplateId-oldConceptId-oldVariantId".
        /// </summary>
        private void InsertVariant(IEnumerable<Archive.Variant> variants, int templateId, int conceptId, int oldTemplateId, int oldConceptId, Guid transactionId)
        {
            foreach (var v in variants)
            {
                // For example, old template 5, old concept 2 and old variant 7 give "5-2-7". A key
                // already in the map is skipped, so a variant is inserted once per map even if it
                // is passed again.
                var key = oldTemplateId + "-" + oldConceptId + "-" + v.Id;
                if (variantIdMap.ContainsKey(key))
                    continue;
                var categoryId = -1;
                if (!string.IsNullOrWhiteSpace(v.CategoryName))
                {
                    // The category is looked up by its upper-cased name. When the lookup returns
                    // an id of 0 or less, the category is added and then read again to get its new
                    // id.
                    var category = GetCategoryByName(v.CategoryName.ToUpper());
                    if (category.CategoryIdentity.Identifier <= 0)
                    {
                        AddCategory(v.CategoryName, -1);
                        category = GetCategoryByName(v.CategoryName.ToUpper());
                    }
                    categoryId = category.CategoryIdentity.Identifier;
                }
                var vi = new VariantInfo
                {
                    Identity = { Identifier = v.Id == 1 ? 1 : GetUniqueVariantIndex(), Text = v.Name },
                    TemplateId = templateId,
                    ConceptId = conceptId,
                    SceneName = v.SceneName,
                    Used = v.Used,
                    Material = v.Material,
                    ExternalId = v.ExternalId,
                    ExternalName = v.ExternalName,
                    StopPoints = v.StopPoints,
                    CustomCommands = v.CustomCommands,
                    CustomId = v.CustomId,
                    CategoryId = categoryId
                };
                UpsertVariant(vi, transactionId);
                // The key is recorded only after `UpsertVariant` returns; if that throws, the
                // variant stays unmapped.
                variantIdMap.Add(key, vi.Identity.Identifier);
            }
        }

        private void InsertControlScenes(IEnumerable<Archive.ControlScene> controlScenes, Guid transactionId)
        {
            foreach (var cs in controlScenes)
            {
                // Keyed by the archive's scene id, so a scene shared by several bindings is
                // inserted only once.
                if (controlSceneIdMap.ContainsKey(cs.Id))
                    continue;
                // The map stores the id returned by `UpsertControlSceneInternal`, which the two
                // binding methods below use in place of the archive id.
                controlSceneIdMap.Add(cs.Id, UpsertControlSceneInternal(cs.TemplateXml, cs.SceneName, cs.BackgroundScene, transactionId));
            }
        }

        private void InsertTemplateControlScenes(int templateId, Archive.ControlSceneBinding binding, Guid transactionId)
        {
            foreach (var cs in binding.ControlScenes)
            {
                // The indexer throws if the scene was not first passed through
                // `InsertControlScenes`.
                InsertTemplateControlSceneInternal(templateId, controlSceneIdMap[cs.Id], transactionId);
            }
        }

        private void InsertVariantControlScenes(int templateId, Archive.ControlSceneBinding binding, int oldTemplateId, Guid transactionId)
        {
            foreach (var cs in binding.ControlScenes)
            {
                // The key must match the one `InsertVariant` built, which needs the same old
                // template id and the binding's old concept and variant ids. The lookup gives the
                // same result for every scene in the binding.
                var newVariantId = variantIdMap[oldTemplateId + "-" + binding.ConceptId + "-" + binding.VariantId];
                // The old concept id is translated through `conceptIdMap`, and the scene id
                // through `controlSceneIdMap`, before the row is written.
                InsertVariantControlSceneInternal(templateId, controlSceneIdMap[cs.Id], conceptIdMap[binding.ConceptId], newVariantId, transactionId);
            }
        }
    }
}
