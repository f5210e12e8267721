using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Data;
using Selroto.Collections;
using Selroto.Vdf.Controls.Wpf.APISuggestion;
using Selroto.Vdf.Controls.Wpf.FeedBrowser.EntryEdit;
using Selroto.Vdf.Controls.Wpf.Settings;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf
{
    /// <summary>
    /// View model of a payload shown in a <see cref="PayloadEditor"/>: one field view model for
    /// each top level field, in the payload's order, and a view of them filtered by the current
    /// <see cref="View"/> of the model.
    /// </summary>
    public class PayloadEditorViewModel : NotifyPropertyChangedBase
    {
        private readonly Payload payload;
        private readonly ObservableCollection<FieldVm> fields;
        private readonly ICollectionView fieldView;
        private View currentView;

        /// <summary>
        /// Builds the field view models through <see cref="FieldVmFactory"/>; resources, view and
        /// settings may be null.
        /// </summary>
        public PayloadEditorViewModel(Payload payload, IEditorResources resources, View currentView = null, IEditorSettings settings = null)
        {
            if (payload == null)
                throw new ArgumentNullException("payload");

            this.payload = payload;
            this.currentView = currentView;
            fields = new ObservableCollection<FieldVm>(
                payload.Fields.Select(f => FieldVmFactory.CreateFieldVm(new FieldVmContext(f, resources, 0, settings))));

            fieldView = CollectionViewSource.GetDefaultView(fields);
            fieldView.Filter = IsInCurrentView;

            // Built over the initial field view models; reordering them (pinning) keeps the signals.
            FieldValueChangeSignal = fields
                .Select(vm => Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => vm.PropertyChanged += h, h => vm.PropertyChanged -= h))
                .Merge()
                .Where(e => e.EventArgs.PropertyName == "Value")
                .Select(_ => Unit.Default);

            RequestEntryAddSignal = fields.OfType<IAddFeedEntry>()
                .Select(vm => Observable.FromEventPattern<EntryAddEventArgs>(
                    h => vm.RequestEntryAdd += h, h => vm.RequestEntryAdd -= h))
                .Merge()
                .Select(e => e.EventArgs);
        }

        /// <summary>
        /// The payload that the field view models edit in place.
        /// </summary>
        public Payload Payload
        {
            get { return payload; }
        }

        /// <summary>
        /// The field view models of the top level fields.
        /// </summary>
        public ObservableCollection<FieldVm> Fields
        {
            get { return fields; }
        }

        /// <summary>
        /// The fields of <see cref="CurrentView"/>, or all fields when there is no view.
        /// </summary>
        public ICollectionView FieldView
        {
            get { return fieldView; }
        }

        /// <summary>
        /// One unit each time the value of a top level field changes.
        /// </summary>
        public IObservable<Unit> FieldValueChangeSignal { get; private set; }

        /// <summary>
        /// The requests of the fields to add a new entry to their feed.
        /// </summary>
        public IObservable<EntryAddEventArgs> RequestEntryAddSignal { get; private set; }

        /// <summary>
        /// The view of the model whose fields <see cref="FieldView"/> shows; null shows all.
        /// </summary>
        public View CurrentView
        {
            get { return currentView; }
            set
            {
                if (Set(ref currentView, value))
                    fieldView.Refresh();
            }
        }

        /// <summary>
        /// Copies the values of <paramref name="newPayload"/>'s fields into the field view models
        /// of the same name; fields it lacks keep their values.
        /// </summary>
        public void RefreshPayload(Payload newPayload)
        {
            if (newPayload == null)
                throw new ArgumentNullException("newPayload");

            foreach (var fieldVm in fields)
            {
                var field = newPayload.Fields.FirstOrDefault(f => f.Name == fieldVm.Name);
                if (field != null)
                    fieldVm.Refresh(field);
            }
        }

        /// <summary>
        /// Creates the view model of <paramref name="content"/> once it has its model: a bound
        /// payload at once, else after <paramref name="downloader"/> has fetched the model it names.
        /// The view model is created on the dispatcher.
        /// </summary>
        public static IObservable<PayloadEditorViewModel> CreateViewModelFromPayload(Payload content, IVdfAsyncDownload downloader,
            IEditorResources resources, View view, IEditorSettings settings)
        {
            return downloader.EnsurePayloadHasModelAsync(content, content.BaseUri)
                .ObserveOnDispatcher()
                .Select(p => new PayloadEditorViewModel(p, resources, view, settings));
        }

        /// <summary>
        /// The key of a view in <see cref="Model.Views"/>: its type, or its name when it has no type.
        /// </summary>
        public static string GetViewId(View view)
        {
            return string.IsNullOrEmpty(view.Type) ? view.Name : view.Type;
        }

        private bool IsInCurrentView(object item)
        {
            var fieldVm = item as FieldVm;
            if (currentView == null || fieldVm == null)
                return true;
            return currentView.FieldDefinitions.ContainsKey(fieldVm.Name);
        }
    }
}
