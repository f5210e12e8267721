/*
 * Read-only flags for adding new entries and wrapping content in the editor.
 */
namespace Selroto.Vdf.Controls.Wpf.Settings
{
    public interface IEditorSettings
    {
        bool CanAddNewEntry { get; }
        bool ContentWrapping { get; }
    }
}
