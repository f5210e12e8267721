namespace Selroto.Controls.Wpf
{
	using System.Windows;
	using Selroto.Collections.Trees;

	/// <summary>
	/// The different arguments that can be used by the TLV events.
	/// </summary>
	public class NodeEventArgs : RoutedEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NodeEventArgs"/> class.
		/// </summary>
		/// <param name="owningView">The tree list view that sends the event.</param>
		/// <param name="nodeClicked">The node that has received the mouse click.</param>
		public NodeEventArgs(TreeListView owningView, ITreeNode nodeClicked)
		{
			// This constructor leaves RoutedEvent unset, so the event must be set before the args
			// are raised.
			TreeListView = owningView;
			Node = nodeClicked;
		}

		/// <summary>
		/// Initializes NodeEventArgs with routed event identifier 
		/// and the owner of the event.
		/// </summary>
		/// <param name="owningView">The tree list view that sends the event.</param>
		/// <param name="nodeClicked">The node that has received the mouse click.</param>
		/// <param name="routedEvent">RoutedEvent identifier to be raised by this instance of NodeEventArgs.</param>
		public NodeEventArgs(TreeListView owningView, ITreeNode nodeClicked, RoutedEvent routedEvent)
			: base(routedEvent)
		{
			// The routed event is set here, so these args can be passed to RaiseEvent directly.
			TreeListView = owningView;
			Node = nodeClicked;
		}

		/// <summary>
		/// Gets the tree list view that sends this event.
		/// </summary>
		public TreeListView TreeListView { get; private set; }

		/// <summary>
		/// Gets the node that has received the mouse click.
		/// </summary>
		public ITreeNode Node { get; private set; }
	}
}
