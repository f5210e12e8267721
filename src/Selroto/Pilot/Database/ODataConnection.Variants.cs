/*
 * Reads template, tag, variant and configuration-parameter rows through the OData data service
 * client held in the `service` field and maps them into the Pilot entity and list types. Each
 * method builds a LINQ query over a service entity set and adds custom query options. The query
 * runs when the method calls ToList, ToArray or Single, or enumerates it. Sorting by name or
 * external id happens in memory after the rows arrive. The two tag-XML methods send extra queries
 * for each template to fill in tags and the object-based flag, and the single-template one also
 * fills in the update-script flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Services.Client;
using ODataServerLib.Views;
using Selroto.Pilot.Database.Entities;
using System.Xml.Linq;

namespace Selroto.Pilot.Database
{
    internal partial class ODataConnection : Boundary.IDatabaseConnection
    {
        /// <summary>
        /// When no row passes every filter, the result is a placeholder whose Identity.Identifier
        /// is -1, not null, so callers must test the identifier. Otherwise the name and
        /// modification time come from the first matching row. Tags, the object-based flag and the
        /// update-script flag come from three or four further queries keyed on templateId.
        /// </summary>
        public Selroto.Pilot.Database.Entities.TemplateInfo GetTemplateWithXmlTags(int templateId)
        {
            // Returner en tom tag hvis ikke template er funnet
            Entities.TemplateInfo returner = new Entities.TemplateInfo() { Identity = new Entities.IdentifiedText() { Identifier = -1 } };
            // A row is kept only if every filter holds on the joined row: the plakat_info row is
            // used and has a template, the variant link is used, the konsept is used and active,
            // and the variant is used. ToArray runs the query at once.
            GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants[] query =
                service.GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants
                    .AddQueryOption("cs", "plakat_info/navn,generated_templates/modified")
                    .Where((q) => q.plakat_variants.pid == templateId)
                    .Where((q) => q.plakat_info.used == 1)
                    .Where((q) => q.plakat_info.has_template == 1)
                    .Where((q) => q.plakat_variants.used == 1)
                    .Where((q) => q.konsept.used == 1)
                    .Where((q) => q.konsept.active == 1)
                    .Where((q) => q.variant.used == 1)
                    .ToArray();

            if (query.Any())
            {
                // Only the first row is read, even when several variants match. The identifier is
                // the requested templateId, not a value taken from the row.
                returner.Identity = new IdentifiedText() { Identifier = templateId, Text = query[0].plakat_info.navn };
                returner.Used = 1;

                // A null modified time leaves LastModified at whatever default TemplateInfo gives
                // it.
                DateTime? lastModTime = query[0].generated_templates.modified;
                if (lastModTime != null)
                {
                    returner.LastModified = (DateTime)lastModTime;
                }

                // Tags
                List<TagTemplateTag> listTags = service.TagTemplateTag
                    .AddQueryOption("cs", "tag/id,tag/name")
                    .Where((t) => t.tag_template.template_id == templateId)
                    .ToList();
                // For example, tags (3, "News") and (7, "Sport") give a TAGS element holding TAG
                // ID="3" with text News and TAG ID="7" with text Sport. XElement.ToString writes
                // it indented. A template without tags gets an empty string rather than an empty
                // TAGS element.
                if (listTags.Any())
                {
                    XElement tags = new XElement("TAGS");
                    foreach (ODataServerLib.Views.TagTemplateTag q in listTags)
                    {
                        tags.Add(
                            new XElement("TAG",
                                new XAttribute("ID", q.tag.id),
                                q.tag.name)
                            );
                    }
                    returner.TagsXml = tags.ToString();
                }
                else
                {
                    returner.TagsXml = String.Empty;
                }

                // The flag starts false. It becomes true if any template control scene has a gid
                // equal to the template id or, failing that, if any variant control scene refers
                // to the template. The second query is sent only when the first finds nothing.
                returner.IsObjectBased = false;
                //
                // Har mal styring for kontroll scener; kreves det oppdatere skriptet
                //
                List<TemplateControlScenes> templateControlScenes = service.TemplateControlScenes
                    .AddQueryOption("cs", "template_control_scenes/gid")
                    .Where((q) => q.template_control_scenes.gid == templateId)
                    .ToList();
                if (templateControlScenes.Any())
                {
                    returner.IsObjectBased = true;
                }
                else
                {
                    List<VariantControlScenes> variantControlScenes = service.VariantControlScenes
                        .AddQueryOption("cs", "variant_control_scenes/template_id")
                        .Where((q) => q.variant_control_scenes.template_id == templateId)
                        .ToList();
                    if (variantControlScenes.Any())
                    {
                        returner.IsObjectBased = true;
                    }
                }

                //
                // noen parametre er kryptert i everest; les fra mal skript/html
                //
                returner.HasUpdateScript = false;
                // HasUpdateScript only records whether at least one update-script row exists for
                // the template. The script content itself is not read here.
                List<TemplateUpdateScript> updateScript = service.TemplateUpdateScript
                    .AddQueryOption("cs", "template_updatescript/template_id")
                    .Where((q) => q.template_updatescript.template_id == templateId)
                    .ToList();
                if (updateScript.Any())
                {
                    returner.HasUpdateScript = true;
                }
            }

            return returner;
        }

        /// <summary>
        /// Lists every template linked to the konsept id, whatever its used flags. Used comes from
        /// the variant link, and a null becomes 0. The first ToList fetches the rows, then names
        /// are ordered ordinally in memory, so "Zeta" sorts before "alpha" because upper-case
        /// letters have lower code points.
        /// </summary>
        public Selroto.Pilot.Database.Entities.ITemplateInfoList GetTemplates(int conceptId)
        {
            List<PlakatVariantsPlakatInfo> listTemplates =
                service.PlakatVariantsPlakatInfo
                    .AddQueryOption("cs", "plakat_info/navn,plakat_info/pid,plakat_variants/used")
                    .Where((q) => q.plakat_variants.kid == conceptId)
                    .ToList()
                    .OrderBy(m => m.plakat_info.navn, StringComparer.Ordinal)
                    .ToList();

            Entities.ITemplateInfoList returnList = ListTypes.Create<Entities.ITemplateInfoList>();
            foreach (ODataServerLib.Views.PlakatVariantsPlakatInfo listTemplate in listTemplates)
            {
                returnList.Add(new Entities.TemplateInfo()
                {
                    Identity = new Entities.IdentifiedText() { Identifier = listTemplate.plakat_info.pid, Text = listTemplate.plakat_info.navn },
                    Used = listTemplate.plakat_variants.used ?? 0
                });
            }

            return returnList;
        }

        public ITemplateInfoEnumerator GetTemplatesAndTagsForAllConcepts(bool generatedOnly)
        {
            // The concept id passed is -1. Whatever GetTemplatesAndTagsList writes back through
            // the ref argument is discarded, and the list is wrapped in an enumerator.
            int? noConcept = null;
            ITemplateInfoList txTemplateInfos = GetTemplatesAndTagsList(-1, generatedOnly, ref noConcept);
            return new TemplateInfoEnumerator(txTemplateInfos);
        }

        public ITemplateInfoEnumerator GetTemplatesAndTagsForConcept(int conceptId, bool generatedOnly)
        {
            // Same as the all-concepts method but with the caller's concept id. The value written
            // back through ref is again ignored.
            int? noConcept = null;
            ITemplateInfoList txTemplateInfos = GetTemplatesAndTagsList(conceptId, generatedOnly, ref noConcept);
            return new TemplateInfoEnumerator(txTemplateInfos);
        }

        /// <summary>
        /// Works in two steps: it first collects the template ids whose script rows name unitName,
        /// then sends one PlakatInfo query per id. An id that appears in several script rows is
        /// queried and added once per row. Ids without a PlakatInfo row add nothing. Only Identity
        /// is filled, so the other TemplateInfo fields keep their defaults.
        /// </summary>
        public ITemplateInfoList GetTemplatesUsingScriptUnit(string unitName)
        {
            List<TTemplateScripts> query = service.TTemplateScripts
                .AddQueryOption("cs", "t_template_scripts/template_id")
                .Where((q) => q.t_template_scripts.unitname == unitName)
                .ToList();

            List<int> templateIds = new List<int>();
            foreach (ODataServerLib.Views.TTemplateScripts q in query)
            {
                templateIds.Add(q.t_template_scripts.template_id);
            }
            Entities.ITemplateInfoList templateInfos = ListTypes.Create<Entities.ITemplateInfoList>();
            foreach (int templateId in templateIds)
            {
                List<PlakatInfo> qq = service.PlakatInfo
                    .AddQueryOption("cs", "plakat_info/pid,plakat_info/navn")
                    .Where((q) => q.plakat_info.pid == templateId)
                    .ToList();
                foreach (ODataServerLib.Views.PlakatInfo p in qq)
                {
                    templateInfos.Add(new Entities.TemplateInfo()
                    {
                        Identity = new Entities.IdentifiedText() { Identifier = p.plakat_info.pid, Text = p.plakat_info.navn }
                    });
                }
            }
            return templateInfos;
        }

        /// <summary>
        /// Applies the same filters and per-template enrichment as GetTemplateWithXmlTags, but does
        /// not set HasUpdateScript. A conceptId of -1 skips the konsept filter, so templates from
        /// all konsepts are returned. The name sort here uses the default string comparer, unlike
        /// the ordinal sort in GetTemplates.
        /// </summary>
        public ITemplateInfoList GetTemplatesWithXmlTags(int conceptId)
        {
            Entities.ITemplateInfoList returnList = ListTypes.Create<Entities.ITemplateInfoList>();
            IQueryable<GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants> query =
                service.GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants
                    .AddQueryOption("cs", "plakat_info/navn,generated_templates/modified,plakat_info/pid")
                    .AddQueryOption("d", "true")
                    .Where((q) => q.plakat_info.used == 1)
                    .Where((q) => q.plakat_info.has_template == 1)
                    .Where((q) => q.plakat_variants.used == 1)
                    .Where((q) => q.konsept.used == 1)
                    .Where((q) => q.konsept.active == 1)
                    .Where((q) => q.variant.used == 1);
            // The konsept filter is appended before execution, so it becomes part of the server
            // query.
            if (conceptId != -1)
            {
                query = query.Where((q) => q.plakat_variants.kid == conceptId);
            }
            // ToList sends the query, and the ordering by name happens in memory afterwards.
            List<GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants> listSort = query.ToList().OrderBy(q => q.plakat_info.navn).ToList();
            foreach(GeneratedTemplatesVariantKonseptPlakatInfoPlakatVariants listTemplate in listSort)
            {
                Entities.TemplateInfo t = new Entities.TemplateInfo() { Identity = new Entities.IdentifiedText() { Identifier = -1 } };
                t.Identity = new Entities.IdentifiedText() { Identifier = listTemplate.plakat_info.pid, Text = listTemplate.plakat_info.navn};
                t.Used = 1;
                // Same null handling as the single-template method: without a modified time,
                // LastModified is left at its default.
                DateTime? lastModTime = listTemplate.generated_templates.modified;
                if (lastModTime != null)
                {
                    t.LastModified = (DateTime)lastModTime;
                }

                // Tags
                List<TagTemplateTag> listTags = service.TagTemplateTag
                    .AddQueryOption("cs", "tag/id,tag/name")
                    .Where((q) => q.tag_template.template_id == listTemplate.plakat_info.pid)
                    .ToList();
                // The tag and control-scene queries run for each template in turn. A list of n
                // templates therefore costs up to 3n additional requests: tags, template control
                // scenes and, when those are empty, variant control scenes.
                if (listTags.Any())
                {
                    XElement tags = new XElement("TAGS");
                    foreach (TagTemplateTag q in listTags)
                    {
                        tags.Add(
                            new XElement("TAG",
                                new XAttribute("ID", q.tag.id),
                                q.tag.name)
                            );
                    }
                    t.TagsXml = tags.ToString();
                }
                else
                {
                    t.TagsXml = String.Empty;
                }

                t.IsObjectBased = false;
                //
                // Har mal styring for kontroll scener; kreves det oppdatere skriptet
                //
                List<TemplateControlScenes> templateControlScenes = service.TemplateControlScenes
                    .AddQueryOption("cs", "template_control_scenes/gid")
                    .Where((q) => q.template_control_scenes.gid == listTemplate.plakat_info.pid)
                    .ToList();
                if (templateControlScenes.Any())
                {
                    t.IsObjectBased = true;
                }
                else
                {
                    List<VariantControlScenes> variantControlScenes = service.VariantControlScenes
                        .AddQueryOption("cs", "variant_control_scenes/template_id")
                        .Where((q) => q.variant_control_scenes.template_id == listTemplate.plakat_info.pid)
                        .ToList();
                    if (variantControlScenes.Any())
                    {
                        t.IsObjectBased = true;
                    }
                }
                // A template is added only after all of its queries have finished. An exception
                // from any request propagates and no list is returned.
                returnList.Add(t);
            }
            return returnList;
        }

        /// <summary>
        /// Requests the variant sequence row with the custom "nextval" option and expects exactly
        /// one row. Single throws InvalidOperationException when the result has no row or more than
        /// one. That case falls through to -1, so callers must treat -1 as "no index".
        /// </summary>
        public int GetUniqueVariantIndex()
        {
            var varianter = service.SeqVariant
                .AddQueryOption("cs", "seq_variant/value")
                .AddQueryOption("nextval", "true");
            try
            {
                SeqVariant variant = varianter.Single();
                return (int)variant.seq_variant.value;
            }
            catch (InvalidOperationException)
            {
                // ok, ingen finnes enda
            }
            return -1;
        }

        /// <summary>
        /// All three ids must match: the variant's kid against conceptId, pid against templateId
        /// and vid against variantId. The query is handed to FillVariantInfoSingle before it has
        /// run.
        /// </summary>
        public Selroto.Pilot.Database.Entities.VariantInfo GetVariantDetails(int templateId, int conceptId, int variantId)
        {
            IQueryable<VariantPlakatVariants> query =
                service.VariantPlakatVariants
                    .AddQueryOption("cs", "variant/vid,variant/name,plakat_variants/scene_path,variant/everest_scene,variant/pid,variant/kid,variant/used,variant/externalid,variant/externalname,variant/stop_points,variant/customcommands,variant/custom_id,variant/category_id,variant/material")
                    .Where((q) => q.variant.kid == conceptId)
                    .Where((q) => q.variant.pid == templateId)
                    .Where((q) => q.variant.vid == variantId);
            return FillVariantInfoSingle(query);
        }

        /// <summary>
        /// The foreach runs the query. Each row is converted by FillVariantInfo and kept in the
        /// order the service returns it.
        /// </summary>
        public Selroto.Pilot.Database.Entities.IVariantInfoList GetVariantDetailsForTemplate(int templateId, int conceptId)
        {
            IQueryable<VariantPlakatVariants> query =
                service.VariantPlakatVariants
                    .AddQueryOption("cs", "variant/vid,variant/name,plakat_variants/scene_path,variant/everest_scene,variant/pid,variant/kid,variant/used,variant/externalid,variant/externalname,variant/stop_points,variant/customcommands,variant/custom_id,variant/category_id,variant/material")
                    .Where((q) => q.variant.kid == conceptId)
                    .Where((q) => q.variant.pid == templateId);
            Entities.IVariantInfoList variantInfos = ListTypes.Create<Entities.IVariantInfoList>();
            foreach (var q in query)
            {
                variantInfos.Add(FillVariantInfo(q));
            }
            return variantInfos;
        }

        /// <summary>
        /// Filters on the external id alone, with no template or konsept condition, and lets
        /// FillVariantInfoSingle run the query.
        /// </summary>
        public Selroto.Pilot.Database.Entities.VariantInfo GetVariantDetailsFromExternalId(int externalId)
        {
            IQueryable<VariantPlakatVariants> query =
                service.VariantPlakatVariants
                    .AddQueryOption("cs", "variant/vid,variant/name,plakat_variants/scene_path,variant/everest_scene,variant/pid,variant/kid,variant/used,variant/externalid,variant/externalname,variant/stop_points,variant/customcommands,variant/custom_id,variant/category_id,variant/material")
                    .Where((q) => q.variant.externalid == externalId);
            return FillVariantInfoSingle(query);
        }

        /// <summary>
        /// When onlyUsed is true, a used == 1 filter is added. Otherwise variants of any used state
        /// are returned, with a null used reported as 0.
        /// </summary>
        public Selroto.Pilot.Database.Entities.IVariantInfoList GetVariantsForTemplateInConcept(int templateId, int conceptId, bool onlyUsed)
        {
            IQueryable<Variant> query =
                service.Variant
                    .AddQueryOption("cs", "variant/name,variant/vid,variant/used")
                    .Where((q) => q.variant.kid == conceptId)
                    .Where((q) => q.variant.pid == templateId);
            if (onlyUsed)
            {
                query = query
                    .Where((q) => q.variant.used == 1);
            }
            Entities.IVariantInfoList variantInfos = ListTypes.Create<Entities.IVariantInfoList>();
            foreach (var q in query)
            {
                // The nested initializer Identity = { ... } sets properties on the Identity object
                // the new VariantInfo already holds instead of creating one. It therefore depends
                // on that property being non-null after construction.
                variantInfos.Add(new Entities.VariantInfo() { Identity = { Text = q.variant.name, Identifier = q.variant.vid }, Used = q.variant.used ?? 0 });
            }
            return variantInfos;
        }

        /// <summary>
        /// Only rows whose external id is not null are fetched. They are sorted by externalid in
        /// memory after ToList, so ids 12, 3 and 7 come back as 3, 7 and 12.
        /// </summary>
        public Selroto.Pilot.Database.Entities.IVariantInfoList GetVariantsWithExternalId()
        {
            IQueryable<VariantPlakatVariants> query =
                service.VariantPlakatVariants
                .AddQueryOption("cs", "variant/vid,variant/name,plakat_variants/scene_path,variant/everest_scene,variant/pid,variant/kid,variant/used,variant/externalid,variant/externalname,variant/stop_points,variant/customcommands,variant/custom_id,variant/category_id,variant/material")
                .Where((q) => q.variant.externalid != null);
            Entities.IVariantInfoList variantInfos = ListTypes.Create<Entities.IVariantInfoList>();
            foreach (var q in query.ToList().OrderBy((q) => q.variant.externalid))
            {
                variantInfos.Add(FillVariantInfo(q));
            }
            return variantInfos;
        }

        /// <summary>
        /// Reads all VCP parameter rows, sorts them by name with ordinal comparison and maps each
        /// to a ConfigParameter. A missing xsdtype becomes "string", while name, value and
        /// description are copied as they are, nulls included.
        /// </summary>
        public Selroto.Pilot.Database.Entities.IConfigParameterList GetVcpParameters()
        {
            Entities.IConfigParameterList configParams = ListTypes.Create<Entities.IConfigParameterList>();
            foreach (VCPParameters q in
                service.VCPParameters.AddQueryOption("cs", "vcp_parameters/name,vcp_parameters/value,vcp_parameters/description,vcp_parameters/xsdtype")
                .ToList().OrderBy(q => q.vcp_parameters.name, StringComparer.Ordinal)
                )
            {
                configParams.Add(new Entities.ConfigParameter()
                {
                    Name = q.vcp_parameters.name,
                    Value = q.vcp_parameters.value,
                    XSDTYPE = q.vcp_parameters.xsdtype ?? "string",
                    Description = q.vcp_parameters.description
                });
            }
            return configParams;
        }
    }
}
