/*
 * Declares a callback signature taking a TreeListView sender and NodeEventArgs.
 */
using Selroto.Collections.Trees;

namespace Selroto.Controls.Wpf
{
  public delegate void NodeEventHandler(TreeListView sender, NodeEventArgs args);
}
