/*
 * Parses the text of a clip status message: a clip name followed by three space-separated numbers,
 * which are the current frame, the frame count and the frames per second. ToString writes the same
 * layout back using the invariant culture.
 */
using System;
using System.Globalization;

namespace Selroto.FenleRio.Client {
	public class ClipStatusMessage {
		public string ClipName { get; internal set; }

		public int CurrentFrame { get; internal set; }

		public int MaxFrames { get; internal set; }

		public double FramesPerSecond { get; internal set; }

		/// <summary>
		/// The numbers are the last three tokens, and the clip name is everything before the
		/// third-last space, so the name may contain spaces. For example, "My Clip 12 250 25" gives
		/// "My Clip", 12, 250 and 25.0. Too few spaces or a bad number throws.
		/// </summary>
		public static ClipStatusMessage Parse(string message) {
			var segments = message.Split(' ');
			var lastSpaceIndex = message.LastIndexOf(' ');
			var secondLastSpaceIndex = message.LastIndexOf(' ', lastSpaceIndex - 1, lastSpaceIndex - 1);
			var thirdLastSpaceIndex = message.LastIndexOf(' ', secondLastSpaceIndex - 1, secondLastSpaceIndex - 1);
			return new ClipStatusMessage {
				ClipName = message.Substring(0, thirdLastSpaceIndex),
				CurrentFrame = int.Parse(segments[segments.Length - 3]),
				MaxFrames = int.Parse(segments[segments.Length - 2]),
				FramesPerSecond = double.Parse(segments[segments.Length - 1], System.Globalization.CultureInfo.InvariantCulture),
			};
		}

		/// <summary>
		/// Any exception from Parse becomes false with a null result.
		/// </summary>
		public static bool TryParse(string message, out ClipStatusMessage clipStatusMessage) {
			try {
				clipStatusMessage = Parse(message);
				return true;
			} catch (Exception) {
			}
			clipStatusMessage = null;
			return false;
		}

		public override string ToString() {
			return String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", ClipName, CurrentFrame, MaxFrames, FramesPerSecond);
		}
	}
}
