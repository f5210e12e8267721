using Selroto.Collections.Trees;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// The sibling is sent only for "before" and "after" style placements; first and last child
    /// placements leave it out.
    /// </summary>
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

        public override PlainTalkMessage ToPepTalk()
        {
            if (Where == Where.LastChild || Where == Where.FirstChild)
                return new PlainTalkMessage(
                    CommandId,
                    "copy",
                    Path,
                    DestPath,
                    Where.ToString());

            // Any other Where value, Unknown included, sends Sibling, which may be null.
            return new PlainTalkMessage(
                CommandId,
                "copy",
                Path,
                DestPath,
                Where.ToString(),
                Sibling);
        }
    }
}
