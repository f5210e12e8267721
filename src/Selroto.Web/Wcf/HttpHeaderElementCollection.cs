/*
 * Holds the configured header elements. It creates an empty HttpHeaderConfigElement for each
 * header entry read and keys each one by its header name.
 */
using System.Configuration;

namespace Selroto.Web.Wcf
{
    public class HttpHeaderElementCollection : ConfigurationElementCollection
    {

        protected override string ElementName
        {
            get { return "header"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new HttpHeaderConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            var config = element as HttpHeaderConfigElement;
            if (config != null)
            {
                return config.HeaderName;
            }
            // Elements of any other type get a null key.
            return null;
        }

    }
}
