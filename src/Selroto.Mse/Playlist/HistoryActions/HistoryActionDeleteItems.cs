using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.History;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Model;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Playlist.HistoryActions
{
	/// <summary>
	/// Undoable deletion of playlist entries. Paths, parent paths and previous-sibling names are
	/// captured at construction, because the entries no longer exist by the time Undo runs.
	/// </summary>
	internal class HistoryActionDeleteItems : IHistoryAction
	{
		// ## Private Fields
		private readonly MseConnection mse;
		private readonly List<Entry> entries = new List<Entry>();
		private readonly int totalNum;

		// ## Construction
		/// <summary>
		/// Instantiates a new <see cref="HistoryActionDeleteItems"/> and extract the
		/// information needed to perform the undo/redo operation. This means blessing
		/// the information out of the groups and entries of the playlist, and caches
		/// it in this gimmick.
		/// </summary>
		public HistoryActionDeleteItems(IEnumerable<PlaylistEntry> entriesToDelete)
		{
			if (null == entriesToDelete)
				throw new NullReferenceException("The entriesToDelete enum was null. That is a programming error.");

			// Materialises the sequence once so the later checks and grouping do not enumerate the
			// caller's source more than once.
			IList<PlaylistEntry> entriesList = entriesToDelete as IList<PlaylistEntry> ?? entriesToDelete.ToList();

			PlaylistEntry aPlaylistEntry = entriesList.FirstOrDefault();
			if (null == aPlaylistEntry)
				throw new InvalidOperationException("An UndoRedoDeleteItems action is instantiated with 0 items to delete. Should not happen.");

			// The connection is taken from the first entry, so all entries are assumed to belong
			// to the same connection.
			mse = aPlaylistEntry.Playlist.MseConnection;
			totalNum = Playlist.CountTotal(entriesList);

			// our final list of entries to delete need to be sorted by the index of their parent and the index itself
			foreach (var grouped in entriesList.GroupBy(e => e.Parent).OrderBy(newGrouped => newGrouped.Key.Index))
			{
				foreach (var e in grouped.OrderBy(el => el.Index))
				{
					entries.Add(new Entry(e));
				}
			}
		}

		// ## public interface member
		public string Label
		{
			get
			{
				// The singular label depends on the entry count, while the plural uses totalNum
				// from Playlist.CountTotal. The two counts can differ when entries contain
				// children.
				return entries.Count == 1 ? "Delete 1 Item" : ("Delete " + totalNum + " Items");
			}
		}

		public void Do()
		{
			foreach (var entry in entries) // redo simply removes the items once again
			{
				// The XML is fetched just before removal and arrives through a callback. Undo can
				// only restore entries whose XML has been delivered; entries still empty are
				// skipped there.
				entry.LoadXml();
				mse.RemovePath(entry.Path, false);
			}
		}

		public void Undo()
		{
			var renamedEntries = new Collection<Playlist.RenameInfo>();
			foreach (var entry in entries)
			{
				string modifiedEntryXml = entry.EntryXml;
				// Entries whose XML was never received are skipped rather than restored empty.
				if (string.IsNullOrEmpty(modifiedEntryXml)) continue;

				var p = entry.Playlist;
				if (null == p || p.IsDisposed)
				{
					AppLog.Warning("Can't undo deletion of entries because the original playlist does not exist anymore");
					// Once the playlist has been collected or disposed, no later entry can be
					// restored either, so the loop stops instead of continuing.
					break;
				}
				// PrepareNewEntryXml may rename the entry to avoid a clash. Each rename is
				// recorded so later siblings can follow it.
				modifiedEntryXml = p.PrepareNewEntryXml(modifiedEntryXml, renamedEntries);

				var siblingName = entry.SiblingName;
				// Index 0 has no sibling name, so it is inserted as the parent's first child.
				if (string.IsNullOrEmpty(siblingName))
				{
					mse.InsertChildFirst(entry.ParentPath, modifiedEntryXml);
				}
				else
				{
					// this entry should have a sibling. In nearly all cases that is true.
					// we need to redefine the sibling name, in case the entry or a parent entry has been renamed
					var siblingInfo = renamedEntries.FirstOrDefault(e => e.OldName == siblingName);
					// RenameInfo is a struct, so "not found" shows up as the default value rather
					// than null.
					if (!siblingInfo.Equals(default(Playlist.RenameInfo))) { siblingName = siblingInfo.NewName; }
					mse.InsertChildAt(entry.ParentPath, modifiedEntryXml, siblingName, false);
				}
			}

			// should it happen, issue some warnings
			foreach (var info in renamedEntries) { AppLog.Warning("During undo, the restored entry \"" + info.OldName + "\" was renamed to \"" + info.NewName + "\""); }
		}

		// ## private helpers
		/// <summary>
		/// Small structure used to cache information and states for the undo/redo
		/// operation.
		/// </summary>
		private class Entry : IComparer<Entry>
		{
			// ## construction
			public Entry(PlaylistEntry entry)
			{
				mse = entry.Playlist.MseConnection;
				Path = entry.Path;
				Index = entry.Index;
				ParentPath = entry.Parent.Path;
				// Only a non-first entry records its predecessor's name, which Undo later uses as
				// the insertion anchor.
				if (Index > 0) { SiblingName = ((PlaylistEntry)entry.PreviousSibling).Name; }
				// Held weakly so the history does not keep a closed playlist alive; Playlist
				// returns null once it has been collected.
				playlist = new WeakReference<Playlist>(entry.Playlist);
			}

			public string Path { get; private set; }

			public string EntryXml { get; private set; }

			public string ParentPath { get; private set; }

			public string SiblingName { get; private set; }

			public Playlist Playlist { get { Playlist p; return playlist.TryGetTarget(out p) ? p : null; } }

			private int Index { get; set; }

			public void LoadXml() { mse.GetXmlAt(Path, OnGotXml); }

			public int Compare(Entry x, Entry y) { return x.Index.CompareTo(y.Index); }

			private void OnGotXml(string path, byte[] xml)
			{
				if (null != xml)
					EntryXml = System.Text.Encoding.UTF8.GetString(xml);
			}

			// ## pivate fields
			private readonly MseConnection mse;
			private readonly WeakReference<Playlist> playlist;
		}
	}
}
