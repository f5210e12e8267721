/*
 * Builds a schedule message from seven fixed fields (id, "schedule", Path, an empty field,
 * "schedule", "0", envPath), followed by each context entry as a key and value pair.
 */
using System.Collections.Generic;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    public class Schedule : PathCommand
    {
        readonly string envPath;
        readonly IDictionary<string, string> contextMap;

        public Schedule(string path, string envPath, IDictionary<string, string> contextMap)
            : base(path)
        {
            this.envPath = envPath;
            this.contextMap = contextMap;
        }

        public override PlainTalkMessage ToPepTalk()
        {
            var message = new PlainTalkMessage(
                CommandId, "schedule", Path, string.Empty, "schedule", "0", envPath);
            // A null map sends only the seven fields. A map holding channel=A appends "channel"
            // and then "A".
            if (contextMap != null)
                foreach (var item in contextMap)
                {
                    message.AddField(item.Key);
                    message.AddField(item.Value);
                }
            return message;
        }
    }
}
