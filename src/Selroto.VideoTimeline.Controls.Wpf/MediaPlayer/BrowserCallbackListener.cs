using System.Runtime.InteropServices;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// The browser's scripting object: page script calls <c>window.external.Callback(action,
    /// argument)</c>, which is handed on to the player through the mediator. With no mediator set
    /// (after disposal) the call is dropped.
    /// </summary>
    [ComVisible(true)]
    public class BrowserCallbackListener
    {
        internal HtmlMediaPlayer.CallbackMediator CallbackMediator { get; set; }

        public void Callback(string action, object argument)
        {
            var mediator = CallbackMediator;
            if (mediator != null)
            {
                mediator.Handle(action, argument);
            }
        }
    }
}
