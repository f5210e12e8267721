using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using JetBrains.Annotations;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    public delegate void VideoPositionChangedEventHandler(object sender, VideoPositionChangedEventArgs e);

    public enum VideoPlayerLoadedAction
    {
        Play = 0,
        Pause = 1,
        Preview = 2,
        /// <summary>
        /// The value order matters: the members map to 0 through 3 explicitly.
        /// </summary>
        PausedPreview = 3,
        /// <summary>
        /// Set by the video editor guest module; like Pause, the player is left as loading left it.
        /// </summary>
        NextChange = 4,
        /// <summary>
        /// Set by the playlist integration; like Pause, the player is left as loading left it.
        /// </summary>
        DoNothing = 5
    }

    public interface IVideoPlayer : IInputElement
    {
        #region Events

        event VideoPositionChangedEventHandler VideoPositionChanged;

        event EventHandler<InternalErrorEventArgs> InternalError;

        event RoutedEventHandler Loaded;

        event RoutedEventHandler Unloaded;

        #endregion

        #region Properties

        TimeSpan VideoDuration { get; }
        TimeSpan VideoPosition { get; }

        bool IsPlaying { get; }

        CommandBindingCollection CommandBindings { get; }
        InputBindingCollection InputBindings { get; }
        new object DataContext { get; set; }

        #endregion

        #region Methods

        void Seek(TimeSpan value);

        /// <summary>
        /// The timeline duration may exceed VideoDuration; the extra stretch has no video.
        /// </summary>
        void SetTimelineDuration(TimeSpan value);

        void LimitMediaDuration(TimeSpan limitedDuration);

        void Play();

        void Pause();

        void TogglePlayPause();

        void Mute();

        void CloseVideo();

        void WaitUntilVideoIsLoaded(CancellationToken cancellationToken);

        /// <summary>
        /// Never null, so callers can preview without checking.
        /// </summary>
        [NotNull]
        ISecondaryEventPreviewPresenter GetSecondaryEventPreviewPresenter();

        /// <summary>
        /// With force set to true, the message is shown even when the implementation would
        /// otherwise suppress it.
        /// </summary>
        void ShowMessage([NotNull] string message, bool force = false);

        void ResetState();

        #endregion
    }
}
