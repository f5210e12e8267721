/*
 * Declares attached properties that give columns and nodes an id, visibility, sortability, a sort
 * key, hidability and a drag-drop template. Each property is registered with TreeListView as its
 * owner type, and the static Get/Set pairs here read and write it on any DependencyObject. Unset
 * booleans read as true, and unset strings or templates read as null.
 */
using System.Windows;
using Selroto.Collections.Trees;

namespace Selroto.Controls.Wpf
{
  #region [ Node Additional Functionality ]
  // Provides additional functionality to TreeNodeBase
  // used by the TreeListView
  public class TreeProperties
  {
    /// <summary>
    /// Has no default value, so GetColumnId returns null until a value is set.
    /// </summary>
    public static readonly DependencyProperty ColumnIdProperty =
      DependencyProperty.RegisterAttached("ColumnId", typeof(string), typeof(TreeListView));

    /// <summary>
    /// Defaults to true, so elements count as visible until set to false.
    /// </summary>
    public static readonly DependencyProperty VisibleProperty =
      DependencyProperty.RegisterAttached("Visible", typeof(bool), typeof(TreeListView),
      new PropertyMetadata(true));

    public static readonly DependencyProperty SortableProperty =
      DependencyProperty.RegisterAttached("Sortable", typeof(bool), typeof(TreeListView),
      new PropertyMetadata(true));

    /// <summary>
    /// Like ColumnId, an unset sort key reads as null.
    /// </summary>
    public static readonly DependencyProperty SortKeyProperty =
      DependencyProperty.RegisterAttached("SortKey", typeof(string), typeof(TreeListView));

    public static readonly DependencyProperty HidableProperty =
      DependencyProperty.RegisterAttached("Hidable", typeof(bool), typeof(TreeListView),
      new PropertyMetadata(true));

    /// <summary>
    /// Uses a null default, so GetDragDropTemplate returns null when no template is attached.
    /// </summary>
    public static readonly DependencyProperty DragDropTemplateProperty =
      DependencyProperty.RegisterAttached("DragDropTemplate", typeof(DataTemplate), typeof(TreeListView),
      new UIPropertyMetadata(null));

    /// <summary>
    /// The element must not be null, because the value is written through its own SetValue.
    /// </summary>
    public static void SetColumnId(DependencyObject element, string value)
    {
      element.SetValue(ColumnIdProperty, value);
    }

    public static string GetColumnId(DependencyObject element)
    {
      return (string)element.GetValue(ColumnIdProperty);
    }

    public static void SetVisible(DependencyObject element, bool value)
    {
      element.SetValue(VisibleProperty, value);
    }

    public static bool GetVisible(DependencyObject element)
    {
      // Unboxes the stored bool; on an element where the value was never set, this yields the
      // registered default, true.
      return (bool)element.GetValue(VisibleProperty);
    }

    public static void SetSortable(DependencyObject element, bool value)
    {
      element.SetValue(SortableProperty, value);
    }

    public static bool GetSortable(DependencyObject element)
    {
      return (bool)element.GetValue(SortableProperty);
    }

    public static void SetSortKey(DependencyObject element, string value)
    {
      element.SetValue(SortKeyProperty, value);
    }

    public static string GetSortKey(DependencyObject element)
    {
      return (string)element.GetValue(SortKeyProperty);
    }

    public static bool GetHidable(DependencyObject element)
    {
      return (bool)element.GetValue(HidableProperty);
    }

    public static void SetHidable(DependencyObject element, bool value)
    {
      element.SetValue(HidableProperty, value);
    }

    public static DataTemplate GetDragDropTemplate(DependencyObject obj)
    {
      return (DataTemplate)obj.GetValue(DragDropTemplateProperty);
    }

    public static void SetDragDropTemplate(DependencyObject obj, DataTemplate value)
    {
      obj.SetValue(DragDropTemplateProperty, value);
    }
  }
  #endregion [ Node Additional Functionality ]
}
