using System;
using System.Collections.Generic;
using System.Drawing;

namespace Selroto.FenleRio.Image
{
    /// <summary>
    /// What the decoder found out about a snapshot while converting it.
    /// </summary>
    public enum VizBitmapMetadata
    {
        /// <summary>
        /// The snapshot had no key: every alpha value was zero.
        /// </summary>
        MissingFullKey,

        /// <summary>
        /// A full key was set because the snapshot had none.
        /// </summary>
        AddedFullKey,

        /// <summary>
        /// The snapshot has a key but nothing visible, which could indicate an invalid stop point.
        /// </summary>
        BlankScene,
    }

    /// <summary>
    /// A bitmap decoded from a <see cref="VizSnapshot"/>, with the metadata set while decoding.
    /// Only flags that were found are present in <see cref="Metadata"/>.
    /// </summary>
    public class VizBitmap : IDisposable
    {
        public VizBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
            Metadata = new Dictionary<VizBitmapMetadata, bool>();
        }

        public Bitmap Bitmap { get; private set; }

        public IDictionary<VizBitmapMetadata, bool> Metadata { get; private set; }

        public void Dispose()
        {
            Bitmap.Dispose();
        }
    }
}
