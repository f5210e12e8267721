/*
 * Code-behind for a WPF user control that hosts a timeline editor and wires it to a
 * PlaylistVideoTimelineIntegrator. The message, pause and close methods pass straight through to
 * the inner editor.
 */
using System.Windows.Controls;
using Selroto.VideoTimeline.Controls.Wpf;

namespace Selroto.VideoTimeline.PlaylistIntegration
{
    /// <summary>
    /// Interaction logic for VideoTimelineEditorUserControl.xaml
    /// </summary>
    public partial class VideoTimelineEditorUserControl
    {
        public VideoTimelineEditorUserControl()
        {
            // Must run first so timelineEditor exists before the integrator is built around it.
            this.InitializeComponent();
            // The parameterless constructor always uses saveExplicitly false.
            this.Integrator = new PlaylistVideoTimelineIntegrator(this.timelineEditor, saveExplicitly: false);
        }

        public VideoTimelineEditorUserControl(bool saveExplicitly)
        {
            this.InitializeComponent();
            this.Integrator = new PlaylistVideoTimelineIntegrator(this.timelineEditor, saveExplicitly);
        }

        public PlaylistVideoTimelineIntegrator Integrator { get; private set; }
        
        public void ShowMessage(string message)
        {
            // Always passes true as the editor's second argument.
            this.timelineEditor.ShowMessage(message, true);
        }
        
        public void HideMessage()
        {
            this.timelineEditor.HideMessage();
        }
        
        public void Pause()
        {
            this.timelineEditor.Pause();
        }

        public void CloseVideo()
        {
            this.timelineEditor.CloseVideo();
        }
    }
}
