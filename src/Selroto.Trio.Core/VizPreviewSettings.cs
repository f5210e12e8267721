/*
 * Holds bound host, port and protocol values, which ToString joins with colons; Port shows 0
 * unless it is set.
 */
namespace Selroto.Trio.Core
{
    public class VizPreviewSettings
    {
        #region binding
        public string Host { get; set; }
        public int Port { get; set; }
        public string Protocol { get; set;}
        #endregion

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", Host, Port, Protocol);
        }
    }
}
