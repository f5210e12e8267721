using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selroto.Utilities.General;


namespace Selroto.Mse.Playlist
{
	/// <summary>
	/// Process-wide registry of playlists keyed by normalized path; at most one playlist per path.
	/// </summary>
	public class PlaylistPool
	{
		private readonly Dictionary<string, Playlist> playlistMap = new Dictionary<string, Playlist>();

		private static readonly PlaylistPool Instance = new PlaylistPool();

		private PlaylistPool()
		{
		}

		internal IEnumerable<Playlist> Playlists
		{
			get
			{
				// Returns the live value collection, so enumerating it while the pool is changed
				// throws.
				return playlistMap.Values;
			}
		}

		/// <summary>
		/// Return the single shared instance of this class.
		/// </summary>
		public static PlaylistPool GetInstance()
		{
			return Instance;
		}

		/// <summary>
		/// Clear the pool.
		/// </summary>
		public void Clear()
		{
			playlistMap.Clear();
		}

		/// <summary>
		/// Add a playlist to the pool.
		/// </summary>
		/// <param name="playlist">the playlist.</param>
		public void AddPlaylist( Playlist playlist )
		{
			if( playlist == null ) throw new ArgumentNullException( "playlist" );
			var path = playlist.Path;
			// Paths are normalized before use as keys, so "a/b/" and "/a/b" collide.
			if( String.IsNullOrEmpty( path ) ) throw new ArgumentNullException( "playlist", "The playlist path must not be null or empty" );
			path = NormalizePath( path );
			if( playlistMap.ContainsKey( path ) )
				throw new InvalidOperationException( "The PlaylistPool only supports one Playlist instance per VDOM path, and it already contains \""
					+ path + "\". You can make sure that the previous instance is removed (using RemovePlaylist); reuse it, instead of creating a new one; or "
					+ "leave the PlaylistPool out of your workflow." );
			// The duplicate check above guarantees this never overwrites an existing entry.
			playlistMap[path] = playlist;
		}

		/// <summary>
		/// Return the playlist for a given path.
		/// </summary>
		/// <param name="path">the path.</param>
		/// <returns>the playlist or <code>null</code></returns>
		public Playlist GetPlaylist( string path )
		{
			// A null path throws here from NormalizePath; unknown paths return null.
			path = NormalizePath( path );
			return playlistMap.ContainsKey( path ) ? playlistMap[path] : null;
		}

		/// <summary>
		/// Remove a playlist from the pool.
		/// </summary>
		/// <param name="path">the path.</param>
		public void RemovePlaylist( string path )
		{
			if( String.IsNullOrEmpty( path ) ) throw new ArgumentNullException( "path" );
			path = NormalizePath( path );
			// Removing an unknown path does nothing.
			if( playlistMap.ContainsKey( path ) ) playlistMap.Remove( path );
		}

		/// <summary>
		/// Find a playlist entry for a given path.
		/// </summary>
		/// <param name="path">the path.</param>
		/// <returns>the playlist entry or <code>null</code></returns>
		public PlaylistEntry FindPlaylistEntry( string path )
		{
			PlaylistGroup parentGroup;
			return FindPlaylistEntry( path, out parentGroup );
		}

		/// <summary>
		/// Find a playlist entry for a given path.
		/// </summary>
		/// <param name="path">the path.</param>
		/// <param name="parentGroup">the parent group.</param>
		/// <returns>the playlist entry or <code>null</code></returns>
		public PlaylistEntry FindPlaylistEntry( string path, out PlaylistGroup parentGroup )
		{
			// Walks the path: segments before "elements" form the playlist path, then each later
			// segment selects a child by name. Example: "/p/x/elements/g/e" finds playlist "/p/x",
			// then child "g", then "e" within it.
			var pathElements = path.GetPathElements();
			var currentPath = string.Empty;
			Playlist playlist = null;
			PlaylistEntry result = null;
			parentGroup = null;

			foreach( var pathElement in pathElements )
			{
				if( playlist != null )
				{
					// Within playlist
					if( result == null ) break; // Not found
					var nameToFind = pathElement;
					if( result is PlaylistGroup )
						parentGroup = result as PlaylistGroup;
					result = result.Elements.FirstOrDefault( e => e.Name == nameToFind );
				}
				else
				{
					if( pathElement == "elements" )
					{
						// Root element - the playlist itself
						playlist = PlaylistPool.GetInstance().GetPlaylist( currentPath );
						if( playlist == null ) return null; // Not found
						result = playlist.InvisibleRoot;
					}
					currentPath = currentPath + "/" + pathElement;
				}
			}
			// If no "elements" segment occurs, the result is null.
			return result;
		}

		/// <summary>
		/// This function dumps the state of the pool to a String.
		/// </summary>
		/// <returns>A string representation of the pool's current state.</returns>
		public string DumpPoolState()
		{
			var sb = new StringBuilder();
			foreach ( var pair in playlistMap )
			{
				sb.Append( pair.Key );
				sb.Append( ": " );
				sb.Append( pair.Value.Description );
				sb.Append( " (# elements: " + pair.Value.Elements.Count );
				sb.Append( ", path: " + pair.Value.Path );
				sb.Append( ", is active: " + pair.Value.IsActive );
				sb.Append( ", is complete: " + pair.Value.IsComplete );
				sb.Append( ", is read-only: " + pair.Value.IsReadOnly );
				sb.Append( ", playlist type: " + pair.Value.PlaylistType );
				sb.Append( ", playout type: " + pair.Value.PlayoutType );
				sb.Append( ", # selected items: " + pair.Value.SelectedItems.Count );
				sb.AppendLine( ")" );
			}

			return sb.ToString();
		}

		/// <summary>
		/// Removes trailing '/' characters and ensures that the path has a '/' at the beginning.
		/// </summary>
		/// <param name="path">The path to normalize</param>
		/// <returns>A normalized path.</returns>
		private static string NormalizePath( string path )
		{
			// Example: "a//b/" becomes "/a//b", then "/a/b"; a path made only of slashes becomes
			// empty.
			path = path.StartsWith( "/" ) ? path : "/" + path; // Have prefix '/'.
			path = path.TrimEnd( '/' ); // Remove traling slash.
			while( path.Contains( "//" ) ) path = path.Replace( "//", "/" ); // Remove all empty path element.

			return path;
		}
	}
}
