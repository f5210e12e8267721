/*
 * A configuration element that lets an httpHeaders collection of header entries be declared in WCF
 * config. It turns that collection into an AddHttpResponseHeadersBehavior.
 */
using System;
using System.Configuration;
using System.ServiceModel.Configuration;

namespace Selroto.Web.Wcf
{
    public class AddHttpResponseHeadersBehaviorElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(AddHttpResponseHeadersBehavior); }
        }

        [ConfigurationProperty("httpHeaders", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(HttpHeaderElementCollection), AddItemName = "header")]
        public HttpHeaderElementCollection HttpHeaders
        {
            get { return (HttpHeaderElementCollection) base["httpHeaders"]; }
        }

        protected override object CreateBehavior()
        {
            // The behavior gets a reference to the configured collection, so both share the same
            // header entries.
            return new AddHttpResponseHeadersBehavior {Collection = HttpHeaders};
        }
    }
}
