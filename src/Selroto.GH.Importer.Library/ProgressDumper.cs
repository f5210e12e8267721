/*
 * Turns row-progress reports from a data migration into ImporterEvents raised through
 * UpdateProgressInfo, tagged with the importer's current status. The constructor subscribes to the
 * Importer's UpdateStatusInfo event, so status follows the latest status event received. Report
 * uses that status to pick the log text and the event kind. When at least ten seconds have passed,
 * it also asks the Importer to refresh its executions table, unless an integrity check is running.
 */
using System;
using Selroto.Data.Management;

namespace Selroto.GH.Importer.Library
{
    public class ProgressDumper: IProgress<DataMigration.TableRowProgress>
    {
        private DataMigration.TableRowProgress lastProgress;
        private string lastName;
        private bool seen;

        Importer importerRef;
        ImporterEvents.StatusEvent status;

        public event StatusUpdateHandler UpdateProgressInfo;

        /// <summary>
        /// Starting far in the past makes the first Report refresh the executions table, unless the
        /// status is IntegrityCheck.
        /// </summary>
        DateTime _timePassed = new DateTime(1900, 1, 1);
        public ProgressDumper(Importer reference)
        {
            importerRef = reference;
            importerRef.UpdateStatusInfo += new StatusUpdateHandler(SetStatus);
        }

        public void Report(DataMigration.TableRowProgress value)
        {
            long timePassed_s = (long)(DateTime.Now - _timePassed).TotalSeconds;
            if (timePassed_s >= 10 && status != ImporterEvents.StatusEvent.IntegrityCheck) {
                importerRef.UpdateImporterExecutionsTable();
                _timePassed = DateTime.Now;
            }

            // A table change is logged only for CopyingTables or CleaningTables, but seen is set
            // for any status so the new table's first row is reported.
            if (lastName != value.TableName) {
                if (this.status == ImporterEvents.StatusEvent.CopyingTables)
                    importerRef.Log("Copying to table " + value.TableName.ToLowerInvariant(), Importer.LogLevel.Info);
                else if (this.status == ImporterEvents.StatusEvent.CleaningTables)
                    importerRef.Log("Cleaning table " + value.TableName.ToLowerInvariant(), Importer.LogLevel.Info);
                lastName = value.TableName;
                seen = true;
            }

            //Dump event
            if (value.TableName != "") {
                // A repeated report of the same row number is dropped unless the table has just
                // changed.
                if (lastProgress.CurrentRowNumber != value.CurrentRowNumber || seen) {
                    lastProgress = value;
                    OnProgressUpdate(new ImporterEvents(ImporterEvents.StatusProgressMap[this.status], new ImporterEvents.ProgressData(lastProgress.TableName.ToLowerInvariant(), lastProgress.TableRowCount, lastProgress.CurrentRowNumber)));
                    seen = false;
                }
            }            
        }

        //dump status
        void SetStatus(object sender, ImporterEvents e)
        {
            status = e.GetStatusEvent();            
        }

        void OnProgressUpdate(ImporterEvents e)
        {            
            // Handlers receive the Importer as sender, not this object.
            if (UpdateProgressInfo != null)
                UpdateProgressInfo(importerRef, e);
        }
    }
}
