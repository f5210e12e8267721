/*
 * Builds a tcp URI from a host string, adding port 8594 when the string gives none.
 */
using System;

namespace Selroto.Utilities.General
{ 
    public static class UriCreator
    {
        public static Uri CreateMseqTcpUri(string host)
        {            
            var ub = new UriBuilder("tcp://" + host);
            // UriBuilder reports a negative port for this scheme when the host string has no port.
            if(ub.Port < 0) {
                ub.Port = 8594;
            }
            return ub.Uri;
        }
    }
}
