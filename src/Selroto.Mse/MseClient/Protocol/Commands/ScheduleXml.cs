using System.Xml.Linq;
using System.Collections.Generic;

namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// Class wrapping the MSE schedule-xml command, which schedules the given
    /// xml wrapped in an env element holding the context attributes
    /// </summary>
    public class ScheduleXml : ICommand
    {
        readonly string xml;

        /// <summary>
        /// Wraps xml in an "env" element; each context entry with a non-empty value becomes an
        /// attribute, e.g. {channel:A, x:""} gives &lt;env channel="A"&gt; with the xml inside.
        /// </summary>
        public ScheduleXml(XElement xml, IDictionary<string, string> contextMap = null) 
        {
            var msg = new XElement("env");
            if (contextMap != null && contextMap.Count > 0)
                foreach (var ctxItem in contextMap)
                    if (!string.IsNullOrEmpty(ctxItem.Value))
                        msg.Add(new XAttribute(ctxItem.Key, ctxItem.Value));
            msg.Add(xml);
            this.xml = msg.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Gets/sets the command identifier
        /// </summary>
        public string CommandId { get; set; }

        /// <summary>
        /// Always true; errors from this command are never passed back to the caller.
        /// </summary>
        public bool IgnoreError { get { return true ;} }

        public void HandleResponse(PlainTalkMessage msg)
        {
            // No callback-handler, outcome of command is assumed to producer of xml
        }

        /// <summary>
        /// Creates a PlainTalkMessage
        /// </summary>
        /// <returns>A PlainTalkMessage corresponding to the wrapped MSE command</returns>
        public PlainTalkMessage ToPepTalk()
        {
            return new PlainTalkMessage(CommandId, "schedule-xml", xml);
        }
    }
}
