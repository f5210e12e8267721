/*
 * Picks a handler template by view model type and looks it up by key in the container's resources.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Views
{
    /// <summary>
    /// Selects empty video handler, mvc handler or regular video handler
    /// </summary>
    public class VideoHandlerDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var frameworkElement = container as FrameworkElement;
            if (frameworkElement != null && item != null)
            {
                // This is tested before HandlerViewModel, so an MVCP model that is also a
                // HandlerViewModel still gets its own template.
                if (item is MvcpHandlerViewModel)
                {
                    return frameworkElement.FindResource("MVCPHandlerDataTemplate") as DataTemplate;
                }
                if (item is HandlerViewModel)
                {
                    return frameworkElement.FindResource("HandlerDataTemplate") as DataTemplate;
                }
                // Any other non-null item gets the empty-handler template; a null item or a
                // container that is not a FrameworkElement returns null.
                return frameworkElement.FindResource("EmptyHandlerDataElement") as DataTemplate;
            }
            return null;
        }
    }
}
