using System.Linq;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// A command that operates on a path will include the mse-path as the second
    /// word after the commandId.
    /// </summary>
    public abstract class PathCommand : IPathCommand
    {
        /// <summary>
        /// Sets the Path to operate on
        /// </summary>
        /// <param name="path">Path to operate on in MSE</param>
        public PathCommand(string path)
        {
            this.Path = path;
        }

        /// <summary>
        /// Sets the Path to operate on
        /// </summary>
        /// <param name="path">Path to operate on in MSE</param>
        /// <param name="ignoreError">
        /// Errors from comands are sent asynchronously back to the user, 
        /// and this disables this mechanism.
        /// </param>
        public PathCommand(string path, bool ignoreError)
        {
            this.Path = path;
            this.IgnoreError = ignoreError;
        }

        /// <summary>
        /// Gets/sets the command identifier
        /// </summary>
        public string CommandId { get; set; }

        #region IPlainTalkCommand Members

        /// <summary>
        /// Gets the path to operate on
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// When an command is sent to MSE, it may cause an asynchronous error which might
        /// not be expected by the client. The state machine communicates with MSE by sending
        /// many commands asynchronously, and will respond inn cases where MSE returns an error
        /// even though the command was successfullu sent, resulting in a deadlock of the system 
        /// because the MSE's of a channel is not lining up with the expected state. Therefore 
        /// the state machine will set this flag to true for commands where MSE may return an 
        /// error because of a context switch between commands, i.e. a delete could be issued in a 
        /// scope, but between this message and the commit the scope in MSE is changed, therefore 
        /// causing the commit to fail. If the state machine calls commit, it will also update the 
        /// scope in MSE, therefore the context should be correct for the commit to work. The 
        /// Errors must still be handled and logged, but the state machine is not interrested
        /// in MSE's response to such errors.
        /// </summary>
        public bool IgnoreError { get; private set; }

        /// <summary>
        /// Handles the response returned by MSE for this command.
        /// </summary>
        public virtual void HandleResponse(PlainTalkMessage msg) { }

        /// <summary>
        /// Creates the PlainTalk message for this command
        /// </summary>
        /// <returns>PlainTalk command</returns>
        public abstract PlainTalkMessage ToPepTalk();

        #endregion IPlainTalkCommand Members
    }
}
