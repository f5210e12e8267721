/*
 * Code-behind that builds the view from its XAML and then creates a DragDropManager over the
 * msbListView element, keeping it in a field.
 */
namespace Selroto.Mse.Controls.Wpf.Clip.Views
{
    using System.Windows.Controls;

    using Selroto.Utilities.Wpf.DragDrop;

    public partial class ClipListView
    {
        private readonly DragDropManager dragDropManager;

        #region Constructor
        public ClipListView()
        {
            this.InitializeComponent();

            this.dragDropManager = new DragDropManager(this.msbListView);
        }
        #endregion
    }
}
