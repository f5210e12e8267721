/*
 * Event data carrying a single Uri, fixed at construction and exposed read-only.
 */
namespace Selroto.Mse.Handler.Model
{
    using System;

    public class UriChangedEventArgs : EventArgs
    {
        private readonly Uri uri;

        public UriChangedEventArgs(Uri uri)
        {
            this.uri = uri;
        }

        public Uri Uri
        {
            get { return this.uri; }
        }
    }
}
