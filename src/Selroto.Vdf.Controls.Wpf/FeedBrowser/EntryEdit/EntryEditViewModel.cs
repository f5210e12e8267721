/*
 * Lets a user fill in a new feed entry for one field and carries the result back into that field.
 * AddEntry copies the top-most payload, puts the entered values into the copy of the field and
 * raises RequestEntryAdd with a callback. The event handler then calls that callback with the
 * resulting payload. Only at that point are Origin, Id and sub-field values copied onto the live
 * field and EntryAdded raised. Errors are kept in the EntryEditError shared with the feed choice
 * view model.
 */
using System;
using System.Linq;
using Selroto.Vdf.Controls.Wpf.Choice;
using Selroto.Vdf.Controls.Wpf.Extensions;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.FeedBrowser.EntryEdit
{
    internal class EntryEditViewModel : Selroto.Collections.NotifyPropertyChangedBase, IAddFeedEntry
    {
        private readonly FeedChoiceVm feedChoiceVm;
        private readonly Field sourceField;
        
        private string fieldLabel;
        private Model model;
        private Payload topMostPayload;

        public event EventHandler<EntryAddEventArgs> RequestEntryAdd;
        public event EventHandler<EventArgs> EntryAdded;
        
        public EntryEditViewModel(Field field, FeedChoiceVm feedChoiceVm)
        {
            if (field == null) throw new ArgumentNullException("field", "Field must be given");
            if (feedChoiceVm == null) throw new ArgumentNullException("feedChoiceVm", "FeedChoiceVm must be given");

            sourceField = field;

            this.feedChoiceVm = feedChoiceVm;
            // CanAddEntry is computed from the current selection and not stored, so bindings are
            // told to read it again whenever the browser's folder selection changes.
            this.feedChoiceVm.FeedBrowserVm.SelectedFolderChanged += (o, args) => FirePropertyChanged(nameof(CanAddEntry));
        }

       
        /// <summary>
        /// Reads and writes the error held by the feed choice view model, so every other user of
        /// that object sees the same message.
        /// </summary>
        public String EntryEditError
        {
            get { return feedChoiceVm.EntryEditError; }
            set { feedChoiceVm.EntryEditError = value; }
        }

        public string FieldLabel
        {
            get
            {
                return fieldLabel ?? (fieldLabel = sourceField.Definition.GetHeader());
            }
        }

        public bool CanAddEntry
        {
            get
            {
                // Return false if no selected folder exists.
                if (feedChoiceVm.FeedBrowserVm.SelectedFolder == null)
                {
                    return false;
                }

                // Return false if current selected folder is not "FeedFolder" type
                // -or- if the type does not contain a feed.
                var feedFolder = feedChoiceVm.FeedBrowserVm.SelectedFolder.Model as Selroto.Browsing.Feeds.Models.FeedFolder;
                if (feedFolder == null || feedFolder.Feed == null)
                {
                    return false;
                }

                // Determine the availability of AddButton based on link relationship for the entry.
                return feedFolder.Feed.Links.Any(l => !string.IsNullOrEmpty(l.RelationshipType) && l.RelationshipType.Equals("edit"));
            }
        }

        public Model Model
        {
            get { return model ?? (model = sourceField.Fields.CreateEditableModel()); }
        }

        private Payload TopMostPayload
        {
            get { return topMostPayload ?? (topMostPayload = sourceField.GetTopMostParent() as Payload); }
        }

        public void AddEntry(Payload entryPayload)
        {
            EntryEditError = null;

            var topParentPayload = TopMostPayload;
            if (topParentPayload == null)
            {
                return;
            }

            // Works on a copy, so the live payload stays unchanged unless the callback later
            // succeeds. The path finds the copy of sourceField inside the cloned payload.
            var payload = topParentPayload.Clone();
            var targetField = payload[sourceField.GetPath()] as ScalarField;
            if (targetField == null)
            {
                return;
            }

            // The copy goes out without the field's Origin and Id. OnEntryAddCallback reads the
            // new ones from the returned payload.
            targetField.Origin = null;
            targetField.Id = null;
            
            targetField.ApplySubFieldValuesRecursively(entryPayload);
            // With no subscriber, nothing is sent and no error is set.
            if (RequestEntryAdd != null)
            {
                EntryAddEventArgs entryAddEventArgs = new EntryAddEventArgs(payload) {
                    EntryAddCallback = OnEntryAddCallback
                };

                RequestEntryAdd(this, entryAddEventArgs);
            }
        }
        
        private void OnEntryAddCallback(EntryAddCallbackEventArgs e)
        {
            // An empty error string is stored as null, which clears the message.
            EntryEditError = !string.IsNullOrEmpty(e.Error) ? e.Error: null;

            var payload = e.Payload;
            if (payload == null)
            {
                return;
            }

            var scalarField = payload[sourceField.GetPath()] as ScalarField;
            // A missing field or Origin replaces any error taken from e.Error above with a generic
            // message built from FieldLabel.
            if (scalarField == null || scalarField.Origin == null)
            {
                // Error: File has not been uploaded to external source, thus cannot be added as BacklingLink.
                EntryEditError = string.Format("Unable to add new {0}.", FieldLabel);
                return;
            }

            // Origin and Id are taken from the returned field before its sub-field values are
            // applied, so the live field takes on the identity and values the handler returned.
            sourceField.Origin = scalarField.Origin;
            sourceField.Id = scalarField.Id;
            sourceField.ApplySubFieldValuesRecursively(scalarField);

            if (EntryAdded != null)
            {
                EntryAdded(this, EventArgs.Empty);
            }
        }
    }
}
