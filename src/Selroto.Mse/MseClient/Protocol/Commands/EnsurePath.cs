namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// PepTalk command for checking if a path exists, and if not creating the
    /// necessary nodes.
    /// </summary>
    public class EnsurePath : PathCommand
    {
        public EnsurePath(string path)
            : base(path) { }

        /// <summary>
        /// The server creates any missing nodes along the path.
        /// </summary>
        public override PlainTalkMessage ToPepTalk()
        {
            return new PlainTalkMessage(CommandId, "ensure-path", Path);
        }
    }
}
