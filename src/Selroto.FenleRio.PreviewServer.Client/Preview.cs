/*
 * Holds one fetched preview image: a readable stream with its bytes, the media type and the
 * address it came from, plus whether the stream is the live server response or a buffered copy.
 * The constructor rejects null arguments, an unreadable stream and an empty media type, so every
 * instance carries usable data, and disposing the preview disposes the stream it was given.
 */
using System;
using System.IO;

namespace Selroto.FenleRio.PreviewServer.Client
{
    public class Preview : IDisposable
    {
        private readonly Uri selfLink;
        private readonly Stream imageStream;
        private readonly string mediaType;
        /// <summary>
        /// True when the stream is the server's response stream itself rather than an in-memory
        /// copy read ahead of time.
        /// </summary>
        private readonly bool hasDirectStream;
        /// <summary>
        /// Position of this image within a multi-image reply; zero unless set.
        /// </summary>
        private int imageSetIndex;

        public Preview(Uri selfLink, Stream imageStream, string mediaType, bool hasDirectStream)
        {
            if (selfLink == null)
            {
                throw new ArgumentNullException("selfLink");
            }
            if (imageStream == null)
            {
                throw new ArgumentNullException("imageStream");
            }
            if (mediaType == null)
            {
                throw new ArgumentNullException("mediaType");
            }
            if (!imageStream.CanRead)
            {
                throw new ArgumentException("The specified stream does not support reading.", "imageStream");
            }
            if (mediaType.Length == 0)
            {
                throw new ArgumentException("Empty media type specified.", "mediaType");
            }
            this.selfLink = selfLink;
            this.imageStream = imageStream;
            this.mediaType = mediaType;
            this.hasDirectStream = hasDirectStream;
        }

        public Uri SelfLink
        {
            get { return selfLink; }
        }

        public Stream ImageStream
        {
            get { return imageStream; }
        }

        public string MediaType
        {
            get { return mediaType; }
        }

        public bool HasDirectStream
        {
            get { return hasDirectStream; }
        }

        public int ImageSetIndex
        {
            get { return imageSetIndex; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", "Image-set index must be non-negative.");
                }
                imageSetIndex = value;
            }
        }

        /// <summary>
        /// The stream passed to the constructor is owned here, so disposing the preview disposes
        /// it.
        /// </summary>
        public void Dispose()
        {
            imageStream.Dispose();
        }
    }
}
