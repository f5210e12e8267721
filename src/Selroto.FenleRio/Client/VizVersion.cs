/*
 * Extracts a version of two to four dot-separated numbers from a free-form string. VersionString
 * keeps the source from the match onward, so "Release 3.8.2 build" gives Version 3.8.2 and "3.8.2
 * build". Without a match, Version is null and VersionString is the whole source.
 */
using System;
using System.Text.RegularExpressions;
using Selroto.FenleRio.Interfaces;

namespace Selroto.FenleRio.Client {
	public class VizVersion : IVizVersion {
		private readonly Version version;
		private readonly string versionString;
		private readonly bool properVersionFormat;

		public VizVersion(string source) {
			var regex = new Regex("(\\d+\\.)(\\d+\\.)?(\\d+\\.)?(\\d+)");
			var match = regex.Match(source);
			properVersionFormat = match.Success;
			if (match.Success) {
				version = new Version(match.Value);
				versionString = source.Substring(match.Index);
			} else {
				versionString = source;
			}
		}

		public Version Version {
			get { return version; }
		}

		public string VersionString {
			get { return versionString; }
		}

		public bool ProperVersionFormat {
			get { return properVersionFormat; }
		}
	}
}
