/*
 * Exposes shared IMessageReader instances for text replies, image captures and icons, each
 * delegating straight to a static reading routine. The implementations hold no state, so one
 * instance of each serves all callers.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
namespace Selroto.VizProtocol
{
    public static class VizReaders
    {
        /// <summary>
        /// These static readonly instances are created once and returned by the properties on every
        /// access.
        /// </summary>
        private static readonly ImageCaptureReaderImpl ImageCaptureReader =
            new ImageCaptureReaderImpl();

        public static IMessageReader<byte[]> ImageCapture
        {
            get { return ImageCaptureReader; }
        }

        private static readonly IconReaderImpl IconReader =
            new IconReaderImpl();

        public static IMessageReader<byte[]> IconResponse
        {
            get { return IconReader; }
        }

        private static readonly VizMessageReaderImpl MessageReaderImpl =
            new VizMessageReaderImpl();

        public static IMessageReader<VizMessage> TextMessage
        {
            get { return MessageReaderImpl; }
        }

        /// <summary>
        /// Any reply whose content starts with "ERROR " surfaces as a VizException from
        /// ReadFromAsync rather than as a message.
        /// </summary>
        private class VizMessageReaderImpl : IMessageReader<VizMessage>
        {
            public Task<VizMessage> ReadFromAsync(Stream stream, CancellationToken cancellationToken)
            {
                return TextResponse.ReadVizMessageAsync(stream, cancellationToken);
            }
        }

        private class ImageCaptureReaderImpl : IMessageReader<byte[]>
        {
            public Task<byte[]> ReadFromAsync(Stream stream, CancellationToken cancellationToken)
            {
                return CaptureResponse.ReadCaptureImage(stream, cancellationToken);
            }
        }

        private class IconReaderImpl : IMessageReader<byte[]>
        {
            public Task<byte[]> ReadFromAsync(Stream stream, CancellationToken cancellationToken)
            {
                // Fully qualified because inside VizReaders the simple name IconResponse binds to
                // the property above, not to the type.
                return Selroto.VizProtocol.IconResponse.ReadIcon(stream, cancellationToken);
            }
        }
    }
}
