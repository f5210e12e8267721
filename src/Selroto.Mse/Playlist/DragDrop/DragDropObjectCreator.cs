namespace Selroto.Mse.Playlist.DragDrop
{
	using System.Collections.Generic;
	using System;
	using System.Linq;
	using MseClient.Common;
	using Utilities.DragDrop;
	using System.Text;

	/// <summary>
	/// Contains logic for creating objects requird by drag/drop.
	/// </summary>
	public static class DragDropObjectCreator
	{
		/// <summary>
		/// Creates a PlaylistDragObject from a collection of playlist entries
		/// </summary>
		/// <param name="playlistEntries"></param>
		/// <param name="operation"></param>
		/// <param name="contentTypes">The different ways the DragObject will contain the entries. Can be Xml, Object or Path</param>
		/// <returns></returns>
		public static PlaylistDragObject PlaylistDragObjectFromEntries(this IEnumerable<PlaylistEntry> playlistEntries, DragDropOperation operation, DragObjectContent contentTypes)
		{
			// Taken from the whole input, so an entry excluded below can still supply the
			// playlist.
			var playlist = GetPlaylistFromEntries(playlistEntries);
			// Every drag entry shares this attribute map; the path is null when no entry has a
			// playlist.
			var attributes = new Dictionary<string, string>() {{"playlistpath", playlist != null ? playlist.Path : null}};
			// Checks which entries can be drag objects.
			var entries = DragObjectPredicates.AllowedEntriesInDragObject(playlistEntries);

			// No entries to drag
			if(entries == null || entries.Count == 0)
				return null;

            PlaylistDragObject dragObject = new PlaylistDragObject(playlist, operation);

			foreach (PlaylistEntry e in entries)
			{
				if((contentTypes & DragObjectContent.ObjectEntries) != 0)
					dragObject.Entries.Add(e);
				if ((contentTypes & DragObjectContent.Paths) != 0)
					dragObject.Paths.Add(new DragEntry(e.Path, e.DraggableType, attributes));
				if ((contentTypes & DragObjectContent.XmlEntries) != 0)
				{
					// The XML is fetched asynchronously, so the entry is added not ready and
					// becomes ready only when non-null XML arrives; on null XML it never becomes
					// ready.
					DragEntry de = new DragEntry(string.Empty, e.DraggableType, attributes);
					de.IsReady = false;
					// Requires each entry to have a playlist with a connection, unlike the
					// playlist lookup above.
					e.Playlist.MseConnection.MseConnectionModel.GetXml(e.Path, (path, xml) =>
					                                                           {
						                                                           if (xml != null)
						                                                           {
							                                                           de.Data = Encoding.UTF8.GetString(xml);
							                                                           de.IsReady = true;
						                                                           }
					                                                           }, false, -1);
					dragObject.XmlEntries.Add(de);
				}
			}
			return dragObject;
		}

		public static PlaylistDragObject PlaylistDragObjectFromEntries(this IEnumerable<PlaylistEntry> playlistEntries, DragDropOperation operation)
		{
			// Includes entries, paths and XML.
			return PlaylistDragObjectFromEntries(playlistEntries, operation, DragObjectContent.All);
		}

		/// <summary>
		/// Finds any Playlist object in a collection of PlaylistEntries.
		/// Takes the Playlist for the first entry that has one.
		/// </summary>
		/// <param name="entries"></param>
		/// <returns></returns>
		private static Playlist GetPlaylistFromEntries(IEnumerable<PlaylistEntry> entries)
		{
            if (entries == null)
                return null;
            
			foreach (PlaylistEntry entry in entries)
			{
				if (entry.Playlist != null)
					return entry.Playlist;
			}
			return null;
		}
	}
}
