/*
 * Builds the PepTalk copy message that copies the node at Path into DestPath, placed by a Where
 * value and, for before and after, relative to Sibling.
 */
using Selroto.Collections.Trees;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    public class Copy : PathCommand
    {
        public Copy(string path, string destPath, Where where, string sibling)
            : base(path)
        {
            Where = where;
            Sibling = sibling;
            DestPath = destPath;
        }

        public Where Where { get; private set; }
        public string Sibling { get; private set; }
        public string DestPath { get; private set; }

        /// <summary>
        /// DestPath goes out unchanged, whereas Move appends the last level of Path to its target,
        /// and Sibling is sent as given rather than cut to its last path level. A Where value with
        /// no case here, such as InSequence, falls through to null.
        /// </summary>
        public override PlainTalkMessage ToPepTalk()
        {
            // The position goes out as the wire word, as Move sends it.
            switch (Where)
            {
                case Where.FirstChild:
                    return new PlainTalkMessage(CommandId, "copy", Path, DestPath, "first");
                case Where.LastChild:
                    return new PlainTalkMessage(CommandId, "copy", Path, DestPath, "last");
                case Where.Previous:
                    return new PlainTalkMessage(CommandId, "copy", Path, DestPath, "before", Sibling);
                case Where.Next:
                    return new PlainTalkMessage(CommandId, "copy", Path, DestPath, "after", Sibling);
                case Where.Unknown:
                    throw new System.InvalidOperationException("Creating a Peptalk copy command with an undefined position is not meaningful.");
            }
            return null;
        }
    }
}
