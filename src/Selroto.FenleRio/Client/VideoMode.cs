/*
 * Catalogs named video formats in a shared dictionary that the static constructor builds once.
 * GetVideoMode looks a name up in that table, and the name USER_DEFINED gives a blank user-defined
 * mode instead. GetVideoModeFromUserDefinition builds a mode from a space-separated description.
 * Properties have private setters, so only this class creates and fills instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selroto.FenleRio.Client
{
	public class VideoMode
	{
		/// <summary>
		/// Private, so instances come only from the table and the two factory methods, which fill
		/// the properties with object initializers.
		/// </summary>
		private VideoMode()
		{
			this.IsUserDefined = false;
		}

		/// <summary>
		/// Returned directly by VideoModes, so entries that callers add or remove change every
		/// later lookup.
		/// </summary>
		private static readonly Dictionary<string, VideoMode> videoModes;

		static VideoMode()
		{
			// Must be assigned before the Add calls, because VideoModes returns this field.
			videoModes = new Dictionary<string, VideoMode>();

			// Dictionary.Add throws on a repeated key, which would make the type initializer fail.
			// Different keys may still carry equal settings, as the two 480-line names do. Every
			// table entry has AspectRatio 0.0.
			VideoModes.Add("COMP_480I_5994" , new VideoMode { Type = "videomode_ntsc" , Width = 720,  Height = 486,  FieldRate = 59.94, AspectRatio = 0.0, Order = VideoOrder.Interlaced });
		    VideoModes.Add("COMP_576I_5000" , new VideoMode { Type = "videomode_pal"  , Width = 720,  Height = 576,  FieldRate = 50.0 , AspectRatio = 0.0, Order = VideoOrder.Interlaced });
            VideoModes.Add("480I_5994_SMPTE259_NTSC", new VideoMode { Type = "videomode_ntsc", Width = 720, Height = 486, FieldRate = 59.94, AspectRatio = 0.0, Order = VideoOrder.Interlaced });
			VideoModes.Add("576I_5000_SMPTE259_PAL" , new VideoMode { Type = "videomode_pal" , Width = 720, Height = 576, FieldRate = 50.0 , AspectRatio = 0.0, Order = VideoOrder.Interlaced });
			VideoModes.Add("720P_2398_SMPTE296"     , new VideoMode { Type = "videomode_720p", Width = 1280, Height = 720, FieldRate = 23.98, AspectRatio = 0.0, Order = VideoOrder.Progressive });
			VideoModes.Add("720P_2400_SMPTE296"     , new VideoMode { Type = "videomode_720p", Width = 1280, Height = 720, FieldRate = 24.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
			VideoModes.Add("720P_2500_SMPTE296"     , new VideoMode { Type = "videomode_720p", Width = 1280, Height = 720, FieldRate = 25.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
			VideoModes.Add("720P_2997_SMPTE296"     , new VideoMode { Type = "videomode_720p", Width = 1280, Height = 720, FieldRate = 29.97, AspectRatio = 0.0, Order = VideoOrder.Progressive });
			VideoModes.Add("720P_3000_SMPTE296"     , new VideoMode { Type = "videomode_720p", Width = 1280, Height = 720, FieldRate = 30.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
			VideoModes.Add("720P_5000_SMPTE296"     , new VideoMode { Type = "videomode_720p", Width = 1280, Height = 720, FieldRate = 50.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
			VideoModes.Add("720P_5994_SMPTE296"     , new VideoMode { Type = "videomode_720p", Width = 1280, Height = 720, FieldRate = 59.94, AspectRatio = 0.0, Order = VideoOrder.Progressive });
			VideoModes.Add("720P_6000_SMPTE296"     , new VideoMode { Type = "videomode_720p", Width = 1280, Height = 720, FieldRate = 60.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
			VideoModes.Add("1035I_5994_SMPTE260"    , new VideoMode { Type = "videomode_1035i", Width = 1920, Height = 1035, FieldRate = 59.94, AspectRatio = 0.0, Order = VideoOrder.Interlaced });
			VideoModes.Add("1035I_6000_SMPTE260"    , new VideoMode { Type = "videomode_1035i", Width = 1920, Height = 1035, FieldRate = 60.00, AspectRatio = 0.0, Order = VideoOrder.Interlaced });
			// The SMPTE295 and SMPTE274 names for 1080I at 50 map to identical values.
			VideoModes.Add("1080I_5000_SMPTE295"    , new VideoMode { Type = "videomode_1080i", Width = 1920, Height = 1080, FieldRate = 50.00, AspectRatio = 0.0, Order = VideoOrder.Interlaced });
			VideoModes.Add("1080I_5000_SMPTE274"    , new VideoMode { Type = "videomode_1080i", Width = 1920, Height = 1080, FieldRate = 50.00, AspectRatio = 0.0, Order = VideoOrder.Interlaced });
			VideoModes.Add("1080I_5994_SMPTE274"    , new VideoMode { Type = "videomode_1080i", Width = 1920, Height = 1080, FieldRate = 59.94, AspectRatio = 0.0, Order = VideoOrder.Interlaced });
			VideoModes.Add("1080I_6000_SMPTE274"    , new VideoMode { Type = "videomode_1080i", Width = 1920, Height = 1080, FieldRate = 60.00, AspectRatio = 0.0, Order = VideoOrder.Interlaced });
			// The PSF names are marked Progressive and carry the same values as the matching 1080P
			// names.
			VideoModes.Add("1080PSF_23976_SMPTE274" , new VideoMode { Type = "videomode_1080p", Width = 1920, Height = 1080, FieldRate = 23.976, AspectRatio = 0.0, Order = VideoOrder.Progressive });
		    VideoModes.Add("1080PSF_2400_SMPTE274"  , new VideoMode { Type = "videomode_1080p", Width = 1920, Height = 1080, FieldRate = 24.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
		    VideoModes.Add("1080PSF_2500_SMPTE274"  , new VideoMode { Type = "videomode_1080p", Width = 1920, Height = 1080, FieldRate = 25.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
		    VideoModes.Add("1080P_23976_SMPTE274"   , new VideoMode { Type = "videomode_1080p", Width = 1920, Height = 1080, FieldRate = 23.976, AspectRatio = 0.0, Order = VideoOrder.Progressive });
		    VideoModes.Add("1080P_2400_SMPTE274"    , new VideoMode { Type = "videomode_1080p", Width = 1920, Height = 1080, FieldRate = 24.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
		    VideoModes.Add("1080P_2500_SMPTE274"    , new VideoMode { Type = "videomode_1080p", Width = 1920, Height = 1080, FieldRate = 25.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
		    VideoModes.Add("1080P_2997_SMPTE274"    , new VideoMode { Type = "videomode_1080p", Width = 1920, Height = 1080, FieldRate = 29.97, AspectRatio = 0.0, Order = VideoOrder.Progressive });
		    VideoModes.Add("1080P_3000_SMPTE274"    , new VideoMode { Type = "videomode_1080p", Width = 1920, Height = 1080, FieldRate = 30.00, AspectRatio = 0.0, Order = VideoOrder.Progressive });
		}

		public static Dictionary<string, VideoMode> VideoModes
		{
			get
			{
				return videoModes;
			}
		}

		/// <summary>
		/// True only for modes made for USER_DEFINED or from a user definition.
		/// </summary>
		public bool IsUserDefined { get; private set; }
		public string Type { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		/// <summary>
		/// For user-defined modes this holds the frame rate parsed from the description.
		/// </summary>
		public double FieldRate { get; private set; }
		public double AspectRatio { get; private set; }
		public VideoOrder Order { get; private set; }

		/// <summary>
		/// Table hits return the shared instance, so repeated lookups give the same object.
		/// USER_DEFINED returns a new instance whose other properties are left at their defaults
		/// (Type null, Width 0). An unknown name returns null, matching is case-sensitive, and a
		/// null name throws from ContainsKey.
		/// </summary>
		public static VideoMode GetVideoMode(string mode)
		{
			if (mode == "USER_DEFINED")
			{
				return new VideoMode { IsUserDefined = true };
			}

			if (VideoModes.ContainsKey(mode))
			{
				return VideoModes[mode];
			}
			else
			{
				return null;
			}
		}

        /// <summary>
        /// Fields are width, height, rate and aspect, so "1920 1080 25 1.5" gives Width 1920,
        /// Height 1080, FieldRate 25 and AspectRatio 1.5. Fewer than four fields throw, extra
        /// fields are ignored, and a double space makes an empty token that fails to parse.
        /// </summary>
        public static VideoMode GetVideoModeFromUserDefinition(string userDefinedMode)
        {
            var uds = userDefinedMode.Split(new Char[] {' '});
            int w = 0;
            int h = 0;
            double framerate = 0;
            double aspectRatio = 0;

            w = Int32.Parse(uds[0]);
            h = Int32.Parse(uds[1]);
            // The invariant culture makes '.' the decimal separator whatever the machine locale
            // is.
            framerate = Double.Parse(uds[2], CultureInfo.InvariantCulture);
            aspectRatio = Double.Parse(uds[3], CultureInfo.InvariantCulture);
        
            // Order is always Progressive, whatever the description holds.
            return new VideoMode{IsUserDefined = true, Type = "videomode_userdefined", Width = w, Height = h, AspectRatio = aspectRatio, FieldRate = framerate, Order = VideoOrder.Progressive};
          }
    }
}
