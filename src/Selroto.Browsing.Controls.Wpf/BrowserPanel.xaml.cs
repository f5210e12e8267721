using System.Windows;
using System.Windows.Controls;

namespace Selroto.Browsing.Controls.Wpf
{
    /// <summary>
    /// Interaction logic for BrowserPanel.xaml
    /// </summary>
    public partial class BrowserPanel
    {
        /// <summary>
        /// These template properties are registered without metadata, so each defaults to null and
        /// has no change callback. SetValue with a value of another type throws.
        /// </summary>
        public static readonly DependencyProperty EntryDetailsTemplateProperty =
            DependencyProperty.Register("EntryDetailsTemplate", typeof (DataTemplate), typeof (BrowserPanel));

        public static readonly DependencyProperty WrapModeTemplateProperty =
            DependencyProperty.Register("WrapModeTemplate", typeof (DataTemplate), typeof (BrowserPanel));

        public static readonly DependencyProperty GridModeTemplateProperty =
            DependencyProperty.Register("GridModeTemplate", typeof (DataTemplate), typeof (BrowserPanel));

        public static readonly DependencyProperty LoadingTemplateProperty =
            DependencyProperty.Register("LoadingTemplate", typeof (DataTemplate), typeof (BrowserPanel));

        public static readonly DependencyProperty ErrorTemplateProperty =
            DependencyProperty.Register("ErrorTemplate", typeof (DataTemplate), typeof (BrowserPanel));

        public static readonly DependencyProperty EmptyTemplateProperty =
            DependencyProperty.Register("EmptyTemplate", typeof (DataTemplate), typeof (BrowserPanel));

        public static readonly DependencyProperty LoginTemplateProperty =
            DependencyProperty.Register("LoginTemplate", typeof(DataTemplate), typeof(BrowserPanel));

        /// <summary>
        /// Typed as HierarchicalDataTemplate, so a plain DataTemplate is rejected. The hierarchical
        /// form can supply child folders for each nested tree level.
        /// </summary>
        public static readonly DependencyProperty FolderItemTemplateProperty =
            DependencyProperty.Register("FolderItemTemplate", typeof (HierarchicalDataTemplate), typeof (BrowserPanel));

        /// <summary>
        /// An explicit null default, the same as the templates registered without metadata.
        /// </summary>
        public static readonly DependencyProperty EntryWrapTemplateProperty =
            DependencyProperty.Register("EntryWrapTemplate", typeof(DataTemplate), typeof(BrowserPanel), new UIPropertyMetadata(null));

        public static readonly DependencyProperty LoadMoreButtonTemplateProperty =
            DependencyProperty.Register("LoadMoreButtonTemplate", typeof (ControlTemplate), typeof (BrowserPanel));

        /// <summary>
        /// Both flags default to false until a caller sets them.
        /// </summary>
        public static readonly DependencyProperty IsDetailsVisibleProperty = DependencyProperty.Register(
            "IsDetailsVisible", typeof (bool), typeof (BrowserPanel), new PropertyMetadata(false));

        public static readonly DependencyProperty IsDetailsToggableProperty = DependencyProperty.Register(
            "IsDetailsToggable", typeof(bool), typeof(BrowserPanel), new PropertyMetadata(false));

        public static readonly DependencyProperty LoadMoreTemplateProperty =
            DependencyProperty.Register("LoadMoreTemplate", typeof(DataTemplate), typeof(BrowserPanel));

        public BrowserPanel()
        {
            InitializeComponent();

            // handledEventsToo is true, so an item is still scrolled into view when an inner
            // control has already marked Selected as handled. TreeViewItem.Selected and
            // ListBoxItem.Selected bubble, so each container receives them from any of its items.
            FoldersTreeView.AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(OnItemSelected), true);
            EntriesListView.AddHandler(ListBoxItem.SelectedEvent, new RoutedEventHandler(OnItemSelected), true);
        }

        /// <summary>
        /// Defines the template that is used present the properties panel of the selected browser entry.
        /// </summary>
        public DataTemplate EntryDetailsTemplate
        {
            get { return (DataTemplate) GetValue(EntryDetailsTemplateProperty); }
            set { SetValue(EntryDetailsTemplateProperty, value); }
        }

        /// <summary>
        /// Defines the template that is used to present the collection of browser entries in wrapped mode.
        /// </summary>
        public DataTemplate WrapModeTemplate
        {
            get { return (DataTemplate) GetValue(WrapModeTemplateProperty); }
            set { SetValue(WrapModeTemplateProperty, value); }
        }

        /// <summary>
        /// Defines the template that is used to present the collection of browser entries in grid mode.
        /// </summary>
        public DataTemplate GridModeTemplate
        {
            get { return (DataTemplate) GetValue(GridModeTemplateProperty); }
            set { SetValue(GridModeTemplateProperty, value); }
        }

        /// <summary>
        /// Defines the template that is used to present the loading indicator while the view content is being loaded.
        /// </summary>
        public DataTemplate LoadingTemplate
        {
            get { return (DataTemplate) GetValue(LoadingTemplateProperty); }
            set { SetValue(LoadingTemplateProperty, value); }
        }

        /// <summary>
        /// Defines the template that is used to present the error state.
        /// </summary>
        public DataTemplate ErrorTemplate
        {
            get { return (DataTemplate) GetValue(ErrorTemplateProperty); }
            set { SetValue(ErrorTemplateProperty, value); }
        }

        /// <summary>
        /// Defines the template that is used to present the empty state, in case there are no entries and no
        /// sub-folders to the browser folder that is being presented.
        /// </summary>
        public DataTemplate EmptyTemplate
        {
            get { return (DataTemplate) GetValue(EmptyTemplateProperty); }
            set { SetValue(EmptyTemplateProperty, value); }
        }

        public DataTemplate LoginTemplate
        {
            get { return (DataTemplate)GetValue(LoginTemplateProperty); }
            set { SetValue(LoginTemplateProperty, value); }
        }

        public HierarchicalDataTemplate FolderItemTemplate
        {
            get { return (HierarchicalDataTemplate) GetValue(FolderItemTemplateProperty); }
            set { SetValue(FolderItemTemplateProperty, value); }
        }

        /// <summary>
        /// Defines the template that is used to present the entries in the list
        /// when the browser view is in wrap mode. 
        /// </summary>
        public DataTemplate EntryWrapTemplate
        {
            get { return (DataTemplate) GetValue(EntryWrapTemplateProperty); }
            set { SetValue(EntryWrapTemplateProperty, value); }
        }

        /// <summary>
        /// Defines the template the is used to present the 'Load more'/'Load all' button.
        /// </summary>
        public ControlTemplate LoadMoreButtonTemplate
        {
            get { return (ControlTemplate) GetValue(LoadMoreButtonTemplateProperty); }
            set { SetValue(LoadMoreButtonTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the browser panel should be showing the details view.
        /// </summary>
        public bool IsDetailsVisible
        {
            get { return (bool) GetValue(IsDetailsVisibleProperty); }
            set { SetValue(IsDetailsVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the browser panel should have a toggable details view.
        /// </summary>
        public bool IsDetailsToggable
        {
            get { return (bool)GetValue(IsDetailsToggableProperty); }
            set { SetValue(IsDetailsToggableProperty, value); }
        }

        /// <summary>
        /// Defines the template that is used to present the 'Load all' button.
        /// </summary>
        public DataTemplate LoadMoreTemplate
        {
            get { return (DataTemplate) GetValue(LoadMoreTemplateProperty); }
            set { SetValue(LoadMoreTemplateProperty, value); }
        }

        /// <summary>
        /// Only the entry list's settings are saved. Nothing is saved for the folder tree.
        /// </summary>
        public void SaveSettings()
        {
            EntriesListView.SaveSettings();
        }

        /// <summary>
        /// Mirrors SaveSettings by restoring only the entry list's settings.
        /// </summary>
        public void LoadSettings()
        {
            EntriesListView.LoadSettings();
        }

        /// <summary>
        /// Shared by the tree and the list. It scrolls whichever element raised Selected into view.
        /// </summary>
        private void OnItemSelected(object sender, RoutedEventArgs eventArgs)
        {
            var frameworkSourceElement = eventArgs.OriginalSource as FrameworkElement;
            // BringIntoView is defined on FrameworkElement, so any other source is ignored.
            if (frameworkSourceElement == null)
            {
                return;
            }

            // Deferred to ContextIdle so it runs after pending layout and render work. When
            // Selected fires, a newly selected or newly generated item may not yet have its final
            // size and position, and scrolling then could miss it.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                (System.Action)(frameworkSourceElement.BringIntoView));
        }
    }
}
