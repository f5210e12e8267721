/*
 * Checks two root folder types of the browsing core. The dummy root refreshes into three fixed
 * folders plus picture entries read from the machine's shared pictures folder. The combiner
 * returns the folders that were added to it. The first test writes real files under the shared
 * folder and deletes them in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Core.Models;
using Xunit;

namespace Selroto.Tests.BrowsingCore
{
  public class BrowsingCoreTests
  {
    [Fact]
    public void DummyRootFolderGivesThreeFoldersWithChildrenAndTheSharedPictures()
    {
      var pictures = Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures);
      // An empty path means the platform gives no shared pictures folder. ThrowsAny accepts
      // ArgumentException or any subtype of it.
      if (pictures.Length == 0)
      {
        // Mono has no shared pictures folder: as documented, Refresh then throws.
        Assert.ThrowsAny<ArgumentException>(() => new DummyRootFolder().Refresh(new RefreshContext()));
        return;
      }
      // A GUID-named sub-folder keeps runs apart, and lets the finally block delete only what this
      // test made.
      var sub = Path.Combine(pictures, "selroto-test-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(sub);
      File.WriteAllText(Path.Combine(sub, "shot.jpg"), "x");
      // The assertions expect shot.jpg to be listed and this upper-case .JPG file to be left out.
      File.WriteAllText(Path.Combine(sub, "skip.JPG"), "x");
      try
      {
        var entries = new DummyRootFolder().Refresh(new RefreshContext());
        var folders = entries.OfType<IFolder>().ToList();
        Assert.Equal(new[] { "Folder A", "Folder B", "Folder C" }, folders.Select(f => f.Title));
        // folders[1] is Folder B. Its children start with I, II and III, followed by its three B
        // entries.
        var children = folders[1].Refresh(new RefreshContext()).Select(e => e.Title).ToList();
        Assert.Equal(new[] { "I", "II", "III", "Entry B1", "Entry B2", "Entry B3" }, children);
        var shot = entries.Where(e => !(e is IFolder)).Single(e => e.Title == "shot");
        Assert.Equal(new Uri(Path.Combine(sub, "shot.jpg")), ((IThumbnailUri)shot).ThumbnailUri);
        Assert.DoesNotContain(entries, e => e.Title == "skip");
      }
      finally { Directory.Delete(sub, true); }
    }

    [Fact]
    public void RootFolderCombinerGivesTheFoldersAddedToIt()
    {
      var combiner = new RootFolderCombiner("All");
      var a = new Folder { Title = "a" };
      var b = new Folder { Title = "b" };
      // a is added twice. The assertion expects the duplicate to be kept, in the order given.
      combiner.Add(a, b, a);
      Assert.Equal(new IEntry[] { a, b, a }, combiner.Refresh(new RefreshContext()));
    }
  }
}
