using Selroto.Collections.Trees;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// Class encapsulating the wrapping of a MSE move command
    /// </summary>
    public class Move : PathCommand
    {
        /// <summary>
        /// Creates a command object corresponding to the MSE move command
        /// </summary>
        /// <param name="path">Path to move</param>
        /// <param name="newPath">New path for moved object</param>
        /// <param name="where">One of (first, last, before, after)
        /// used to specify location of the object</param>
        /// <param name="sibling">If <paramref name="where"/> is "before" or
        /// "after", this argument is the ID of the child, where the new
        /// location is relative to this child</param>
        public Move(string path, string newPath, Where where, string sibling = null)
            : base(path)
        {
            NewPath = newPath;
            Where = where;
            // Only the last level of the sibling path is kept; a null sibling is passed straight
            // to GetLastPathLevel.
            Sibling = sibling.GetLastPathLevel();
        }

        public Where Where { get; private set; }
        public string NewPath { get; private set; }
        public string Sibling { get; private set; }

        /// <summary>
        /// Converts the Peptalk command to a PlainTalkMessage
        /// </summary>
        /// <returns>Returns a plain talk message, ready to send to MSE</returns>
        public override PlainTalkMessage ToPepTalk()
        {
            // Keeps the item's own name under the new parent, e.g. Path "/a/b/x" with NewPath "/c"
            // gives "/c/x".
            var newFullItemPath = NewPath + "/" + Path.GetLastPathLevel();

            switch (Where)
            {
                case Where.FirstChild:
                    return new PlainTalkMessage(CommandId, "move", Path, newFullItemPath, "first");
                case Where.LastChild:
                    return new PlainTalkMessage(CommandId, "move", Path, newFullItemPath, "last");
                case Where.Previous:
                    return new PlainTalkMessage(CommandId, "move", Path, newFullItemPath, "before", Sibling);
                case Where.Next:
                    return new PlainTalkMessage(CommandId, "move", Path, newFullItemPath, "after", Sibling);
                case Where.Unknown:
                    throw new System.InvalidOperationException("Creating a Peptalk move command with an undefined move-position is not meaningful.");
            }
            // Reached only for Where values not listed in the switch; callers then get null
            // instead of a message.
            return null;
        }
    }
}
