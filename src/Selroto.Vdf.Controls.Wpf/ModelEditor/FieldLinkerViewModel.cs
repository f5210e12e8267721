/*
 * Edits how one field definition and its subfields are linked to a syndication feed, exposing all
 * state as dependency properties for WPF binding. Setting SelectedFeed (optionally debounced by
 * RefreshDelay) validates the URI and loads the feed, either through the optional loader delegate
 * or through a background web request whose result returns on the dispatcher thread. ParseFeed
 * turns the feed's link relations into selectable modes and detects whether any item carries a VDF
 * payload. When ApplySubfields is on, rows are added for nested subfields and for payload fields,
 * and three filtered views split the rows into matching, non-matching and payload-only. Save turns
 * the feed and each row's selected mode into restricted type definitions inside a new FieldDef,
 * and IsDirty tracks edits since Load or the last Save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Selroto.Utilities.Wpf;
using Selroto.Vdf.Controls.CollectionPicker.Wpf;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Controls.Wpf.ModelEditor
{
    using Choice = Selroto.Vdf.Modeling.Choice;

    public class FieldLinkerViewModel : DependencyObject
    {
        /// <summary>
        /// Registered under the name "Feeds" so that it matches the CLR property Feeds, even though
        /// the field is called FeedUrisProperty.
        /// </summary>
        public static readonly DependencyProperty FeedUrisProperty = DependencyProperty.Register("Feeds", typeof(IList<string>), typeof(FieldLinkerViewModel), new UIPropertyMetadata(null));
        /// <summary>
        /// The default is string.Empty rather than null, so assigning null in Load counts as a
        /// change and fires OnSelectedFeedChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedFeedProperty = DependencyProperty.Register("SelectedFeed", typeof(string), typeof(FieldLinkerViewModel), new UIPropertyMetadata(string.Empty, OnSelectedFeedChanged));
        public static readonly DependencyProperty CanSaveProperty = DependencyProperty.Register("CanSave", typeof(bool), typeof(FieldLinkerViewModel), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(FieldLinkerViewModel), new UIPropertyMetadata(false));
        /// <summary>
        /// The read-only keys here can be set only through the private setters; their getters read
        /// the key's DependencyProperty.
        /// </summary>
        public static readonly DependencyPropertyKey AvailableFeedSelectModeValuesProperty = DependencyProperty.RegisterReadOnly("AvailableFeedSelectModeValues", typeof(ObservableCollection<FeedSelectModeViewModel>), typeof(FieldLinkerViewModel), new UIPropertyMetadata(null));
        public static readonly DependencyPropertyKey FieldsProperty = DependencyProperty.RegisterReadOnly("Fields", typeof(ObservableCollection<FieldViewModel>), typeof(FieldLinkerViewModel), new UIPropertyMetadata(null));
        public static readonly DependencyProperty IsDirtyProperty = DependencyProperty.Register("IsDirty", typeof(bool), typeof(FieldLinkerViewModel), new UIPropertyMetadata(false));
        public static readonly DependencyProperty FieldDefChoiceScopeProperty = DependencyProperty.Register("FieldDefChoiceScope", typeof(ChoiceScope), typeof(FieldLinkerViewModel), new UIPropertyMetadata(ChoiceScope.Limit));
        public static readonly DependencyPropertyKey CanApplySubfieldsProperty = DependencyProperty.RegisterReadOnly("CanApplySubfields", typeof(bool), typeof(FieldLinkerViewModel), new UIPropertyMetadata(false));
        public static readonly DependencyProperty ApplySubfieldsProperty = DependencyProperty.Register("ApplySubfields", typeof(bool), typeof(FieldLinkerViewModel), new UIPropertyMetadata(false, OnApplySubfieldsValueChanged));
        /// <summary>
        /// This is the debounce interval in milliseconds used by Refresh, and 0 means refresh
        /// immediately. Nothing can set it before the constructor returns, so Load's refreshes
        /// always run synchronously.
        /// </summary>
        public static readonly DependencyProperty RefreshDelayProperty = DependencyProperty.Register("RefreshDelay", typeof(int), typeof(FieldLinkerViewModel), new PropertyMetadata(0));
        public static readonly DependencyPropertyKey IsFeedValidProperty = DependencyProperty.RegisterReadOnly("IsFeedValid", typeof(bool), typeof(FieldLinkerViewModel), new PropertyMetadata(false));
        public static readonly DependencyPropertyKey LastFeedLoadErrorProperty = DependencyProperty.RegisterReadOnly("LastFeedLoadError", typeof(string), typeof(FieldLinkerViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty TabfieldsNotMatchingProperty = DependencyProperty.Register("TabfieldsNotMatching", typeof(ListCollectionView), typeof(FieldLinkerViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty TabfieldsMatchingProperty = DependencyProperty.Register("TabfieldsMatching", typeof(ListCollectionView), typeof(FieldLinkerViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty FieldsOnlyInPayloadProperty = DependencyProperty.Register("FieldsOnlyInPayload", typeof(ListCollectionView), typeof(FieldLinkerViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty IsLimitedScopeVisibleProperty = DependencyProperty.Register("IsLimitedScopeVisible", typeof(bool), typeof(FieldLinkerViewModel), new PropertyMetadata(false));

        private readonly FieldDef fieldDef;
        /// <summary>
        /// This is an optional loader. When it is present, it replaces the web request and is
        /// called synchronously with the feed text.
        /// </summary>
        private readonly Func<string, XDocument> uriToXDocument;
        /// <summary>
        /// Holds the in-flight request, or null when there is none. Background callbacks compare
        /// against it by reference to discard results from superseded loads.
        /// </summary>
        private WebRequest request;
        /// <summary>
        /// Holds the feed from the latest load, or null after a failed one. RefreshApplySubfields
        /// reads it when rows are rebuilt later without a reload.
        /// </summary>
        private SyndicationFeed lastParsedFeed;
        /// <summary>
        /// Holds the pending debounce timer, if any. Each Refresh replaces it, so only the last
        /// change within the delay reaches RefreshCore.
        /// </summary>
        private DispatcherTimer refreshTimer;
        /// <summary>
        /// Becomes true once ClearLinking runs and is never reset, which lets UpdateCanSave accept
        /// an empty feed from then on.
        /// </summary>
        private bool hasClearedLinking;

        public FieldLinkerViewModel(FieldDef fieldDef, Func<string, XDocument> uriToXDocument = null)
        {
            if (fieldDef == null)
            {
                throw new ArgumentNullException("fieldDef", "Cannot create a collection picker view model without a field definition.");
            }
            this.fieldDef = fieldDef;
            this.uriToXDocument = uriToXDocument;

            // Load runs before the command exists. The rows it builds and the refreshes it
            // triggers through SelectedFeed do not depend on the command.
            Load();

            // The command's bool parameter is ignored, and the command can always execute.
            ClearLinkingCommand = new DelegateCommand<bool>(_ => ClearLinking(), _ => true);
        }

        public ICommand ClearLinkingCommand { get; private set; }

        public IList<string> Feeds
        {
            get { return (IList<string>) GetValue(FeedUrisProperty); }
            set { SetValue(FeedUrisProperty, value); }
        }

        public string SelectedFeed
        {
            get { return (string) GetValue(SelectedFeedProperty); }
            set { SetValue(SelectedFeedProperty, value); }
        }

        public bool CanSave
        {
            get { return (bool) GetValue(CanSaveProperty); }
            set { SetValue(CanSaveProperty, value); }
        }

        public bool IsLoading
        {
            get { return (bool) GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public ObservableCollection<FeedSelectModeViewModel> AvailableFeedSelectModeValues
        {
            get { return (ObservableCollection<FeedSelectModeViewModel>) GetValue(AvailableFeedSelectModeValuesProperty.DependencyProperty); }
            private set { SetValue(AvailableFeedSelectModeValuesProperty, value); }
        }

        public ObservableCollection<FieldViewModel> Fields
        {
            get { return (ObservableCollection<FieldViewModel>) GetValue(FieldsProperty.DependencyProperty); }
            private set { SetValue(FieldsProperty, value); }
        }

        public bool IsDirty
        {
            get { return (bool) GetValue(IsDirtyProperty); }
            private set { SetValue(IsDirtyProperty, value); }
        }

        public ChoiceScope FieldDefChoiceScope
        {
            get { return (ChoiceScope) GetValue(FieldDefChoiceScopeProperty); }
            set { SetValue(FieldDefChoiceScopeProperty, value); }
        }

        public bool CanApplySubfields
        {
            get { return (bool) GetValue(CanApplySubfieldsProperty.DependencyProperty); }
            private set { SetValue(CanApplySubfieldsProperty, value); }
        }

        public bool ApplySubfields
        {
            get { return (bool) GetValue(ApplySubfieldsProperty); }
            set { SetValue(ApplySubfieldsProperty, value); }
        }

        public int RefreshDelay
        {
            get { return (int) GetValue(RefreshDelayProperty); }
            set { SetValue(RefreshDelayProperty, value); }
        }

        public bool IsFeedValid
        {
            get { return (bool) GetValue(IsFeedValidProperty.DependencyProperty); }
            private set { SetValue(IsFeedValidProperty, value); }
        }

        public string LastFeedLoadError
        {
            get { return (string) GetValue(LastFeedLoadErrorProperty.DependencyProperty); }
            private set { SetValue(LastFeedLoadErrorProperty, value); }
        }

        public ListCollectionView TabfieldsNotMatching
        {
            get { return (ListCollectionView) GetValue(TabfieldsNotMatchingProperty); }
            set { SetValue(TabfieldsNotMatchingProperty, value); }
        }

        public ListCollectionView TabfieldsMatching
        {
            get { return (ListCollectionView) GetValue(TabfieldsMatchingProperty); }
            set { SetValue(TabfieldsMatchingProperty, value); }
        }

        public ListCollectionView FieldsOnlyInPayload
        {
            get { return (ListCollectionView)GetValue(FieldsOnlyInPayloadProperty); }
            set { SetValue(FieldsOnlyInPayloadProperty, value); }
        }

        public bool IsLimitedScopeVisible
        {
            get { return (bool) GetValue(IsLimitedScopeVisibleProperty); }
            set { SetValue(IsLimitedScopeVisibleProperty, value); }
        }

        /// <summary>
        /// Builds a new FieldDef from the current selections. Only the first branch that applies is
        /// taken: subfields applied from the feed payload, then no feed or no row with a mode, then
        /// no subfields, and otherwise per-row restrictions. Each transformed subfield query is
        /// deferred, so rows' selections are read when it is enumerated.
        /// </summary>
        public FieldDef Save()
        {
            TypeDef typeDef;
            IEnumerable<FieldDef> transformedSubfields = null;
            // When subfields come from the payload, the field's own choice uses Content mode with
            // no link relation, and every subfield is loosened rather than restricted per row.
            if (ApplySubfields)
            {
                var choice = new Choice(FieldDefChoiceScope, new CollectionSource(new Uri(SelectedFeed), FeedSelectMode.Content, null, ApplySubfields));
                typeDef = fieldDef.TypeDef.RestrictBy(choice);

                transformedSubfields = from subfield in fieldDef.SubFieldDefs
                                      let subdef = subfield.TypeDef.LooseRestriction()
                                      select new FieldDef(subfield.Name, subdef, subfield.DisplayAttributes, subfield.DefaultValue, subfield.SubFieldDefs);
            }
            else
            {
                // All returns true on an empty Fields, so a field with no media type and no
                // subfields (no rows) also takes the loose path here. After ClearLinking,
                // SelectedFeed is null and this branch applies too.
                if (string.IsNullOrEmpty(SelectedFeed) || Fields.All(f => f.SelectedItem.Mode == FeedSelectMode.NotSpecified))
                {
                    typeDef = fieldDef.TypeDef.LooseRestriction();
                    transformedSubfields = from subfield in fieldDef.SubFieldDefs
                                          let subdef = subfield.TypeDef.LooseRestriction()
                                          select new FieldDef(subfield.Name, subdef, subfield.DisplayAttributes, subfield.DefaultValue, subfield.SubFieldDefs);
                }
                else if (fieldDef.SubFieldDefs.Count == 0)
                {
                    // Reaching here means All returned false, so Fields has at least one row. With
                    // no subfields, the row at index 0 is treated as the field's own row.
                    // transformedSubfields stays null in this branch.
                    var choice = new Choice(FieldDefChoiceScope, new CollectionSource(new Uri(SelectedFeed), Fields[0].SelectedItem.Mode, Fields[0].SelectedItem.LinkRel, false));
                    typeDef = fieldDef.TypeDef.RestrictBy(choice);
                }
                else
                {
                    // Only a field with a media type has its own row, found by the field's name as
                    // the rows may be sorted, so that row's selection is used; otherwise the choice
                    // is just the feed URI.
                    Choice choice = fieldDef.TypeDef.MediaType != null
                                        ? new Choice(FieldDefChoiceScope, new CollectionSource(new Uri(SelectedFeed), Fields.First(f => f.Name == fieldDef.Name).SelectedItem.Mode, Fields.First(f => f.Name == fieldDef.Name).SelectedItem.LinkRel, false))
                                        : new Choice(FieldDefChoiceScope, new Uri(SelectedFeed));
                    // Rows are looked up by the subfield's leaf name as created in Load. First
                    // throws InvalidOperationException if no row has that name.
                    transformedSubfields = from subfield in fieldDef.SubFieldDefs
                                          let field = Fields.First(f => f.Name == subfield.Name)
                                          let subdef = subfield.TypeDef.RestrictBy(field.SelectedItem.Mode, field.SelectedItem.LinkRel)
                                          select new FieldDef(subfield.Name, subdef, subfield.DisplayAttributes, subfield.DefaultValue, subfield.SubFieldDefs);
                    typeDef = fieldDef.TypeDef.RestrictBy(choice);
                }
            }
            var options = new FieldDefOptions
            {
                Visibility = fieldDef.Visibility,
                Editable = fieldDef.Editable,
                Extensions = fieldDef.Extensions,
                IndexingVariables = fieldDef.IndexingVariables,
                PublishingVariables = fieldDef.PublishingVariables,
                UpdateService = fieldDef.UpdateService
            };
            // Only Save and the end of Load clear the flag. Every refresh and every change of a
            // row's SelectedItem sets it again.
            IsDirty = false;
            return new FieldDef(fieldDef.Name, typeDef, fieldDef.DisplayAttributes, fieldDef.DefaultValue, transformedSubfields, options);
        }

        private static void OnSelectedFeedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FieldLinkerViewModel) d).Refresh();
        }

        /// <summary>
        /// Rows and views are rebuilt on every toggle. The dirty flag is set only when the new
        /// value differs from the stored collection source's ApplySubfields, so returning to the
        /// saved value does not set it, though it does not clear it either.
        /// </summary>
        private static void OnApplySubfieldsValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vm = (FieldLinkerViewModel) d;
            vm.RefreshApplySubfields();
            if (vm.fieldDef.TypeDef.Choice != null &&
                vm.fieldDef.TypeDef.Choice.CollectionSource != null &&
                (bool) e.NewValue != vm.fieldDef.TypeDef.Choice.CollectionSource.ApplySubfields)
            {
                vm.IsDirty = true;
            }
        }

        /// <summary>
        /// Debounces feed reloads. For example, with RefreshDelay 500 and three edits 100 ms apart,
        /// each edit stops the previous timer, so RefreshCore runs once, 500 ms after the last
        /// edit.
        /// </summary>
        private void Refresh()
        {
            if (RefreshDelay > 0)
            {
                if (refreshTimer != null)
                {
                    refreshTimer.Stop();
                    refreshTimer = null;
                }
                refreshTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, RefreshDelay) };
                refreshTimer.Tick += (sender, args) =>
                                     {
                                         // Stopping makes the timer one-shot. Clearing the field
                                         // lets the next Refresh start fresh.
                                         refreshTimer.Stop();
                                         refreshTimer = null;
                                         RefreshCore();
                                     };
                refreshTimer.Start();
            }
            else
            {
                RefreshCore();
            }
        }

        /// <summary>
        /// Reloads before UpdateCanSave. The refresh counts as an edit even when the feed text is
        /// unchanged.
        /// </summary>
        private void RefreshCore()
        {
            RefreshLinkRels();
            UpdateCanSave();
            IsDirty = true;
        }

        private void Load()
        {
            // Because the default is string.Empty, this assignment fires OnSelectedFeedChanged and
            // runs RefreshCore at once while Fields is still null. That creates
            // AvailableFeedSelectModeValues before the rows below are handed it.
            SelectedFeed = null;
            Fields = new ObservableCollection<FieldViewModel>();
            if (fieldDef.TypeDef.MediaType != null)
            {
                // A field with a media type gets its own row, named after the field itself,
                // alongside one row per direct subfield.
                Fields.Add(new FieldViewModel(fieldDef, AvailableFeedSelectModeValues));
            }
            foreach (FieldDef subFieldDef in fieldDef.SubFieldDefs)
            {
                Fields.Add(new FieldViewModel(subFieldDef, AvailableFeedSelectModeValues));
            }
            foreach (FieldViewModel field in Fields)
            {
                // Any change of a row's selection marks the model dirty. The handlers are attached
                // before the saved feed is restored, so the finally block must clear the flag
                // afterwards.
                DependencyPropertyDescriptor.FromProperty(FieldViewModel.SelectedItemProperty, typeof(FieldViewModel)).AddValueChanged(field, (sender, args) => IsDirty = true);
            }
            try
            {
                Choice choice = fieldDef.TypeDef.Choice;
                if (choice == null)
                {
                    // These early returns still run the finally block but skip the sort below. A
                    // field without a stored collection source therefore keeps its rows in
                    // insertion order.
                    return;
                }
                CollectionSource collectionSource = choice.CollectionSource;
                if (collectionSource == null)
                {
                    return;
                }
                // This triggers a full refresh and load of the stored feed. ApplySubfields is set
                // after it, so with a synchronous loader the parsed feed already exists when the
                // toggle's callback adds payload rows. With a web request, ParseFeed later sees
                // the flag already set.
                SelectedFeed = collectionSource.FeedUri.ToString();
                ApplySubfields = collectionSource.ApplySubfields;
                FieldDefChoiceScope = choice.Scope;
            }
            finally
            {
                // Clears the dirty flag that the restoring assignments just set through
                // RefreshCore and the ApplySubfields callback.
                IsDirty = false;
            }
            SortFieldsByName();
        }

        private void SortFieldsByName()
        {
            // Replaces the collection instead of sorting in place, so the filtered views must be
            // rebuilt afterwards, which RefreshApplySubfields does.
            Fields = new ObservableCollection<FieldViewModel>(Fields.OrderBy(f => f.Name));
        }

        /// <summary>
        /// Saving needs an absolute URI, or an empty feed after ClearLinking. For example,
        /// "feed.xml" is relative and gives false, while null after ClearLinking gives true.
        /// </summary>
        private void UpdateCanSave()
        {
            Uri selectedFeed;
            CanSave = Uri.TryCreate(SelectedFeed, UriKind.Absolute, out selectedFeed) || (hasClearedLinking && string.IsNullOrEmpty(SelectedFeed));
        }

        /// <summary>
        /// Resets validity, payload availability and errors before loading. Because
        /// CanApplySubfields is false at this point, the call to RefreshApplySubfields always takes
        /// the reset path, dropping payload-only rows and match data from the previous feed.
        /// </summary>
        private void RefreshLinkRels()
        {
            RefreshAvailableFeedSelectModeValues();
            CanApplySubfields = false;
            IsFeedValid = false;
            LastFeedLoadError = string.Empty;
            string feed = SelectedFeed;
            RefreshApplySubfields();
            if (string.IsNullOrEmpty(feed))
            {
                LastFeedLoadError = "The feed url is empty.";
                return;
            }
            try
            {
                var uri = new Uri(feed, UriKind.Absolute);
                // The checks reject an absolute URI that has no host unless it uses the file
                // scheme, one with an empty local path, a file URI whose local path is under two
                // characters, and a bare scheme plus host without a trailing slash. In that last
                // case PathAndQuery is "/" only because Uri supplies it, and the same text ending
                // in '/' passes.
                if (string.IsNullOrEmpty(uri.Scheme) ||
                    ((string.IsNullOrEmpty(uri.Host) && uri.Scheme != Uri.UriSchemeFile) ||
                     (string.IsNullOrEmpty(uri.LocalPath) || ("/" == uri.PathAndQuery && feed.Last() != '/') ||
                      (uri.Scheme == Uri.UriSchemeFile && uri.LocalPath.Length < 2))))
                {
                    LastFeedLoadError = "The feed url is invalid.";
                    return;
                }
            }
            catch (Exception ex)
            {
                LastFeedLoadError = "The feed url is invalid: " + ex.Message;
                return;
            }
            IsLoading = true;
            // When a loader delegate is supplied, the document is loaded synchronously on this
            // thread and no web request is made. A null document leaves the feed marked invalid
            // without an error message; a document that is no feed leaves it invalid with the
            // parser's message.
            if (uriToXDocument != null)
            {
                // The delegate receives the raw text of SelectedFeed, not the parsed Uri.
                XDocument doc = uriToXDocument(feed);
                if (doc != null)
                {
                    try
                    {
                        using (XmlReader xmlReader = doc.CreateReader())
                        {
                            ParseFeed(SyndicationFeed.Load(xmlReader));
                        }
                    }
                    catch (XmlException ex)
                    {
                        // Only XmlException is caught here. Exceptions of other types from loading
                        // or parsing propagate to whoever set SelectedFeed.
                        LastFeedLoadError = ex.Message;
                    }
                }
                IsLoading = false;
                return;
            }
            if (request != null)
            {
                // Aborting makes the old request's GetResponse fail. Its error is then dropped
                // because request no longer refers to it.
                request.Abort();
            }
            LastFeedLoadError = null;
            try
            {
                // WebRequest.Create throws for a scheme with no registered handler, which is
                // reported here without starting a background load.
                request = WebRequest.Create(feed);
            }
            catch (Exception ex)
            {
                LastFeedLoadError = "Could not create a web request: " + ex.Message;
                IsLoading = false;
                return;
            }
            // The continuation runs on the dispatcher thread because ParseFeed and the flags set
            // here are dependency properties with thread affinity. On any failure, t.Result is
            // null, ParseFeed records that and returns, and the error text has already been posted
            // by the background task. A load superseded by a newer request leaves its state alone.
            WebRequest current = request;
            RefreshLinkRelsAsync(current).ContinueWith(t =>
                                                {
                                                    if (request != current)
                                                    {
                                                        return;
                                                    }
                                                    ParseFeed(t.Result);
                                                    request = null;
                                                    IsLoading = false;
                                                }, GetMainThreadScheduler());
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it must not touch dependency properties directly.
        /// Errors are sent to the UI thread through Dispatcher.BeginInvoke, and null is returned;
        /// the error of a load superseded by a newer request is not shown.
        /// </summary>
        private Task<SyndicationFeed> RefreshLinkRelsAsync(WebRequest current)
        {
            return Task<SyndicationFeed>.Factory.StartNew(() =>
                                                          {
                                                              WebResponse response;
                                                              try
                                                              {
                                                                  response = current.GetResponse();
                                                              }
                                                              catch (Exception ex)
                                                              {
                                                                  string message = ex.Message;
                                                                  Dispatcher.BeginInvoke(new Action(() => { if (request == current) LastFeedLoadError = message; }));
                                                                  return null;
                                                              }
                                                              using (Stream stream = response.GetResponseStream())
                                                              {
                                                                  try
                                                                  {
                                                                      // DTD processing is ignored and the resolver is
                                                                      // null, so parsing the response fetches nothing
                                                                      // beyond the stream.
                                                                      using (var reader = new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })
                                                                      {
                                                                          return SyndicationFeed.Load(reader);
                                                                      }
                                                                  }
                                                                  catch (Exception ex)
                                                                  {
                                                                      string message = ex.Message;
                                                                      Dispatcher.BeginInvoke(new Action(() => { if (request == current) LastFeedLoadError = message; }));
                                                                      return null;
                                                                  }
                                                              }
                                                          });
        }

        /// <summary>
        /// TaskScheduler.FromCurrentSynchronizationContext throws when the current thread has no
        /// context. If needed, a dispatcher context is installed on the calling thread first, and
        /// it stays installed.
        /// </summary>
        private TaskScheduler GetMainThreadScheduler()
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher));
            }
            return TaskScheduler.FromCurrentSynchronizationContext();
        }

        /// <summary>
        /// A null feed is still stored, so later RefreshApplySubfields calls cannot use a stale
        /// feed, but validity and modes stay as RefreshLinkRels reset them.
        /// </summary>
        private void ParseFeed(SyndicationFeed feed)
        {
            lastParsedFeed = feed;
            if (feed == null)
            {
                return;
            }
            IsFeedValid = true;
            // Subfields can be applied only when some item's content has the VDF payload media
            // type. Items without content are skipped.
            CanApplySubfields = feed.Items.Select(item => item.Content).Where(content => content != null).Any(content => content.Type == VdfConstants.VdfPayloadMediaType);
            RefreshApplySubfields();
            // This collects the distinct link relation types across all items' links, sorted, and
            // each becomes a Link mode. They are added to the shared collection after
            // RefreshAvailableFeedSelectModeValues has stripped earlier Link entries.
            var curies = (from item in feed.Items
                          from links in item.Links
                          let linkrel = links.RelationshipType
                          where linkrel != null
                          orderby linkrel
                          select linkrel).Distinct();
            foreach (string curie in curies.ToList())
            {
                var feedSelectMode = new FeedSelectModeViewModel(FeedSelectMode.Link, curie);
                AvailableFeedSelectModeValues.Add(feedSelectMode);
            }
        }

        /// <summary>
        /// Rebuilds rows for the current ApplySubfields state, then rebuilds the three views. They
        /// are recreated because SortFieldsByName swaps the collection, and a ListCollectionView
        /// filter is re-evaluated only on collection changes, not when a row's IsMatch or
        /// IsOnlyInPayload changes.
        /// </summary>
        private void RefreshApplySubfields()
        {
            if (CanApplySubfields && ApplySubfields)
            {
                UpdateLinkedFieldsFromFeed(lastParsedFeed);
                SortFieldsByName();
            }
            else
            {
                ResetFieldDataBasedOnApplySubfields();
            }

            if (Fields != null)
            {
                // A row with neither flag appears only in this view. Rows flagged as matching or
                // payload-only appear in the other two views instead.
                TabfieldsNotMatching = new ListCollectionView(Fields) { Filter = obj => { var fld = (FieldViewModel) obj; return (!fld.IsMatch && !fld.IsOnlyInPayload); } };
                TabfieldsMatching = new ListCollectionView(Fields) { Filter = obj => ((FieldViewModel) obj).IsMatch };
                FieldsOnlyInPayload = new ListCollectionView(Fields) { Filter = obj => ((FieldViewModel) obj).IsOnlyInPayload };
            }
        }

        /// <summary>
        /// Top-level subfields already have rows from Load, so the recursion adds only their
        /// descendants, under dotted paths. The payload's field map is then matched against row
        /// names.
        /// </summary>
        private void UpdateLinkedFieldsFromFeed(SyndicationFeed feed)
        {
            if (feed == null)
            {
                return;
            }
            // look for any fields in our typedef that don't already have an entry and add it
            foreach (FieldDef subfield in fieldDef.SubFieldDefs)
            {
                AddSubfieldsRecursively(subfield, subfield.Name);
            }
            // CanApplySubfields is reset before each load and set only by ParseFeed from the feed
            // it stores, so when this runs with ApplySubfields on, First finds a payload item.
            SyndicationContent content = feed.Items.Select(item => item.Content).First(c => c != null && c.Type == VdfConstants.VdfPayloadMediaType);
            var xmlSyndicationContent = content as XmlSyndicationContent;
            // Inline XML content is read as an element. Otherwise the content is treated as a URL,
            // and XmlReader.Create opens it synchronously on this thread.
            XmlReader contentReader = xmlSyndicationContent != null ? xmlSyndicationContent.ReadContent<XElement>().CreateReader() : XmlReader.Create(((UrlSyndicationContent) content).Url.ToString());
            var fieldmap = VdfSerializer.ReadPayload(contentReader);
            foreach (var kvpFieldMapEntry in fieldmap.CreateFieldMap(true))
            {
                // Payload paths use '/' while rows use '.', so for example "address/city" becomes
                // "address.city" before lookup. SingleOrDefault throws if two rows share that
                // name.
                string fieldName = kvpFieldMapEntry.Key.Replace('/', '.');
                FieldViewModel field = Fields.SingleOrDefault(f => f.Name == fieldName);
                if (field != null)
                {
                    field.IsMatch = true;
                    field.ExampleValue = kvpFieldMapEntry.Value;
                }
                else
                {
                    // A payload field with no matching row becomes a new row carrying its example
                    // value.
                    field = new FieldViewModel(fieldName, true, AvailableFeedSelectModeValues, kvpFieldMapEntry.Value);
                    Fields.Add(field);
                }
            }
        }

        /// <summary>
        /// Builds dotted paths from rootPath, for example a child city under address becomes
        /// "address.city". The descent continues only below paths that were newly added, so an
        /// existing row stops it at that branch.
        /// </summary>
        private void AddSubfieldsRecursively(FieldDef parentDef, string rootPath)
        {
            foreach (FieldDef subfield in parentDef.SubFieldDefs)
            {
                string newPath = rootPath + "." + subfield.Name;
                if (Fields.All(f => f.Name != newPath)) // don't have this subfield in a Field yet
                {
                    var newField = new FieldViewModel(subfield, AvailableFeedSelectModeValues);
                    newField.ChangeName(newPath); // purely cosmetic: show the fully-qualified name instead of just the leaf element name
                    Fields.Add(newField);
                    AddSubfieldsRecursively(subfield, newPath);
                }
            }
        }

        /// <summary>
        /// Removes payload-only rows always, and dotted subfield rows only when ApplySubfields is
        /// off. Rows that remain lose their match flag and example value. ToList snapshots the rows
        /// to remove, because removing while enumerating the same collection would throw.
        /// </summary>
        private void ResetFieldDataBasedOnApplySubfields()
        {
            if (Fields == null)
            {
                return;
            }
            foreach (FieldViewModel field in Fields.Where(f => f.IsOnlyInPayload || (f.Name.Contains('.') && !ApplySubfields)).ToList())
            {
                Fields.Remove(field);
            }
            foreach (FieldViewModel nonSubfield in Fields.Where(f => f.IsMatch))
            {
                nonSubfield.IsMatch = false;
                nonSubfield.ExampleValue = null;
            }
        }

        /// <summary>
        /// Builds every non-Link mode plus each Link mode stored on the field or its direct
        /// subfields, skipping entries already present. Only the first call uses this list, to
        /// create the collection. Later calls keep that instance, which rows created earlier were
        /// handed, and only strip its Link entries for ParseFeed to refill.
        /// </summary>
        private void RefreshAvailableFeedSelectModeValues()
        {
            var availableFeedSelectModeValues = Enum.GetValues(typeof (FeedSelectMode)).Cast<FeedSelectMode>().Where(mode => mode != FeedSelectMode.Link).Select(mode => new FeedSelectModeViewModel(mode)).ToList();
            foreach (FeedSelectModeViewModel feedSelectModeViewModel in new[] {fieldDef}.Concat(fieldDef.SubFieldDefs).Where(def => def.TypeDef.FeedSelectMode == FeedSelectMode.Link).Select(def => new FeedSelectModeViewModel(def.TypeDef.FeedSelectMode, def.TypeDef.FeedSelectLinkRel)))
            {
                if (!availableFeedSelectModeValues.Contains(feedSelectModeViewModel))
                {
                    availableFeedSelectModeValues.Add(feedSelectModeViewModel);
                }
            }
            if (AvailableFeedSelectModeValues == null)
            {
                AvailableFeedSelectModeValues = new ObservableCollection<FeedSelectModeViewModel>(availableFeedSelectModeValues);
            }
            else
            {
                foreach (FeedSelectModeViewModel val in AvailableFeedSelectModeValues.Where(val => val.Mode == FeedSelectMode.Link).ToList())
                {
                    AvailableFeedSelectModeValues.Remove(val);
                }
            }
        }

        /// <summary>
        /// hasClearedLinking is set before SelectedFeed changes, so the refresh this triggers lets
        /// UpdateCanSave accept the empty feed, and Save then takes the loose-restriction branch.
        /// With a RefreshDelay, CanSave updates only when the timer fires.
        /// </summary>
        private void ClearLinking()
        {
            hasClearedLinking = true;
            foreach (FieldViewModel field in Fields)
            {
                // Binding mode of the selected feed select mode appears to be One Time. This is to preserve the behaviour of the previous single combo box
                // being reset when we updated the selected feed without storing the selection. To reset that data we simply set it to null then set the Mode
                // to none in the save. Without resetting this data the control looses the mode and reverts to curies with any data that was there previously.
                field.SelectedItem = null;
            }
            // Turning ApplySubfields off first removes dotted and payload-only rows through its
            // callback, before the feed is cleared.
            ApplySubfields = false;
            SelectedFeed = null;
        }
    }
}
