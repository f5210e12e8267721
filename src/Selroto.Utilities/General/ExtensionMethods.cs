using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;

namespace Selroto.Utilities.General
{
	public static class ExtensionMethods
	{
		#region Collections

		/// <summary>
		/// Converts list of strings to a comma-seperated string
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public static string CommaText( this ICollection<string> list )
		{
			return string.Join( ",", list.ToArray() );
		}

		/// <summary>
		/// Converts a Dictionary of string,string to a comma-seperated string
		/// </summary>
		/// <param name="dict"></param>
		/// <returns></returns>
		public static string CommaText( this IDictionary<string,string> dict )
		{
			var list = new List<string>();
			foreach ( var keyValuePair in dict )
			{
				// KeyValuePair formats as "[key, value]", so the result reads like "[a, 1],[b,
				// 2]".
				list.Add( keyValuePair.ToString() );
			}
			return string.Join( ",", list.ToArray() );
		}

		/// <summary>
		/// Converts a list of strings to a slash-separated string
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public static string SlashText( this ICollection<string> list )
		{
			return string.Join( "/", list.ToArray() );
		}

		public static string GetLastPathLevel( this string path )
		{
			if( string.IsNullOrEmpty(path) )
			{
				return string.Empty;
			}
			var i = path.LastIndexOf( '/' );
			if ( i >= 0 )
			{
				return path.Substring( i + 1 );
			}
			return path;
		}

		/// <summary>
		/// Removes last path components, for ex. path "/a/b/c" -> "/a/b".
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string RemoveLastPathLevel( this string path )
		{
			var i = path.LastIndexOf( '/' );

			// '/' not found or is first char
			if( i < 1 )
			{
				return string.Empty;
			}

			// is last char
			if (i == (path.Length - 1))
			{
				// Searches backwards from the character before the trailing slash, so "/a/b/"
				// gives "/a" and "a/" gives an empty string.
				i = path.LastIndexOf('/', i - 1, i);
				if( i < 0 )
				{
					return string.Empty;
				}
			}
			return path.Substring(0, i);
		}

		/// <summary>
		/// Adds path (of folder object such as album) to another path (such as pool).
		/// Always starts the resulting path with '/'.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="toAdd"></param>
		/// <returns></returns>
		public static string AddPath(this string path, string toAdd)
		{
			if( string.IsNullOrEmpty(path) )
			{
				if (!string.IsNullOrEmpty(toAdd))
				{
					return toAdd.StartsWith("/") ? toAdd : "/" + toAdd;
				}
				return "/";
			}
			if (string.IsNullOrEmpty(toAdd))
			{
				return path.StartsWith("/") ? path : "/" + path;
			}

			// Exactly one slash joins two non-empty parts: "a/" + "/b" gives "a/b", "a" + "b"
			// gives "a/b". Here the start of path is kept unchanged.
			if( path.EndsWith("/") )
			{
				return toAdd.StartsWith("/") ? path + toAdd.Substring(1) : path + toAdd;
			}
			return toAdd.StartsWith("/") ? path + toAdd : path + "/" + toAdd;
		}

		/// <summary>
		/// Splits path into its elements
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string[] GetPathElements(this string path)
		{
			// Empty entries are dropped, so "/a//b/" gives ["a", "b"].
			return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Returns the slash seperated section after the '*'.<br></br>
		/// For ex. apply on "pool name*folder1/folder2/album" will return "folder1/folder2/album"
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string GetPoolObjectPath(this string path)
		{
			if (path == null)
			{
				return string.Empty;
			}
			// Without a '*', LastIndexOf gives -1, so the whole path is kept, minus its leading
			// and trailing slashes.
			return path.Substring(path.LastIndexOf('*') + 1).Trim('/');
		}

		/// <summary>
		/// Returns the last element of the path (can be album or folder), or empty string if path is null or empty.<br></br>
		/// ex: "B2B*/A/B/C" will return "C"
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string GetPoolObjectName( this string path )
		{
			if( string.IsNullOrEmpty( path ) )
			{
				return string.Empty;
			}
			// If there is neither '*' nor '/', -1 + 1 selects the whole string. A trailing slash
			// yields an empty name.
			return path.Substring( path.LastIndexOfAny(new[] {'*', '/' }) + 1 );
		}

		public static string GetPoolName( this string path )
		{
			var ret = string.Empty;
			if ( !string.IsNullOrEmpty( path ))
			{
				var index = path.IndexOf( '*' );
				// Requiring index > 0 means a path starting with '*' has an empty pool name.
				if( index > 0 )
				{
					ret = path.Substring( 0, index );
				}
			}
			return ret;
		}
		#endregion

		public static IEnumerable<MethodInfo> GetMethodInfosWithAttribute(this Type type, Type attributeType)
		{
			return type.GetMethods().Where(method => method.GetCustomAttributes(attributeType, false).FirstOrDefault() != null);
		}

		/// <summary>
		/// Enumeration stops at the first match. Returns -1 if nothing matched.
		/// </summary>
		public static int Position<T>(this IEnumerable<T> collection, Func<T, bool> predicate)
		{
			int indx = 0;
			foreach (T obj in collection)
			{
				if (predicate(obj))
				{
					return indx;
				}
				indx++;
			}
			return -1;
		}

		public static int ReplaceFirst<T>(this Collection<T> collection, T newObj, Func<T, bool> predicate)
		{
			// Only the first matching item is replaced. Returns its index, or -1 if nothing
			// matched.
			var count = collection.Count;
			for (var indx = 0; indx < count; indx ++ )
			{
				var obj = collection[indx];
				if (predicate(obj))
				{
					collection[indx] = newObj;
					return indx;
				}
			}
			return -1;
		}

		public static void ForEach<T>(this IEnumerable<T> elms, Action<T> action)
		{
			foreach (var elm in elms)
			{
				action(elm);
			}
		}
		public static string ReadTextResourceFile(this Type type, string resourceFileName)
		{
			using (var stream = type.GetResourceStream(resourceFileName))
			{
				using( var reader = new StreamReader( stream ) )
				{
					return reader.ReadToEnd();
				}
			}
		}

		public static Stream GetResourceStream(this Type type, string resourceFileName)
		{
			// The name is looked up relative to the namespace of the given type.
			var stream = type.Assembly.GetManifestResourceStream(type, resourceFileName);
			if (stream != null)
			{
				return stream;
			}

			throw new ArgumentException("Didn't find resource : " + resourceFileName + Environment.NewLine +
							"Available resources : " + Environment.NewLine + string.Join(Environment.NewLine, type.Assembly.GetManifestResourceNames()));
		}

		public static bool IsNullOrZeroLength(this Array buffer)
		{
			return buffer == null || buffer.Length == 0;
		}

		public static bool ContainsSearchString(this string input, string searchString)
	 {
			if (string.IsNullOrEmpty(input))
		 {
				return false;
			}
			return input.IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase) >= 0;
		}


		public static bool StartsWithSearchString(this string input, string searchString)
		{
			if (string.IsNullOrEmpty(input))
			{
				return false;
			}
			return input.StartsWith(searchString, StringComparison.CurrentCultureIgnoreCase);
		}

		public static IPAddress ToIpAddress(this string host)
		{
			IPAddress ipAddress;
			// Literal addresses are returned without a DNS lookup.
			if (!IPAddress.TryParse(host, out ipAddress))
			{
				var ipAddresses = Dns.GetHostAddresses(host);
				// prefer IPv4 but if it is not available, choose the first.
				ipAddress = ipAddresses.Where(address => address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault() ?? ipAddresses[0];
			}
			return ipAddress;
		}

	 public static string ToDebugId(this object obj)
	 {
		 if (obj != null)
		 {
			 return string.Format("{0}:{1}", obj.GetType().Name, obj.GetHashCode());
		 }
		 return "null";
	 }

		public static string ToOnOffString(this bool value)
		{
			return value ? "ON" : "OFF";
		}

		public static string EscapeXml(this string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return s;
			}
			// Text with nothing to escape is returned as the same instance.
			return SecurityElement.Escape(s);
		}

		public static string GetAssemblyFileVersion(this Assembly assembly)
		{
			return assembly == null || assembly.Location == null ?
						 string.Empty :
						 FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
		}

		public static TimeCode ToTimeCode(this TimeSpan timespan, double framesPerSecond)
		{
			return new TimeCode(timespan, framesPerSecond);
		}

		public static string ToHumanReadableDateTime(this DateTime dateTime, CultureInfo culture, string timeFormat = "t")
		{
			var today = DateTime.Today;
	 // Any time from today's midnight onwards, future ones included, shows only the time.
	 if (today <= dateTime)
	 {
		 return dateTime.ToString(timeFormat, culture);
	 }
			// This covers everything from yesterday's midnight up to today's midnight.
			if (today.AddDays(-1) <= dateTime)
			{
				return "Yesterday";
			}
			// Dates from midnight seven days back up to yesterday show the culture's weekday name.
			if (today.AddDays(-7) <= dateTime)
			{
				return culture.DateTimeFormat.DayNames[(int)dateTime.DayOfWeek];
			}

			var str = dateTime.ToString("m", culture);
			// The year is appended only for earlier calendar years, so older dates in the current
			// year show just month and day.
			if (dateTime.Year < today.Year)
			{
				str += " " + dateTime.ToString("yyyy");
			}
			return str;
		}
	}
}
