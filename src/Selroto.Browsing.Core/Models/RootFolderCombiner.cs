/*
 * Groups several root folders under one titled folder whose children are exactly the folders
 * passed to Add.
 */
using System.Collections.Generic;
using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Core.Models
{
  public sealed class RootFolderCombiner : Folder
  {
    private readonly ICollection<IEntry> rootFolders = new List<IEntry>();

    public RootFolderCombiner(string title) { Title = title; }

    /// <summary>
    /// Returns the internal list itself, so changes made by callers alter this folder's children.
    /// </summary>
    public override ICollection<IEntry> Refresh(IRefreshContext context) { return rootFolders; }

    public void Add(params IFolder[] newFolders)
    {
      // No duplicate check: a folder added twice is listed twice.
      foreach (IFolder newFolder in newFolders)
        rootFolders.Add(newFolder);
    }
  }
}
