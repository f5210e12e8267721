/*
 * Joins byte segments into one array in enumeration order, and can decode the result as text with
 * a given encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selroto.FenleRio.Client
{
	public static class VectoredIO
	{
		public static string DecodeBuffers(Encoding encoding, IEnumerable<ArraySegment<byte>> buffers)
		{
			var bytes = CombineBuffers(buffers);
			return encoding.GetString(bytes);
		}

		public static byte[] CombineBuffers(IEnumerable<ArraySegment<byte>> buffers)
		{
			if (buffers == null) throw new ArgumentNullException("buffers");
			// The array is sized to the summed counts. The sequence is enumerated twice, once to
			// size and once to copy, so it must yield the same segments both times.
			var codedValue = new byte[buffers.Select(b => b.Count).Sum()];
			int offset = 0;
			foreach (var buffer in buffers)
			{
				Buffer.BlockCopy(buffer.Array, buffer.Offset, codedValue, offset, buffer.Count);
				offset += buffer.Count;
			}
			return codedValue;
		}
	}
}
