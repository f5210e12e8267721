using System.Collections.Generic;
using System.Linq;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// Encapsulates a raw peptalk command
    /// </summary>
    public class RawCommand : ICommand
    {
        private IList<string> parts;

        public RawCommand(IList<string> parts, PlainTalkEventCallback callback)
        {
            this.Callback = callback;
            this.parts = parts;
            // Errors are always passed to the callback along with every other reply.
            IgnoreError = false;
        }

        /// <summary>
        /// Gets/sets the command identifier
        /// </summary>
        public string CommandId { get; set; }

        /// <summary>
        /// Callback ignores errors that may be returned as a response for this command
        /// </summary>
        public bool IgnoreError { get; private set; }

        private PlainTalkEventCallback Callback { get; set; }

        /// <summary>
        /// Builds a PlainTalkMessage from the command identifier and the raw parts.
        /// </summary>
        public PlainTalkMessage ToPepTalk()
        {
            var message = new PlainTalkMessage();
            // The command id is always the first field and the raw parts follow in order.
            message.AddField(CommandId);

            foreach (string part in parts)
                message.AddField(part);

            return message;
        }

        public void HandleResponse(PlainTalkMessage msg)
        {
            if (Callback != null)
                Callback(msg);
        }
    }
}
