using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Selroto.Collections.Trees;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf;

namespace Selroto.Controls.Wpf
{
  /// <summary>
  /// Represents a specialized Treelist view item (a tree node view) that
  /// supports node arrows (e.g. to expand/collapse the node).
  /// This node appears inside a <see cref="TreeListView"/>.
  /// </summary>
  public class TreeListViewItem : ListViewItem
  {
    #region Dependency Properties
    public static readonly DependencyProperty ShowRowLinesProperty =
      DependencyProperty.Register("ShowRowLines", typeof(bool),
      typeof(TreeListViewItem), new UIPropertyMetadata(false));

    public static readonly DependencyProperty RowLineColorProperty =
      DependencyProperty.Register("RowLineColor", typeof(Brush),
      typeof(TreeListViewItem), new UIPropertyMetadata(Brushes.WhiteSmoke));
    #endregion

    /// <summary>
    /// Makes WPF look up the theme style keyed by this type instead of the one for ListViewItem.
    /// </summary>
    static TreeListViewItem()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem),
        new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
    }

    /// <summary>
    /// Constructs a new <see cref="TreeListViewItem"/>.
    /// </summary>
    /// <param name="treeListView">The <see cref="TreeListView"/> this tree node 
    /// view will be displayed in.</param>
    /// <exception cref="ArgumentNullException"><paramref name="treeListView"/> is null.</exception>
    public TreeListViewItem(TreeListView treeListView)
    {
      // Every handler below dereferences the view without checking it, so a missing view is
      // rejected here.
      if (null == treeListView)
      {
        throw new ArgumentNullException("treeListView");
      }

      tlv = treeListView;

      // The preview handler runs before OnMouseLeftButtonUp, so the suppression flag can swallow a
      // release before any selection logic sees it.
      PreviewMouseLeftButtonUp += TreeListViewItemPreviewMouseLeftButtonUp;
    }

    public bool ShowRowLines
    {
      get { return (bool)GetValue(ShowRowLinesProperty); }
      set { SetValue(ShowRowLinesProperty, value); }
    }

    public Brush RowLineColor
    {
      get { return (Brush)GetValue(RowLineColorProperty); }
      set { SetValue(RowLineColorProperty, value); }
    }

    #region Internals

    /// <summary>
    /// Set on every left and right button press, so it holds the most recent press on this row.
    /// </summary>
    internal MouseButtonEventArgs LastMouseButtonEvent { get; set; }

    #endregion

    /////////////////////////////////////////////////////
    #region Methods

    /// <summary>
    /// Suppresses the next notification of <see cref="TreeListViewItem.MouseLeftButtonUp">
    /// MouseLeftButtonUp</see>.
    /// </summary>
    public void SuppressNextMouseLeftButtonUp()
    {
      // See also member function <see cref="TreeListViewItemPreviewMouseLeftButtonUp"/>.
      suppressNextMouseLeftButtonUp = true;
    }

    /// <summary>
    /// Handles key-down <see cref="Key">keys</see> for keyboard focus management.
    /// </summary>
    /// <param name="e">The key event.</param>
    /// <remarks>
    /// This listens for certain Down/Up/Left/Right/Backspace/etc. key presses to
    /// perform focus navigation, collapse and expand. Further keystrokes are
    /// handled in the different trees/lists.
    /// </remarks>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Exceptions are logged and not rethrown. The finally block always calls base, even after an
      // early return or when the event is already marked handled.
      try
      {
        var focusedElm = Keyboard.FocusedElement as ListViewItem;
        if (focusedElm != null)
        {
          // Backspace and Escape first clear a non-empty quick search. Only when the search is
          // empty does Backspace go on to navigation.
          if (e.Key == Key.Back || e.Key == Key.Escape)
          {
            // check inside quicksearch...
            if (tlv.QuickSearchInput != null && tlv.QuickSearchInput.HasContent)
            {
              tlv.ResetSearchInput();
              e.Handled = true;
              return;
            }
          }

          if (e.Key == Key.Right
              || e.Key == Key.Left
              || e.Key == Key.Down
              || e.Key == Key.Up
              || e.Key == Key.Back)
          {
            // no modifiers
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
              // Only unmodified keys navigate. The key is marked handled only if the command could
              // execute, so otherwise it keeps routing.
              e.Handled = HandleArrowKey(e.Key, focusedElm.DataContext);
            }
          }
          else if (e.Key == Key.F2)
          {
            // [F2] / Callback 'TryToRenameItem'
            e.Handled = true;
            // The key is marked handled before the rename call, so it stays handled even if
            // renaming throws.
            TryToRenameItem(tlv.SelectedItems, focusedElm);
          }
        }
      }
      catch (Exception exception)
      {
        AppLog.Exception(exception);
      }
      finally
      {
        base.OnKeyDown(e);
      }
    }

    protected void TryToRenameItem(System.Collections.IList items, object focusedElm)
    {
      // A null selection list means there is nothing to rename.
      if (items == null) 
      { 
        return; 
      }

      tlv.TryToRenameItem(items, focusedElm);
    }

    /// <summary>
    /// Maps <see cref="Key"/>s to the corresponding commands.
    /// (Navigational only.)
    /// </summary>
    /// <param name="key">The keyboard input <see cref="Key"/>.</param>
    /// <returns>An <see cref="ICommand"/>, if defined by the property of the
    /// same <see cref="Key"/> name; otherwise <see langword="null"/>.</returns>
    protected ICommand KeyToCommand(Key key)
    {
      // Add new commands to the TreeListView class
      switch (key)
      {
        case Key.Right: return tlv.RightArrow;
        case Key.Left: return tlv.LeftArrow;
        case Key.Up: return tlv.UpArrow;
        case Key.Down: return tlv.DownArrow;
        case Key.Back: return tlv.Backspace;
        default: return null;
      }
    }

    /// <summary>
    /// Handles arrow keys: [Left], [Up], [Right], [Down], and [Backspace].
    /// </summary>
    /// <param name="key">The <see cref="Key"/>.</param>
    /// <param name="focusedElm">The focused element.</param>
    /// <returns>
    /// <see langword="true"/> if processing by this handler suffices,
    /// <see langword="false"/> if further processing is needed.
    /// </returns>
    protected bool HandleArrowKey(Key key, object focusedElm)
    {
      // Returning false for data that is not a tree node leaves the key unhandled for other
      // handlers.
      if (!(focusedElm is ITreeNode))
      {
        // stop this --> do nothing
        return false;
      }

      // try to execute key command
      var cmd = KeyToCommand(key);
      if (null != cmd && cmd.CanExecute(focusedElm))
      {
        cmd.Execute(focusedElm);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Handles right click before base is handling.
    /// </summary>
    /// <param name="e">The mouse param.</param>
    protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
    {
      // Right-clicking an unselected row replaces the selection with that row. Right-clicking a
      // selected row keeps a multi-selection intact.
      tlv.MouseEventSource = this;
      LastMouseButtonEvent = e;
      if (!IsSelected)
      {
        // The previous flag is restored rather than reset to false, so a nested call leaves the
        // outer state unchanged.
        bool wasInternalEvent = tlv.InternalEvent;
        tlv.InternalEvent = true;
        try
        {
          tlv.UnselectAll();
          IsSelected = true;
          Focus();
        }
        finally
        {
          tlv.InternalEvent = wasInternalEvent;
        }
      }

      base.OnPreviewMouseRightButtonDown(e);
    }

    /// <summary>
    /// Handles left button click.
    /// </summary>
    /// <param name="e">The mouse param..</param>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      bool wasInternalEvent = tlv.InternalEvent;
      tlv.InternalEvent = true;
      try
      { 
        tlv.MouseEventSource = this;
        LastMouseButtonEvent = e;
        // With Ctrl held, the press only takes focus. The selection is toggled on release.
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
          Focus();
          return;
        }

        // A plain press on a selected row is handled here so base does not collapse a
        // multi-selection on press. The release decides the selection instead.
        if (IsSelected && Keyboard.Modifiers == ModifierKeys.None)
        {
          Focus();
          e.Handled = true;
        }
        else
        {
          base.OnMouseLeftButtonDown(e);
        }
      }
      finally
      {
        tlv.InternalEvent = wasInternalEvent;
      }
    }

    /// <summary>
    /// Handles left mouse up.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      bool wasInternalEvent = tlv.InternalEvent;
      tlv.InternalEvent = true;
      try
      {
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
          // A Ctrl release toggles this row in or out of the selection.
          IsSelected = !IsSelected;
          Focus();
          e.Handled = true;
          return;
        }

        if (IsSelected && Keyboard.Modifiers == ModifierKeys.None)
        {
          var editableTextBlock = this.FindVisualChild<EditableTextBlock>();
          // While the row is being edited inline, the selection collapses to this row. The event
          // stays unhandled so editing keeps working.
          if (null != editableTextBlock && editableTextBlock.IsInEditMode)
          {
            if (tlv.SelectedItems.Count > 0)
            {
              tlv.UnselectAll();
              IsSelected = true;
            }
            return;
          }

          var src = (DependencyObject)e.OriginalSource;
          // Clicks inside numeric up-down controls go to base so those controls keep their own
          // mouse behaviour.
          if (null != src.FindVisualAncestor<NumericUpDownInteger>() || null != src.FindVisualAncestor<NumericUpDownDouble>())
          {
            base.OnMouseLeftButtonUp(e);
            return;
          }

          var node = DataContext as ITreeNode;
          if (null != tlv && null != node)
          {
            // A plain release on an already selected row makes the view select and focus only this
            // node.
            tlv.SelectAndFocusOnEntry(node);
          }

          e.Handled = true;
        }
        else
        {
          base.OnMouseLeftButtonUp(e);
        }
      }
      finally
      {
        tlv.InternalEvent = wasInternalEvent;
      }
    }

    #endregion

    /////////////////////////////////////////////////////
    #region Fields

    private readonly TreeListView tlv;
    private bool suppressNextMouseLeftButtonUp;

    #endregion

    private void TreeListViewItemPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // The flag is one-shot: it swallows exactly one release and then clears itself.
      if (suppressNextMouseLeftButtonUp)
      {
        e.Handled = true;
        suppressNextMouseLeftButtonUp = false;
      }
    }
  }
}
