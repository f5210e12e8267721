/*
 * Editor options whose defaults are set in the constructor: adding new entries starts off and
 * content wrapping starts on, and both can be changed afterwards.
 */
namespace Selroto.Vdf.Controls.Wpf.Settings {
    public class EditorSettings : IEditorSettings {
        public EditorSettings() {
            CanAddNewEntry = false;
            ContentWrapping = true;
        }

        public bool CanAddNewEntry {
            get; set;
        }
        public bool ContentWrapping {
            get; set;
        }
    }
}
