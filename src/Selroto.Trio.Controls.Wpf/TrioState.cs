/*
 * Holds the Trio application's on/off flags as change-notifying properties, each backed by a field
 * and written through Set so bound views update. Most flags start false. The constructor turns on
 * the three change permissions, opening Viz Artist, viewing commands, and the archive import and
 * selected-page export features. IsInNleMode is the one property that drives others: when its
 * value really changes, it sets three permissions to the opposite of the new mode. Entering NLE
 * mode therefore blocks changing design mode, slave mode and on-air, and leaving it allows them
 * again.
 */
using Microsoft.Win32;
using Selroto.Browsing.Wpf.ViewModels;
using Selroto.Trio.Core;
using Selroto.FenleRio;

namespace Selroto.Trio.Controls.Wpf
{
    /// <summary>
    /// Provides access to states of the Trio application.
    /// </summary>
    public class TrioState : BaseViewModel
    {
        private bool allowChangingIsInDesignMode = true;
        private bool allowChangingIsInSlaveMode = true;
        private bool allowChangingIsOnAir = true;
        private bool allowOpeningVizArtist = true;
        private bool allowViewCommands = true;
        private bool isOnAir, isInDesignMode, isInSlaveMode, isSettingsEnabled;
        private bool isInNleMode;
        
        private bool isInExpertMode;
        private bool allowOpenFeedStreamer;
        private bool allowRenderVideoClip;
        private bool allowCreateSnapshot;
        private bool viewTabfields;
        private bool viewCommands;
        private bool viewErrors;
        private bool viewRunningCarousels;
        private bool canSave;
        private bool canSaveAs;
        private bool canTake;
        private bool canTakeOut;
        private bool canContinue;
        private bool canCue;
        private bool canCueAppend;
        private bool canPause;
        private bool hasReadScrollElement;
        private bool hasReadPage;
        private bool isVizEngineImportEnabled;
        private bool isShowSelectedPageExportEnabled;

        /// <summary>
        /// Only IsVizEngineImportEnabled and IsShowSelectedPageExportEnabled lack a true field
        /// initializer, so these two lines decide their start values. The other five repeat what
        /// their fields already hold.
        /// </summary>
        public TrioState()
        {
            AllowChangingIsInDesignMode = true;
            AllowChangingIsInSlaveMode = true;
            AllowChangingIsOnAir = true;
            AllowOpeningVizArtist = true;
            AllowViewCommands = true;
            IsVizEngineImportEnabled = true;
            IsShowSelectedPageExportEnabled = true;
        }

        /// <summary>
        /// The four view flags start false and nothing in this class changes them except their own
        /// setters.
        /// </summary>
        public bool ViewTabfields
        {
            get { return viewTabfields; }
            set { Set(ref viewTabfields, value); }
        }

        public bool ViewCommands
        {
            get { return viewCommands; }
            set { Set(ref viewCommands, value); }
        }

        public bool ViewErrors
        {
            get { return viewErrors; }
            set { Set(ref viewErrors, value); }
        }

        public bool ViewRunningCarousels
        {
            get { return viewRunningCarousels; }
            set { Set(ref viewRunningCarousels, value); }
        }

        public bool AllowViewCommands
        {
            get { return allowViewCommands; }
            set { Set(ref allowViewCommands, value); }
        }

        public bool AllowOpenFeedStreamer
        {
            get { return allowOpenFeedStreamer; }
            set { Set(ref allowOpenFeedStreamer, value); }
        }

        public bool AllowCreateSnapshot
        {
            get { return allowCreateSnapshot; }
            set { Set(ref allowCreateSnapshot, value); }
        }

        public bool AllowRenderVideoClip
        {
            get { return allowRenderVideoClip; }
            set { Set(ref allowRenderVideoClip, value); }
        }

        /// <summary>
        /// Nothing here checks AllowChangingIsOnAir before this value is written, so the permission
        /// is only a flag for callers to read. The same holds for design and slave mode.
        /// </summary>
        public bool IsOnAir
        {
            get { return isOnAir; }
            set { Set(ref isOnAir, value); }
        }

        public bool IsInExpertMode
        {
            get { return isInExpertMode; }
            set { Set(ref isInExpertMode, value); }
        }

        public bool IsInDesignMode
        {
            get { return isInDesignMode; }
            set { Set(ref isInDesignMode, value); }
        }

        public bool IsInSlaveMode
        {
            get { return isInSlaveMode; }
            set { Set(ref isInSlaveMode, value); }
        }

        public bool IsSettingsEnabled
        {
            get { return isSettingsEnabled; }
            set { Set(ref isSettingsEnabled, value); }
        }

        public bool IsInNleMode
        {
            get { return isInNleMode; }
            set
            {
                // Set's result gates the coupling, so assigning the mode it already has leaves the
                // three permissions alone. Example: after switching NLE mode on, a caller may set
                // AllowChangingIsInDesignMode back to true, and assigning true to IsInNleMode
                // again will not clear it.
                if (Set(ref isInNleMode, value))
                {
                    //force these options to false when in NLE mode.
                    AllowChangingIsInDesignMode = !value;
                    AllowChangingIsInSlaveMode = !value;
                    AllowChangingIsOnAir = !value;
                }
            }
        }

        /// <summary>
        /// Unlike the next two permissions, this one has a public setter, so callers can change it
        /// whether or not NLE mode is on.
        /// </summary>
        public bool AllowChangingIsInDesignMode
        {
            get { return allowChangingIsInDesignMode; }
            set { Set(ref allowChangingIsInDesignMode, value); }
        }

        /// <summary>
        /// Writable only inside this class, so after construction IsInNleMode is its only writer.
        /// </summary>
        public bool AllowChangingIsInSlaveMode
        {
            get { return allowChangingIsInSlaveMode; }
            private set { Set(ref allowChangingIsInSlaveMode, value); }
        }

        public bool AllowChangingIsOnAir
        {
            get { return allowChangingIsOnAir; }
            private set { Set(ref allowChangingIsOnAir, value); }
        }

        public bool AllowOpeningVizArtist
        {
            get { return allowOpeningVizArtist; }
            set { Set(ref allowOpeningVizArtist, value); }
        }

        /// <summary>
        /// The Can and Has flags are plain stored values. Nothing in this class derives them from
        /// other state; they change only when assigned.
        /// </summary>
        public bool CanSave
        {
            get { return canSave; }
            set { Set(ref canSave, value); }
        }

        public bool CanSaveAs
        {
            get { return canSaveAs; }
            set { Set(ref canSaveAs, value); }
        }

        public bool CanTake
        {
            get { return canTake; }
            set { Set(ref canTake, value); }
        }

        public bool CanTakeOut
        {
            get { return canTakeOut; }
            set { Set(ref canTakeOut, value); }
        }

        public bool CanContinue
        {
            get { return canContinue; }
            set { Set(ref canContinue, value); }
        }

        public bool CanCue
        {
            get { return canCue; }
            set { Set(ref canCue, value); }
        }

        public bool CanCueAppend
        {
            get { return canCueAppend; }
            set { Set(ref canCueAppend, value); }
        }

        public bool CanPause
        {
            get { return canPause; }
            set { Set(ref canPause, value); }
        }

        public bool HasReadScrollElement
        {
            get { return hasReadScrollElement; }
            set { Set(ref hasReadScrollElement, value); }
        }

        public bool HasReadPage
        {
            get { return hasReadPage; }
            set { Set(ref hasReadPage, value); }
        }

        public bool IsVizEngineImportEnabled
        {
            get { return isVizEngineImportEnabled; }
            set{ Set(ref isVizEngineImportEnabled, value); }
        }

        public bool IsShowSelectedPageExportEnabled
        {
            get { return isShowSelectedPageExportEnabled; }
            set { Set(ref isShowSelectedPageExportEnabled, value); }
        }
    }
}
