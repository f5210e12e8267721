/*
 * Backs a choice field whose definition names a feed: it hosts a feed browser, selects the entry
 * matching the field's stored payload, and writes the entry the user chooses back into
 * SourceField. The constructor wires the browser and a payload detail view, then starts a load
 * whose GUI-thread continuation runs SelectEntry. SelectEntry matches by item Id, then origin
 * href, then value, and otherwise inserts a placeholder entry. User selection goes through
 * OnEntrySelectedByUser into UpdateFieldValue, and each selection change rebuilds the detail
 * editor from a clone of SourceField. Field values are only written once LoadingTask has
 * completed.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.ServiceModel.Syndication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Selroto.Browsing.Core.Models;
using Selroto.Browsing.Feeds.Controls.Wpf;
using Selroto.Browsing.Feeds.Interfaces;
using Selroto.Browsing.Feeds.Models;
using Selroto.Browsing.Wpf;
using Selroto.Browsing.Wpf.Interfaces;
using Selroto.Browsing.Wpf.ViewModels;
using Selroto.Vdf.Controls.Wpf.APISuggestion;
using Selroto.Vdf.Controls.Wpf.Extensions;
using Selroto.Vdf.Controls.Wpf.FeedBrowser;
using Selroto.Vdf.Controls.Wpf.FeedBrowser.EntryEdit;
using Selroto.Vdf.Controls.Wpf.Helpers;
using Selroto.Vdf.Controls.Wpf.Settings;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Networking;
using Selroto.Vdf.Serializing;
using Selroto.Web;

#endregion Using Directives

namespace Selroto.Vdf.Controls.Wpf.Choice
{
    internal class FeedChoiceVm : FieldVm, IAddFeedEntry
    {
        #region Constants

        /// <summary>
        /// Serves both as the placeholder entry's title and as the key used to select the
        /// placeholder after it is committed.
        /// </summary>
        internal const string DummyEntryTitle = "Placeholder item (no matches)";

        private const string FailedToSelectBasedOnOriginMessage = "Unable to select a feed item based on the payload field origin. This could be because the feed item doesn't exist anymore.";
        private const string FailedToSelectBasedOnValueMessage = "Unable to select a feed item based on the payload field value.";
        private const string UnableToSelectBasedOnSubFieldValueMessage = "Unable to select a feed item based on the payload field. The field origin is missing and using the sub-field values for pre-selection isn't supported.";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Only set when CreateEntryEditVm builds an edit view model; it carries that view model's
        /// RequestEntryAdd events.
        /// </summary>
        private IObservable<EntryAddEventArgs> requestAddFeedEntrySignal;

        private string entryEditError;
        /// <summary>
        /// Becomes true only inside SelectEntry(), after a refresh has completed without fault.
        /// While it is false, Refresh and LoadEntries start a new load, so a call made while a
        /// refresh is still running starts another one.
        /// </summary>
        private bool feedLoaded;
        /// <summary>
        /// True while the displayed title comes from the PreSelect download rather than from an
        /// entry in the loaded feed.
        /// </summary>
        private bool isPreSelected;
        private string selectedEntryTitle;
        /// <summary>
        /// Compared by reference in IsPlaceHolderSelected and removed from the selected folder by
        /// RemovePlaceHolderEntry.
        /// </summary>
        private FeedEntryViewModel dummyEntry;

        #endregion Fields

        #region Constructors

        public FeedChoiceVm( FieldVmContext context )
            : base( context )
        {
            var field = context.Field;
            var editorResources = context.Resources;

            // Reads field.Definition without a null check, so the field must pass Check before it
            // reaches this constructor.
            Source = field.Definition.FeedUri;

            SelectMode = field.GetFeedSelectionMode();
            // FeedSelectLinkRel stays null for every other selection mode.
            if( SelectMode == FeedSelectMode.Link )
                FeedSelectLinkRel = field.GetFeedSelectLinkRel();

            // Refresh is disabled for the placeholder because its FeedEntry has no Item, and the
            // forced update in UpdateDetailPayload skips the Item null check.
            var detailViewModel = new PayloadDetailViewModel
            {
                SavePayloadCommand = new RelayCommand( o => SaveDetailPayload(),
                    o => FeedBrowserVm.Browser.SelectedEntry != null ),
                RefreshPayloadCommand = new RelayCommand( o => UpdateDetailPayload( null, FeedBrowserVm.Browser.SelectedEntry, true ),
                    o => FeedBrowserVm.Browser.SelectedEntry != null && !IsPlaceHolderSelected() )
            };

            FeedBrowserVm = new FeedBrowserViewModel { DetailViewDataContext = detailViewModel };
            // Null unless adding entries is allowed; see CreateEntryEditVm.
            detailViewModel.EntryEditVm = CreateEntryEditVm();

            if( editorResources != null )
            {
                // The response is fetched synchronously, on whichever thread calls
                // DownloadUriFunc.
                FeedBrowserVm.DownloadUriFunc = uri => new Selroto.Browsing.Feeds.Models.DownloadUriResult( Resources.CreateWebRequest( new Uri( uri ) ).GetResponse() );

                // The browser keeps its own background scheduler unless the resources supply one,
                // while the GUI scheduler is always copied as given.
                if( editorResources.TaskSchedulerForBackground != null )
                    FeedBrowserVm.TaskSchedulerForBackground = editorResources.TaskSchedulerForBackground;

                FeedBrowserVm.TaskSchedulerForGui = editorResources.TaskSchedulerForGui;
            }

            // FeedUri and the event handlers are set before LoadEntries, so the load and the
            // selection it triggers reach this view model.
            FeedBrowserVm.FeedUri = Source;
            FeedBrowserVm.EntrySelectedByUser += OnEntrySelectedByUser;
            FeedBrowserVm.SelectedEntryChanged += OnSelectedEntryChanged;
            FeedBrowserVm.DeselectEntry += OnFeedBrowserVmDeselectEntry;

            LoadEntries();
            CompactBrowserVm = new VdfCompactBrowserViewModel( FeedBrowserVm, Warnings, FeedBrowser.CompactBrowserOption.Default );
        }

        #endregion Constructors

        #region Events

        public event EventHandler<EntryAddEventArgs> RequestEntryAdd;

        #endregion Events

        #region Properties

        /// <summary>
        /// The constructor's LoadEntries call sets it, and each later reload replaces it. It is the
        /// selection continuation, not the refresh itself.
        /// </summary>
        public Task LoadingTask { get; set; }

        public FeedBrowserViewModel FeedBrowserVm { get; set; }

        public VdfCompactBrowserViewModel CompactBrowserVm { get; private set; }

        public Uri Source { get; private set; }

        public FeedSelectMode SelectMode { get; private set; }

        public String FeedSelectLinkRel { get; private set; }

        public String SelectedEntryTitle
        {
            get { return selectedEntryTitle; }
            set
            {
                selectedEntryTitle = value;
                FirePropertyChanged( "SelectedEntryTitle" );
            }
        }

        public bool IsPreSelected
        {
            get { return isPreSelected; }
            set
            {
                isPreSelected = value;
                FirePropertyChanged( "IsPreSelected" );
            }
        }

        public String EntryEditError
        {
            get { return entryEditError; }
            set
            {
                entryEditError = value;
                FirePropertyChanged( "EntryEditError" );
            }
        }

        /// <summary>
        /// Errors for both "Value" and "FeedBrowserVm" come from the base "Value" error, so the
        /// browser binding shows the same validation state; every other column reports no error.
        /// </summary>
        public override String this[String columnName]
        {
            get
            {
                return columnName == "Value" || columnName == "FeedBrowserVm" ? base["Value"] : String.Empty;
            }
        }

        #endregion Properties

        #region Methods

        public static bool Check( Field field )
        {
            return field.Definition != null && field.Definition.FeedUri != null;
        }

        /// <summary>
        /// Non-scalar fields and fields without a feed URI are ignored silently. The current entry
        /// is deselected before the new id, origin, value and sub-field values are copied in.
        /// </summary>
        public override void Refresh( Field field )
        {
            if( !Check( field ) )
                return;

            var scalarField = field as ScalarField;
            if( scalarField == null )
                return;

            FeedBrowserVm.DeselectEntryCommand.Execute( null );

            SourceField.Id = field.Id;
            SourceField.Origin = field.Origin;
            Value = scalarField.Value;
            SourceField.ApplySubFieldValuesRecursively( scalarField );

            // Before the feed has loaded, PreSelect can show the origin's title early, and the
            // actual selection happens in the load continuation. Once the feed is loaded,
            // selection runs immediately.
            if( !feedLoaded )
            {
                PreSelect( field.Origin );
                LoadEntries();
            }
            else
                SelectEntry();

            FirePropertyChanged( "Value" );
            FirePropertyChanged( "FeedBrowserVm" );
            FirePropertyChanged( "SelectedEntryTitle" );
        }

        /// <summary>
        /// The selection continuation has no continuation options, so it runs whatever the refresh
        /// outcome is. That is why SelectEntry(Task) checks for a fault, and why each stage gets
        /// its own OnlyOnFaulted handler.
        /// </summary>
        internal void LoadEntries()
        {
            if( feedLoaded )
                return;

            var refreshTask = FeedBrowserVm.Refresh();
            refreshTask.ContinueWith( HandleError, TaskContinuationOptions.OnlyOnFaulted );
            LoadingTask = refreshTask.ContinueWith( SelectEntry, FeedBrowserVm.TaskSchedulerForGui );
            LoadingTask.ContinueWith( HandleError, TaskContinuationOptions.OnlyOnFaulted );
        }

        /// <summary>
        /// A faulted refresh leaves feedLoaded false, so the next Refresh loads the feed again.
        /// </summary>
        private void SelectEntry( Task loadingTask )
        {
            if( !loadingTask.IsCompleted || loadingTask.IsFaulted )
                return;

            SelectEntry();
        }

        /// <summary>
        /// Tries the matches in order: Id, then origin href (only when Id matching fails), then
        /// Value, then sub-field values, which always fail with a warning. For example, with Id
        /// "x", no matching entry and a null Origin, a warning is added and the placeholder is
        /// selected. A field with no id, origin, value or sub-field value returns early, creating
        /// no placeholder and running no command.
        /// </summary>
        private void SelectEntry()
        {
            feedLoaded = true;
            IsPreSelected = false;
            EntryEditError = null;

            bool isSelected;
            if( SourceField.Id != null )
            {
                isSelected = SelectEntryBasedOnOriginId();
                if( !isSelected )
                {
                    if( SourceField.Origin != null )
                    {
                        isSelected = SelectEntryBasedOnOriginHref();
                    }
                    else
                    {
                        Trace.Write( FailedToSelectBasedOnOriginMessage + " Id: " + SourceField.Id );
                        Warnings.Add( FailedToSelectBasedOnOriginMessage );
                    }
                }
            }
            else if( SourceField.Origin != null )
            {
                isSelected = SelectEntryBasedOnOriginHref();
            }
            else if( !String.IsNullOrEmpty( Value ) )
            {
                isSelected = SelectEntryBasedOnValue();
            }
            else if( SubFields.Any( field => !String.IsNullOrEmpty( field.Value ) ) )
            {
                isSelected = SelectEntryBasedOnSubFieldValues();
            }
            else //no pre-selection for empty payload field
                return;

            // Gives the browser a visible selection, so an unmatched stored value is not silently
            // shown as "nothing selected".
            if( !isSelected )
                CreateAndSelectPlaceholderEntry();

            FeedBrowserVm.EntrySelectedByUserCommand.Execute( null );
        }

        /// <summary>
        /// Returns null unless new entries are allowed, the choice scope is Suggest and sub-field
        /// definitions exist.
        /// </summary>
        private EntryEditViewModel CreateEntryEditVm()
        {
            if( !Settings.CanAddNewEntry ||
                FieldDef == null ||
                FieldDef.TypeDef == null ||
                FieldDef.TypeDef.Choice == null ||
                FieldDef.TypeDef.Choice.Scope != ChoiceScope.Suggest ||
                FieldDef.SubFieldDefs.IsEmpty() )
                return null;

            var vm = new EntryEditViewModel( SourceField, this );
            // Re-runs selection against the current LoadingTask. Nothing happens if that task has
            // faulted or is still running.
            vm.EntryAdded += delegate { SelectEntry( LoadingTask ); };

            requestAddFeedEntrySignal =
                Observable.FromEventPattern<EntryAddEventArgs>( vm, "RequestEntryAdd" )
                    .Select( e => e.EventArgs );

            requestAddFeedEntrySignal.Subscribe( RequestAddFeedEntryEvent );

            return vm;
        }

        /// <summary>
        /// Fetches the origin's syndication item on the background scheduler only to get its title.
        /// IsPreSelected is set only if the feed load has not yet completed, so a title that
        /// arrives after the load does not mark the field as pre-selected.
        /// </summary>
        private void PreSelect( Uri origin )
        {
            if( origin == null )
                return;

            var task = Task.Factory.StartNew( () =>
            {
                var item = SyndicationItemHelper.DownloadSyndicationItem( FeedBrowserVm.DownloadUriFunc, origin.AbsoluteUri );
                if( item == null )
                    return null;

                return item.Title.Text;
            }, CancellationToken.None, TaskCreationOptions.None, FeedBrowserVm.TaskSchedulerForBackground );

            task.ContinueWith( t =>
            {
                // Checking IsFaulted first avoids reading Result, which would rethrow; a null
                // result means no item was returned.
                if( t.IsFaulted || t.Result == null )
                    return;

                SelectedEntryTitle = t.Result;
                IsPreSelected = LoadingTask == null || !LoadingTask.IsCompleted;
            }, FeedBrowserVm.TaskSchedulerForGui );

            task.ContinueWith( HandleError, TaskContinuationOptions.OnlyOnFaulted );
        }

        /// <summary>
        /// Selections made before loading completes are ignored. A cleared selection resets only
        /// Origin and Id. A placeholder selection skips copying item values and keeps the
        /// placeholder. Merging with the detail editor runs after the entry values have been
        /// copied.
        /// </summary>
        private void UpdateFieldValue( bool isMergeWithDetailedPayloadFields )
        {
            if( !LoadingTask.IsCompleted )
                return;

            EntryEditError = null;

            var feedEntry = FeedBrowserVm.SelectedFeedEntry;
            if( feedEntry == null )
            {
                SourceField.Origin = null;
                SourceField.Id = null;
                return;
            }

            Warnings.Clear();
            var warnings = new Dictionary<string, string>();

            if( !IsPlaceHolderSelected() )
            {
                FieldUpdater.UpdateWithValuesFromSyndicationItem(
                    SourceField, feedEntry.Item, warnings, FeedBrowserVm.SyndicationFeedForSelectedFeedEntry );

                RemovePlaceHolderEntry();
            }

            if( isMergeWithDetailedPayloadFields )
                MergeWithDetailedPayloadFields();

            FirePropertyChanged( "Value" );
            FirePropertyChanged( "FeedBrowserVm" );

            // Warnings gathered during the copy are added after the property-change notifications,
            // replacing those cleared above.
            foreach( var pair in warnings )
                Warnings.Add( pair.Value );
        }

        private void RequestAddFeedEntryEvent( EntryAddEventArgs e )
        {
            if( RequestEntryAdd != null )
                RequestEntryAdd( this, e );
        }

        /// <summary>
        /// Works in the reverse direction of CreatePayloadForDetailView, reading the detail
        /// editor's payload by the name of SourceField and of each sub-field and merging those
        /// values back into SourceField.
        /// </summary>
        private void MergeWithDetailedPayloadFields()
        {
            var detailsVm = FeedBrowserVm.DetailViewDataContext as PayloadDetailViewModel;

            if( detailsVm == null )
                return;

            var value = detailsVm.PayloadEditorVm.Payload[SourceField.Name];

            value.WrapValueInAtomEntryIfAssetImage( SourceField );
            SourceField.Merge( value );

            foreach( var subField in SourceField.Fields )
            {
                var payloadAtom = detailsVm.PayloadEditorVm.Payload[subField.Name];

                payloadAtom.WrapValueInAtomEntryIfAssetImage( subField );
                subField.Merge( payloadAtom );
            }
        }

        /// <summary>
        /// The message built is the aggregate's message followed by one line per inner exception.
        /// Every caller registers this with OnlyOnFaulted, so the guard throws only on misuse.
        /// IsPreSelected is cleared first, so a failed load or download no longer marks the title
        /// as pre-selected.
        /// </summary>
        private void HandleError( Task task )
        {
            IsPreSelected = false;

            if( task == null )
                throw new ArgumentNullException( "task" );

            if( !task.IsFaulted || task.Exception == null )
                throw new InvalidOperationException( "This method should only be called on task faulted." );

            var builder = new StringBuilder( task.Exception.Message );
            foreach( var ex in task.Exception.InnerExceptions )
            {
                builder.Append( Environment.NewLine );
                builder.Append( ex.Message );
            }

            FeedBrowserVm.LastError = builder.ToString();
        }

        private bool SelectEntryBasedOnOriginHref()
        {
            var isSelected = FeedBrowserVm.SelectedFolder.SelectPath( SourceField.Origin.ToString() );

            if( !isSelected )
            {
                Warnings.Add( FailedToSelectBasedOnOriginMessage );
                Trace.Write( FailedToSelectBasedOnOriginMessage + " Href: " + SourceField.Origin );
            }

            return isSelected;
        }

        /// <summary>
        /// Adds no warning on a miss; SelectEntry falls back to the origin href or warns itself.
        /// </summary>
        private bool SelectEntryBasedOnOriginId()
        {
            var result =
                FeedBrowserVm.SelectedFolder.SelectEntry( entry =>
                {
                    var feedEntry = entry.Model as FeedEntry;
                    return feedEntry != null && feedEntry.Item.Id == SourceField.Id;
                } );

            return result != null;
        }

        /// <summary>
        /// A null or empty message means the value was matched under SelectMode; any other text
        /// explains the failure and is added as a warning.
        /// </summary>
        private bool SelectEntryBasedOnValue()
        {
            string message = FeedBrowserVm.TrySetSelectedEntryFromValue( Value, SelectMode );

            if( !String.IsNullOrEmpty( message ) )
            {
                var fullMessage = String.Format( FailedToSelectBasedOnValueMessage + " " + message );
                Warnings.Add( fullMessage );
                Trace.Write( fullMessage + "Selection Mode: " + SelectMode );
            }
            
            return string.IsNullOrEmpty( message );
        }

        /// <summary>
        /// Always fails with a warning, which leads SelectEntry to insert the placeholder.
        /// </summary>
        private bool SelectEntryBasedOnSubFieldValues()
        {
            Warnings.Add( UnableToSelectBasedOnSubFieldValueMessage );
            return false;
        }

        private void OnEntrySelectedByUser( object sender, PropertyChangedEventArgs<IEntryViewModel> e )
        {
            UpdateFieldValue( true );
        }

        private void OnSelectedEntryChanged( object sender, PropertyChangedEventArgs<IEntryViewModel> e )
        {
            UpdateDetailPayload( e.OldValue, e.NewValue );
        }

        private void OnFeedBrowserVmDeselectEntry( object o, PropertyChangedEventArgs<IEntryViewModel> e )
        {
            DeselectEntry();
        }

        /// <summary>
        /// Clears the detail editor, the field's values, the placeholder and the warnings, so no
        /// state from the previous entry remains.
        /// </summary>
        private void DeselectEntry()
        {
            EntryEditError = null;

            var detailsVm = FeedBrowserVm.DetailViewDataContext as PayloadDetailViewModel;
            if( detailsVm != null )
                detailsVm.PayloadEditorVm = null;

            SourceField.RemoveValues();
            Value = null;

            RemovePlaceHolderEntry();
            Warnings.Clear();

            FirePropertyChanged( "Value" );
            FirePropertyChanged( "FeedBrowserVm" );
        }

        /// <summary>
        /// Builds a standalone payload from clones of the field's own definition (skipped when its
        /// TypeDef is Empty) and of each sub-field definition. The list is flat, so the top-level
        /// clone leaves out its sub-fields. Every clone is read-only when the choice scope is
        /// Limit. Values are then merged in by name, with the top-level field matched directly and
        /// the others through field[name].
        /// </summary>
        private Payload CreatePayloadForDetailView( Field field )
        {
            var fieldDefs = new List<FieldDef>();
            var isReadonly = FieldDef.TypeDef.Choice.Scope == ChoiceScope.Limit;

            if( field.Definition.TypeDef != TypeDef.Empty )
                fieldDefs.Add( CloneFieldDef( field.Definition, false, isReadonly ) );

            foreach( var subFieldDef in field.Definition.SubFieldDefs )
                fieldDefs.Add( CloneFieldDef( subFieldDef, true, isReadonly ) );

            var payload = new Payload( new Model( fieldDefs ) );
            foreach( Field payloadField in payload.Fields )
            {
                var atom = payloadField.Name == field.Name ? field : field[payloadField.Name];
                atom.SetValueFromExtractedAtomContentIfAssetImage();
                payloadField.Merge( atom );
            }

            return payload;
        }

        /// <summary>
        /// The type restriction is always loosened, and for a VizGh resource its media type is also
        /// changed to "text/plain". Sub-field definitions are cloned recursively only when
        /// requested.
        /// </summary>
        private static FieldDef CloneFieldDef( FieldDef sourceFieldDef, bool isIncludeSubFields, bool isReadonly )
        {
            var typeDef = VizGhResourceHelper.IsVizGhResource( sourceFieldDef )
                ? VizGhResourceHelper.ChangeMediaTypeOfGhResource( sourceFieldDef.TypeDef.LooseRestriction(), "text/plain" )
                : sourceFieldDef.TypeDef.LooseRestriction();

            var options = sourceFieldDef.CloneOptions();
            if( isReadonly )
                options.Editable = false;

            var subFieldDefs = isIncludeSubFields
                ? sourceFieldDef.SubFieldDefs.Select( subFieldDef => CloneFieldDef( subFieldDef, true, isReadonly ) )
                : null;

            return new FieldDef( sourceFieldDef.Name, typeDef, sourceFieldDef.DisplayAttributes, sourceFieldDef.SubFieldDefaultValueMap, sourceFieldDef.DefaultValue, subFieldDefs, options, sourceFieldDef.Mandatory );
        }

        /// <summary>
        /// The handler is detached so that, if the command raises EntrySelectedByUser,
        /// UpdateFieldValue does not run a second time.
        /// </summary>
        private void SaveDetailPayload()
        {
            UpdateFieldValue( true );
            FeedBrowserVm.EntrySelectedByUser -= OnEntrySelectedByUser;
            FeedBrowserVm.EntrySelectedByUserCommand.Execute( FeedBrowserVm.SelectedEntry );
            FeedBrowserVm.EntrySelectedByUser += OnEntrySelectedByUser;
        }

        /// <summary>
        /// Works on a clone of SourceField, so detail edits do not touch the field until they are
        /// saved. Feed values are copied into the clone when the update is forced, when a fresh
        /// field (no old item, id or origin) is shown, or when the selection moves to an entry with
        /// a different Id. For example, with field Id "a", moving from entry "a" to entry "b"
        /// copies b's values. Restoring "a" with no old item keeps the stored values.
        /// </summary>
        private void UpdateDetailPayload( IEntryViewModel oldItem, IEntryViewModel newItem, bool isForceUpdateFromNewItem = false )
        {
            var detailsVm = FeedBrowserVm.DetailViewDataContext as PayloadDetailViewModel;
            var feedEntry = newItem != null ? newItem.Model as FeedEntry : null;
            if( detailsVm == null || feedEntry == null )
                return;

            var field = SourceField.Clone();
            Func<bool> timeToUpdateFromOldToEmpty = () => oldItem == null && field.Id == null && field.Origin == null;
            Func<bool> timeToUpdateFromOldToOther = () => oldItem != null && feedEntry.Item.Id != field.Id;
            if( isForceUpdateFromNewItem || feedEntry.Item != null && ( timeToUpdateFromOldToEmpty() || timeToUpdateFromOldToOther() ) )
                FieldUpdater.UpdateWithValuesFromSyndicationItem( field, feedEntry.Item, null, feedEntry.Feed );

            var payload = CreatePayloadForDetailView( field );
            detailsVm.PayloadEditorVm = new PayloadEditorViewModel( payload, Resources );
        }

        /// <summary>
        /// AddNewItem followed by CommitNew adds the placeholder through the folder's editable
        /// entry view before it is selected by title.
        /// </summary>
        private void CreateAndSelectPlaceholderEntry()
        {
            dummyEntry = new FeedEntryViewModel( new FeedEntry { LastUpdated = DateTime.Now, Title = DummyEntryTitle } );
            FeedBrowserVm.SelectedFolder.Entries.AddNewItem( dummyEntry );
            FeedBrowserVm.SelectedFolder.Entries.CommitNew();
            FeedBrowserVm.SelectedFolder.SelectEntryWithTitle( DummyEntryTitle );
        }

        private void RemovePlaceHolderEntry()
        {
            FeedBrowserVm.SelectedFolder.Entries.Remove( dummyEntry );
        }

        /// <summary>
        /// Also true when no placeholder exists and nothing is selected, so callers test for a
        /// selection first.
        /// </summary>
        private bool IsPlaceHolderSelected()
        {
            return dummyEntry == FeedBrowserVm.SelectedEntry;
        }

        #endregion Methods
    }
}
