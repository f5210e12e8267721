using System.Collections.Generic;
using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Core.Models
{
  /// <summary>
  /// The base folder has no children. Each Refresh returns a new empty list, so callers may modify
  /// it.
  /// </summary>
  public class Folder : Entry, IFolder
  {
    /// <summary>
    /// Load our children, possibly from a structure just given to us; this method gets called everytime that Refresh is invoked.
    /// </summary>
    /// <param name="context">The context in which the current request is made.</param>
    /// <returns>Child items</returns>
    public virtual ICollection<IEntry> Refresh(IRefreshContext context) { return new List<IEntry>(); }
  }
}
