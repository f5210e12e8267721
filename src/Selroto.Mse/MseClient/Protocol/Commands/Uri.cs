/*
 * Builds a uri message that sends Path and a collection path, and hands the string from the reply
 * to an optional callback. The ignoreError flag only decides whether an ordinary error reply gets
 * logged.
 */
using System;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Model;
using Selroto.Utilities.Logging;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    public class Uri : PathCommand
    {
        private readonly string collectionPath;

        public Uri(string path, string colPath, StringValueCallback callback, bool ignoreError)
            : base(path, ignoreError)
        {
            this.Callback = callback;
            collectionPath = colPath;
        }

        public StringValueCallback Callback { get; private set; }

        public override PlainTalkMessage ToPepTalk()
        {
            return new PlainTalkMessage(CommandId, "uri", Path, collectionPath);
        }

        /// <summary>
        /// On "ok" the callback gets the third field; on "error", on any other status, or on a reply
        /// shorter than three fields, it gets an empty string.
        /// </summary>
        public override void HandleResponse(PlainTalkMessage msg)
        {
            // With no callback, nothing is logged at all, not even an error reply.
            if (Callback != null)
            {
                if (msg.Count > 2)
                {
                    if (msg[1] == "ok")
                    {
                        Callback(msg[2]);
                        return;
                    }
                    else if (msg[1] == "error")
                    {
                        // A not_implemented error always logs a warning, even when IgnoreError is
                        // set. Any other error is logged only when IgnoreError is false. Either
                        // way the callback still receives an empty string, so a caller cannot tell
                        // these cases from an empty ok value.
                        if (msg[2] == "not_implemented")
                        {
                            AppLog.Warning("MSE doesn't support uri command.");
                        }
                        else if (!IgnoreError)
                        {
                            AppLog.Error("PepTalk uri command returned error message: " + msg.ToString());
                        }
                        Callback(string.Empty);
                        return;
                    }
                }
                Callback(string.Empty);
            }
        }
    }
}
