using System.Windows.Controls;

namespace Selroto.Vdf.Controls.Wpf.ModelEditor
{
    /// <summary>
    /// The field linker as a panel, for hosts that embed it; its DataContext is a
    /// <see cref="FieldLinkerViewModel"/>.
    /// </summary>
    public partial class FieldLinker : UserControl
    {
        public FieldLinker()
        {
            InitializeComponent();
        }
    }
}
