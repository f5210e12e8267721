/*
 * Implements IModalWindow on a real WPF Window. Each constructor styles the window, sets
 * DataContext, sizes it to content and centres it on a loaded owner or on the screen, then hosts
 * either a view or a view model drawn through a ModalWindowTemplate. ShowDialog switches the
 * application to explicit shutdown for the duration and registers the window and its
 * IModalWindowContent with ModalWindowHelper. While the dialog runs, any IsCancel button click is
 * routed to Close. HasClose shows or hides the PART_Close template part, and with OnClosing it
 * refuses user closes until DialogResult is set, while Close clears handleCloseEvent so closes
 * from code skip that check.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Selroto.UI.Controls.Properties;

namespace Selroto.UI.Controls
{
    class WindowsModalWindow : Window, IModalWindow
    {
        public static readonly DependencyProperty HasCloseProperty;
        public static readonly DependencyProperty KeepInCenterProperty;

        /// <summary>
        /// Set only by the view-model constructors, when the model implements IModalWindowContent;
        /// otherwise it is null and is passed as is to ModalWindowHelper.
        /// </summary>
        private IModalWindowContent windowContext;

        static WindowsModalWindow()
        {
            // HasClose defaults to true and reruns ShowHideCloseButton on every change, so the
            // template part follows the property.
            HasCloseProperty = DependencyProperty.Register("HasClose", typeof(bool), typeof(WindowsModalWindow),
                new FrameworkPropertyMetadata(true, HasCloseChanged));

            KeepInCenterProperty = DependencyProperty.Register("KeepInCenter", typeof(bool), typeof(WindowsModalWindow),
                new PropertyMetadata(false));

            // These defaults apply to this type only: minimum sizes come from ModalWindowHelper
            // and resizing is off unless a caller sets ResizeMode.
            MinWidthProperty.OverrideMetadata(typeof(WindowsModalWindow), new FrameworkPropertyMetadata(ModalWindowHelper.DefaultMinWidth));
            MinHeightProperty.OverrideMetadata(typeof(WindowsModalWindow), new FrameworkPropertyMetadata(ModalWindowHelper.DefaultMinHeight));
            ResizeModeProperty.OverrideMetadata(typeof(WindowsModalWindow), new FrameworkPropertyMetadata(ResizeMode.NoResize));
        }

        /// <summary>
        /// While true, OnClosing applies the HasClose rule; Close sets it to false so that its own
        /// close is not blocked.
        /// </summary>
        private bool handleCloseEvent = true;

        public WindowsModalWindow(Window owner, FrameworkElement view)
        {
            // Reuses the DataContext the view already carries; windowContext stays null, so no
            // IModalWindowContent is registered for this form.
            var context = view.DataContext;
            Initialize(owner, context);
            Content = view;
        }

        public WindowsModalWindow(Window owner, FrameworkElement view, object viewModel)
        {
            Initialize(owner, viewModel);
            windowContext = viewModel as IModalWindowContent;
            Content = view;
        }

        public WindowsModalWindow(Window owner, ModalWindowTemplate windowTemplate, object viewModel)
        {
            Initialize(owner, viewModel);
            windowContext = viewModel as IModalWindowContent;
            // ModalWindowTemplate is assigned as a DataTemplate, and Content is the view model
            // itself, so the template builds the visuals around it.
            ContentTemplate = windowTemplate;
            Content = viewModel;
        }

        public bool HasClose
        {
            get { return (bool)GetValue(HasCloseProperty); }
            set { SetValue(HasCloseProperty, value); }
        }

        public bool KeepInCenter
        {
            get { return (bool)GetValue(KeepInCenterProperty); }
            set { SetValue(KeepInCenterProperty, value); }
        }

        /// <summary>
        /// Always reports Window; the setter discards assignments, so this class never changes host
        /// type.
        /// </summary>
        public ModalWindowType WindowType
        {
            get { return ModalWindowType.Window; }
            set {}
        }

        /// <summary>
        /// The explicit events forward to Window's own Closing and Closed, so subscribers get the
        /// same notifications as direct Window handlers.
        /// </summary>
        event CancelEventHandler IModalWindow.Closing
        {
            add { Closing += value; }
            remove { Closing -= value; }
        }

        event EventHandler IModalWindow.Closed
        {
            add { Closed += value; }
            remove { Closed -= value; }
        }

        /// <summary>
        /// Each explicit member below passes straight through to the inherited Window property of
        /// the same name.
        /// </summary>
        bool? IModalWindow.DialogResult
        {
            get { return DialogResult; }
            set { DialogResult = value; }
        }

        ResizeMode IModalWindow.ResizeMode
        {
            get { return ResizeMode; }
            set { ResizeMode = value; }
        }

        ImageSource IModalWindow.Icon
        {
            get { return Icon; }
            set { Icon = value; }
        }

        WindowStyle IModalWindow.WindowStyle
        {
            get { return WindowStyle; }
            set { WindowStyle = value; }
        }

        double IModalWindow.MinWidth
        {
            get { return MinWidth; }
            set { MinWidth = value; }
        }

        double IModalWindow.MaxWidth
        {
            get { return MaxWidth; }
            set { MaxWidth = value; }
        }

        double IModalWindow.MinHeight
        {
            get { return MinHeight; }
            set { MinHeight = value; }
        }

        double IModalWindow.MaxHeight
        {
            get { return MaxHeight; }
            set { MaxHeight = value; }
        }

        /// <summary>
        /// This hides rather than overrides Window.Close, so only calls made through this type or
        /// IModalWindow clear the flag and bypass the HasClose guard.
        /// </summary>
        public void Close()
        {
            handleCloseEvent = false;
            base.Close();
        }

        public bool? ShowDialog()
        {
            // OnExplicitShutdown keeps the application running when this dialog closes as its last
            // or main window; the previous mode is restored once the dialog returns.
            ShutdownMode prevShutdownMode = default(ShutdownMode);
            var app = Application.Current;
            if (app != null) {
                prevShutdownMode = app.ShutdownMode;
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // Clearing MainWindow stops this dialog's close from counting as the main window
                // closing; MainWindow is not reassigned afterwards.
                if (app.MainWindow == this) {
                    app.MainWindow = null;
                }
            }

            RoutedEventHandler handler = Button_Click;

            // Registration comes before the modal loop and unregistration after it, both with the
            // same windowContext, which may be null.
            ModalWindowHelper.RegisterModalWindow(this, windowContext);

            // Catches Click events that bubble up from any descendant button, and only while
            // base.ShowDialog is blocking.
            AddHandler(ButtonBase.ClickEvent, handler);
            var result = base.ShowDialog();
            RemoveHandler(ButtonBase.ClickEvent, handler);

            ModalWindowHelper.UnRegisterModalWindow(this, windowContext);

            if (app != null) {
                app.ShutdownMode = prevShutdownMode;
            }

            return result;
        }

        /// <summary>
        /// Queues ShowDialog on the dispatcher and returns at once; the window still opens modally
        /// when the queue runs, and its result is discarded.
        /// </summary>
        public void Show()
        {
            this.Dispatcher.BeginInvoke(new Func<bool?>(ShowDialog));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts exist only after the template is applied, so the close button is
            // synced here as well as on HasClose changes.
            ShowHideCloseButton();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Example: HasClose false with DialogResult null cancels the close, while a
            // DialogResult of true or false lets it through, as does any close while HasClose is
            // true or after Close().
            if (handleCloseEvent && !HasClose) {
                if (!DialogResult.HasValue) {
                    // we can not close window, cause HasClose button is disabled and DialogResult is not set
                    e.Cancel = true;
                    return;
                }
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Routes value changes back to the instance so the close button updates at once.
        /// </summary>
        private static void HasCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowsModalWindow)d).ShowHideCloseButton();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only a Button that is itself the original source and has IsCancel set closes the
            // dialog. This class's Close is used, so the HasClose guard is skipped.
            var btn = e.OriginalSource as Button;
            if (btn != null && btn.IsCancel) {
                Close();
            }
        }

        private void ShowHideCloseButton()
        {
            // When no PART_Close part is found, the lookup yields null and nothing changes.
            var btnClose = Styles.UIHelpers.GetTemplatePart<UIElement>(this, "PART_Close", false);
            if (btnClose != null) {
                btnClose.Visibility = HasClose ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Initialize(Window owner, object context)
        {
            // The SelrotoWindow style is applied only if the resource lookup finds it; otherwise
            // the default Window style stays.
            var style = TryFindResource("SelrotoWindow") as Style;
            if (style != null) {
                Style = style;
            }
            DataContext = context;
            // The hosted view decides the size, and the overridden minimum width and height set
            // its lower bounds.
            this.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            // An owner is attached only once it is loaded; a null or unloaded owner leaves the
            // dialog without an owner and centred on the screen.
            if (owner != null && owner.IsLoaded) {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            } else {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
