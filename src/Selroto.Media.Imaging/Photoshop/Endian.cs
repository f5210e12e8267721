/*
 * Byte-order swaps for 16-bit, 32-bit and float values, so that big-endian values read through
 * BinaryReader end up in native order. The float overload swaps the raw bits through an
 * overlapping struct.
 */
using System.Runtime.InteropServices;

namespace Selroto.Media.Imaging.Photoshop
{
    public static class Endian
    {
        public static ushort Reverse(ushort value)
        {
            return (ushort)(((value & 0x00FF) << 8) + ((value & 0xFF00) >> 8));
        }

        public static uint Reverse(uint value)
        {
            return ((value & 0x000000FF) << 24) |
                   ((value & 0x0000FF00) << 8) |
                   ((value & 0x00FF0000) >> 8) |
                   ((value & 0xFF000000) >> 24);
        }

        public static float Reverse(float value)
        {
            UIntFloat conv = new UIntFloat { AsUInt = 0, AsFloat = value };
            conv.AsUInt = Reverse(conv.AsUInt);
            return conv.AsFloat;
        }

        /// <summary>
        /// Both fields sit at offset 0. Writing AsFloat and reading AsUInt therefore exposes the
        /// float's bits without any numeric conversion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct UIntFloat
        {
            [FieldOffset(0)]
            public float AsFloat;
            [FieldOffset(0)]
            public uint AsUInt;
        }
    }
}
