/*
 * Shows a timecode display for the video output of one watched channel. Setting ChannelToWatch
 * builds a view model whose visibility filter, IsWatchedOutput, picks the matching output. The
 * control then moves its status tracer, status settings and change handler from the previously
 * tracked output to that one. A change to that output's ActiveOutputChannelStatus rebuilds the
 * view model. Mse and OutputStatusTracer should be set before ChannelToWatch.
 */
namespace Selroto.VideoTimeline.PlaylistIntegration
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using Selroto.Mse;
    using Selroto.Mse.Controls.Wpf.TimeCodeUserControl;
    using Selroto.Mse.MseClient;
    using Selroto.Mse.Playlist;
    using Selroto.Mse.Profile;
    using Selroto.Mse.Handler;

    public partial class VideoControl
    {
        private TimeCodeUserControlViewModel vm;
        private string channelToWatch;
        private Output output;
        private OutputChannelStatusSettings outputChannelStatusSettings;

        public VideoControl()
        {
            InitializeComponent();
        }

        public MseConnection Mse { private get; set; }
        public TraceSource OutputStatusTracer
        {
            private get;
            set;
        }

        public string ChannelToWatch
        {
            set
            {
                // Without a connection the channel value is dropped, not stored, so Mse must be
                // assigned first.
                if (Mse == null) return;
                channelToWatch = value;
                SetupViewModel();
            }

        }

        /// <summary>
        /// Settings are kept for outputs matched later and pushed at once to the output already
        /// tracked, if any.
        /// </summary>
        public void SetOutputChannelStatusSettings(OutputChannelStatusSettings settings)
        {
            if (output != null)
            {
                output.SetOutputChannelStatusSettings(settings);
            }
            outputChannelStatusSettings = settings;
        }

        private void SetupViewModel()
        {
                vm = new TimeCodeUserControlViewModel(Mse)
                         {
                             ShouldBeVisible = IsWatchedOutput,
                             SelectedProfile = Profiles.Create(Mse).ActiveProfile,
                         };

            // Each rebuild replaces the DataContext with a fresh view model and re-reads the
            // active profile.
            tc.DataContext = vm;
        }
        private bool IsWatchedOutput(Output currentOutput)
        {
            var expectedChannel = channelToWatch;
            // The program placeholder is resolved on every check, so a profile switch changes
            // which channel matches.
            if (channelToWatch == Playlist.PROGRAM)
            {
                expectedChannel = Profiles.Create(Mse).ActiveProfile.VideoProgram;
            }

            // Outputs on another channel or with a non-"video" handler are hidden and leave the
            // tracked output unchanged.
            if (currentOutput.Parent.Name != expectedChannel || currentOutput.HandlerType != "video")
            {
                return false;
            }

            // Detaches the old output so it no longer triggers rebuilds or uses this control's
            // tracer and settings.
            if (output != null)
            {
                output.PropertyChanged -= OutputPropertyChanged;
                output.SetOutputStatusTracer(null);
                output.SetOutputChannelStatusSettings(null);
            }
            output = currentOutput;
            output.SetOutputStatusTracer(OutputStatusTracer);
            output.SetOutputChannelStatusSettings(outputChannelStatusSettings);
            output.PropertyChanged += OutputPropertyChanged;
            return true;
        }

        private void OutputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveOutputChannelStatus")
            {
                SetupViewModel();
            }
        }
    }
}
