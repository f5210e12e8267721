/*
 * Builds sample browse data: Refresh returns three folders whose children are generated on demand,
 * followed by jpg entries found in subfolders of the shared pictures folder. Each folder's
 * GenerateFunc is assigned before the list is returned, and must be set before that folder's
 * Refresh is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Core.Models
{
  public sealed class DummyRootFolder : Folder
  {
    public DummyRootFolder() { Title = "Dummy data"; }

    public override ICollection<IEntry> Refresh(IRefreshContext context)
    {
      // Takes on the requested path as this folder's own Path.
      Path = context.Path;
      // Character codes 65 to 67 give the titles Folder A, Folder B and Folder C.
      var folders = Generate<DummyFolder>(Enumerable.Range(65, 3).Select(n => "Folder " + (char)n)).ToList();
      // Each iteration has its own folder variable, so every lambda names entries after its own
      // folder; for example Folder B yields folders I, II, III and entries Entry B1 to Entry B3.
      foreach (var folder in folders)
      {
        // ReSharper disable once AccessToModifiedClosure
        folder.GenerateFunc =
          () =>
          Generate<Folder>(Enumerable.Range(1, 3).Select(n => new string('I', n))).Concat<IEntry>(
            Generate<DummyEntry>(Enumerable.Range(1, 3).Select(n => "Entry " + folder.Title.Substring(folder.Title.Length - 1) + n)));
      }
      // Dummy folders come first, picture entries after them.
      var res = folders.Cast<IEntry>().ToList();
      res.AddRange(GenerateRootEntries());
      return res;
    }

    /// <summary>
    /// Lazy: each enumeration creates new T objects with only Title set.
    /// </summary>
    private static IEnumerable<T> Generate<T>(IEnumerable<string> titles) where T : Entry, new()
    {
      return titles.Select(title => new T { Title = title });
    }

    private static IEnumerable<IEntry> GenerateRootEntries()
    {
      // Only files one directory level below the pictures folder are found, and the extension
      // match is case-sensitive, so .JPG files are skipped.
      return Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures))
        .SelectMany(dir => Directory.GetFiles(dir)
                              .Where(file => (System.IO.Path.GetExtension(file) ?? string.Empty).EndsWith("jpg")),
                    (dir, file) => new DummyEntry
                                  {
                                    Title = System.IO.Path.GetFileNameWithoutExtension(file),
                                    LastUpdated = File.GetLastWriteTime(file),
                                    Path = file,
                                    ThumbnailUri = new Uri(file)
                                  });
    }

    private class DummyFolder : Folder
    {
      public Func<IEnumerable<IEntry>> GenerateFunc { private get; set; }

      /// <summary>
      /// Builds a new child list from GenerateFunc on every call.
      /// </summary>
      public override ICollection<IEntry> Refresh(IRefreshContext context) { return GenerateFunc().ToList(); }
    }

    private class DummyEntry : Entry, IThumbnailUri { public Uri ThumbnailUri { get; set; } }
  }
}
