/*
 * Reads rows from the OData data service held in `service` and copies them into the program's list
 * and entity types for templates, playlists, pre-authenticated hosts, script units, search
 * providers, access rights, tags and control scenes. Most methods pass a "cs" query option naming
 * the columns they read, add filters, fetch the rows and, where order matters, sort them on the
 * client with ordinal string comparison. Lookups that expect one row call Single() and catch
 * InvalidOperationException, which Single throws when no row or more than one row matches, and
 * then return a sentinel value instead. Access rights are joined in memory from ReadonlyTables
 * rather than queried from the service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Services.Client;
using System.Linq;
using System.Xml.Linq;
using ODataServerLib.Views;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    internal partial class ODataConnection : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        public ITemplateInfoList GetNewTemplates(int conceptId)
        {
            // First collects the template ids that already have a plakat_variants row for this
            // concept.
            var usedTemplateIdsQ = service
                .PlakatVariantsPlakatInfo
                .AddQueryOption("cs", "plakat_info/pid")
                .Where(q => q.plakat_variants.kid == conceptId);

            var usedTemplateIds = new List<int>();
            foreach (var r in usedTemplateIdsQ.ToList())
            {
                usedTemplateIds.Add(r.plakat_info.pid);
            }

            // Then fetches every template flagged has_template == 1 and keeps only those not yet
            // used by the concept. For example, used ids {3, 5} and flagged templates {3, 4, 5}
            // give a result holding only template 4.
            var newTemplates = service
                 .PlakatInfo
                 .AddQueryOption("cs", "plakat_info/pid,plakat_info/navn")
                 .Where(q => q.plakat_info.has_template == 1);

            var templates = ListTypes.Create<ITemplateInfoList>();
            foreach (var newTemplate in newTemplates.ToList())
            {
                // List.Contains is a linear scan, so this check costs time in proportion to the
                // number of used ids for each candidate template.
                if (!usedTemplateIds.Contains(newTemplate.plakat_info.pid))
                {
                    templates.Add(new TemplateInfo
                    {
                        Identity = { Identifier = newTemplate.plakat_info.pid, Text = newTemplate.plakat_info.navn
                        }
                    });
                }
            }
            return templates;
        }

        public IPlaylistList GetPlaylists()
        {
            var playlists = ListTypes.Create<IPlaylistList>();
            // The rows are fetched with ToList before sorting, so the newest-first order is
            // applied on the client. Rows with a null saved_date compare lower than any date and
            // so come last.
            var tMsePlaylistXmls = service
                  .TMsePlaylistXml
                  .AddQueryOption("cs", "t_mse_playlist_xml/saved_date,t_mse_playlist_xml/sid,t_mse_playlist_xml/description")
                  .ToList()
                  .OrderByDescending(q => q.t_mse_playlist_xml.saved_date);

            foreach (var tMsePlaylistXml in tMsePlaylistXmls)
            {
                playlists.Add(new Entities.Playlist
                {
                    Identifier = tMsePlaylistXml.t_mse_playlist_xml.sid,
                    Description = tMsePlaylistXml.t_mse_playlist_xml.description,
                    SavedDate = tMsePlaylistXml.t_mse_playlist_xml.saved_date ?? DateTime.MinValue
                });
            }

            return playlists;
        }

        public IHostAuthenticationList GetPreAuthenticatedHosts()
        {
            var preAuthenticatedHosts = ListTypes.Create<IHostAuthenticationList>();
            // Sorted by uri with ordinal comparison, which is case-sensitive: "B..." sorts before
            // "a...".
            var preAuthenticatedHostList = service
                  .PreAuthenticatedHosts
                  .AddQueryOption("cs", "pre_authenticated_hosts/id,pre_authenticated_hosts/password,pre_authenticated_hosts/uri,pre_authenticated_hosts/username")
                  .ToList()
                  .OrderBy(q => q.pre_authenticated_hosts.uri, StringComparer.Ordinal);

            foreach (var preAuthenticatedHost in preAuthenticatedHostList)
            {
                preAuthenticatedHosts.Add(new HostAuthentication
                {
                    Id = preAuthenticatedHost.pre_authenticated_hosts.id,
                    Password = preAuthenticatedHost.pre_authenticated_hosts.password,
                    Uri = preAuthenticatedHost.pre_authenticated_hosts.uri,
                    UserName = preAuthenticatedHost.pre_authenticated_hosts.username,
                });
            }
            return preAuthenticatedHosts;
        }

        public string GetSceneInfo(int controlSceneId)
        {
            var controlScenesQuery = service
                .ControlScenes
                .AddQueryOption("cs", "control_scenes/template_xml")
                .Where(q => q.control_scenes.cid == controlSceneId);

            // Returns an empty string when no control scene or several scenes have this id, and
            // also when Base64ToString yields null.
            try
            {
                return Base64ToString(controlScenesQuery.Single().control_scenes.template_xml) ?? string.Empty;
            }
            catch (InvalidOperationException)
            {
                return string.Empty;
            }
        }

        public IConceptVariantSceneInfoList GetSceneInfosForTemplate(int templateId)
        {
            // Passes null as the second argument of the two-argument overload.
            return GetSceneInfosForTemplate(templateId, null);
        }

        public StringPair GetSceneLoadedSceneName(int templateId, int conceptId, int variantId)
        {
            // Looks up the single row for this template, concept and variant and pairs its
            // scene_path (First) with the variant's everest_scene (Second).
            var sceneNamesQuery = service
                .VariantPlakatVariants
                .AddQueryOption("cs", "plakat_variants/scene_path,variant/everest_scene")
                .Where(q => q.plakat_variants.pid == templateId)
                .Where(q => q.plakat_variants.kid == conceptId)
                .Where(q => q.variant.vid == variantId);

            try
            {
                var result = sceneNamesQuery.Single();
                return new StringPair { First = result.plakat_variants.scene_path, Second = result.variant.everest_scene };
            }
            catch (InvalidOperationException)
            {
                // When no row or more than one row matches, an empty StringPair is returned with
                // its fields left at their defaults.
                return new StringPair();
            }
        }

        public IControlSceneInfoList GetScenesForTLTemplateConcept(int conceptId, int templateId, out int variantId)
        {
            // Checks whether any variant_control_scenes row exists for this template and concept.
            // That decides which helper builds the list and sets variantId.
            var queryVariant = service
                .VariantControlScenes
                .AddQueryOption("cs", "variant_control_scenes/concept_id")
                .Where(q => q.variant_control_scenes.template_id == templateId)
                .Where(q => q.variant_control_scenes.concept_id == conceptId);

            // ToArray fetches every matching row only to test whether there is at least one.
            if (queryVariant.ToArray().Any())
            {
                return GetControlScenesFromVariantControlScenes(templateId, conceptId, out variantId);
            }

            return GetControlScenesFromTemplateControlScenes(templateId, conceptId, out variantId);
        }

        public IScriptUnitList GetScriptUnits()
        {
            var scriptUnits = ListTypes.Create<IScriptUnitList>();
            // Reads the unit metadata without the content and file_hash columns. The query runs
            // when the foreach enumerates it.
            var tScriptUnitsEnum = service
                .TScriptUnits
                .AddQueryOption("cs", "t_script_units/unitname,t_script_units/created_date,t_script_units/created_by,t_script_units/modified_date,t_script_units/modified_by");

            foreach (var tScriptUnits in tScriptUnitsEnum)
            {
                scriptUnits.Add(new ScriptUnit
                {
                    Name = tScriptUnits.t_script_units.unitname,
                    CreatedDate = tScriptUnits.t_script_units.created_date.GetValueOrDefault(),
                    CreatedBy = tScriptUnits.t_script_units.created_by,
                    ModifiedDate = tScriptUnits.t_script_units.modified_date.GetValueOrDefault(),
                    ModifiedBy = tScriptUnits.t_script_units.modified_by
                });
            }

            return scriptUnits;
        }

        public IScriptUnitList GetScripts(string unitName)
        {
            var scriptUnits = ListTypes.Create<IScriptUnitList>();
            // Unlike GetScriptUnits, this also requests content and file_hash and converts both
            // through ToBlob.
            IQueryable<TScriptUnits> tScriptUnitsEnum = service
                .TScriptUnits
                .AddQueryOption("cs", "t_script_units/unitname,t_script_units/content,t_script_units/file_hash,t_script_units/created_date,t_script_units/created_by,t_script_units/modified_date,t_script_units/modified_by");

            // A null or empty unitName leaves the filter off, so every script unit is returned
            // with its content.
            if (!string.IsNullOrEmpty(unitName))
            {
                tScriptUnitsEnum = tScriptUnitsEnum.Where(q => q.t_script_units.unitname == unitName);
            }

            foreach (var tScriptUnits in tScriptUnitsEnum.ToList())
            {
                scriptUnits.Add(new ScriptUnit
                {
                    Name = tScriptUnits.t_script_units.unitname,
                    Content = ToBlob(tScriptUnits.t_script_units.content),
                    FileHash = ToBlob(tScriptUnits.t_script_units.file_hash),
                    CreatedBy = tScriptUnits.t_script_units.created_by,
                    CreatedDate = tScriptUnits.t_script_units.created_date.GetValueOrDefault(),
                    ModifiedBy = tScriptUnits.t_script_units.modified_by,
                    ModifiedDate = tScriptUnits.t_script_units.modified_date.GetValueOrDefault()
                });
            }

            return scriptUnits;
        }

        public IStringPairList GetSearchProviderList()
        {
            var searchProviders = ListTypes.Create<IStringPairList>();
            // Keeps only providers whose active value equals "Y" in the service query, while
            // GetSearchProviders reads all providers and upper-cases the flag itself.
            foreach (
                var searchProvider in
                    service.SearchProviders.AddQueryOption("cs", "search_providers/name,search_providers/uri")
                        .Where(q => q.search_providers.active == "Y"))
            {
                searchProviders.Add(new StringPair { First = searchProvider.search_providers.name, Second = searchProvider.search_providers.uri });
            }

            return searchProviders;
        }

        public ISearchProviderList GetSearchProviders()
        {
            var searchProviders = ListTypes.Create<ISearchProviderList>();
            // All providers are fetched, including inactive ones, and sorted by name on the client
            // with ordinal comparison.
            var providers =
                service.SearchProviders.AddQueryOption("cs", "search_providers/id,search_providers/name,search_providers/uri,search_providers/source,search_providers/active")
                    .ToList()
                    .OrderBy(q => q.search_providers.name, StringComparer.Ordinal);

            foreach (
                var searchProvider in providers)
            {
                searchProviders.Add(new SearchProvider
                {
                    Id = searchProvider.search_providers.id,
                    Name = searchProvider.search_providers.name,
                    Uri = searchProvider.search_providers.uri,
                    Source = searchProvider.search_providers.source,
                    Active = searchProvider.search_providers.active.ToUpper() == "Y"
                });
            }

            return searchProviders;
        }

        public IStringPairList GetSectionsAndSKeysForGroupsAndProgram(IStringList userGroups, string accessProgram)
        {
            var result = ListTypes.Create<IStringPairList>();

            // Runs one in-memory join per user group and appends its results. An empty group list
            // gives an empty result, and a section/skey pair granted to two groups appears twice.
            for (var idx = 0; idx < userGroups.Count; idx++)
            {
                // Links each access-right row to its group by accessid against the group's Key,
                // and to its program by programid. It keeps the rows whose program name equals
                // accessProgram and whose group Value equals the current group name.
                var query =
                    from groupAccessRight in ReadonlyTables.TGroupAccessRights.AsEnumerable()
                    join grp in ReadonlyTables.TAccessGroup.AsEnumerable() on groupAccessRight.Field<int>("accessid") equals grp.Key
                    join program in ReadonlyTables.TPilotProgram.AsEnumerable() on groupAccessRight.Field<int>("programid") equals program.Field<int>("programid")
                    where program.Field<string>("programname") == accessProgram
                    where grp.Value == userGroups[idx]
                    select new
                    {
                        Section = groupAccessRight.Field<string>("section"),
                        SKey = groupAccessRight.Field<string>("skey"),
                    };

                foreach (var r in query)
                {
                    result.Add(new StringPair { First = r.Section, Second = r.SKey });
                }
            }

            return result;
        }

        public string GetServerEncoding()
        {
            return "UTF8";
        }

        public ITableInfoList GetTableInfoList()
        {
            throw new NotImplementedException("Do we need this?");
        }

        public Entities.Tag GetTag(string tagId)
        {
            // The sentinel returned when the id is not numeric or no single tag matches has Id
            // "-1" and no name.
            var tag = new Entities.Tag { Id = "-1", };

            var convertedTagId = -1;
            // Non-numeric input such as "abc" and out-of-range input such as "99999999999" return
            // the sentinel without querying. A null tagId converts to 0, so it queries tag 0.
            try
            {
                convertedTagId = Convert.ToInt32(tagId);
            }
            catch (FormatException)
            {
                return tag;
            }
            catch (OverflowException)
            {
                return tag;
            }

            var tagQ = service
                .Tag
                .AddQueryOption("cs", "tag/id,tag/name,tag/updated_date")
                .Where(q => q.tag.id == convertedTagId);

            try
            {
                var r = tagQ.Single();
                // Once exactly one row is found, a new Tag replaces the sentinel.
                tag = new Entities.Tag { Id = r.tag.id.ToString(), Name = r.tag.name };

                if (r.tag.updated_date != null)
                    tag.UpdatedDate = r.tag.updated_date ?? default(DateTime);

                // TemplatesCount is the number of tag_template rows that reference this tag.
                // Count() runs as a separate query.
                var q = service
                    .TagTemplate
                    .AddQueryOption("cs", "tag_template/tag_id")
                    .Where(m => m.tag_template.tag_id == convertedTagId);


                tag.TemplatesCount = q.Count();
            }
            catch (InvalidOperationException)
            {
                // Tag id could not be found.
            }

            return tag;
        }


        /// <summary>
        /// Expects exactly one tag_template row for the template. No tag, or several tags, leaves
        /// the result at Identifier -1 with no text.
        /// </summary>
        public IdentifiedText GetTagForTemplate(int templateId)
        {
            var tagQuery = service
                .TagTemplateTag
                .AddQueryOption("cs", "tag/name,tag/id")
                .Where(q => q.tag_template.template_id == templateId);
            var tagId = new IdentifiedText { Identifier = -1 };
            try
            {
                var result = tagQuery.Single();
                tagId = new IdentifiedText { Text = result.tag.name, Identifier = result.tag.id };
            }
            catch (InvalidOperationException)
            {
                // Tag id could not be found.
            }

            return tagId;
        }

        public IIdentifiedTextList GetTagList()
        {
            var tags = ListTypes.Create<IIdentifiedTextList>();
            // Execute() runs the request immediately, and the results are sorted by name with
            // ordinal comparison on the client.
            var tagQuery = service
                  .Tag
                  .AddQueryOption("cs", "tag/name,tag/id")
                  .Execute()
                  .OrderBy(m => m.tag.name, StringComparer.Ordinal);
            foreach (var t in tagQuery)
            {
                tags.Add(new IdentifiedText
                {
                    Text = t.tag.name,
                    Identifier = t.tag.id
                });
            }

            return tags;
        }

        public ITagList GetTags()
        {
            var tags = ListTypes.Create<ITagList>();
            var tagsQ = service
                .Tag
                .AddQueryOption("cs", "tag/id,tag/name,tag/updated_date");
            try
            {
                // Sorts by name and then by id so that tags with equal names have a fixed order.
                var results = tagsQ.ToArray().OrderBy(q => q.tag.name, StringComparer.Ordinal).ThenBy(q => q.tag.id);
                foreach (var res in results)
                {
                    var tag = new Entities.Tag { Id = res.tag.id.ToString(), Name = res.tag.name };
                    if (res.tag.updated_date != null)
                        tag.UpdatedDate = res.tag.updated_date ?? default(DateTime);

                    // Issues one extra count query for each tag to fill TemplatesCount.
                    var q = service
                        .TagTemplate
                        .AddQueryOption("cs", "tag_template/tag_id")
                        .Where(m => m.tag_template.tag_id == res.tag.id);


                    tag.TemplatesCount = q.Count();

                    tags.Add(tag);
                }
            }
            catch (InvalidOperationException)
            {
                // Tag id could not be found.
            }

            return tags;
        }

        public TemplateConceptInfo GetTemplate(int templateId, int conceptId)
        {
            var templateQuery = service
                .PlakatVariants
                .AddQueryOption("cs", "plakat_variants/pid,plakat_variants/kid,plakat_variants/scene_path,plakat_variants/default_background,plakat_variants/used,plakat_variants/thumbnail")
                .Where(q => q.plakat_variants.pid == templateId)
                .Where(q => q.plakat_variants.kid == conceptId);

            // Both ids stay -1 when no row or more than one row matches the template and concept
            // pair. Callers can test for -1 to detect a miss.
            var templateInfo = new TemplateConceptInfo { TemplateId = -1, ConceptId = -1 };

            try
            {
                var template = templateQuery.Single();

                templateInfo.TemplateId = template.plakat_variants.pid;
                templateInfo.ConceptId = template.plakat_variants.kid;
                templateInfo.ScenePath = template.plakat_variants.scene_path;
                templateInfo.DefaultBackground = template.plakat_variants.default_background;
                // A null used value is stored as 0.
                templateInfo.Used = template.plakat_variants.used ?? 0;
                templateInfo.Thumbnail = ToBlob(template.plakat_variants.thumbnail);
            }
            catch (InvalidOperationException)
            {
                // Template id and concept id combination could not be found.
            }

            return templateInfo;
        }

        public string GetTemplateControlLoadMethod(int templateId)
        {
            var controlXML = GetTemplateControlXml(templateId).Value;
            // Returns null when the template's control XML is null or empty.
            if (string.IsNullOrEmpty(controlXML))
            {
                return null;
            }

            // XDocument.Elements("element") yields the root only when the root is named "element".
            // From there the method descends through "viz" entries to the first "load" entry and
            // returns its value, or null if there is none. Malformed XML makes XDocument.Parse
            // throw.
            var elements = Entries(XDocument.Parse(controlXML).Elements("element"), "viz");
            var load = Entries(elements, "load").FirstOrDefault();
            return load != null ? load.Value : null;
        }

        public IControlSceneInfoList GetTemplateControlScenes(int templateId, int conceptId)
        {
            // Control scenes linked to this template and concept through variant_control_scenes
            // are fetched first and then ordered by cid on the client.
            var controlScenesQuery = service
                  .VariantControlScenesControlScenes
                  .AddQueryOption("cs", "control_scenes/cid,control_scenes/template_xml")
                  .Where(q => q.variant_control_scenes.template_id == templateId)
                  .Where(q => q.variant_control_scenes.concept_id == conceptId)
                  .ToList()
                  .OrderBy(q => q.control_scenes.cid);

            var controlSceneInfos = ListTypes.Create<IControlSceneInfoList>();
            foreach (var controlScene in controlScenesQuery)
            {
                var controlSceneInfo = new ControlSceneInfo
                {
                    Id = controlScene.control_scenes.cid,
                    TemplateXml = Base64ToString(controlScene.control_scenes.template_xml)
                };
                controlSceneInfos.Add(controlSceneInfo);
            }

            return controlSceneInfos;
        }
    }
}
