using Selroto.Mse.MseClient.Model;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// Class encapsulating a PepTalk get command
    /// </summary>
    public class Get : PathCommand
    {
        /// <summary>
        /// Creats a PlainTalk command
        /// </summary>
        /// <param name="path">Item to get details for</param>
        /// <param name="callback">Delegate method, called with the details</param>
        public Get(string path, XmlByteCallback callback, bool ignoreError, int depth = -1)
            : base(path, ignoreError)
        {
            this.Callback = callback;
            this.Depth = depth;
        }

        public XmlByteCallback Callback { get; private set; }

        /// <summary>
        /// Defines how deep into the tree the command should return. Default is a deep copy.
        /// </summary>
        public int Depth { get; private set; }

        /// <summary>
        /// Converts the get command to a PlainTalkMessage.
        /// </summary>
        /// <returns>Returns a PlainTalkMessage as expected by the PepTalk Server
        /// </returns>
        public override PlainTalkMessage ToPepTalk()
        {
            // A negative depth, the default -1, sends no depth field and asks for the whole
            // subtree.
            if (Depth < 0)
                return new PlainTalkMessage(CommandId, "get", Path);
           
              return new PlainTalkMessage(CommandId, "get",
                Path,Depth.ToString());
        }

        public override void HandleResponse(PlainTalkMessage msg)
        {
            if (Callback != null)
            {
                // The payload is passed as raw bytes; anything other than an "ok" with a payload
                // gives the callback null.
                if (msg.Count > 2 && msg[1].Equals("ok"))
                    Callback(Path, msg.ByteFields[2]);
                else
                    Callback(Path, null);
            }
        }
    }
}
