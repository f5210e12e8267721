/*
 * Decodes an icon buffer whose first four bytes hold width and height as big-endian 16-bit values,
 * followed by Width*Height*3 RGB bytes copied into RgbData.
 */
using System;

namespace Selroto.FenleRio
{
    public class VizEngineIconData
    {
        public VizEngineIconData(byte[] data)
        {
            Width = (data[0] << 8) + data[1];
            Height = (data[2] << 8) + data[3];
            RgbData = new byte[Width * Height * 3];
            Buffer.BlockCopy(data, 4, RgbData, 0, RgbData.Length);
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public byte[] RgbData { get; private set; }
    }
}
