/*
 * Wraps a path in a delete command whose PlainTalk message has three fields: the command id, the
 * word "delete" and the path.
 */
using System;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    public class Delete : PathCommand
    {
        public Delete(String path) : base(path) { }

        public Delete(String path, bool ignoreError) : base(path, ignoreError) { }

        public override PlainTalkMessage ToPepTalk()
        {
            return new PlainTalkMessage(new string[] { CommandId, "delete", Path });
        }

    }
}
