using System.Windows;
using System.Windows.Controls;

namespace Selroto.Browsing.Controls.Wpf
{
    /// <summary>
    /// A browser for an <see cref="Selroto.Browsing.Wpf.Interfaces.IBrowserViewModel"/> DataContext:
    /// a search box, the folder tree and the entries of the selected folder (see
    /// <see cref="BrowserEntriesPresenter"/>), laid out by its default template (Themes/Generic.xaml).
    /// </summary>
    public class Browser : Control
    {
        /// <summary>
        /// Inherited, so a value set on an enclosing element (a compact browser) reaches the browser
        /// inside it. Null gives the default template.
        /// </summary>
        public static readonly DependencyProperty WrapModeTemplateProperty = DependencyProperty.Register(
            "WrapModeTemplate", typeof(DataTemplate), typeof(Browser),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty GridModeTemplateProperty = DependencyProperty.Register(
            "GridModeTemplate", typeof(DataTemplate), typeof(Browser),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        static Browser()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Browser), new FrameworkPropertyMetadata(typeof(Browser)));
        }

        /// <summary>
        /// Defines the template that is used to present the collection of browser entries in wrapped mode.
        /// </summary>
        public DataTemplate WrapModeTemplate
        {
            get { return (DataTemplate)GetValue(WrapModeTemplateProperty); }
            set { SetValue(WrapModeTemplateProperty, value); }
        }

        /// <summary>
        /// Defines the template that is used to present the collection of browser entries in grid mode.
        /// </summary>
        public DataTemplate GridModeTemplate
        {
            get { return (DataTemplate)GetValue(GridModeTemplateProperty); }
            set { SetValue(GridModeTemplateProperty, value); }
        }
    }
}
