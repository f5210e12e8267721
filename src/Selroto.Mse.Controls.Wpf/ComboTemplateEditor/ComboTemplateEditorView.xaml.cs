/*
 * User control whose whole content comes from its XAML, loaded in the constructor.
 */
using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.ComboTemplateEditor
{
    public partial class ComboTemplateEditorView : UserControl
    {
        public ComboTemplateEditorView()
        {
            InitializeComponent();
        }
    }
}
