/*
 * A placeholder element that takes up no layout space and stays collapsed. While IsOpen is true
 * and the element is loaded, it shows its content in a separate modal window created by
 * WindowManager. The window opens when IsOpen turns true, or on Loaded if IsOpen was already true.
 * Selected properties that have been set on the placeholder are bound one-way onto the open
 * window. When the window raises Closed, the bindings are removed, the window reference is
 * dropped, and IsOpen is set back to false. Content is either a FrameworkElement placed directly
 * in the window, or data shown through WindowTemplate.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Selroto.UI.Controls
{
    [ContentProperty("Content")]
    [DefaultProperty("Content")]
    public class ModalWindow : FrameworkElement, IAddChild
    {
        /// <summary>
        /// Two-way by default, so a bound IsOpen source sees the false written back when the window
        /// closes.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            Popup.IsOpenProperty.AddOwner(typeof(ModalWindow),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsOpenChanged));

        public static readonly DependencyProperty TitleProperty = SelrotoModalWindow.TitleProperty.AddOwner(typeof(ModalWindow));
        public static readonly DependencyProperty HasCloseProperty = SelrotoModalWindow.HasCloseProperty.AddOwner(typeof(ModalWindow));
        public static readonly DependencyProperty KeepInCenterProperty = SelrotoModalWindow.KeepInCenterProperty.AddOwner(typeof(ModalWindow));
        public static readonly DependencyProperty ResizeModeProperty = SelrotoModalWindow.ResizeModeProperty.AddOwner(typeof(ModalWindow));
        public static readonly DependencyProperty IconProperty = SelrotoModalWindow.IconProperty.AddOwner(typeof(ModalWindow));
        public static readonly DependencyProperty WindowStyleProperty = SelrotoModalWindow.WindowStyleProperty.AddOwner(typeof(ModalWindow));
        public static readonly DependencyProperty WindowTypeProperty = SelrotoModalWindow.WindowTypeProperty.AddOwner(typeof(ModalWindow));
        public static readonly DependencyProperty ContentProperty = ContentControl.ContentProperty.AddOwner(typeof(ModalWindow), new FrameworkPropertyMetadata(null, ContentChanged));

        public static readonly DependencyProperty WindowTemplateProperty =
            DependencyProperty.Register("WindowTemplate", typeof(ModalWindowTemplate), typeof(ModalWindow), new PropertyMetadata(null, WindowTemplateChanged));

        /// <summary>
        /// Properties copied onto the open window by SetupLayoutBindings and cleared again by
        /// ClearBindings; size limits are included so the placeholder's Width or MinHeight reach
        /// the window.
        /// </summary>
        private static readonly DependencyProperty[] LinkedDependencyProperties =
        {
            WindowsModalWindow.HasCloseProperty, WindowsModalWindow.KeepInCenterProperty,
            Window.TitleProperty, Window.ResizeModeProperty, Window.IconProperty, Window.WindowStyleProperty, SelrotoModalWindow.WindowTypeProperty,
            WidthProperty, MinWidthProperty, MaxWidthProperty,
            HeightProperty, MinHeightProperty, MaxHeightProperty
        };

        private WindowsModalWindow windowsModal;
        private SelrotoModalWindow selrotoModal;

        static ModalWindow()
        {
            MinWidthProperty.OverrideMetadata(typeof(ModalWindow), new FrameworkPropertyMetadata(ModalWindowHelper.DefaultMinWidth));
            MinHeightProperty.OverrideMetadata(typeof(ModalWindow), new FrameworkPropertyMetadata(ModalWindowHelper.DefaultMinHeight));
            // The coerce callback forces Collapsed whatever value is set, so the placeholder never
            // renders in its host.
            VisibilityProperty.OverrideMetadata(typeof(ModalWindow), new FrameworkPropertyMetadata(Visibility.Collapsed, null, CoerceVisibility));
        }

        public ModalWindow()
        {
            // IsOpen may be true before the element is loaded, when ShowWindow still refuses to
            // open; the Loaded handler opens the window then.
            Loaded += ModalWindow_Loaded;
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ResizeMode ResizeMode
        {
            get => (ResizeMode)GetValue(ResizeModeProperty);
            set => SetValue(ResizeModeProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public WindowStyle WindowStyle
        {
            get => (WindowStyle)GetValue(WindowStyleProperty);
            set => SetValue(WindowStyleProperty, value);
        }

        public ModalWindowType WindowType
        {
            get => (ModalWindowType)GetValue(WindowTypeProperty);
            set => SetValue(WindowTypeProperty, value);
        }

        public bool HasClose
        {
            get => (bool)GetValue(HasCloseProperty);
            set => SetValue(HasCloseProperty, value);
        }

        public bool KeepInCenter
        {
            get => (bool)GetValue(KeepInCenterProperty);
            set => SetValue(KeepInCenterProperty, value);
        }

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public ModalWindowTemplate WindowTemplate
        {
            get => (ModalWindowTemplate)GetValue(WindowTemplateProperty);
            set => SetValue(WindowTemplateProperty, value);
        }

        /// <summary>
        /// Prefers the Selroto window over the Windows one. Null whenever no window is open.
        /// </summary>
        private IModalWindow IModalWindow => (IModalWindow)selrotoModal ?? windowsModal;

        /// <summary>
        /// Both window types are used as ContentControls; the Selroto window is preferred, and the
        /// result is null while no window is open.
        /// </summary>
        private ContentControl ContentControl => (ContentControl)selrotoModal ?? windowsModal;

        /// <summary>
        /// XAML child hook: null clears Content, and anything other than a FrameworkElement throws.
        /// </summary>
        public void AddChild(object value)
        {
            var element = value as FrameworkElement;
            if (element == null && value != null)
            {
                throw new ArgumentException(string.Format("Unsupported type {0}, expected type FrameworkElement",
                    value.GetType()), "value");
            }

            Content = element;
        }

        public void AddText(string text)
        {
            // Plain text children are wrapped in a TextBlock so they still arrive as a
            // FrameworkElement.
            var tb = new TextBlock();
            tb.Text = text;
            Content = tb;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Zero desired size, so the placeholder takes no room in its parent's layout.
            return default(Size);
        }

        protected virtual void OnIsOpenChanged(bool oldValue, bool newValue)
        {
            // Skipped in the designer so design surfaces do not open real windows.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (newValue)
            {
                ShowWindow();
            }
            else
            {
                // Does nothing when no window is open. Closing raises Closed, whose handler writes
                // false to IsOpen again, which causes no further change.
                var window = IModalWindow;
                window?.Close();
            }
        }

        private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ModalWindow)d).OnIsOpenChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Forwards new content to a window that is already open, and keeps UIElement content in
        /// this element's logical tree.
        /// </summary>
        private static void ContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var modal = (ModalWindow)d;
            var modalContent = modal.ContentControl;
            if (modalContent != null && modal.IsOpen)
            {
                modalContent.Content = e.NewValue;
            }

            if (e.OldValue is UIElement)
            {
                modal.RemoveLogicalChild(e.OldValue);
            }

            if (e.NewValue is UIElement)
            {
                modal.AddLogicalChild(e.NewValue);
            }
        }

        private static void WindowTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var modal = (ModalWindow)d;
            var modalContent = modal.Content as FrameworkElement;
            // Setting a template while Content already holds an element throws, because an element
            // goes into the window directly and the template would be ignored.
            if (e.NewValue != null && modalContent != null)
            {
                throw new InvalidOperationException("Cannot set both WindowTemplate and Content.");
            }
        }

        private static object CoerceVisibility(DependencyObject d, object value)
        {
            return Visibility.Collapsed;
        }

        private void SetupLayoutBindings()
        {
            var contentControl = ContentControl;
            if (contentControl == null)
            {
                return;
            }

            foreach (var dp in LinkedDependencyProperties)
            {
                var bindingExpression = GetBindingExpression(dp);
                var valueSource = DependencyPropertyHelper.GetValueSource(this, dp);
                // Only properties that are bound, or have a value from a source other than their
                // default, are forwarded, so the window keeps its own defaults. Example: an unset
                // Width leaves the window's width alone, while a Title set in XAML is bound.
                if (bindingExpression != null || valueSource.BaseValueSource != BaseValueSource.Default)
                {
                    contentControl.SetBinding(dp, new Binding
                    {
                        Path = new PropertyPath(dp),
                        Mode = BindingMode.OneWay,
                        Source = this
                    });
                }
            }
        }

        private void ClearBindings()
        {
            var contentControl = ContentControl;
            if (contentControl == null)
            {
                return;
            }

            foreach (var dp in LinkedDependencyProperties)
            {
                BindingOperations.ClearBinding(contentControl, dp);
            }
        }

        private void ModalWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribing and clearing bindings go through the current window, so both must
            // happen before SetModalWindow(null) makes that lookup return null.
            IModalWindow.Closed -= ModalWindow_Closed;
            ClearBindings();
            SetModalWindow(null);
            IsOpen = false;
        }

        private void SetModalWindow(IModalWindow window)
        {
            windowsModal = window as WindowsModalWindow;
            selrotoModal = window as SelrotoModalWindow;
        }

        private IModalWindow CreateModalWindow()
        {
            // An element is handed to the window as it is with no template; otherwise the template
            // receives Content, or DataContext when Content is null. Example: Content "Save?" is
            // shown through WindowTemplate.
            var fe = Content as FrameworkElement;
            if (fe != null)
            {
                return WindowManager.CreateModalWindow(fe, null);
            }

            return WindowManager.CreateModalWindow(WindowTemplate, Content ?? DataContext);
        }

        private void ModalWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsOpen)
            {
                ShowWindow();
            }
        }

        private void ShowWindow()
        {
            // Before loading, opening waits for the Loaded handler; when a window already exists,
            // no second one is opened.
            if (!IsLoaded || IModalWindow != null)
            {
                return;
            }

            var window = CreateModalWindow();
            SetModalWindow(window);
            // Bindings target the window just stored, so this must come after SetModalWindow.
            SetupLayoutBindings();

            if (window != null)
            {
                window.Closed += ModalWindow_Closed;
                window.Show();
            }
        }
    }
}
