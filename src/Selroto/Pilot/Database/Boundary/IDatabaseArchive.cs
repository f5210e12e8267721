using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selroto.Pilot.Database.Archive;
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database.Boundary
{
    /// <summary>
    /// Export of templates and data elements into archive objects, and their import into a
    /// database under new ids.
    /// </summary>
    public interface IDatabaseArchive
    {
        Element ExportElement(int dnr);

        Template ExportTemplate(int templateId);

        Task<DatabaseImportResult> ImportAsync(IList<Element> elements, IList<Template> templates, IImportCallbacks callbacks,
            IProgress<DatabaseImportProgress> progress, CancellationToken token);
    }

    /// <summary>
    /// Asked during an import when a template with the same GUID already exists.
    /// </summary>
    public interface IImportCallbacks
    {
        /// <summary>
        /// False aborts the import of that template.
        /// </summary>
        bool ShouldOverwriteTemplate(GeneratedTemplate existing, Template incoming);
    }

    /// <summary>
    /// One progress report of an import: percent done (0 to 100) and what is being imported.
    /// </summary>
    public class DatabaseImportProgress
    {
        public DatabaseImportProgress(float percent, string message)
        {
            Percent = percent;
            Message = message;
        }

        public float Percent { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// The result of an import: archive template and element ids mapped to the ids they got in the
    /// database.
    /// </summary>
    public class DatabaseImportResult
    {
        public DatabaseImportResult(Dictionary<int, int> templates, Dictionary<int, int> elements)
        {
            Templates = templates;
            Elements = elements;
        }

        public Dictionary<int, int> Templates { get; private set; }

        public Dictionary<int, int> Elements { get; private set; }
    }
}
