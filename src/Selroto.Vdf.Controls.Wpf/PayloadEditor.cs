using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Selroto.Vdf.Controls.Wpf.APISuggestion;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Selroto.Vdf.Controls.Wpf.Choice;
using Selroto.Vdf.Controls.Wpf.FeedBrowser.EntryEdit;
using Selroto.Vdf.Controls.Wpf.Geom;
using Selroto.Vdf.Controls.Wpf.Image;
using Selroto.Vdf.Controls.Wpf.List;
using Selroto.Vdf.Controls.Wpf.Settings;
using Selroto.Vdf.Modeling;
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Vdf.Controls.Wpf {
	using Views = ResourceDictionary;

	///<summary>
	/// Represents a graphical element, which can visualize a <see cref="Payload"/> object.
	///</summary>
	///<remarks>
	/// <para>
	/// The <see cref="PayloadEditor"/> visualizes the payload as an xml rather than the model designer representation of the payload.
	/// </para>
	/// <para>
	/// To select which type of editor that should be used, one must supplyThe on or more <see cref="Views"/> to this control.
	/// The view of interest must be referenced by the <see cref="CurrentView"/> property.
	/// </para>
	/// <para>
	/// To load a payload and visualize it, the <see cref="LoadPayload(System.Uri)"/> function must be used.
	/// </para>
	/// <para>
	/// The <see cref="EditorResources"/> can be used to supply any resources to this control, which this component may request at some point in time.
	/// E.g. for the control to request bitmaps or other media.
	/// </para>
	/// <para>
	/// The <see cref="EditorSettings"/> defines behavior, for this control.
	/// Whether or not this control is read-only can be modified by changing the value of the <see cref="Selroto.Vdf.Controls.Wpf.Settings.IEditorSettings.IsReadOnly"/> property.
	/// </para>
	/// </remarks>


	[StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(PayloadEditorItem))]
	public class PayloadEditor : ItemsControl, IPayloadEditor, IAddFeedEntry{
		
		#region Private fields

		public event EventHandler Modified;
		public event EventHandler<EntryAddEventArgs> RequestEntryAdd; //When a widget needs to add a new entry in the feed.

		public static readonly DependencyProperty CurrentViewProperty;
		public static readonly DependencyProperty IsPinningEnabledProperty;
		public static readonly DependencyProperty HasMoreThanOneFieldProperty;
		public static readonly DependencyProperty EditorSettingsProperty;

		private readonly IVdfAsyncDownload downloader;

		private PayloadEditorViewModel viewModel;

		private readonly PinManager pinManager = new PinManager();

		private IDisposable fieldValueChangedDisposable;
		private IDisposable requestEntryAddDisposable;
		private IDisposable loadingDisposable;
		
		public IEditorResources EditorResources { get; set; }
		#endregion

		#region Constructor

		static PayloadEditor() {
			CurrentViewProperty = DependencyProperty.Register(
				"CurrentView", typeof(View), typeof(PayloadEditor), new FrameworkPropertyMetadata(CurrentViewChanged));

			IsPinningEnabledProperty = DependencyProperty.Register(
				"IsPinningEnabled", typeof(bool), typeof(PayloadEditor), new PropertyMetadata(false));
			
			HasMoreThanOneFieldProperty = DependencyProperty.Register(
				"HasMoreThanOneField", typeof(bool), typeof(PayloadEditor), new PropertyMetadata(false));

			// The metadata default is a single EditorSettings instance shared by every
			// PayloadEditor that never sets its own.
			EditorSettingsProperty = DependencyProperty.Register(
				"EditorSettings", typeof(IEditorSettings), typeof(PayloadEditor), new PropertyMetadata(new EditorSettings()));

			DefaultStyleKeyProperty.OverrideMetadata( typeof( PayloadEditor ), 
				new FrameworkPropertyMetadata( typeof(PayloadEditor) ) );
		}

		public PayloadEditor() {
			// A method group is passed rather than a request, so EditorResources assigned after
			// construction is still used for every later download.
			downloader = new VdfAsyncDownload(GetWebRequest);
		}
		#endregion

		#region Public : properties
		
		public Payload Value {
			get { 
				// Null until a payload has been loaded and after null is loaded.
				return viewModel == null ? null : viewModel.Payload;
			}
		}
		
		public View CurrentView {
			get { return (View)GetValue(CurrentViewProperty); }
			set { SetValue(CurrentViewProperty, value); }
		}

		public IEditorSettings EditorSettings {
			get { return (IEditorSettings)GetValue(EditorSettingsProperty); }
			set { SetValue(EditorSettingsProperty, value); }
		}

		public bool IsPinningEnabled {
			get { return (bool)GetValue(IsPinningEnabledProperty); }
			set { SetValue(IsPinningEnabledProperty, value); }
		}

		public bool HasMoreThanOneField {
			get { return (bool) GetValue(HasMoreThanOneFieldProperty); }
			set { SetValue(HasMoreThanOneFieldProperty, value); }
		}

		public PinManager PinManager { get { return pinManager; } }

		#endregion

		#region Public : methods

		///<summary>
		///Reads the given payload and visualizes it in this control.
		///</summary>
		///<returns>A observable of units. 
		///The observable will emit unit values as the body is loaded, 
		///one for each fetched fields linked to the body, until no more fields are found to be fetched.
		///Any value can be ignored as that is implementation specific.
		///Usually there is only one unit value returned. 
		///This is because the control allows the user to browse the document 
		///before the payload's inlined fields have been fetched.
		///</returns>
		public IObservable<Unit> LoadPayload(Uri payloadUri) {
			// A null address clears the editor and returns a single unit so callers can treat it
			// like a finished load.
			if (payloadUri == null) {
				if (loadingDisposable != null) {
					loadingDisposable.Dispose();
				}
				SetViewModel(null);
				return Observable.Return(new Unit());
			}

			IObservable<PayloadEditorViewModel> originalObservable =
				downloader.DownloadPayloadAndModelAsync(payloadUri)
					.ObserveOnDispatcher()
					.Select(p => new PayloadEditorViewModel(p, EditorResources, GetCurrentView(p), EditorSettings));
			return SubscribeToDownloadObservable(originalObservable);
		}

		///<summary>
		/// Visualize the given payload. The payload will be marked as immutable when reading.
		/// If a previous payload was edited using this control and <see cref="Value"/>
		/// was used to extract the edited payload, please pass in 
		/// the value returned by <see cref="Value"/> to make sure that the payload has the correct mutability state.
		///</summary>
		///<returns>A observable of units. The observable will emit unit values as the inlined payloads are loaded,
		/// one for each fetched fields linked to the body, until no more fields are found to be fetched.
		/// Any value can be ignored as that is implementation specific.
		/// </returns>
		public IObservable<Unit> ReadContent(Payload content) {
			if (content == null) {
				if (loadingDisposable != null) {
					loadingDisposable.Dispose();
				}
				SetViewModel(null);
				return Observable.Return(new Unit());
			}
			
			IObservable<PayloadEditorViewModel> originalObservable = 
				PayloadEditorViewModel.CreateViewModelFromPayload(content, downloader, EditorResources, GetCurrentView(content), EditorSettings);
			
			return SubscribeToDownloadObservable(originalObservable);
		}
		
		///<summary>
		/// Updates the view model using the given value. The value doesn't have to be valid but the model which
		/// this payload is based upon must be the same. Ie: The payloads have to be of the same type.
		///</summary>
		public void RefreshPayload(Payload payload) {
			// Requires a loaded payload, because viewModel is null before the first load and after
			// loading null.
			viewModel.RefreshPayload(payload);
		}
		#endregion

		protected override DependencyObject GetContainerForItemOverride() {
			return new PayloadEditorItem();
		}

		protected override bool IsItemItsOwnContainerOverride(Object item) {
			return item is PayloadEditorItem;
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, Object item) {
			Type t = item.GetType();
			// Exact type comparison: subclasses of the listed types are not exempt. Every other
			// item's container has IsEnabled bound to the item's "Editable" property, while the
			// listed field types stay enabled.
			if (t != typeof(FieldVm)
				&& t != typeof(EmptyFieldVm)
				&& t != typeof(ImageFieldVm)
				&& t != typeof(BooleanFieldVm)
				&& t != typeof(GeomFieldVm)
				&& t != typeof(ListFieldVm)
				&& t != typeof(SingleChoiceVm)
				&& t != typeof(FeedChoiceVm)
				&& t != typeof(DateFieldVm)
				&& t != typeof(DateTimeFieldVm)) {

				((FrameworkElement) element).SetBinding(IsEnabledProperty, "Editable");
			}

			base.PrepareContainerForItemOverride(element, item);
		}

		#region Private : methods
		
		/// <summary>
		/// Before any payload is loaded, the new view is only stored. It is applied when the next
		/// view model is built through GetCurrentView.
		/// </summary>
		private static void CurrentViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			PayloadEditor editor = d as PayloadEditor;
			if (editor != null && editor.viewModel != null) {
				editor.viewModel.CurrentView = (View)e.NewValue;
			}
		}
		
		/// <summary>
		/// Errors are only written to the console. The internal subscription ends, and the caller's
		/// observable receives the same error.
		/// </summary>
		private static void HandleError(Exception exception) {
			Console.WriteLine(exception);
		}

		private void RequestEntryAddEvent(EntryAddEventArgs e) {
			if (RequestEntryAdd != null) RequestEntryAdd(this, e);
		}
		
		/// <summary>
		/// Replay lets the internal subscription and the caller's returned observable share one
		/// load, so the download or view model creation runs once and a caller subscribing after
		/// Connect still receives every value.
		/// </summary>
		private IObservable<Unit> SubscribeToDownloadObservable(IObservable<PayloadEditorViewModel> originalObservable) {
			IConnectableObservable<PayloadEditorViewModel> connectableObservable = originalObservable.Replay();
			
			// Disposing the previous load first means an earlier, slower load can no longer
			// replace the view model of a newer one.
			if (loadingDisposable != null) {
				loadingDisposable.Dispose();
			}

			loadingDisposable = connectableObservable.ObserveOnDispatcher().Subscribe(SetViewModel, HandleError);
			
			// Connect only after SetViewModel is subscribed, so no emitted view model is missed.
			connectableObservable.Connect();
			
			return connectableObservable.Select(_ => new Unit());
		}
		
		private WebRequest GetWebRequest(Uri requestUri) {
			if (EditorResources == null) {
				return WebRequest.Create(requestUri);
			}

			return EditorResources.CreateWebRequest(requestUri);
		}
		
		private void RemoveOldViewModel() {
			if (fieldValueChangedDisposable != null) {
				fieldValueChangedDisposable.Dispose();
			}
			
			if (requestEntryAddDisposable != null) {
				requestEntryAddDisposable.Dispose();
			}

			viewModel = null;
			DataContext = null;
			ItemsSource = null;
		}
		
		/// <summary>
		/// Old subscriptions are disposed before anything else, so a replaced view model can no
		/// longer raise Modified or RequestEntryAdd. A null value leaves the editor empty.
		/// </summary>
		private void SetViewModel(PayloadEditorViewModel value) {
			RemoveOldViewModel();

			if (value == null) {
				return;
			}
			InitializePinning(value);
			viewModel = value;

			HasMoreThanOneField = value.Fields.Count > 1 ;
			
			ItemsSource = viewModel.FieldView;
			
			// Modified is raised once for every value of FieldValueChangeSignal.
			fieldValueChangedDisposable = viewModel.FieldValueChangeSignal.Subscribe(_ => FireModifiedEvent());

			// CanAddNewEntry is read only here, so changing it takes effect at the next load.
			if (EditorSettings.CanAddNewEntry) {
				requestEntryAddDisposable = viewModel.RequestEntryAddSignal.Subscribe(RequestEntryAddEvent);
			}
		}

		private void InitializePinning(PayloadEditorViewModel value) {
			// With pinning disabled, PinManager.Fields is left unchanged.
			if (!IsPinningEnabled) {
				return;
			}
			this.PinManager.Fields = value.Fields;
		}
		
		private void FireModifiedEvent() {
			if (Modified != null) {
				Modified(this, new EventArgs());
			}
		}
		
		/// <summary>
		/// Side effect: when the payload's model has no view with the current view's id,
		/// CurrentView is reset to null, and the new view model is built with no view. A payload or
		/// model that is null keeps the current view.
		/// </summary>
		private View GetCurrentView(Payload payload) {
			if (payload != null && CurrentView != null && payload.Model != null) {
				if (!payload.Model.Views.ContainsKey(PayloadEditorViewModel.GetViewId(CurrentView))) {
					CurrentView = null;
				}
			}
			return CurrentView;
		}

		#endregion
	}
}
