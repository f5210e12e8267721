/*
 * Describes an internal error of the pilot video player and says whether it came from script, with
 * the script line and column in that case. Both public constructors funnel into the private one,
 * which stores the flag and position after the base class takes the message.
 */
namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    public sealed class PilotVideoPlayerInternalErrorEventArgs : InternalErrorEventArgs
    {
        private readonly bool isScriptError;
        private readonly int scriptLineNumber;
        private readonly int scriptColumnNumber;

        /// <summary>
        /// Non-script errors report line and column 0, so those values mean something only when
        /// IsScriptError is true.
        /// </summary>
        public PilotVideoPlayerInternalErrorEventArgs(string errorMessage)
            : this
            (
                errorMessage,
                false,
                0,
                0
            )
        {
        }

        public PilotVideoPlayerInternalErrorEventArgs(string errorMessage, int scriptLineNumber, int scriptColumnNumber)
            : this
            (
                errorMessage,
                true,
                scriptLineNumber,
                scriptColumnNumber
            )
        {
        }
        
        /// <summary>
        /// Kept private so the flag always agrees with which public constructor was used.
        /// </summary>
        private PilotVideoPlayerInternalErrorEventArgs(string errorMessage, bool isScriptError, int scriptLineNumber, int scriptColumnNumber)
            : base(errorMessage)
        {
            this.isScriptError = isScriptError;
            this.scriptLineNumber = scriptLineNumber;
            this.scriptColumnNumber = scriptColumnNumber;
        }

        public bool IsScriptError
        {
            get { return isScriptError; }
        }

        public int ScriptLineNumber
        {
            get { return scriptLineNumber; }
        }

        public int ScriptColumnNumber
        {
            get { return scriptColumnNumber; }
        }
    }
}
