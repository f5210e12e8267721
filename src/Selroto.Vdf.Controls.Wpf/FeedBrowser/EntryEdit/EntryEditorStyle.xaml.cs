/*
 * Code for a templated WPF control that lets the user compose a payload in a popup and add it as
 * an entry through an EntryEditViewModel taken from DataContext. OnApplyTemplate wires the named
 * template parts: the plus button opens the popup, cancel and Escape close it, and add or Return
 * pass the payload editor's value to AddEntry before closing. Opening the popup resets
 * IsValidEntry and has the payload editor read a Payload built from the view model's Model. It
 * then starts a one-shot timer that moves focus into the editor. Edits raise Modified events,
 * which are throttled and marshalled to the dispatcher before IsValidEntry is recomputed.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Selroto.Vdf.Controls.Wpf.Extensions;
using Selroto.Vdf.Controls.Wpf.VdfValidation;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.FeedBrowser.EntryEdit
{
    #region Using Directives

    using System.Windows;

    using Selroto.Browsing.Feeds.Controls.Wpf;
    using Selroto.Vdf.Networking;

    #endregion

    /// <summary>
    ///   Respresents an Entry Edit dialog which enables the user to add or edit an entry for a {@link feed} field. The
    ///   <see cref="EntryEditor" />  needs to know how to display an entry payload as well as how to read content from it.
    ///   The entry payload type is specified by the feed element.
    /// </summary>
    public class EntryEditor : System.Windows.Controls.Control
    {
        #region Static Fields

        /// <summary>
        /// When the popup closes, focus moves to the first focusable element within this element.
        /// </summary>
        public static readonly DependencyProperty ContainerProperty =
            DependencyProperty.Register(
                "Container",
                typeof(FrameworkElement),
                typeof(EntryEditor),
                new PropertyMetadata(null));

        /// <summary>
        /// Brush made available for the template to bind to.
        /// </summary>
        public static readonly DependencyProperty HeaderFooterBrushProperty =
            DependencyProperty.Register(
                "HeaderFooterBrush",
                typeof(System.Windows.Media.Brush),
                typeof(EntryEditor),
                new PropertyMetadata(null));

        /// <summary>
        /// True only while the current payload is non-null, valid and not empty. Return adds an
        /// entry only while this is true, and each popup opening resets it to false.
        /// </summary>
        public static readonly DependencyProperty IsValidEntryProperty =
            DependencyProperty.Register(
                "IsValidEntry",
                typeof(bool),
                typeof(EntryEditor),
                new PropertyMetadata(false));

        #endregion

        #region Fields

        /// <summary>
        /// A timer used for setting focus. Focus is set using a timer to ensure correct focus.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer focusTimer;

        /// <summary>
        /// Cached by EntryEditVm the first time DataContext casts successfully.
        /// </summary>
        private EntryEditViewModel entryEditVm;

        /// <summary>
        /// Template part PART_PayloadEditor; null when the template provides no element
        /// implementing IPayloadEditor.
        /// </summary>
        private IPayloadEditor payloadEditor;

        private System.Windows.Controls.Primitives.Popup popup;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up this control's default style and template
        /// by its own type in the theme resources.
        /// </summary>
        static EntryEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EntryEditor), 
                new FrameworkPropertyMetadata(typeof(EntryEditor)));
        }

        public EntryEditor()
        {
            // A 200 ms delay between the editor finishing its content read and focus moving into
            // it.
            focusTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            focusTimer.Tick += OnFocusTimerTick;
        }

        #endregion

        #region Public Properties

        public FrameworkElement Container
        {
            get
            {
                return (FrameworkElement)GetValue(ContainerProperty);
            }

            set
            {
                SetValue(ContainerProperty, value);
            }
        }

        public System.Windows.Media.Brush HeaderFooterBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(HeaderFooterBrushProperty); }
            set { SetValue(HeaderFooterBrushProperty, value); }
        }

        public bool IsValidEntry
        {
            get { return (bool)GetValue(IsValidEntryProperty); }
            set { SetValue(IsValidEntryProperty, value); }
        }

        #endregion

        #region Properties

        private EntryEditViewModel EntryEditVm
        {
            // Once found, the view model is reused even if DataContext later changes. While
            // DataContext is not an EntryEditViewModel the getter returns null and tries again on
            // the next access.
            get { return this.entryEditVm ?? (this.entryEditVm = DataContext as EntryEditViewModel); }
        }

        #endregion

        #region Public Methods and Operators

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.payloadEditor = GetTemplateChild("PART_PayloadEditor") as IPayloadEditor;
            this.popup = GetTemplateChild("PART_Popup") as System.Windows.Controls.Primitives.Popup;

            var addButton = GetTemplateChild("PART_AddButton") as System.Windows.Controls.Primitives.ButtonBase;
            var cancelButton = GetTemplateChild("PART_CancelButton") as System.Windows.Controls.Primitives.ButtonBase;
            var plusButton = GetTemplateChild("PART_PlusButton") as System.Windows.Controls.Primitives.ButtonBase;

            if (this.payloadEditor != null)
            {
                // Throttle waits for 400 ms with no further Modified events, so five keys typed
                // 100 ms apart trigger one validation 400 ms after the last key.
                // ObserveOnDispatcher brings that notification back to the UI thread before
                // IsValidEntry, a dependency property, is set.
                Observable.FromEventPattern<EventArgs>(payloadEditor, "Modified")
                .Throttle(TimeSpan.FromMilliseconds(400))
                .ObserveOnDispatcher()
                .Subscribe(e => OnPayloadModified(e.Sender, e.EventArgs));
            }

            if (plusButton != null)
            {
                plusButton.Click += (sender, e) => { 
                    popup.IsOpen = true; 
                };
            }

            if(cancelButton != null)
            {
                cancelButton.Click += (sender, e) => ClosePopup();
            }

            if(addButton != null)
            {
                addButton.Click +=
                    (sender, e) => AddEntryAndClosePopup();
            }
                
            if (popup != null)
            {
                popup.Opened += OnPopupOpened;
                popup.KeyDown += OnPopupKeyDown;
            }
        }

        private void OnPopupKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return is marked handled even when the entry is invalid, so the key never reaches
            // elements outside the popup.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (IsValidEntry)
                {
                    AddEntryAndClosePopup();
                }

                e.Handled = true; 
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape pressed with Shift, Ctrl or another modifier is left unhandled and does
                // not close the popup.
                if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
                {
                    ClosePopup();
                    e.Handled = true;
                }
            }
        }

        private void AddEntryAndClosePopup()
        {
            // Without a view model or an editor the add is skipped, but the close is still
            // attempted.
            if (EntryEditVm != null && payloadEditor != null)
            {
                this.EntryEditVm.AddEntry(payloadEditor.Value);
            }

            ClosePopup();
        }

        #endregion

        #region Methods

        private void ClosePopup()
        {
            // Nothing happens when no view model is available or the popup is already closed, so
            // repeated cancel clicks have no further effect.
            if (this.EntryEditVm == null || !popup.IsOpen)
            {
                return;
            }

            popup.IsOpen = false;

            // When the popup is closed, we set focus to Container.
            if (Container != null)
            {
                Container.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
            }
        }

        private void OnPayloadModified(object sender, System.EventArgs e)
        {
            var payloadEditorSender = (PayloadEditor)sender;
            // Short-circuit order means IsValid runs only on a non-null value, and the emptiness
            // check runs only on a valid one.
            IsValidEntry = payloadEditorSender.Value != null 
                && payloadEditorSender.Value.IsValid(new StopOnFirstFailureSink()) 
                && !payloadEditorSender.Value.IsValueEmpty();
        }

        private void OnPopupOpened(object sender, System.EventArgs e)
        {
            // Reset first, so Return cannot add stale content before the editor has reloaded and
            // raised Modified again.
            this.IsValidEntry = false;

            if (payloadEditor != null && EntryEditVm != null)
            {
                // Focus is moved only after the observable returned by ReadContent emits, and the
                // timer then adds a further delay.
                payloadEditor
                    .ReadContent(new Payload(EntryEditVm.Model))
                    .ObserveOnDispatcher()
                    .Subscribe(_ => this.focusTimer.Start());
            }
        }

        private void OnFocusTimerTick(object sender, System.EventArgs e)
        {
            if (payloadEditor != null)
            {
                ((FrameworkElement)payloadEditor).MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
            }

            // Stopping on the first tick makes the timer one-shot; each popup opening starts it
            // again.
            focusTimer.Stop();
        }

        #endregion
    }
}
