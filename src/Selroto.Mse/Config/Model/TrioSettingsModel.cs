/*
 * Mirrors a block of settings as typed properties. Each bound property names a sub-path whose text
 * becomes a bool, an int or a string. The class is internal and is reached through TrioSettings,
 * which loads it through the connection, forwards its change notifications and folds IsComplete
 * into its own completion state.
 */
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Config.Model
{
    internal class TrioSettingsModel : NotifyPropertyChangedBase, ICompletable
    {
        private bool isComplete;
        private bool autoFollowEnabled;
        private int autoFollowSize;
        private bool numericalCallupMode;
        private bool enablePreviewServer;
        private bool reloadPageOnServerChange;
        /// <summary>
        /// Unlike the strings in the feed model, this one starts as null until a value is bound or
        /// set.
        /// </summary>
        private string lastVizEngineArchiveLocation;

        #region Model-bound properties

        /// <summary>
        /// The sub-path is followed below the node the model is loaded at, so a path with a slash
        /// reaches a nested child, here enable_preview_server inside playlist.
        /// </summary>
        [BindText(SubPath = @"playlist/enable_preview_server")]
        public bool EnablePreviewServer
        {
            get { return enablePreviewServer; }
            set { Set(ref enablePreviewServer, value, "EnablePreviewServer"); }
        }

        [BindText(SubPath = @"autofollow/enabled")]
        public bool AutoFollowEnabled
        {
            get { return autoFollowEnabled; }
            set { Set(ref autoFollowEnabled, value, "AutoFollowEnabled"); }
        }

        /// <summary>
        /// No range is checked here; whatever integer the bound text yields is passed to Set
        /// unchanged.
        /// </summary>
        [BindText(SubPath = @"autofollow/size")]
        public int AutoFollowSize
        {
            get { return autoFollowSize; }
            set { Set(ref autoFollowSize, value, "AutoFollowSize"); }
        }

        [BindText(SubPath = @"numerical_callup_mode")]
        public bool NumericalCallupMode
        {
            get { return numericalCallupMode; }
            set { Set(ref numericalCallupMode, value, "NumericalCallupMode"); }
        }

        [BindText(SubPath = @"reload_page_on_serverchange")]
        public bool ReloadPageOnServerChange
        {
            get { return reloadPageOnServerChange; }
            set { Set(ref reloadPageOnServerChange, value, "ReloadPageOnServerChange"); }
        }

        /// <summary>
        /// Unlike every other property here it carries no binding attribute; it is the setter
        /// required by ICompletable, and TrioSettings combines it with the restrictions' flag.
        /// </summary>
        public bool IsComplete
        {
            get { return isComplete; }
            set { Set(ref isComplete, value, "IsComplete"); }
        }

        #endregion

        #region Model-less properties

        /// <summary>
        /// This is the only property that TrioSettings exposes with a setter, so it is the one
        /// value written back into the model from outside.
        /// </summary>
        [BindText(SubPath = @"last_viz_engine_archive_location")]
        public string LastVizEngineArchiveLocation
        {
            get { return lastVizEngineArchiveLocation; }
            set { Set(ref lastVizEngineArchiveLocation, value, "LastVizEngineArchiveLocation"); }
        }
        
        #endregion
    }
}
