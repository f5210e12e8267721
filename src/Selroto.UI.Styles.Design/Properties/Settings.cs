/*
 * Generated application-settings class that declares no settings of its own. Default gives every
 * caller the same static instance, which is created once and wrapped by
 * ApplicationSettingsBase.Synchronized so that its members are synchronized across threads.
 */
namespace Selroto.UI.Styles.Design.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        public Settings () {}
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));    }
}
