/*
 * Hosts the timeline editor for one playlist entry: the constructor gives the entry to the
 * editor's integrator, which the Integrator property exposes.
 */
using System.Windows;
using Selroto.Mse.Playlist;

namespace Selroto.VideoTimeline.PlaylistIntegration
{
    public partial class VideoTimelineEditorWindow
    {
        public VideoTimelineEditorWindow(PlaylistEntry entry)
        {
            InitializeComponent();
            timelineEditorUserControl.Integrator.EntryToOperateOn = entry;
        }

        public PlaylistVideoTimelineIntegrator Integrator
        {
            get { return timelineEditorUserControl.Integrator; }
        }
    }
}
