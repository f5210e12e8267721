using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Selroto.UI.Controls
{
    /// <summary>
    /// Creates modal windows for views and view models: a Windows dialog, or an in-window
    /// <see cref="SelrotoModalWindow"/> when the template asks for an overlay.
    /// </summary>
    public static class WindowManager
    {
        /// <summary>
        /// A Windows dialog showing <paramref name="view"/>; with a null view model the view's own
        /// DataContext is used.
        /// </summary>
        public static IModalWindow CreateModalWindow(FrameworkElement view, object viewModel)
        {
            var owner = ModalWindowHelper.FindActiveWindow();
            return viewModel == null
                ? new WindowsModalWindow(owner, view)
                : new WindowsModalWindow(owner, view, viewModel);
        }

        /// <summary>
        /// A dialog that renders <paramref name="viewModel"/> with the template, set up from the
        /// template's window settings. Null for a null template.
        /// </summary>
        public static IModalWindow CreateModalWindow(ModalWindowTemplate windowTemplate, object viewModel)
        {
            if (windowTemplate == null)
            {
                return null;
            }

            IModalWindow window;
            if (windowTemplate.WindowType == ModalWindowType.Overlay)
            {
                window = new SelrotoModalWindow(windowTemplate, viewModel);
            }
            else
            {
                window = new WindowsModalWindow(ModalWindowHelper.FindActiveWindow(), windowTemplate, viewModel);
            }

            window.Title = windowTemplate.Title;
            window.HasClose = windowTemplate.HasClose;
            window.KeepInCenter = windowTemplate.KeepInCenter;
            window.ResizeMode = windowTemplate.ResizeMode;
            window.Icon = windowTemplate.Icon;
            window.WindowStyle = windowTemplate.WindowStyle;
            window.WindowType = windowTemplate.WindowType;
            window.Width = windowTemplate.Width;
            window.Height = windowTemplate.Height;
            window.MinWidth = windowTemplate.MinWidth;
            window.MaxWidth = windowTemplate.MaxWidth;
            window.MinHeight = windowTemplate.MinHeight;
            window.MaxHeight = windowTemplate.MaxHeight;

            // Member paths bind the title and the close button to the view model.
            var element = (FrameworkElement)window;
            if (!string.IsNullOrEmpty(windowTemplate.TitleMemberPath))
            {
                element.SetBinding(Window.TitleProperty, new Binding(windowTemplate.TitleMemberPath) { Source = viewModel });
            }
            if (!string.IsNullOrEmpty(windowTemplate.HasCloseMemberPath))
            {
                element.SetBinding(WindowsModalWindow.HasCloseProperty, new Binding(windowTemplate.HasCloseMemberPath) { Source = viewModel });
            }

            return window;
        }

        /// <summary>
        /// As <see cref="CreateModalWindow(ModalWindowTemplate, object)"/> with the template
        /// found under <paramref name="templateKey"/> in the resources of the active window, the
        /// application or this assembly's theme. Null when there is no such template.
        /// </summary>
        public static IModalWindow CreateModalWindow(ResourceKey templateKey, object viewModel)
        {
            FrameworkElement lookup = ModalWindowHelper.FindActiveWindow() ?? (FrameworkElement)new ContentControl();
            return CreateModalWindow(lookup.TryFindResource(templateKey) as ModalWindowTemplate, viewModel);
        }
    }
}
