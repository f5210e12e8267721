/*
 * Drives a Viz archive import for the UI. InitImportProcess reads the chosen archives through the
 * importer model and asks the user to confirm when the model reports conflicts between archives.
 * It then imports the objects and re-imports the show's master templates whose scenes the import
 * touched. The model's events update the status text, the percent progress and a running worst
 * completion status, which InitImportProcess publishes at the end. Cancellation runs through a
 * token source supplied by the caller: the stop command cancels it, a registered callback marks
 * the run as a warning, and the source is disposed when the run ends normally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Selroto.Browsing.Wpf;
using Selroto.Browsing.Wpf.ViewModels;
using Selroto.Mse.Playlist;
using Selroto.Trio.Core;
using Selroto.FenleRio;
using static Selroto.FenleRio.VizArchiveImporter;
using static Selroto.Trio.Core.ImportStatus;

namespace Selroto.Trio.Controls.Wpf
{
    public class VizArchiveImportViewModel : BaseViewModel
    {
        int maximumValue;
        int progress;
        string statusMessage;
        ImportStatus importStatus;
        private IImporterModel model;
        /// <summary>
        /// Set for each run by InitImportProcess and cleared at its normal end. While it is null
        /// the stop command stays enabled but does nothing.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Worst status reported during the current run. ModelImportFinished raises it, StopImport
        /// sets it to Warning, and InitImportProcess copies it into ImportStatus at the end.
        /// </summary>
        private ImportStatus importCompletionStatus;
        private IImportProcessUiHelper uiHelper;

        public VizArchiveImportViewModel(IImporterModel importerModel, IImportProcessUiHelper uiHelper)
        {
            model = importerModel;
            this.uiHelper = uiHelper;

            // CanExecute turns false once cancellation is requested, so the stop command works
            // only once per run.
            StopImportCommand = new RelayCommand(
            _ =>
            {
                cancellationTokenSource?.Cancel();
            },
            _ => cancellationTokenSource?.IsCancellationRequested != true);

            model.ImportStarted += ModelImportStarted;
            model.ImportFinished += ModelImportFinished;
            model.ImportProgress += ModelImportProgress;

            MaximumValue = 100;
            Progress = 0;
        }

        /// <summary>
        /// Forwards subscriptions straight to the model, so handlers attach to the model's event
        /// rather than to this view model.
        /// </summary>
        public event EventHandler<TrioMacroCommandEventArgs> CommandExecutionRequested
        {
            add { model.CommandExecutionRequested += value; }
            remove { model.CommandExecutionRequested -= value; }
        }

        /// <summary>
        /// Ongoing is the only not-done status. The setter below re-raises IsDone, but
        /// ModelImportStarted writes the field directly and raises nothing.
        /// </summary>
        public bool IsDone => importStatus != Ongoing;

        public virtual bool IsImporting { get; set; }

        public int MaximumValue
        {
            get { return maximumValue; }
            set { Set(ref maximumValue, value); }
        }

        public int Progress
        {
            get { return progress; }
            set { Set(ref progress, value); }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            set { Set(ref statusMessage, value); }
        }

        public ICommand StopImportCommand { get; }

        public ImportStatus ImportStatus
        {
            get { return importStatus; }
            set { if (Set(ref importStatus, value)) FirePropertyChanged(nameof(IsDone));}
        }

        public event EventHandler<ImportEventArgs> ImportStarted;
        public event EventHandler<ImportEventArgs> ImportFinished;
        
        public VizArchiveImportViewModel() //VS Designer support
        {

        }


        public virtual async Task InitImportProcess(string[] filesToImport, CancellationTokenSource cancelTokenSource, TrioBody trioBody)
        {
            cancellationTokenSource = cancelTokenSource;
            importCompletionStatus = Ongoing;
            var cancellationToken = cancellationTokenSource.Token;
            // Cancel runs this callback, including the Cancel issued when the user declines the
            // conflict prompt, so both paths go through StopImport. If the source passed in is
            // already cancelled, Register runs the callback at once.
            cancellationToken.Register(StopImport, model);

            IsImporting = true;

            ImportStarted?.Invoke(this, new ImportEventArgs
            {
                Message = "Import process started..",
                Status = Ongoing
            });

            StatusMessage = "Preparing for importing archive...";

            var objectsList = await model.FetchArchiveObjects(filesToImport);
            var messageOnPotentialConflictWithinArchives = model.GetMessageOnPotentialConflictWithinArchives(objectsList);

            // A null or empty message means no conflict was found, and the import goes on without
            // asking.
            if (!string.IsNullOrEmpty(messageOnPotentialConflictWithinArchives) &&
                !uiHelper.GetUserConfirmation(messageOnPotentialConflictWithinArchives))
            {
                // Cancel runs StopImport synchronously through the registration, so the message
                // sent with Warning is already the stopped-by-user text.
                cancellationTokenSource.Cancel();
                ImportFinished?.Invoke(this, new ImportEventArgs
                {
                    Message = StatusMessage,
                    Status = Warning
                });
                return;
            }

            await model.ImportAsync(objectsList, cancellationToken);
                        
            //No point in looking if there are any affected templates if the user canceled anything
            if (!cancellationToken.IsCancellationRequested)
            {
                //Get the templates. This is a list because downcasting a kaxb item is hard
                List<PlaylistMasterTemplate> masterTemplateList =
                    trioBody.TrioShow.MasterTemplateList.Elements.Cast<PlaylistMasterTemplate>().ToList();

                //Check the list for templates with scenes that refer to the manifest
                Dictionary<string, string> affectedMasterTemplates =
                    model.GetMasterTemplatesScenesAffectedByImport(objectsList, masterTemplateList);

                //If we have done any imports, refresh those masters scenes
                if (affectedMasterTemplates?.Count > 0)
                {
                    //Delay for one second, in case the objects has been fetched too soon in mse
                    await Task.Delay(TimeSpan.FromSeconds(1));

                    // Resets the bar before the template re-import starts.
                    Progress = 0;
                    //Re-import templates.
                    await model.ReImportAffectedMasterTemplatesAsync(affectedMasterTemplates, cancellationToken, masterTemplateList);
                }
            }
            // Publishes the greatest status gathered during the run; the setter also raises
            // IsDone.
            ImportStatus = importCompletionStatus;
            // After a stop the text is set back to the stopped message, because finished events
            // may have overwritten what StopImport wrote.
            StatusMessage = cancellationToken.IsCancellationRequested
                ? "User stopped the import process!"
                : StatusMessage;

            ImportFinished?.Invoke(this, new ImportEventArgs
            {
                Message = StatusMessage,
                Status = importCompletionStatus
            });

            // Clearing the field returns the stop command to its idle state for the next run.
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;

            IsImporting = false;
        }

        /// <summary>
        /// The state argument is the model and is not used. This assigns Warning to both the
        /// running and the published status in one statement.
        /// </summary>
        private void StopImport(object sender)
        {
            StatusMessage = "User stopped the import process!";
            importCompletionStatus = ImportStatus = Warning;
            IsImporting = false;
        }

        private void ModelImportStarted(object sender, ImportEventArgs e)
        {
            importStatus = Ongoing;
            StatusMessage = e.Message;
            IsImporting = true;
        }

        private void ModelImportProgress(object sender, ImportProgressArgs args)
        {
            // Multiplies before dividing: 3 of 8 objects gives 300/8 = 37.5, which the cast
            // truncates to 37.
            Progress = (int)((float)(100 * args.ImportedObjectCount) / args.TotalObjectCount);
        }

        private void ModelImportFinished(object sender, ImportEventArgs e)
        {
            // Only the message depends on the case. Any status other than Warning or Failure,
            // Ongoing included, reads as success.
            switch (e.Status)
            {
                case Warning:
                    StatusMessage = "Import completed with Warning!";
                    break;
                case Failure:
                    StatusMessage = "Import completed with Error!";
                    break;
                default:
                    StatusMessage = "Successfully imported.";
                    break;
            }

            // Keeps the greatest status seen, so a later finished event with a lower status cannot
            // hide an earlier warning or failure.
            if (e.Status > importCompletionStatus)
                importCompletionStatus = e.Status;
        }
    }
}
