/*
 * Plain settable properties for one server entry, with no logic: a name, an address string,
 * credentials, a posting Uri and accepted type strings.
 */
using System;
using System.Collections.Generic;

namespace Selroto.Vdf.Controls.Wpf.ImageIngestionControl {
    public class VosServerModel {
        public string Vosname { get; set; }
        public string Uri { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public Uri PostImageUri { get; set; }
        public IEnumerable<string> AcceptType { get; set; }
    }
}
