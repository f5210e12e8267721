using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Selroto.UI.Styles;

namespace Selroto.UI.Controls
{
    /// <summary>
    /// A modal window shown inside the application window: it is placed in the "ModalLayers" host
    /// of the window style, covers the window content and shows its own content in a centred
    /// dialog frame. ShowDialog blocks in a nested dispatcher frame until the window closes.
    /// </summary>
    [TemplatePart(Name = "PART_Close", Type = typeof(Button))]
    [TemplatePart(Name = "PART_TitleBar", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_Dialog", Type = typeof(FrameworkElement))]
    public class SelrotoModalWindow : ContentControl, IModalWindow
    {
        public static readonly DependencyProperty TitleProperty = Window.TitleProperty.AddOwner(typeof(SelrotoModalWindow));
        public static readonly DependencyProperty HasCloseProperty = WindowsModalWindow.HasCloseProperty.AddOwner(typeof(SelrotoModalWindow));
        public static readonly DependencyProperty KeepInCenterProperty = WindowsModalWindow.KeepInCenterProperty.AddOwner(typeof(SelrotoModalWindow));
        public static readonly DependencyProperty ResizeModeProperty = Window.ResizeModeProperty.AddOwner(typeof(SelrotoModalWindow),
            new FrameworkPropertyMetadata(ResizeMode.NoResize));
        public static readonly DependencyProperty IconProperty = Window.IconProperty.AddOwner(typeof(SelrotoModalWindow));
        public static readonly DependencyProperty WindowStyleProperty = Window.WindowStyleProperty.AddOwner(typeof(SelrotoModalWindow),
            new FrameworkPropertyMetadata(WindowStyle.ToolWindow));
        public static readonly DependencyProperty WindowTypeProperty = DependencyProperty.Register("WindowType", typeof(ModalWindowType),
            typeof(SelrotoModalWindow), new FrameworkPropertyMetadata(ModalWindowType.Overlay));

        private readonly IModalWindowContent windowContext;
        private readonly TranslateTransform dialogOffset = new TranslateTransform();
        private DispatcherFrame dialogFrame;
        private bool? dialogResult;
        private bool isOpen;
        private Button closeButton;
        private Thumb titleBar;

        static SelrotoModalWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelrotoModalWindow), new FrameworkPropertyMetadata(typeof(SelrotoModalWindow)));
            // Tab stays inside the dialog while it covers the window.
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(SelrotoModalWindow), new FrameworkPropertyMetadata(KeyboardNavigationMode.Cycle));
        }

        /// <summary>
        /// The template renders the view model, which is both Content and DataContext, as for the
        /// Windows dialog.
        /// </summary>
        public SelrotoModalWindow(ModalWindowTemplate windowTemplate, object viewModel)
        {
            windowContext = viewModel as IModalWindowContent;
            DataContext = viewModel;
            ContentTemplate = windowTemplate;
            Content = viewModel;
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Button_Click));
        }

        public event CancelEventHandler Closing;

        public event EventHandler Closed;

        /// <summary>
        /// Setting a value closes an open window, as it does for a Window.
        /// </summary>
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                if (isOpen)
                {
                    Close();
                }
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool HasClose
        {
            get { return (bool)GetValue(HasCloseProperty); }
            set { SetValue(HasCloseProperty, value); }
        }

        /// <summary>
        /// When set, the dialog cannot be moved by its title bar and stays centred.
        /// </summary>
        public bool KeepInCenter
        {
            get { return (bool)GetValue(KeepInCenterProperty); }
            set { SetValue(KeepInCenterProperty, value); }
        }

        public ResizeMode ResizeMode
        {
            get { return (ResizeMode)GetValue(ResizeModeProperty); }
            set { SetValue(ResizeModeProperty, value); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// WindowStyle.None hides the title bar.
        /// </summary>
        public WindowStyle WindowStyle
        {
            get { return (WindowStyle)GetValue(WindowStyleProperty); }
            set { SetValue(WindowStyleProperty, value); }
        }

        public ModalWindowType WindowType
        {
            get { return (ModalWindowType)GetValue(WindowTypeProperty); }
            set { SetValue(WindowTypeProperty, value); }
        }

        /// <summary>
        /// Places the window in the host and returns at once.
        /// </summary>
        public void Show()
        {
            if (isOpen)
            {
                return;
            }

            // Throws when no window host exists; the window is then not open.
            ModalWindowHelper.RegisterModalWindow(this, windowContext);
            isOpen = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(FocusFirst));
        }

        /// <summary>
        /// Shows the window and processes messages until it closes.
        /// </summary>
        public bool? ShowDialog()
        {
            Show();
            dialogFrame = new DispatcherFrame();
            Dispatcher.PushFrame(dialogFrame);
            dialogFrame = null;
            return dialogResult;
        }

        /// <summary>
        /// Raises Closing, which may cancel, then removes the window from its host and raises
        /// Closed.
        /// </summary>
        public void Close()
        {
            if (!isOpen)
            {
                return;
            }

            var args = new CancelEventArgs();
            var closing = Closing;
            if (closing != null)
            {
                closing(this, args);
            }
            if (args.Cancel)
            {
                return;
            }

            isOpen = false;
            ModalWindowHelper.UnRegisterModalWindow(this, windowContext);
            if (dialogFrame != null)
            {
                dialogFrame.Continue = false;
            }

            var closed = Closed;
            if (closed != null)
            {
                closed(this, EventArgs.Empty);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            closeButton = UIHelpers.GetTemplatePart<Button>(this, "PART_Close", false);
            if (closeButton != null)
            {
                closeButton.Click += CloseButton_Click;
            }

            titleBar = UIHelpers.GetTemplatePart<Thumb>(this, "PART_TitleBar", false);
            if (titleBar != null)
            {
                titleBar.DragDelta += TitleBar_DragDelta;
            }

            var dialog = UIHelpers.GetTemplatePart<FrameworkElement>(this, "PART_Dialog", false);
            if (dialog != null)
            {
                dialog.RenderTransform = dialogOffset;
            }
        }

        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);
            if (closeButton != null)
            {
                closeButton.Click -= CloseButton_Click;
                closeButton = null;
            }
            if (titleBar != null)
            {
                titleBar.DragDelta -= TitleBar_DragDelta;
                titleBar = null;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Escape closes like the close button, so only when there is one.
            if (!e.Handled && e.Key == Key.Escape && HasClose)
            {
                Close();
                e.Handled = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A cancel button in the content closes the window, as in the Windows dialog.
            var button = e.OriginalSource as Button;
            if (button != null && button.IsCancel)
            {
                Close();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            e.Handled = true;
        }

        private void TitleBar_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (KeepInCenter)
            {
                return;
            }
            dialogOffset.X += e.HorizontalChange;
            dialogOffset.Y += e.VerticalChange;
        }

        private void FocusFirst()
        {
            if (isOpen && !IsKeyboardFocusWithin)
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }
    }
}
