using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Utilities.General;
using Selroto.Utilities.Wpf;

namespace Selroto.Controls.Wpf
{
  /// <summary>
  /// Which rows of a <see cref="TreeListView"/> the user can select. Unlike the list box's own
  /// selection mode it has <see cref="None"/>, for a view that shows a tree without selection.
  /// </summary>
  public enum SelectionMode
  {
    /// <summary>No row can be selected.</summary>
    None,
    /// <summary>One row at a time.</summary>
    Single,
    /// <summary>Each click toggles a row.</summary>
    Multiple,
    /// <summary>Shift and Ctrl extend the selection.</summary>
    Extended
  }

  /// <summary>
  /// A list view that shows a tree (<see cref="Root"/>) as rows: the visible nodes of its expanded
  /// branches, kept in step with the tree by a <see cref="TreeList"/>. Rows are
  /// <see cref="TreeListViewItem"/>s; the arrow keys and Backspace navigate through the command
  /// properties, F2 renames through <see cref="RenameSelectedItems"/>, typed letters select the
  /// next row whose text starts with them (quick search), a double click or Enter opens a node.
  /// Unless a view is given, one column shows each node indented by its level with an expander and
  /// an editable text.
  /// </summary>
  public class TreeListView : ListView
  {
    #region Routed events
    /// <summary>
    /// Raised when a node is double clicked or Enter is pressed on it.
    /// </summary>
    public static readonly RoutedEvent NodeOpenedEvent = EventManager.RegisterRoutedEvent(
      "NodeOpened", RoutingStrategy.Bubble, typeof(NodeEventHandler), typeof(TreeListView));

    /// <summary>
    /// Raised when the selection changes, for the node that became selected (or the remaining
    /// selected one).
    /// </summary>
    public static readonly RoutedEvent NodeSelectedEvent = EventManager.RegisterRoutedEvent(
      "NodeSelected", RoutingStrategy.Bubble, typeof(NodeEventHandler), typeof(TreeListView));
    #endregion

    /// <summary>
    /// Key of the cell template of the default column (Themes/Generic.xaml).
    /// </summary>
    public static readonly ComponentResourceKey NodeCellTemplateKey =
      new ComponentResourceKey(typeof(TreeListView), "NodeCellTemplate");

    private readonly TreeList treeList = new TreeList();
    private ITreeNode root;
    private SelectionMode selectionMode;
    private GridViewColumn lastSortedColumn;

    public TreeListView()
    {
      ItemsSource = treeList.Rows;
      treeList.TreeNodeChanged += TreeList_TreeNodeChanged;
      // The quick search below replaces the list box's own text search.
      IsTextSearchEnabled = false;
      SelectionMode = SelectionMode.Extended;

      UpArrow = new UpArrowCommand(this);
      DownArrow = new DownArrowCommand(this);
      LeftArrow = new LeftArrowCommand(this);
      RightArrow = new RightArrowCommand(this);
      Backspace = new BackspaceCommand(this);

      QuickSearchInput = new ToolTip { PlacementTarget = this, Placement = PlacementMode.Top };
    }

    #region Events
    public event NodeEventHandler NodeOpened
    {
      add { AddHandler(NodeOpenedEvent, value); }
      remove { RemoveHandler(NodeOpenedEvent, value); }
    }

    public event NodeEventHandler NodeSelected
    {
      add { AddHandler(NodeSelectedEvent, value); }
      remove { RemoveHandler(NodeSelectedEvent, value); }
    }
    #endregion

    #region Properties
    /// <summary>
    /// The tree shown; the root itself is not a row, its descendants are.
    /// </summary>
    public ITreeNode Root
    {
      get { return root; }
      set
      {
        root = value;
        treeList.Root = value;
      }
    }

    /// <summary>
    /// The rows, in display order.
    /// </summary>
    public ObservableCollection<ITreeNode> Rows
    {
      get { return treeList.Rows; }
    }

    /// <summary>
    /// Which rows can be selected; hides the list box's own mode, which has no None.
    /// </summary>
    public new SelectionMode SelectionMode
    {
      get { return selectionMode; }
      set
      {
        selectionMode = value;
        switch (value)
        {
          case SelectionMode.Multiple:
            base.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;
            break;
          case SelectionMode.Extended:
            base.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
            break;
          default:
            base.SelectionMode = System.Windows.Controls.SelectionMode.Single;
            break;
        }
        if (value == SelectionMode.None)
          UnselectAll();
      }
    }

    public bool HasSelectedItems
    {
      get { return SelectedItems.Count > 0; }
    }

    /// <summary>
    /// True while the view itself changes the selection; node IsSelected changes seen meanwhile
    /// are its own echo and are not applied back to the selection.
    /// </summary>
    public bool InternalEvent { get; set; }

    /// <summary>
    /// The row that last got a mouse press.
    /// </summary>
    public TreeListViewItem MouseEventSource { get; set; }

    /// <summary>
    /// Shows the quick search text typed so far above the view; it has content while a quick
    /// search is going on.
    /// </summary>
    public ToolTip QuickSearchInput { get; private set; }

    public ICommand UpArrow { get; private set; }
    public ICommand DownArrow { get; private set; }
    public ICommand LeftArrow { get; private set; }
    public ICommand RightArrow { get; private set; }
    public ICommand Backspace { get; private set; }

    /// <summary>
    /// Run with the selected items on F2; null disables renaming.
    /// </summary>
    public ICommand RenameSelectedItems { get; set; }
    #endregion

    #region Methods
    /// <summary>
    /// Rebuilds the rows from the root, after the tree was replaced or resorted.
    /// </summary>
    public void RefreshTree()
    {
      treeList.Root = root;
    }

    /// <summary>
    /// Makes the node the only selected row, scrolls to it and gives it keyboard focus. Collapsed
    /// ancestors are expanded first so the node is a row.
    /// </summary>
    public void SelectAndFocusOnEntry(ITreeNode node)
    {
      if (node == null || SelectionMode == SelectionMode.None)
        return;

      for (ITreeNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
      {
        if (parent.IsExpandable && !parent.IsExpanded)
          parent.IsExpanded = true;
      }

      UnselectAll();
      SelectedItem = node;
      ScrollIntoView(node);

      TreeListViewItem container = TreeListViewItemForEntry(node);
      if (container == null)
      {
        // The container of a row just scrolled to is made by the next layout pass.
        UpdateLayout();
        container = TreeListViewItemForEntry(node);
      }
      if (container != null)
        container.Focus();
    }

    /// <summary>
    /// The row of a node, or null while it has none (not a row, or virtualized away).
    /// </summary>
    public TreeListViewItem TreeListViewItemForEntry(ITreeNode node)
    {
      return ItemContainerGenerator.ContainerFromItem(node) as TreeListViewItem;
    }

    /// <summary>
    /// Selects exactly the rows that are not selected now.
    /// </summary>
    public void InvertSelection()
    {
      var unselected = Rows.Where(row => !SelectedItems.Contains(row)).ToList();
      SetSelectedItems(unselected);
    }

    /// <summary>
    /// Renames through <see cref="RenameSelectedItems"/> when it allows it for the items.
    /// </summary>
    public void TryToRenameItem(IList items, object focusedElm)
    {
      if (RenameSelectedItems != null && RenameSelectedItems.CanExecute(items))
        RenameSelectedItems.Execute(items);
    }

    /// <summary>
    /// Ends the quick search: the typed text is forgotten and no longer shown.
    /// </summary>
    public void ResetSearchInput()
    {
      QuickSearchInput.Content = null;
      QuickSearchInput.IsOpen = false;
    }

    /// <summary>
    /// Sorts the tree by the clicked column: ascending first, then flipping on each further click
    /// of the same column. The key is the column's SortKey, else its header text; columns marked
    /// not sortable and the padding header do nothing.
    /// </summary>
    public void ColumnHeaderClicked(GridViewColumnHeader header, ISortableTree tree)
    {
      if (header == null || header.Column == null || tree == null)
        return;
      if (!TreeProperties.GetSortable(header.Column))
        return;

      string key = TreeProperties.GetSortKey(header.Column) ?? header.Column.Header as string;
      SortOrder order = header.Column == lastSortedColumn && tree.SortDirection == SortOrder.Ascending
        ? SortOrder.Descending
        : SortOrder.Ascending;
      lastSortedColumn = header.Column;
      tree.SortByProperty(key, order);
    }
    #endregion

    #region Overrides
    protected override DependencyObject GetContainerForItemOverride()
    {
      return new TreeListViewItem(this);
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      return item is TreeListViewItem;
    }

    /// <summary>
    /// Without a view of its own the tree gets one column: the node's text (Description),
    /// indented by level, with an expander.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      if (View == null)
      {
        var column = new GridViewColumn
        {
          Header = "Name",
          CellTemplate = TryFindResource(NodeCellTemplateKey) as DataTemplate
        };
        TreeProperties.SetSortKey(column, "Description");
        var view = new GridView();
        view.Columns.Add(column);
        View = view;
        if (string.IsNullOrEmpty(TextSearch.GetTextPath(this)))
          TextSearch.SetTextPath(this, "Description");
      }
    }

    /// <summary>
    /// Mirrors the selection into the nodes' IsSelected and raises NodeSelected.
    /// </summary>
    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      if (SelectionMode == SelectionMode.None && SelectedItems.Count > 0)
      {
        UnselectAll();
        return;
      }

      bool wasInternalEvent = InternalEvent;
      InternalEvent = true;
      try
      {
        foreach (ITreeNode node in e.RemovedItems.OfType<ITreeNode>())
          node.IsSelected = false;
        foreach (ITreeNode node in e.AddedItems.OfType<ITreeNode>())
          node.IsSelected = true;
      }
      finally
      {
        InternalEvent = wasInternalEvent;
      }

      base.OnSelectionChanged(e);

      ITreeNode selected = e.AddedItems.OfType<ITreeNode>().LastOrDefault() ?? SelectedItem as ITreeNode;
      if (selected != null)
        RaiseEvent(new NodeEventArgs(this, selected, NodeSelectedEvent));
    }

    protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
    {
      base.OnMouseDoubleClick(e);
      var item = (e.OriginalSource as DependencyObject).FindVisualAncestor<TreeListViewItem>();
      if (item != null && item == MouseEventSource)
        e.Handled = OpenNode(item.DataContext as ITreeNode);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None)
      {
        var focused = Keyboard.FocusedElement as TreeListViewItem;
        if (focused != null && OpenNode(focused.DataContext as ITreeNode))
        {
          e.Handled = true;
          return;
        }
      }
      base.OnKeyDown(e);
    }

    /// <summary>
    /// Quick search: each typed character extends the search text, and the first row from the
    /// selected one on (wrapping) whose text starts with it is selected.
    /// </summary>
    protected override void OnTextInput(TextCompositionEventArgs e)
    {
      base.OnTextInput(e);
      if (e.Handled || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0]))
        return;

      string text = (QuickSearchInput.Content as string) + e.Text;
      QuickSearchInput.Content = text;
      QuickSearchInput.IsOpen = true;

      ITreeNode match = FindRowStartingWith(text);
      if (match != null)
        SelectAndFocusOnEntry(match);
      e.Handled = true;
    }
    #endregion

    #region Private
    /// <summary>
    /// An expandable node opens or closes; every node is reported through NodeOpened.
    /// </summary>
    private bool OpenNode(ITreeNode node)
    {
      if (node == null)
        return false;
      if (node.IsExpandable)
        node.IsExpanded = !node.IsExpanded;
      RaiseEvent(new NodeEventArgs(this, node, NodeOpenedEvent));
      return true;
    }

    private ITreeNode FindRowStartingWith(string text)
    {
      int count = Rows.Count;
      int start = Math.Max(0, Rows.IndexOf(SelectedItem as ITreeNode));
      string path = TextSearch.GetTextPath(this);
      for (int i = 0; i < count; i++)
      {
        ITreeNode row = Rows[(start + i) % count];
        string rowText = string.IsNullOrEmpty(path) ? row.ToString() : ReflectionHelper<string>.GetPropertyValue(row, path);
        if (rowText != null && rowText.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
          return row;
      }
      return null;
    }

    /// <summary>
    /// A node selected or unselected by its model (not by this view) is selected or unselected
    /// here too.
    /// </summary>
    private void TreeList_TreeNodeChanged(object sender, PropertyChangedEventArgs e)
    {
      if (InternalEvent || e.PropertyName != "IsSelected")
        return;
      var node = sender as ITreeNode;
      if (node == null || node.IsSelected == SelectedItems.Contains(node))
        return;

      if (!node.IsSelected)
        SelectedItems.Remove(node);
      else if (base.SelectionMode == System.Windows.Controls.SelectionMode.Single)
        SelectedItem = node;
      else
        SelectedItems.Add(node);
    }
    #endregion
  }
}
