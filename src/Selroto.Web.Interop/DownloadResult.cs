/*
 * Holds the source URI, the error text and the raw bytes of one download. GetString decodes with
 * the stored encoding, falling back to UTF-8, which applies to asynchronous downloads since they
 * never set one.
 */
using System.Text;

namespace Selroto.Web.Interop
{
    internal class DownloadResult : IDownloadResult
    {
        public string Uri { get; set; }
        public string ErrorMessage { get; set; }

        internal Encoding Encoding { get; set; }
        internal byte[] Result { get; set; }

        public byte[] GetBytes()
        {
            return Result;
        }

        public string GetString()
        {
            var encoding = Encoding ?? Encoding.UTF8;
            return encoding.GetString(Result);
        }
    }
}
