/*
 * Plain property bags for an exported archive. Template holds a template's own data plus its
 * update script, tags, script units, control scene bindings and concepts, and each concept holds
 * its variants. Element holds one data element together with a full Template. ExportTemplate and
 * ExportElement fill these objects from a connection, and ImportAsync reads them back, matching
 * templates by Id and elements by InstanceId. All members are auto-properties with no validation,
 * and the collections are typed as IEnumerable, so any sequence can be assigned.
 */
using System;
using System.Collections.Generic;

namespace Selroto.Pilot.Database.Archive
{
    /// <summary>
    /// An exported template with everything needed to import it into another database: its
    /// design, concepts and variants, control scene bindings, script units, update script and tags.
    /// </summary>
    public class Template
    {
        /// <summary>
        /// Source database id. ImportAsync imports each distinct Id once and reports the id it
        /// received in DatabaseImportResult.Templates.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Project { get; set; }
        public string SceneName { get; set; }
        public int LiveUpdate { get; set; }
        /// <summary>
        /// During import, an existing template with the same GUID leads to a call to
        /// IImportCallbacks.ShouldOverwriteTemplate before anything is overwritten.
        /// </summary>
        public string Guid { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// ExportTemplate stores an empty string here, never null, when the template has no custom
        /// logic.
        /// </summary>
        public string CustomLogic { get; set; }
        /// <summary>
        /// Null after export when the template has no thumbnail.
        /// </summary>
        public byte[] Thumbnail { get; set; }
        public byte[] TemplateStructure { get; set; }
        /// <summary>
        /// Unlike Thumbnail, a template without control XML exports an empty string here rather
        /// than null.
        /// </summary>
        public string TemplateXml { get; set; }
        public TemplateUpdateScript UpdateScript { get; set; }
        public IEnumerable<string> Tags { get; set; }
        public IEnumerable<ScriptUnit> ScriptUnits { get; set; }
        public IEnumerable<ControlSceneBinding> TemplateControlSceneBindings { get; set; }
        public IEnumerable<TemplateConcept> TemplateConcepts { get; set; }
    }

    /// <summary>
    /// An exported data element with its template; the ids are those of the source database.
    /// </summary>
    public class Element
    {
        /// <summary>
        /// ExportElement fills this with a complete ExportTemplate result, so several elements of
        /// one template each carry their own copy.
        /// </summary>
        public Template Template { get; set; }
        public int TemplateId { get; set; }
        public int ConceptId { get; set; }
        public int VariantId { get; set; }
        /// <summary>
        /// The source data number. ImportAsync imports each distinct InstanceId once and maps it to
        /// the new number in DatabaseImportResult.Elements.
        /// </summary>
        public int InstanceId { get; set; }
        public string InstanceName { get; set; }
        public int CustomStops { get; set; }
        public DateTime SaveDate { get; set; }
        public int Status { get; set; }
        public int LibraryElement { get; set; }
        /// <summary>
        /// TemplateContent is null when the element has no content. Vizcmd is null when its viz
        /// commands are blank. InstanceStructure is null when no form data was loaded.
        /// </summary>
        public byte[] TemplateContent { get; set; }
        public byte[] Vizcmd { get; set; }
        public byte[] InstanceStructure { get; set; }
    }

    /// <summary>
    /// A concept a template belongs to, with the template's settings and variants in it.
    /// </summary>
    public class TemplateConcept
    {
        public Concept Concept { get; set; }
        public string ScenePath { get; set; }
        public string DefaultBackground { get; set; }
        public bool Used { get; set; }
        public byte[] Thumbnail { get; set; }
        public IEnumerable<Variant> Variants { get; set; }
    }

    public class Concept
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public string DefaultMaterial { get; set; }
        public string DefaultScene { get; set; }
        public int Used { get; set; }
    }

    public class Variant
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CategoryName { get; set; }
        public string CustomCommands { get; set; }
        public int CustomId { get; set; }
        public int ExternalId { get; set; }
        public string ExternalName { get; set; }
        public string Material { get; set; }
        public string SceneName { get; set; }
        public int StopPoints { get; set; }
        public int Used { get; set; }
    }

    /// <summary>
    /// Selects whether a ControlSceneBinding applies to the whole template or to the one variant
    /// named by its ConceptId and VariantId.
    /// </summary>
    public enum BindingType
    {
        TemplateControlScenes,
        VariantControlScene
    }

    /// <summary>
    /// Control scenes bound to the template, or to one variant (ConceptId, VariantId) of it.
    /// </summary>
    public class ControlSceneBinding
    {
        public BindingType BindingType { get; set; }
        public int ConceptId { get; set; }
        public int VariantId { get; set; }
        public IEnumerable<ControlScene> ControlScenes { get; set; }
    }

    public class ControlScene
    {
        public int Id { get; set; }
        public string SceneName { get; set; }
        public string TemplateXml { get; set; }
        public string BackgroundScene { get; set; }
    }

    public class ScriptUnit
    {
        public string UnitName { get; set; }
        public byte[] Content { get; set; }
        public byte[] FileHash { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    }

    /// <summary>
    /// RunMode and UpdateScript are carried as stored values; Commands lists the template's update
    /// script commands, each with its own timeout.
    /// </summary>
    public class TemplateUpdateScript
    {
        public int RunMode { get; set; }
        public string UpdateScript { get; set; }
        public string UpdateUri { get; set; }
        public IEnumerable<TemplateUpdateScriptCommand> Commands { get; set; }
    }

    public class TemplateUpdateScriptCommand
    {
        public string Command { get; set; }
        public int Timeout { get; set; }
    }
}
