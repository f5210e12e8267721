namespace Selroto.Browsing.Feeds.Controls.Wpf
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using Core.Interfaces;
    using Browsing.Wpf.Interfaces;
    using Browsing.Controls.Wpf;
    using Utilities.Wpf;
    using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

    /// <summary>
    /// Interaction logic for CompactFeedBrowser.xaml
    /// </summary>
    public partial class CompactFeedBrowser : UserControl
    {
        public static readonly DependencyProperty PopupHeightProperty =
            DependencyProperty.Register("PopupHeight", typeof (double), typeof (CompactFeedBrowser), new FrameworkPropertyMetadata(DefaultPopupHeight));

        public static readonly DependencyProperty PopupWidthProperty =
            DependencyProperty.Register("PopupWidth", typeof (double), typeof (CompactFeedBrowser), new FrameworkPropertyMetadata(DefaultPopupWidth));

        public static readonly DependencyProperty FewItemsThresholdProperty =
            DependencyProperty.Register("FewItemsThreshold", typeof (int), typeof (CompactFeedBrowser), new FrameworkPropertyMetadata(4, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
        
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof (ObservableCollection<object>), typeof (CompactFeedBrowser), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof (object), typeof (CompactFeedBrowser), new PropertyMetadata(null));

        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register("IsPopupOpen", typeof (bool), typeof (CompactFeedBrowser), new PropertyMetadata(false));

        public static readonly DependencyProperty IsSearchBoxVisibleProperty =
            DependencyProperty.Register("IsSearchBoxVisible", typeof (bool), typeof (CompactFeedBrowser), new PropertyMetadata(false, OnIsSearchBoxVisibleChanged));

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof (string), typeof (CompactFeedBrowser), new PropertyMetadata(string.Empty, OnSearchTextChanged));

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof (bool), typeof (CompactFeedBrowser), new PropertyMetadata(false));
        
        public static readonly DependencyProperty IsFewItemsProperty =
          DependencyProperty.Register("IsFewItems", typeof (bool), typeof (CompactFeedBrowser), new PropertyMetadata(false));

        public static readonly DependencyProperty IsNoItemsProperty =
            DependencyProperty.Register("IsNoItems", typeof (bool), typeof (CompactFeedBrowser), new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof (bool), typeof (CompactFeedBrowser), new PropertyMetadata(false));

        public static readonly DependencyProperty EntryDetailsTemplateProperty = DependencyProperty.Register(
            "EntryDetailsTemplate",
            typeof (DataTemplate),
            typeof (CompactFeedBrowser),
            new PropertyMetadata(null));

        public static readonly DependencyProperty StatusBarTemplateProperty = DependencyProperty.Register(
            "StatusBarTemplate",
            typeof (DataTemplate),
            typeof (CompactFeedBrowser),
            new PropertyMetadata(null));

        public static readonly DependencyProperty FewItemsEntryListTemplateProperty =
            DependencyProperty.Register("FewItemsEntryListTemplate", typeof (DataTemplate), typeof (CompactFeedBrowser), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDetailsVisibleProperty = DependencyProperty.Register(
            "IsDetailsVisible",
            typeof (bool),
            typeof (CompactFeedBrowser),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IsDetailsToggableProperty = DependencyProperty.Register(
            "IsDetailsToggable",
            typeof (bool),
            typeof (CompactFeedBrowser),
            new PropertyMetadata(false));

        /// <summary>
        /// Defaults for PopupHeight and PopupWidth metadata. Const fields are available to the
        /// static registrations above despite their order.
        /// </summary>
        private const double DefaultPopupHeight = 500;
        private const double DefaultPopupWidth = 700;

        private bool hasLoaded;

        public CompactFeedBrowser()
        {
            DataContextChanged += OnDataContextChanged;
            // Runs before InitializeComponent, so the placeholder item, the selection and the
            // visible search box are in place before the XAML bindings first read them.
            SetDefaultState();
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the popup height.
        /// </summary>
        public double PopupHeight
        {
            get { return (double) GetValue(PopupHeightProperty); }
            set { SetValue(PopupHeightProperty, value); }
        }

        /// <summary>
        /// Initializes the popup width.
        /// </summary>
        public double PopupWidth
        {
            get { return (double) GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }

        /// <summary>
        /// Initializes the threshold for the list control entries count so the standard flat list is shown.
        /// </summary>
        public int FewItemsThreshold
        {
            get { return (int) GetValue(FewItemsThresholdProperty); }
            set { SetValue(FewItemsThresholdProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsPopupOpen
        {
            get { return (bool) GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }

        public ObservableCollection<object> Items
        {
            get { return (ObservableCollection<object>) GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the browser is loading.
        /// </summary>
        public bool IsLoading
        {
            get { return (bool) GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// Gets whether the browser has a few items.
        /// </summary>
        public bool IsFewItems
        {
            get { return (bool) GetValue(IsFewItemsProperty); }
            set { SetValue(IsFewItemsProperty, value); }
        }

        /// <summary>
        /// Gets whether the browser doesn't have any items.
        /// </summary>
        public bool IsNoItems
        {
            get { return (bool) GetValue(IsNoItemsProperty); }
            set { SetValue(IsNoItemsProperty, value); }
        }

        /// <summary>
        /// Initializes the control to be read only and avoid any selection change.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool) GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsSearchBoxVisible
        {
            get { return (bool) GetValue(IsSearchBoxVisibleProperty); }
            set { SetValue(IsSearchBoxVisibleProperty, value); }
        }

        public string SearchText
        {
            get { return (string) GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public DataTemplate EntryDetailsTemplate
        {
            get { return (DataTemplate) GetValue(EntryDetailsTemplateProperty); }
            set { SetValue(EntryDetailsTemplateProperty, value); }
        }

        public DataTemplate StatusBarTemplate
        {
            get { return (DataTemplate) GetValue(StatusBarTemplateProperty); }
            set { SetValue(StatusBarTemplateProperty, value); }
        }

        public DataTemplate FewItemsEntryListTemplate
        {
            get { return (DataTemplate) GetValue(FewItemsEntryListTemplateProperty); }
            set { SetValue(FewItemsEntryListTemplateProperty, value); }
        }

        public DataTemplate WrapModeTemplate
        {
            // Stored under the property registered by Browser, so the value is read through that
            // property.
            get { return (DataTemplate) GetValue(Browser.WrapModeTemplateProperty); }
            set { SetValue(Browser.WrapModeTemplateProperty, value); }
        }

        public DataTemplate GridModeTemplate
        {
            get { return (DataTemplate) GetValue(Browser.GridModeTemplateProperty); }
            set { SetValue(Browser.GridModeTemplateProperty, value); }
        }

        /// <summary>
        /// Indicates whether details can be toggled on and off
        /// </summary>
        public bool IsDetailsToggable
        {
            get { return (bool) GetValue(IsDetailsToggableProperty); }
            set { SetValue(IsDetailsToggableProperty, value); }
        }

        /// <summary>
        /// Indicates whether details should be shown
        /// </summary>
        public bool IsDetailsVisible
        {
            get { return (bool) GetValue(IsDetailsVisibleProperty); }
            set { SetValue(IsDetailsVisibleProperty, value); }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            var isFocusWithin = (bool) e.NewValue;
            
            var comboBox = VisualHelper.FindVisualChildBreadthFirstSearch<ComboBox>(this);
            // Without the combo box in the visual tree, focus changes are ignored.
            if (comboBox == null)
            {
                return;
            }
            
            if (isFocusWithin)
            {
                // Focus is moved only when the search box was hidden. Re-entering while it is
                // already shown leaves focus where the user put it. Visibility is set first so the
                // box is shown before focus moves into it.
                if (IsSearchBoxVisible != isFocusWithin)
                {
                    IsSearchBoxVisible = isFocusWithin;
                    // If we receive focus within this control should forward this focus to the combobox search box
                    comboBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                }
            } 
            else
            {
                // When focus is lost and an item has already been selected we select the first item, i.e. the selected item
                comboBox.SelectedIndex = 0;
                // With only the placeholder selected, the search box stays visible so the user can
                // still search.
                if (IsSearchBoxVisible && comboBox.SelectedItem is IEntryViewModel)
                {
                    // When focus is lost, an entry has been selected and the search box is visible we should hide the search box
                    // This would typically be happen when we get focus by mouse 
                    IsSearchBoxVisible = isFocusWithin;
                }
            }
        }

        private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var compactFeedBrowser = d as CompactFeedBrowser;
            if (compactFeedBrowser != null)
            {
                var searchText = (string) e.NewValue;
                
                // The search text must not be null
                if (searchText != null && !compactFeedBrowser.IsPopupOpen && 0 < searchText.Length)
                {
                    // When the search text is changed we must open the popup so the user may select another entry
                    compactFeedBrowser.IsPopupOpen = true;
                }
            }
        }

        /// <summary>
        /// Ensures that the search box isn't reachable when it isn't shown.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnIsSearchBoxVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var compactFeedBrowser = d as CompactFeedBrowser;
            if (compactFeedBrowser != null)
            {
                var comboBox = VisualHelper.FindVisualChildBreadthFirstSearch<ComboBox>(compactFeedBrowser);
                if (comboBox != null)
                {
                    // While the search box is shown, the combo box itself is skipped by Tab, so
                    // tabbing lands in the search box. When the box is hidden, the combo box
                    // becomes a tab stop again.
                    comboBox.IsTabStop = !(bool) e.NewValue;
                }
            }
        }
        
        /// <summary>
        /// Updates observers when the data context changes. The data context is supposed to be an instance of FeedBrowserViewModel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only FeedBrowserViewModel contexts get subscriptions. Any other data context leaves
            // the control in its default state.
            var oldPropertyValue = e.OldValue as FeedBrowserViewModel;
            var newPropertyValue = e.NewValue as FeedBrowserViewModel;
            if (oldPropertyValue != null)
            {
                oldPropertyValue.EntrySelectedByUser -= OnEntrySelectedByUser;
                oldPropertyValue.DeselectEntry -= OnDeselectEntry;
                oldPropertyValue.PropertyChanged -= BrowserViewModel_OnPropertyChanged;
                // Cleared together with the unsubscriptions, so the old view model no longer
                // drives this control.
                BindingOperations.ClearBinding(this, SearchTextProperty);
            }
            if (newPropertyValue != null)
            {
                newPropertyValue.EntrySelectedByUser += OnEntrySelectedByUser;
                newPropertyValue.DeselectEntry += OnDeselectEntry;
                newPropertyValue.PropertyChanged += BrowserViewModel_OnPropertyChanged;
                // Copied once here. Later changes arrive through
                // BrowserViewModel_OnPropertyChanged.
                IsLoading = newPropertyValue.IsLoading;
                // The path resolves against the new data context, so the search text follows the
                // selected folder's filter.
                this.SetBinding(SearchTextProperty, "SelectedFolder.Filter");
            }
        }

        /// <summary>
        /// Updates observers when the browser view model changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="propertyChangedEventArgs"></param>
        private void BrowserViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The sender must implement IBrowserViewModel, or the cast throws.
            var browserViewModel = (IBrowserViewModel) sender;
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "IsLoading":
                    var oldIsLoading = IsLoading;
                    // Don't update the value if the feed has been loaded
                    if (!hasLoaded)
                    {
                        IsLoading = browserViewModel.IsLoading;
                    }
                    // Runs once, only when IsLoading goes from true to false before any earlier
                    // load has finished. The old value is read before the assignment above. If the
                    // view model had already finished loading when it became the data context,
                    // IsLoading starts false, and IsFewItems and IsNoItems are never computed.
                    if (oldIsLoading && !browserViewModel.IsLoading && !hasLoaded)
                    {
                        hasLoaded = true;
                        // Assumes the view model exposes at least one root folder once loading
                        // ends. With none, the index throws.
                        var rootFolder = browserViewModel.RootFolders[0];
                        // A flat list needs no subfolders, no "show more" and at most
                        // FewItemsThreshold entries. With the default threshold of 4, four entries
                        // give true and five give false. Changing the threshold after the first
                        // load does not recompute this.
                        IsFewItems = rootFolder.FolderCount == 0 && !rootFolder.CanShowMore && rootFolder.EntryCount <= FewItemsThreshold;
                        IsNoItems = rootFolder.FolderCount == 0 && rootFolder.EntryCount == 0;
                    }
                    break;
            }
        }

        private void OnEntrySelectedByUser(object sender, Browsing.Wpf.Interfaces.PropertyChangedEventArgs<IEntryViewModel> propertyChangedEventArgs)
        {
            // Don't alter a flat list without folders and entries
            if (IsFewItems)
            {
                return;
            }
            
            var browserViewModel = DataContext as IBrowserViewModel;

            // Items are compared by reference. Re-selecting the entry already shown leaves Items
            // untouched, while the popup still closes below.
            if (browserViewModel != null && browserViewModel.SelectedEntry != null && SelectedItem != browserViewModel.SelectedEntry)
            {
                // Resetting the selected item changes the look & feel of the component to that of a simple combo box (w/o any list etc.)
                Items.Clear();
                Items.Add(browserViewModel.SelectedEntry);
                SelectedItem = browserViewModel.SelectedEntry;
            }
            
            // If an IPropertyChangedEventArgs arrived an entry was selected.
            // In which case the "compact" popup aspect of the combobox component should close.
            IsPopupOpen = false;
            
            // Whenever an entry is selected, no matter what means, focus should be unset from the search box
            IsSearchBoxVisible = false;
        }

        private void OnDeselectEntry(object sender, Browsing.Wpf.Interfaces.PropertyChangedEventArgs<IEntryViewModel> e)
        {
            IsPopupOpen = false;
            // A new collection replaces Items, so anything bound to Items sees a different
            // instance after a deselect.
            SetDefaultState();
        }

        private void SetDefaultState()
        {
            // The single empty string is a placeholder that makes the combo box show a blank
            // selection. Items always holds exactly one element outside the flat-list case, and
            // that element is the one shown.
            Items = new ObservableCollection<object> { string.Empty };
            IsSearchBoxVisible = true;
            // Must follow the Items assignment, because it reads the new collection.
            SelectedItem = Items[0];
        }

        /// <summary>
        /// Handles directional and return buttons.
        /// Left and Up will pass the focus up/back in the app.
        /// Right and Down will pass the focus down/forwards in the app.
        /// Return selects the selected entry if any and closes the popup.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as IBrowserViewModel;
            switch (e.Key)
            {
                // Space shouldn't cause confusion so we respond before the rest of the controls so they don't intercept the key event
                // Always open popup, regardless of the current focus location
                case Key.Space:
                    // Prevent opening of popup when the key arrives from a button
                    if (IsPopupOpen || Keyboard.FocusedElement is ButtonBase)
                    {
                        break;
                    }
                    IsPopupOpen = true;
                    IsSearchBoxVisible = true;
                    ((ComboBox) sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    // Handled so the combo box does not act on Space itself.
                    e.Handled = true;
                    break;

                // Down it downwards, which we here consider to be forward
                // If open passes focus forward (i.e. down in the tree naturally)
                case Key.Down:
                    // Always open the popup (i.e. we are "stuck" with this control), so the user can manually pass back
                    // the focus.
                    if (!IsPopupOpen)
                    {
                        IsPopupOpen = true;
                        IsSearchBoxVisible = true;
                        // Down is marked handled only when it opens the popup. Otherwise it
                        // continues to the controls inside.
                        e.Handled = true;
                    }
                    
                    var popup = VisualHelper.FindVisualChildBreadthFirstSearch<Popup>((ComboBox) sender);
                    // Assumes the combo box template contains a Popup. Without one, this
                    // dereference throws.
                    if (popup.IsKeyboardFocusWithin)
                    {
                        // Popup has already got keyboard focus so we don't need to interfere any further
                        break;
                    }
                    
                    var feedBrowser = VisualHelper.FindVisualChildBreadthFirstSearch<FeedBrowser>(popup.Child);
                    if (feedBrowser == null)
                    {
                        break;
                    }
                    // Focus goes to the first focusable element inside the browser, so Down moves
                    // from the search box into the list.
                    feedBrowser.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    break;

                // Return was pressed. However, the user might have pressed return on one of the buttons - in which case
                // that button must be activated
                // Select the selected item if any, close popup
                case Key.Return:
                    // Return on a focused button is not handled here, so the button still
                    // activates.
                    if (Keyboard.FocusedElement is ButtonBase)
                    {
                        break;
                    }
                    if (viewModel != null && viewModel.SelectedEntry != null)
                    {
                        // An entry has been selected and return was pressed, we should execute the selection command
                        viewModel.EntrySelectedByUserCommand.Execute(viewModel.SelectedEntry);
                    }
                    // Handled even when no entry is selected, so Return never reaches the combo
                    // box.
                    e.Handled = true;
                    break;

                // Toggle popup
                case Key.F4:
                    IsPopupOpen = !IsPopupOpen;
                    // The search box follows the popup state, so F4 shows both together or hides
                    // both.
                    IsSearchBoxVisible = IsPopupOpen;
                    if (IsSearchBoxVisible)
                    {
                        // If the search box is visible we move the focus to that, otherwise this happens automatically
                        // when tabbing upwards (towards the left)
                        ((ComboBox) sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    }
                    e.Handled = true;
                    break;

                // Close popup
                case Key.Escape:
                    // Ignore the key when it arrives from a button or while a search text is entered
                    if (!(Keyboard.FocusedElement is ButtonBase) && SearchText != null && SearchText.Length == 0)
                    {
                        IsPopupOpen = false;
                        
                        // Only restore back to entry-only state if an entry has already been selected
                        if (viewModel != null && viewModel.SelectedEntry != null)
                        {
                            // With no entry selected, the search box stays so the blank
                            // placeholder is not the only thing shown.
                            IsSearchBoxVisible = false;
                        }
                        e.Handled = true;
                    }
                    break;

                // Don't use the popup in any other way than opening/closing, so don't intercept other keys
            }
        }
        
        /// <summary>
        /// This event happens when the user activates an item in the FeedBrowser.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the first added item is used. An item that is not an entry view model
                // reaches the command as null.
                var addedEntryViewModel = e.AddedItems[0] as IEntryViewModel;
                var browserViewModel = DataContext as IBrowserViewModel;
                if (browserViewModel == null)
                {
                    return;
                }
                browserViewModel.EntrySelectedByUserCommand.Execute(addedEntryViewModel);  
            }
        }

        /// <summary>
        /// Bubbles up the right buttons such that we can open entry specific menu's from a ...
        /// higher power
        /// </summary>
        private void ListBoxItem_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The same event is raised from this control so handlers above it can open an entry
            // menu. Handled then stops the list item's own processing of the press.
            RaiseEvent(e);
            e.Handled = true;
        }
    }
}
