/*
 * Imports archived templates, concepts, variants and control scenes into the database. Along the
 * way it translates each archive id into the id the database returns, using per-connection maps.
 * The maps are instance fields, so entries from one call stay visible to later calls on the same
 * connection. Order matters: concepts and their variants must be inserted before variant
 * control-scene bindings, because those bindings look up the new ids in conceptIdMap and
 * variantIdMap. Control scenes are inserted inside the binding loop, just before their bindings.
 * Two nested enumerators own a command and its reader and turn rows into entities.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Selroto.Pilot.Database.Archive;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database
{
    internal abstract partial class ConnectionBase : IDatabaseConnection, IDisposable, IDatabaseNotifications, IDatabaseArchive
    {
        /// <summary>
        /// Archive concept id to the id returned by SaveConcept; filled by InsertConcept and read
        /// when variant control-scene bindings are written.
        /// </summary>
        private readonly IDictionary<int, int> conceptIdMap = new Dictionary<int, int>();
        /// <summary>
        /// Archive control-scene id to the id returned by UpsertControlScene; a scene that appears
        /// in several bindings is stored once.
        /// </summary>
        private readonly IDictionary<int, int> controlSceneIdMap = new Dictionary<int, int>();
        private readonly IDictionary<string, int> tagNameToIdMap = new Dictionary<string, int>();
        private readonly IDictionary<int, int> templateIdMap = new Dictionary<int, int>();
        /// <summary>
        /// Keyed by "oldTemplateId-oldConceptId-oldVariantId" so that equal variant ids under
        /// different templates or concepts get separate entries.
        /// </summary>
        private readonly IDictionary<string, int> variantIdMap = new Dictionary<string, int>();

        /// <summary>
        /// Owns both the command and the reader, disposing the reader first. It reads columns by
        /// position, so the query must return number, thumbnail, template id, template text,
        /// library element, saved date and description in that order.
        /// </summary>
        private class DataElementEnumerator : IDataElementEnumerator
        {
            private readonly DbCommand command;
            private readonly DbDataReader reader;


            public DataElementEnumerator(DbCommand command, DbDataReader reader)
            {
                this.command = command;
                this.reader = reader;
            }

            public DataElement Current { get; private set; }

            public void Dispose()
            {
                reader.Dispose();
                command.Dispose();
            }

            public bool MoveNext()
            {
                // At the end of the rows it returns false and leaves Current holding the last row
                // read.
                if (!reader.Read())
                    return false;

                Current = new DataElement
                {
                    DataNumber = ToInt32(reader[0]),
                    Thumbnail = ToBlob(reader[1]),
                    TemplateIdentifier = {
                                             Identifier = ToInt32(reader[2]),
                                             Text = (string)reader[3]
                                         },
                    LibraryElement = ToInt32(reader[4]),
                    SavedDate = reader.GetDateTime(5),
                    Description = reader.GetString(6)
                };
                return true;
            }
        }

        /// <summary>
        /// Reads columns by name, so the query's column order does not matter but the column names
        /// must match.
        /// </summary>
        private class TemplateInfoEnumerator : ITemplateInfoEnumerator
        {
            private readonly DbCommand command;
            private readonly bool hasThumbnails;
            private readonly DbDataReader reader;


            public TemplateInfoEnumerator(DbCommand command, DbDataReader reader)
            {
                this.command = command;
                this.reader = reader;

                // Looks once, ignoring case, for a thumbnail column, so queries without thumbnails
                // can use this enumerator; in that case Thumbnail stays at its default.
                for (var i = 0; i < reader.FieldCount; i++)
                    if (reader.GetName(i).ToLowerInvariant() == "thumbnail")
                    {
                        hasThumbnails = true;
                        break;
                    }
            }

            public TemplateInfo Current { get; private set; }

            public void Dispose()
            {
                reader.Dispose();
                command.Dispose();
            }

            public bool MoveNext()
            {
                if (!reader.Read())
                    return false;

                var current = default(TemplateInfo);
                current.Identity.Identifier = ToInt32(reader["Identity_Identifier"]);
                current.Identity.Text = CastToString(reader["Identity_Text"]);
                current.Tag.Identifier = ToInt32(reader["Tag_Identifier"]);
                current.Tag.Text = CastToString(reader["Tag_Text"]);
                if (hasThumbnails)
                    current.Thumbnail = ToBlob(reader["Thumbnail"]);
                Current = current;
                return true;
            }
        }
        /// <summary>
        /// Inserting each binding's scenes first gives controlSceneIdMap their new ids before the
        /// binding lookups run. Binding types other than the two handled only insert the scenes.
        /// </summary>
        private void InsertControlSceneBindings(
            IEnumerable<ControlSceneBinding> controlSceneBindings,
            int templateId, int oldTemplateId)
        {
            foreach (var b in controlSceneBindings)
            {
                // Controlscene
                InsertControlScenes(b.ControlScenes);

                // Add binding
                switch (b.BindingType)
                {
                    case BindingType.TemplateControlScenes:
                        InsertTemplateControlScenes(templateId, b);
                        break;

                    case BindingType.VariantControlScene:
                        // Variant bindings also need the archive template id to rebuild the
                        // variantIdMap key.
                        InsertVariantControlScenes(templateId, b, oldTemplateId);
                        break;
                }
            }
        }

        private void InsertVariantControlScenes(
            int templateId,
            ControlSceneBinding binding,
            int oldTemplateId)
        {
            // Each map lookup throws KeyNotFoundException if the scene, concept or variant was not
            // imported first.
            foreach (var b in binding.ControlScenes)
            {
                var newCsId = controlSceneIdMap[b.Id];
                // Retrieve new Id for concept
                var newConceptId = conceptIdMap[binding.ConceptId];
                // Retrieve new Id for variant
                var key = $"{oldTemplateId}-{binding.ConceptId}-{binding.VariantId}";
                var newVariantId = variantIdMap[key];

                // Insert ControlSceneBinding
                InsertVariantControlScene(templateId, newCsId, newConceptId, newVariantId);
            }
        }

        private void InsertTemplateControlScenes(
            int templateId,
            ControlSceneBinding binding)
        {
            // Select is lazy, so each lookup runs inside the foreach; a missing id throws after
            // the earlier scenes were already inserted.
            var newIds = binding.ControlScenes.Select(cs => controlSceneIdMap[cs.Id]);
            foreach (var id in newIds)
            {
                InsertTemplateControlScene(templateId, id);
            }
        }

        /// <summary>
        /// Scans every template from GetGeneratedTemplates(-1, false) and compares GUIDs exactly
        /// and case-sensitively; with no match, existingTemplate is left at its default.
        /// </summary>
        private bool CheckTemplateExists(string guid, out GeneratedTemplate existingTemplate)
        {
            foreach (var t in EntityLists.ToArray(GetGeneratedTemplates(-1, false)).Cast<GeneratedTemplate>())
            {
                if (t.GUID == guid)
                {
                    existingTemplate = t;
                    return true;
                }
            }
            existingTemplate = default(GeneratedTemplate);
            return false;
        }

        private void InsertControlScenes(IEnumerable<ControlScene> controlScenes)
        {
            foreach (var cs in controlScenes)
            {
                // Skipping known ids avoids a second upsert and stops Add from throwing on a
                // duplicate key.
                if (controlSceneIdMap.ContainsKey(cs.Id))
                    continue;
                var newId = UpsertControlScene(cs.TemplateXml, cs.SceneName, cs.BackgroundScene);
                controlSceneIdMap.Add(cs.Id, newId);
            }
        }

        private void InsertConcept(
            IEnumerable<TemplateConcept> templateConcepts,
            int templateId,
            int oldTemplateId)
        {
            // The concept row comes first because its new id is needed by both the plakat variant
            // and the variants.
            foreach (var templateConcept in templateConcepts)
            {
                var id = InsertConcept(templateConcept.Concept);
                InsertConceptVariant(templateConcept, templateId, id);
                InsertVariant(templateConcept.Variants, templateId, id, oldTemplateId, templateConcept.Concept.Id);
            }
        }

        /// <summary>
        /// Null ScenePath and DefaultBackground are written as empty strings, and Used as 1 or 0.
        /// </summary>
        private void InsertConceptVariant(TemplateConcept templateConcept, int templateId, int conceptId)
        {
            using (var cmd = CreateNamedCommand("UpsertPlakatVariant"))
            {
                var p = cmd.Parameters;
                p.AddWithValue("@templateid", templateId);
                p.AddWithValue("@conceptid", conceptId);
                p.AddWithValue("@scenePath", templateConcept.ScenePath??string.Empty);
                p.AddWithValue("@background", templateConcept.DefaultBackground??string.Empty);
                p.AddWithValue("@used", templateConcept.Used ? 1 : 0);
                p.AddWithValue("@thumbnail", templateConcept.Thumbnail);
                ExecuteNonQuery(cmd);
            }
        }

        private void InsertVariant(IEnumerable<Variant> variants,
            int templateId,
            int conceptId,
            int oldTemplateId,
            int oldConceptId)
        {
            foreach (var v in variants)
            {
                var key = $"{oldTemplateId}-{oldConceptId}-{v.Id}";
                // Already-imported variants are skipped, which also keeps Add below from throwing.
                if (variantIdMap.ContainsKey(key))
                    continue;

                var vi = new VariantInfo
                {
                    Identity =
                               {
                                   Identifier = v.Id == 1 ? 1 : GetUniqueVariantIndex(),
                                   Text = v.Name
                               },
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
                    CategoryId =
                        string.IsNullOrWhiteSpace(v.CategoryName)
                            ? -1
                            : EnsureCategoryExists(v.CategoryName)
                };

                var id = UpsertVariant(vi);
                variantIdMap.Add(key, id);
            }
        }

        private int EnsureCategoryExists(string categoryName)
        {
            var category = GetCategoryByName(categoryName);
            // An identifier of zero or less is taken as no row found; after AddCategory the name
            // is read again to get the new id.
            if (category.CategoryIdentity.Identifier <= 0)
            {
                AddCategory(categoryName, -1);
                category = GetCategoryByName(categoryName);
            }

            return category.CategoryIdentity.Identifier;
        }

        /// <summary>
        /// Reads only the first row, taking id, name and channel by position; with no row the
        /// default Category is returned.
        /// </summary>
        private Category GetCategoryByName(string categoryName)
        {
            using (var cmd = CreateNamedCommand("GetCategoryByName"))
            {
                cmd.Parameters.AddWithValue("@name", categoryName);
                using (var reader = ExecuteReader(cmd))
                {
                    var cat = default(Category);
                    if (reader.Read())
                    {
                        cat.CategoryIdentity = new IdentifiedText
                        {
                            Identifier = ToInt32(reader[0]),
                            Text = (string)reader[1]
                        };
                        cat.ChannelIdentifier = ToInt32(reader[2]);
                    }
                    return cat;
                }
            }
        }

        private int InsertConcept(Archive.Concept concept)
        {
            // Check if already saved
            if (conceptIdMap.ContainsKey(concept.Id))
                return conceptIdMap[concept.Id];

            var backendConcept = GetConceptByName(concept.Name);
            // If a backend concept has the same name, its id goes to SaveConcept; otherwise any id
            // below 1 is passed as -1.
            backendConcept.Id = backendConcept.Id < 1 ? -1 : backendConcept.Id;
            var savedConceptId = SaveConcept(concept.Name, concept.Used, backendConcept.Id, concept.DefaultMaterial, concept.DefaultScene);
            conceptIdMap.Add(concept.Id, savedConceptId);
            return savedConceptId;
        }

        private Entities.Concept GetConceptByName(string name)
        {
            // Loads all concepts on every call and returns the first exact, case-sensitive name
            // match.
            var concepts = GetConcepts(false, false);
            for (int i = 0; i < concepts.Count; i++)
            {
                if (concepts[i].Name.Equals(name))
                    return concepts[i];
            }

            return default(Entities.Concept);
        }

        private int InsertTemplate(Template template, IImportCallbacks callbacks)
        {
            GeneratedTemplate beTemplate;
            // When a template with the same GUID exists, the callback decides; a refusal throws
            // NotSupportedException and nothing is saved for this template.
            if (CheckTemplateExists(template.Guid, out beTemplate))
            {
                if (!callbacks.ShouldOverwriteTemplate(beTemplate, template))
                    throw new NotSupportedException();
            }

            // With no match, beTemplate is the default, so Id is 0 and the first argument is true;
            // an existing template passes its own id instead. Thumbnail and TemplateStructure are
            // converted with ToBlob.
            return SaveTemplateDesign(beTemplate.Id == 0, new GeneratedTemplate
            {
                Id = beTemplate.Id,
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
            });
        }
    }
}
