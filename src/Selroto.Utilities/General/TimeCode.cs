using System;
using System.Globalization;

namespace Selroto.Utilities.General
{
	/// <summary>
	/// Represents a timecode in hh:mm:ss:ff format. Supports Dropframe time codes.
	/// </summary>
	public class TimeCode
	{
		private const int SecondsInMinute = 60;
		private readonly int roundedFps;

		/// <summary>
		/// Timecode of zero.
		/// </summary>
		/// <param name="fps">frames per second</param>
		public TimeCode(double fps)
		{
			ValidateFps(fps);

			Fps = fps;
			// All frame arithmetic uses the rounded rate, so 29.97 counts as 30 frames per second.
			roundedFps = (int)Math.Round(Fps, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Create timecode from total number of frames
		/// </summary>
		/// <param name="framecount">the total number of frames</param>
		/// <param name="fps">frames per second (25 is default)</param>
		public TimeCode(int framecount, double fps = 25)
			: this(fps)
		{
			// framecount is an actual drop-frame count; it is turned into a nominal count before
			// being split into fields.
			int nonDropFrameCount = DropFrameCountToNonDropFrameCount(framecount);

			// For example, at 25 fps, 90061 frames gives 1 hour, 0 minutes, 2 seconds and 11
			// frames.
			int tmp = nonDropFrameCount / (3600 * roundedFps);
			Hours = tmp;

			tmp = nonDropFrameCount % (3600 * roundedFps);
			Minutes = tmp / (SecondsInMinute * roundedFps);

			tmp %= SecondsInMinute * roundedFps;
			Seconds = tmp / roundedFps;

			Frames = tmp % roundedFps;
		}

		/// <summary>
		/// Fields are stored as given, with no range check, so 75 seconds stays 75.
		/// </summary>
		public TimeCode(int hours, int minutes, int seconds, int frames, double fps = 25)
			: this(fps)
		{
			Hours = hours;
			Minutes = minutes;
			Seconds = seconds;
			Frames = frames;
		}

		/// <summary>
		/// Create time code from TimeSpan
		/// </summary>
		/// <param name="timeSpan">TimeSpan to convert</param>
		/// <param name="fps"></param>
		public TimeCode(TimeSpan timeSpan, double fps = 25)
			: this((int)Math.Round(timeSpan.TotalSeconds * fps, MidpointRounding.AwayFromZero), fps)
		{
		}

		/// <summary>
		/// Frame rate
		/// </summary>
		public double Fps { get; private set; }

		/// <summary>
		/// Number of hours.
		/// </summary>
		public int Hours { get; set; }

		public int Minutes { get; set; }

		public int Seconds { get; set; }

		public int Frames { get; set; }

		/// <summary>
		/// Whether the timecode has a duration (not zero).
		/// </summary>
		public bool HasDuration
		{
			get { return GetFrames() > 0; }
		}

		/// <summary>
		/// Tries to parse a timeCodeString in the formats: 0.000 (seconds and milliseconds),
		/// 0000 (frames), 00:00:00:00 (time of day) or 00:00:00.00 (time of day and milliseconds)
		/// </summary>
		/// <param name="timeCodeString">string to parse</param>
		/// <param name="fps">frames per second</param>
		/// <returns>null if the string could not be parsed</returns>
		public static TimeCode Parse(string timeCodeString, double fps = 25)
		{
			ValidateFps(fps);
			if (string.IsNullOrEmpty(timeCodeString))
			{
				return new TimeCode(0, 0, 0, 0, fps);
			}

			double seconds;
			if (double.TryParse(timeCodeString, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out seconds))
			{
				double frameCount = seconds * fps;
				// Negative numbers never reach here, since the number style allows no sign.
				if (!(frameCount < int.MaxValue && frameCount >= 0.0))
					throw new OverflowException("The timecode string " + timeCodeString + " causes an overflow. The total number of frames is not within the range of an integer.");
				return new TimeCode((int)Math.Round(frameCount, MidpointRounding.AwayFromZero), fps);
			}

			// Four parts separated by ';' or ':' give a frame number. With a '.', the last part is
			// a decimal fraction of a second.
			var parts = timeCodeString.Split((new[] { ":", ".", ";" }), StringSplitOptions.None);

			if (parts.Length < 3)
			{
				throw new ArgumentException("The timecode " + timeCodeString + " is not supported. Too few parts in the input string.");
			}

			var h = int.Parse(parts[0]);
			var m = int.Parse(parts[1]);
			var s = int.Parse(parts[2]);
			int f = 0;

			if (parts.Length == 4)
			{
				if (timeCodeString.Contains("."))
				{
					// At 25 fps, ".48" becomes 0.48 × 25 = 12 frames.
					f = (int)Math.Round((double.Parse(parts[3]) / Math.Pow(10f, parts[3].Length)) * fps, MidpointRounding.AwayFromZero);
				}
				else
				{
					f = int.Parse(parts[3]);
				}
			}

			return new TimeCode(h, m, s, f, fps);
		}

		/// <summary>
		/// Try to parse timecode string.
		/// If the could not parse the returned timecode will be null.
		/// </summary>
		/// <param name="timeCodeString">the timecode string</param>
		/// <param name="tc">the timecode to return</param>
		/// <param name="fps">frames per seconds</param>
		/// <seealso cref="Parse"/>
		public static bool TryParse(string timeCodeString, out TimeCode tc, double fps = 25)
		{
			try
			{
				tc = Parse(timeCodeString, fps);
				return true;
			}
			catch (Exception)
			{
				tc = null;
			}

			return false;
		}

		public static TimeCode operator +(TimeCode tc1, TimeCode tc2)
		{
			// The frame rates must match exactly, because frame counts at different rates cannot
			// be added.
			if (tc1.Fps != tc2.Fps)
			{
				throw new Exception("Can't add timecodes with different fps values.");
			}

			int f1 = tc1.GetFrames();
			int f2 = tc2.GetFrames();

			return new TimeCode(f1 + f2, tc1.Fps);
		}

		public static TimeCode operator -(TimeCode tc1, TimeCode tc2)
		{
			if (tc1.Fps != tc2.Fps)
			{
				throw new Exception("Can't subtract timecodes with different fps values.");
			}

			int f1 = tc1.GetFrames();
			int f2 = tc2.GetFrames();

			// A negative result makes every field negative.
			return new TimeCode(f1 - f2, tc1.Fps);
		}

		public static bool operator >(TimeCode tc1, TimeCode tc2)
		{
			return tc1.GetFrames() > tc2.GetFrames();
		}

		public static bool operator <(TimeCode tc1, TimeCode tc2)
		{
			return tc1.GetFrames() < tc2.GetFrames();
		}

		public static int GetNumberOfDays(TimeCode code)
		{
			return code.Hours / 24;
		}

		public static TimeCode GetTimeOfDay(TimeCode code)
		{
			// first reduce number of hours to fit within a day
			if (code.Hours > 23)
			{
				// This changes the TimeCode that was passed in and returns the same instance.
				code.Hours %= 24;
			}
			return code;
		}

		/// <summary>
		/// Converts this TC to corresponding time span, using TC's scale.
		/// Note that for drop frame, desired fps must be set correctly.
		/// </summary>
		/// <returns>TC converted to TimeSpan</returns>
		public TimeSpan ToTimeSpan()
		{
			// Uses the real frame rate, so at 29.97, 30 frames come to about 1.001 seconds.
			return new TimeSpan((long)Math.Round(GetFrames() / Fps * TimeSpan.TicksPerSecond));
		}

		/// <summary>
		/// Formats timecode to string
		/// </summary>
		public override string ToString()
		{
			// A semicolon before the frames marks a drop-frame timecode.
			return String.Format("{0:D2}:{1:D2}:{2:D2}{3}{4:D2}", Hours, Minutes, Seconds,
								UsesDropFrames() ? ";" : ":", Frames);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is TimeCode)) return false;
			var tc = (TimeCode)obj;
			if (!Fps.Equals(tc.Fps)) return false;
			return tc.GetFrames() == GetFrames();
		}

		public override int GetHashCode()
		{
			// Hashes on frame count only; equal objects also agree on Fps, so this stays
			// consistent with Equals.
			return GetFrames();
		}

		public int GetFrames()
		{
			// Nominal frame count from the fields; for drop-frame rates it is turned into the
			// actual count.
			int totalFrames = Hours * (3600 * roundedFps) + Minutes * (SecondsInMinute * roundedFps) + Seconds * roundedFps + Frames;
			return GetNonDropFrameCountToDropFrameCount(totalFrames);
		}

		internal int DropFrameCountToNonDropFrameCount(int df)
		{
			if (UsesDropFrames())
			{
				// NDF = DF + N * M
				// N = Normal number of frames dropped each minute
				// M = How many minutes contains the drop?
				return df + GetFramesDroppedNormallyPerMinute() * GetMinutesContainingDrop(df);
			}
			return df;
		}

		internal int GetMinutesContainingDrop(int df)
		{
			int framesInMinuteWithoutDrop = GetFramesInMinuteWithoutDrop();
			int tenMinuteCount = GetTenMinuteCount(df);
			// The frames left after the last whole ten-minute block, not a count of minutes.
			int remainingMinutes = df - tenMinuteCount * GetFramesInTenMinutes();

			int netMinutesWithDrop = 0;
			if (remainingMinutes >= framesInMinuteWithoutDrop)
			{
				netMinutesWithDrop = (remainingMinutes - framesInMinuteWithoutDrop) / GetFramesInMinuteWithDrop() + 1;
			}

			// Each full ten-minute block holds 9 dropping minutes; the first minute of a block
			// drops nothing.
			return netMinutesWithDrop + tenMinuteCount * (10 - 1);
		}

		internal int GetNonDropFrameCountToDropFrameCount(int ndf)
		{
			if (!UsesDropFrames())
				return ndf;
			int framesInMinuteWithoutDrop = GetFramesInMinuteWithoutDrop();
			int framesInTenMinutes = 10 * framesInMinuteWithoutDrop;
			int numberOfTenMinuteCounts = ndf / framesInTenMinutes;
			// For example, at 29.97, nominal 1800 gives 1 minute, so 1800 − 2 = 1798 actual
			// frames.
			int numberOfMinutes = ((ndf - numberOfTenMinuteCounts * framesInTenMinutes) / framesInMinuteWithoutDrop) + numberOfTenMinuteCounts * 9;


			return ndf - (GetFramesDroppedNormallyPerMinute() * numberOfMinutes);
		}

		private static void ValidateFps(double fps)
		{
			if (fps <= 0.0)
				throw new ArgumentOutOfRangeException("fps", fps, "Fps must be positive");
		}

		private int GetFramesInMinuteWithDrop()
		{
			return GetFramesInMinuteWithoutDrop() - GetFramesDroppedNormallyPerMinute();
		}

		private int GetFramesInMinuteWithoutDrop()
		{
			return SecondsInMinute * roundedFps;
		}

		private int GetTenMinuteCount(int df)
		{
			return df / GetFramesInTenMinutes();
		}

		private int GetFramesInTenMinutes()
		{
			// At 29.97 this is 1800 + 1798 × 9 = 17982.
			return GetFramesInMinuteWithoutDrop() + (GetFramesInMinuteWithDrop() * 9);
		}

		private int GetFramesDroppedNormallyPerMinute()
		{
			// Only the 59.94 and 29.97 rates drop frames; every other rate is treated as
			// non-drop-frame.
			if (Math.Abs(Fps - 59.94) < 0.001) return 4;
			if (Math.Abs(Fps - 29.97) < 0.001 || Math.Abs(Fps - 29.975) < 0.001) return 2;
			return 0;
		}

		private bool UsesDropFrames()
		{
			return GetFramesDroppedNormallyPerMinute() != 0;
		}
	}
}
