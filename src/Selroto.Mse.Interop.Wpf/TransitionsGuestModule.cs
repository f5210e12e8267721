/*
 * Writes a transitions feed into the VDOM through a Transitions object: right away when it is
 * already complete, otherwise once it reports IsComplete.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Media;

using Selroto.Mse.Playlist;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("BFA4BE40-0960-4ABF-BC46-2B6A44E2811C")]
    public class TransitionsGuestModule : MseGuestModuleBase, ITransitions, IMseGuestModule
    {
        private string feed;

        public void WriteTransitionsToVdom(string transitionsFeed)
        {
            try
            {
                var transitions = new Transitions(Mse);
                if (transitions.IsComplete)
                    transitions.WriteTransitionsToVdom(transitionsFeed);
                else
                {
                    // The feed is kept in a field that the handler reads when it runs, so a
                    // handler still waiting writes the most recent feed passed to this method.
                    feed = transitionsFeed;
                    transitions.PropertyChanged += (sender, args) =>
                        {
                            // Writes only when IsComplete has turned true and a non-empty feed is
                            // stored.
                            if (args.PropertyName == "IsComplete" && transitions.IsComplete && !string.IsNullOrEmpty(feed))
                                transitions.WriteTransitionsToVdom(feed);
                        };
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        protected override Visual CreateVisual()
        {
            throw new NotImplementedException();
        }
    }
}
