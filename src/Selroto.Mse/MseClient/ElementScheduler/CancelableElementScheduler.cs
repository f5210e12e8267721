using System.Xml.Linq;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.MseClient.ElementScheduler
{
    /// <summary>
    /// Adds before and after events to scheduling; a before handler that returns true stops the
    /// command from being sent.
    /// </summary>
    public class CancelableElementScheduler: ElementScheduler
    {
        /// <summary>
        /// Encapsulated instialization of the ElementShceduler
        /// </summary>
        /// <param name="mseConnection">MSE connection object</param>
        public CancelableElementScheduler(MseConnection mseConnection) : base(mseConnection)
        {

        }

        /// <summary>
        /// Called before a schedule path command is sent to MSE.
        /// Return true from any event to cancel eventual subscribers that follow.
        /// </summary>
        public event CancelableSchedulePathEventHandler OnBeforeSchedulePath;

        /// <summary>
        /// Called before a schedule xml command is sent to MSE.
        /// Return true from any event to cancel eventual subscribers that follow.
        /// </summary>
        public event CancelableScheduleXmlEventHandler OnBeforeScheduleXml;

        /// <summary>
        /// Called after a schedule path command is sent to MSE.
        /// </summary>
        public event SchedulePathEventHandler OnAfterSchedulePath;

        /// <summary>
        /// Called after a schedule xml command is sent to MSE.
        /// </summary>
        public event ScheduleXmlEventHandler OnAfterScheduleXml;

        protected override bool SchedulePath(LogicAction logicAction)
        {
            // For a multicast delegate only the last handler's return value counts; every handler
            // still runs.
            if ( OnBeforeSchedulePath == null || !OnBeforeSchedulePath(logicAction.PlaylistEntry, logicAction.Command) )
            {
                base.SchedulePath(logicAction);
                // The after event fires only when the command went ahead, and it fires whatever
                // the base call returned.
                if (OnAfterSchedulePath != null) OnAfterSchedulePath(logicAction.PlaylistEntry, logicAction.Command);
                return true;
            }
            // False tells the caller that the scheduling was vetoed.
            return false;
        }
        protected override bool ScheduleXml(LogicAction logicAction)
        {
            if (OnBeforeScheduleXml == null ||
                !OnBeforeScheduleXml(logicAction.ScheduleXml, logicAction.Command, logicAction.OriginPath))
            {
                base.ScheduleXml(logicAction);
                if (OnAfterScheduleXml != null) OnAfterScheduleXml(logicAction.ScheduleXml, logicAction.Command, logicAction.OriginPath);
                return true;
            }
            return false;
        }
        public delegate bool CancelableSchedulePathEventHandler(PlaylistEntry entry, string command);
        public delegate bool CancelableScheduleXmlEventHandler(XElement xml, string command, string originPath);
        public delegate void SchedulePathEventHandler(PlaylistEntry entry, string command);
        public delegate void ScheduleXmlEventHandler(XElement xml, string command, string originPath);
    }
}
