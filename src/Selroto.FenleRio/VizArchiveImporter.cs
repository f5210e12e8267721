/*
 * Imports objects from an archive file into the engine in fixed-size batches and reports progress
 * after each batch. When no object list is given, the list comes from sending an is-importable
 * query for the file and parsing the reply. Each batch then becomes one import command, awaited
 * before the next is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selroto.FenleRio.Commands;
using Selroto.VizProtocol;

namespace Selroto.FenleRio
{
    public class VizArchiveImporter
    {
        /// <summary>
        /// Static, so every new importer overwrites it, and the latest constructor argument applies
        /// to all instances.
        /// </summary>
        private static int BatchSize = 10;
        private readonly VizClient vizClient;

        public VizArchiveImporter(VizClient vizClient, int batchSize = 10)
        {
            this.vizClient = vizClient;
            BatchSize = batchSize;
        }

        internal static int ImportBatchSize
        {
            get { return BatchSize; }
        }

        public async Task ImportArchiveAsync(
            string filePath, CancellationToken cancellationToken, IProgress<ImportProgressArgs> progress = null,
            IList<string> objectList = null)
        {
            objectList = objectList ?? await GetObjectsFromArchive(filePath);
            cancellationToken.ThrowIfCancellationRequested();
            var numObjects = objectList.Count;
            progress?.Report(new ImportProgressArgs { ImportedObjectCount = 0, TotalObjectCount = numObjects });
            cancellationToken.ThrowIfCancellationRequested();

            var i = 0;
            // For 25 objects and a batch size of 10, batches of 10, 10 and 5 are sent, and
            // progress reports 0, 10, 20 and 25. Since the condition is checked after the body, an
            // empty list still sends one command with an empty batch.
            do
            {
                var objectBatch = objectList.Skip(i).Take(ImportBatchSize).ToArray();
                await
                    vizClient.QueryVizAsync(VizArchiveCommands.GetImportCommand(filePath, objectBatch));
                i += objectBatch.Length;
                progress?.Report(new ImportProgressArgs { ImportedObjectCount = i, TotalObjectCount = numObjects });
                cancellationToken.ThrowIfCancellationRequested();
            } while (i < numObjects);
        }

        public struct ImportProgressArgs
        {
            public int ImportedObjectCount;
            public int TotalObjectCount;
        }

        public async Task<IList<string>> GetObjectsFromArchive(string filePath)
            => VizArchiveCommands.ParseIsImportableResponse(await vizClient.QueryVizAsync(VizArchiveCommands.GetIsImportableCommand(filePath))).ToList();
    }
}
