/*
 * Holds a playlist's two pilot flags, autopreview and clear-before-preview, bound from text under
 * a "pilot_settings" node. It also records whether that node exists and whether loading has
 * completed. Load asks the MSE connection to fill the object from a path, EnsureSettingsPath
 * creates both value paths under a given prefix, and CopySettings takes the two flags from another
 * instance.
 */
namespace Selroto.Mse.Playlist.PilotSettings
{
    using Collections;
    using MseClient;
    using MseClient.Common;
    using MseClient.XmlBindings;

    internal class PilotSettings : NotifyPropertyChangedBase, ICompletable
    {
        private bool isComplete;

        public PilotSettings()
        {
        }

        [BindExists(SubPath = "pilot_settings")]
        public bool SettingsExists
        {
            get
            {
                return settingsExists;
            }
            internal set
            {
                Set(ref settingsExists, value);
            }
        }

        private bool autoPreview;
        private bool clearBeforePreview;
        private bool settingsExists;

        [BindText(SubPath = "pilot_settings/autopreview")]
        public bool AutoPreview
        {
            get
            {
                return autoPreview;
            }
            set
            {
                this.Set(ref autoPreview, value, () => AutoPreview);
            }
        }

        [BindText(SubPath = "pilot_settings/clear_before_preview")]
        public bool ClearBeforePreview
        {
            get
            {
                return clearBeforePreview;
            }
            set
            {
                this.Set(ref clearBeforePreview, value, () => ClearBeforePreview);
            }
        }

        public bool IsComplete
        {
            get
            {
                return isComplete;
            }
            set
            {
                this.Set(ref isComplete, value, () => IsComplete);
            }
        }

        public void Load(MseConnection mse, string path)
        {
            mse.Load(this, path, true);
        }

        public void EnsureSettingsPath(MseConnection mse, string settingsPath)
        {
            // settingsPath is joined without a separator, so it must end with one; for example,
            // "/config/" gives "/config/pilot_settings/autopreview".
            mse.EnsurePathExists(settingsPath + "pilot_settings/autopreview");
            mse.EnsurePathExists(settingsPath + "pilot_settings/clear_before_preview");
        }

        public void CopySettings(PilotSettings other)
        {
            // Only the two flags are copied; SettingsExists and IsComplete keep their own values,
            // and each assignment goes through the property setters.
            AutoPreview = other.AutoPreview;
            ClearBeforePreview = other.ClearBeforePreview;
        }
    }
}
