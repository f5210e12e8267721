/*
 * Builds a replace message for Path whose body is raw XML bytes. The string constructor encodes
 * the XML as UTF-8 and delegates to the byte constructor. The fields go out in this order: id,
 * "replace", path, xml.
 */
using System.Text;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    public class Replace : PathCommand
    {
        readonly byte[] command;
        readonly byte[] xml;

        public Replace(string path, string xml)
            : this(path, Encoding.UTF8.GetBytes(xml))
        { }

        public Replace(string path, byte[] xml)
            : base(path)
        {
            // The command word is encoded per instance.
            this.command = Encoding.UTF8.GetBytes("replace");
            this.xml = xml;
        }

        public override PlainTalkMessage ToPepTalk()
        {
            return new PlainTalkMessage(
                Encoding.UTF8.GetBytes(CommandId), 
                this.command,
                Encoding.UTF8.GetBytes(Path),
                xml);
        }
    }
}
