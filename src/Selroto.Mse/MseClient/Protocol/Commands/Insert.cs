/*
 * Builds an insert message from UTF-8 XML bytes. A VdomParser reads the node name from the XML,
 * and that name extends Path to form the item path. The Where value picks the position word, and a
 * sibling is added only for before and after. The reply is reduced to a string for the optional
 * callback.
 */
using Selroto.Collections.Trees;
using Selroto.Utilities.Logging;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Utilities.General;
using System.Text;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// Encapsulates the PepTalk insert command
    /// </summary>
    public class Insert : PathCommand
    {
        /// <summary>
        /// The fixed words are encoded once and shared by every instance, because the message is
        /// built from byte fields.
        /// </summary>
        static readonly byte[] InsertCommandBytes = Encoding.UTF8.GetBytes("insert");
        static readonly byte[] LastPositionBytes = Encoding.UTF8.GetBytes("last");
        static readonly byte[] FirstPositionBytes = Encoding.UTF8.GetBytes("first");
        static readonly byte[] BeforePositionBytes = Encoding.UTF8.GetBytes("before");
        static readonly byte[] AfterPositionBytes = Encoding.UTF8.GetBytes("after");

        readonly Where where;
        readonly byte[] sibling;
        readonly byte[] xml;

        public Insert(string path, Where where, string sibling, string xml, StringValueCallback callback = null)
          : this(path, where, sibling, Encoding.UTF8.GetBytes(xml), callback)
        { }

        public Insert(string path, Where where, string sibling, byte[] xml, StringValueCallback callback = null)
          : base(path)
        {
            this.where = where;
            // A null sibling stays null. Only the Previous and default branches send it.
            this.sibling = sibling != null ? Encoding.UTF8.GetBytes(sibling) : null;
            this.xml = xml;
            this.Callback = callback;
        }

        public StringValueCallback Callback { get; private set; }

        public override PlainTalkMessage ToPepTalk()
        {
            // The XML must parse to a node before the message can be built. Its NodeName becomes
            // the last level of the item path, joined to Path through AddPath.
            var parser = VdomParser.Create(xml);
            parser.GetChild();

            var itemname = Encoding.UTF8.GetBytes(Path.AddPath(parser.NodeName));
            var id = Encoding.UTF8.GetBytes(CommandId);
            switch (where)
            {
                case Where.LastChild:
                // The dictionary bindings insert "in sequence" with no sibling: appended last.
                case Where.InSequence:
                    return new PlainTalkMessage(id, InsertCommandBytes, itemname, LastPositionBytes, xml);
                case Where.FirstChild:
                    return new PlainTalkMessage(id, InsertCommandBytes, itemname, FirstPositionBytes, xml);
                case Where.Previous:
                    return new PlainTalkMessage(id, InsertCommandBytes, itemname, BeforePositionBytes, sibling, xml);
                // Next, Unknown and any other value not listed above all go out as "after"
                // together with the sibling bytes.
                default:
                    return new PlainTalkMessage(id, InsertCommandBytes, itemname, AfterPositionBytes, sibling, xml);
            }
        }

        public override void HandleResponse(PlainTalkMessage msg)
        {
            // With no callback, the reply is dropped and even an error is not logged.
            if (Callback == null)
                return;

            // A useful reply has at least three fields: id, status and value. On "ok" the third
            // field is passed on. An "error" is logged and yields an empty string. Shorter replies
            // or other statuses yield an empty string without logging.
            if (msg.Count > 2)
            {
                if (msg[1] == "ok")
                {
                    Callback(msg[2]);
                    return;
                }
                else if (msg[1] == "error")
                {
                    AppLog.Error("PepTalk insert command returned error message: " + msg.ToString());
                    Callback(string.Empty);
                    return;
                }
            }
            Callback(string.Empty);
        }
    }
}
