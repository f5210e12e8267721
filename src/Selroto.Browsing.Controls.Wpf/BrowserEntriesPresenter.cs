using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Selroto.Browsing.Wpf.Interfaces;
using Selroto.Utilities.Wpf;

namespace Selroto.Browsing.Controls.Wpf
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [TemplatePart(Name = "PART_LoadMoreButton", Type = typeof(Button))]
    public class BrowserEntriesPresenter : ContentPresenter
    {
        public static readonly DependencyProperty WrapModeTemplateProperty = DependencyProperty.Register("WrapModeTemplate", typeof(DataTemplate), typeof(BrowserEntriesPresenter), new PropertyMetadata(null));
        public static readonly DependencyProperty GridModeTemplateProperty = DependencyProperty.Register("GridModeTemplate", typeof(DataTemplate), typeof(BrowserEntriesPresenter), new PropertyMetadata(null));
        public static readonly DependencyProperty LoadingTemplateProperty = DependencyProperty.Register("LoadingTemplate", typeof(DataTemplate), typeof(BrowserEntriesPresenter), new PropertyMetadata(null));
        public static readonly DependencyProperty ErrorTemplateProperty = DependencyProperty.Register("ErrorTemplate", typeof(DataTemplate), typeof(BrowserEntriesPresenter), new PropertyMetadata(null));
        public static readonly DependencyProperty EmptyTemplateProperty = DependencyProperty.Register("EmptyTemplate", typeof(DataTemplate), typeof(BrowserEntriesPresenter), new PropertyMetadata(null));
        public static readonly DependencyProperty LoginTemplateProperty = DependencyProperty.Register("LoginTemplate", typeof(DataTemplate), typeof(BrowserEntriesPresenter), new PropertyMetadata(null));
        public static readonly DependencyProperty EntryWrapTemplateProperty = DependencyProperty.Register("EntryWrapTemplate", typeof(DataTemplate), typeof(BrowserEntriesPresenter), new PropertyMetadata(null));
        public static readonly DependencyProperty LoadMoreButtonTemplateProperty = DependencyProperty.Register("LoadMoreButtonTemplate", typeof(ControlTemplate), typeof(BrowserEntriesPresenter), new PropertyMetadata(null));
        /// <summary>
        /// Only the key can set this value, so outside code can read ItemsControl but not replace
        /// it.
        /// </summary>
        public static readonly DependencyPropertyKey ItemsControlPropertyKey = DependencyProperty.RegisterReadOnly("ItemsControl", typeof(ItemsControl), typeof(BrowserEntriesPresenter), new PropertyMetadata(null));

        public static readonly DependencyProperty LoadMoreTemplateProperty = DependencyProperty.Register(
            "LoadMoreTemplate",
            typeof(DataTemplate),
            typeof(BrowserEntriesPresenter),
            new PropertyMetadata(null));

        private Selector selector;
        private bool hasInitializedDefaultColumnWidths;

        static BrowserEntriesPresenter()
        {
            // The style is looked up by this type, so the default look comes from the theme style
            // keyed to BrowserEntriesPresenter.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BrowserEntriesPresenter), new FrameworkPropertyMetadata(typeof(BrowserEntriesPresenter)));
        }

        public BrowserEntriesPresenter()
        {
            // Both handlers are attached on the presenter so they catch events bubbling from
            // inside whatever template is applied.
            this.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeader_OnClick));

            // The Enter and F5 bindings resolve their paths against this presenter's DataContext.
            // Enter opens the currently selected entry.
            var enterKeyBinding = new KeyBinding { Key = Key.Return };
            BindingOperations.SetBinding(enterKeyBinding, InputBinding.CommandProperty, new Binding("EntrySelectedByUserCommand"));
            BindingOperations.SetBinding(enterKeyBinding, InputBinding.CommandParameterProperty, new Binding("SelectedEntry"));
            this.InputBindings.Add(enterKeyBinding);

            var refreshBinding = new KeyBinding { Key = Key.F5 };
            BindingOperations.SetBinding(refreshBinding, InputBinding.CommandProperty, new Binding("RefreshSelectedFolderCommand"));
            this.InputBindings.Add(refreshBinding);
        }

        public DataTemplate WrapModeTemplate
        {
            get { return (DataTemplate)GetValue(WrapModeTemplateProperty); }
            set { SetValue(WrapModeTemplateProperty, value); }
        }

        public DataTemplate GridModeTemplate
        {
            get { return (DataTemplate)GetValue(GridModeTemplateProperty); }
            set { SetValue(GridModeTemplateProperty, value); }
        }

        public DataTemplate LoadingTemplate
        {
            get { return (DataTemplate)GetValue(LoadingTemplateProperty); }
            set { SetValue(LoadingTemplateProperty, value); }
        }

        public DataTemplate ErrorTemplate
        {
            get { return (DataTemplate)GetValue(ErrorTemplateProperty); }
            set { SetValue(ErrorTemplateProperty, value); }
        }

        public DataTemplate EmptyTemplate
        {
            get { return (DataTemplate)GetValue(EmptyTemplateProperty); }
            set { SetValue(EmptyTemplateProperty, value); }
        }

        public DataTemplate LoginTemplate
        {
            get { return (DataTemplate)GetValue(LoginTemplateProperty); }
            set { SetValue(LoginTemplateProperty, value); }
        }

        public DataTemplate EntryWrapTemplate
        {
            get { return (DataTemplate)GetValue(EntryWrapTemplateProperty); }
            set { SetValue(EntryWrapTemplateProperty, value); }
        }

        public DataTemplate LoadMoreTemplate
        {
            get { return (DataTemplate)GetValue(LoadMoreTemplateProperty); }
            set { SetValue(LoadMoreTemplateProperty, value); }
        }

        public ControlTemplate LoadMoreButtonTemplate
        {
            get { return (ControlTemplate)GetValue(LoadMoreButtonTemplateProperty); }
            set { SetValue(LoadMoreButtonTemplateProperty, value); }
        }

        public ItemsControl ItemsControl
        {
            get { return (ItemsControl)GetValue(ItemsControlPropertyKey.DependencyProperty); }
            private set { SetValue(ItemsControlPropertyKey, value); }
        }

        public void SaveSettings()
        {
            // With no visual child, no selector exists whose columns could be saved.
            if (VisualChildrenCount == 0)
            {
                // No visual tree was created yet (hasn't been opened once), don't save settings yet. They would be empty anyway.
                return;
            }

            var vm = DataContext as IBrowserViewModel;
            if (vm == null)
            {
                return;
            }
            
            var listView = selector as ListView;
            if (listView == null)
            {
                return;
            }

            var grid = listView.View as GridView;
            if (grid != null)
            {
                // Save GridView configuration 
                vm.Settings.CopyGridViewSettings(grid.Columns);
            }
        }

        public void LoadSettings()
        {          
            // LoadSettings runs from the selector's Loaded event, so it can only apply settings
            // once a template has produced a selector.
            if (selector == null)
            {
                // Template containing the actual browsing view wasn't applied yet, don't to try to load settings yet.
                return;
            }

            var vm = DataContext as IBrowserViewModel;
            if (vm == null)
            {
                return;
            }

            var listView = selector as ListView;
            if (listView == null)
            {
                return;
            }

            var grid = listView.View as GridView;
            if (grid != null)
            {
                // Load GridView configuration 
                vm.Settings.ApplySettingsToGridView(grid.Columns);
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // The handlers come off the outgoing selector before the reference is replaced.
            // Otherwise a replaced view could keep saving settings or raising commands against
            // this presenter.
            if (selector != null)
            {
                selector.Loaded -= ListView_Loaded;
                selector.IsVisibleChanged -= ListView_IsVisibleChanged;
                selector.MouseDoubleClick -= ListView_MouseDoubleClick;
                selector.SelectionChanged -= ListView_SelectionChanged;
                selector.LayoutUpdated -= ListView_LayoutUpdated;
            }

            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // Only the newly added child is kept. When the child is only removed, visualAdded is
            // null, so selector and ItemsControl become null too.
            selector = visualAdded as Selector;
            // ItemsControl is read-only to callers. It is set here so templates can bind to
            // whatever selector is currently hosted, or null.
            ItemsControl = selector;

            if (selector != null)
            {
                selector.Loaded += ListView_Loaded;
                selector.IsVisibleChanged += ListView_IsVisibleChanged;
                selector.MouseDoubleClick += ListView_MouseDoubleClick;
                selector.SelectionChanged += ListView_SelectionChanged;
                selector.LayoutUpdated += ListView_LayoutUpdated;
            }
        }

        protected override void OnContentTemplateChanged(DataTemplate oldContentTemplate, DataTemplate newContentTemplate)
        {
            // Settings are saved before the base call, while the old template's selector and its
            // GridView columns still exist. Switching template replaces the visual child, so the
            // old column layout would be lost otherwise.
            SaveSettings();
            base.OnContentTemplateChanged(oldContentTemplate, newContentTemplate);
        }

        /// <summary>
        /// Whenever the view has been changed (scrolled down for example), this method will be called. It will be used to dynamically load new entries
        /// when scrolling down. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (selector == null)
            {
                return;
            }

            var scrollViewer = selector.FindVisualChildBreadthFirstSearch<ScrollViewer>();
            
            // ScrollChanged bubbles up from every nested ScrollViewer, including any inside entry
            // templates. Only scrolls of the selector's own outer ScrollViewer are treated as
            // paging.
            if (!Equals(scrollViewer, e.OriginalSource))
            {
                return;
            }

            // An upward or zero change is ignored only while a scrollbar is shown. Without a
            // scrollbar the content is shorter than the viewport. Then VerticalOffset and
            // ScrollableHeight are both 0, the bottom test passes, and another page loads until
            // the viewport is filled.
            if (e.VerticalChange <= 0 && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                return; // not a real scroll change, no change in offset
            }

            // The VerticalOffset is not equal to the actual ScrollableHeight when resizing, which causes the "show more" being triggered on startup.
            var areWeAtTheBottomNow = Math.Abs(scrollViewer.VerticalOffset - scrollViewer.ScrollableHeight) < 1.0d;
            
            if (areWeAtTheBottomNow)
            {
                // cast, so we can access well typed view model.
                var viewModel = DataContext as IBrowserViewModel;
                if (viewModel != null)
                {
                    // Each check stops a repeat request. Scroll events keep firing at the bottom,
                    // so without them ShowMore would be called again while a page is still
                    // loading, after an error, or when nothing is left.
                    if (viewModel.SelectedFolder != null
                        && viewModel.SelectedFolder.IsLoading == false
                        && viewModel.SelectedFolder.IsLoadingMore == false
                        && viewModel.SelectedFolder.HasError == false
                        && viewModel.SelectedFolder.CanShowMore)
                    {
                        viewModel.SelectedFolder.ShowMore();
                    }
                }
            }
        }

        private void ListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Settings are saved when the view is hidden, because a hidden view may be replaced
            // before it is shown again.
            if ((bool)e.NewValue == false)
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Gets called every time the <see cref="Selector"/> contained within this control is loaded. 
        /// Load settings, as well as wrap the content in a grid with the load more panel.
        /// </summary>
        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading settings needs a real browser view model, which is not present in the
            // designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                LoadSettings();
            }

            // This runs on every Loaded. The wrap step itself returns early if the content is
            // already wrapped.
            FindScrollViewerAndWrapContentInsideGridWithLoadingMorePanel();
        }

        private void FindScrollViewerAndWrapContentInsideGridWithLoadingMorePanel()
        {
            var scrollViewer = selector.FindVisualChildBreadthFirstSearch<ScrollViewer>();
            if (scrollViewer == null)
            {
                return;
            }

            var content = (FrameworkElement)scrollViewer.Content;

            // Loaded fires every time the selector is shown again. The name check keeps the
            // content from being wrapped inside a new grid each time.
            if (content is Grid && content.Name == "PART_BrowserListView_Grid")
            {
                // Already wrapped
                return;
            }
            
            var grid = new Grid
            {
                Name = "PART_BrowserListView_Grid"
            };

            // Both rows size to their content, so the load-more panel sits right under the entries
            // and scrolls with them.
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            var loadMore = new ContentPresenter
            {
                ContentTemplate = LoadMoreTemplate
            };

            // An empty path binds to the inherited DataContext itself, so the load-more template
            // sees the whole view model.
            loadMore.SetBinding(ContentPresenter.ContentProperty, string.Empty);
            loadMore.SetValue(Grid.RowProperty, 1);

            // The content is detached from the ScrollViewer before the grid adopts it. An element
            // can have only one logical parent, so adding it to the grid first would fail.
            scrollViewer.Content = grid;
            grid.Children.Add(content);
            grid.Children.Add(loadMore);
        }

        /// <summary>
        /// Gets called every time the <see cref="Selector"/> contained within this control is double clicked. 
        /// Will execute <see cref="IBrowserViewModel.EntrySelectedByUserCommand"/> with the entry under the mouse's cursor. This is true regardless of whether the entry is selected
        /// or not. Only the left mouse button is acknowledged.
        /// </summary> 
        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            if (args.ChangedButton != MouseButton.Left)
            {
                return; // only acknowledge left mouse presses
            }

            var viewModel = DataContext as IBrowserViewModel;
            if (viewModel == null)
            {
                return; // invalid datacontext
            }

            // DirectlyOver can be null or a non-FrameworkElement input element. Neither has a
            // DataContext to read.
            var control = args.MouseDevice.DirectlyOver;
            if (!(control is FrameworkElement))
            {
                return; // no control hit, clicked outside the sub controls.
            }

            // Get the element that was actually clicked. Using "DirectlyOver" assures that we never get the whole panel or listviewitem, rather the actual entry presenter the mouse hit.
            var clickedElement = ((FrameworkElement)control).DataContext;
            if (!(clickedElement is IEntryViewModel))
            {
                return; // no DataTemplate/Datacontext with entryviewmodel was hit, looks like the click did not hit an entry presenter or the panel underneath is empty.
            }

            viewModel.EntrySelectedByUserCommand.Execute(clickedElement);
        }

        /// <summary>
        /// Gets called every time the <see cref="Selector"/> contained within this control has its selection changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as IBrowserViewModel;
            if (viewModel == null)
            {
                return; // invalid datacontext
            }

            // OfType drops selected items that are not entry view models, such as placeholders,
            // before they reach the view model.
            viewModel.ChangeSelectedEntries(e.AddedItems.OfType<IEntryViewModel>(), e.RemovedItems.OfType<IEntryViewModel>());
        }

        private void ListView_LayoutUpdated(object sender, EventArgs eventArgs)
        {
            // LayoutUpdated fires on every layout pass. The flag makes the sizing run at most once
            // for the lifetime of this presenter.
            if (!hasInitializedDefaultColumnWidths)
            {
                InitializeDefaultColumnWidths();
            }
        }

        /// <summary>
        /// Applies default column widths to the grid view when it's shown for the first time.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Never let a general exception escape.")]
        private void InitializeDefaultColumnWidths()
        {
            var listView = selector as ListView;
            if (listView == null)
            {
                return;
            }

            var grid = listView.View as GridView;
            if (grid == null)
            {
                return;
            }

            try
            {
                // An empty column collection throws here. The finally block still marks the widths
                // as initialized, so the attempt is not repeated on every layout pass.
                var firstColumn = grid.Columns[0];

                // Take all columns after the primary column (0)
                var widthConsumedBySecondaryColumns = grid.Columns.Skip(1).Sum(c => c.ActualWidth);
                var viewportWidth = listView.ActualWidth;

                var scrollViewer = listView.FindVisualChildBreadthFirstSearch<ScrollViewer>();
                if (scrollViewer != null)
                {
                    // ViewportWidth leaves out a visible vertical scrollbar, so it is preferred
                    // over the ListView's ActualWidth.
                    viewportWidth = scrollViewer.ViewportWidth;
                }

                // The primary column gets the width left over after the other columns, less a 10
                // pixel margin, and never less than 30. For example, a viewport of 800 with
                // secondary columns of 500 gives 290, while a viewport of 400 gives 30.
                firstColumn.Width = Math.Max(30, viewportWidth - widthConsumedBySecondaryColumns - 10);
            }
            catch (Exception)
            {
                // Default widths are optional; keep the columns as they are.
            }
            finally
            {
                // Always mark as initialized, also in case of an exception.
                hasInitializedDefaultColumnWidths = true;
            }
        }

        /// <summary>
        /// Catches click to sortable GridView column header, only react on columns whose header is a sorting menu item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridViewColumnHeader_OnClick(object sender, RoutedEventArgs e)
        {
            // The Click handler is registered on this presenter, so it sees every bubbling button
            // click, the load-more button included. Only clicks under a browser view model go on
            // to the header checks.
            if (!(((FrameworkElement)sender).DataContext is IBrowserViewModel))
            {
                return;
            }

            // OriginalSource is often an element inside the header template, so the search walks
            // up to the header itself.
            var header = ((DependencyObject)e.OriginalSource).FindVisualAncestor<GridViewColumnHeader>();
            if (header == null)
            {
                return;
            }

            if (header.Column == null)
            {
                return;
            }

            // Only columns whose Header object is a sorting menu item take part in sorting. Other
            // header clicks are ignored.
            var viewModel = header.Column.Header as ISortingMenuItemViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.Click(); // let the view model toggle the sorting state
        }
    }
}
