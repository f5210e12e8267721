/*
 * A single configured HTTP header with required name and value attributes. Both getters return an
 * empty string instead of null when the attribute holds no string.
 */
using System.Configuration;

namespace Selroto.Web.Wcf
{
    public class HttpHeaderConfigElement : ConfigurationElement
    {

        public HttpHeaderConfigElement(string headerName, string headerValue)
        {
            HeaderName = headerName;
            HeaderValue = headerValue;
        }

        public HttpHeaderConfigElement()
        {
            HeaderName = string.Empty;
            HeaderValue = string.Empty;
        }

        [ConfigurationProperty("name", IsRequired = true)]
        public string HeaderName
        {
            get { return (this["name"] as string) ?? string.Empty;}
            set { this["name"] = value; }
        }

        [ConfigurationProperty("value", IsRequired = true)]
        public string HeaderValue
        {
            get { return (this["value"] as string) ?? string.Empty; }
            set { this["value"] = value; }
        }

    }
}
