using System.Collections.Generic;

namespace Selroto.Browsing.Core.Interfaces
{
  /// <summary>
  /// A browsable item that can load its children.
  /// </summary>
  public interface IFolder : IEntry
  {
    /// <summary>
    /// Load our children, possibly from a structure just given to us; this method gets called whenever new data is needed.
    /// </summary>
    /// <param name="context">The context in which the current request is made.</param>
    /// <returns>Child items</returns>
    ICollection<IEntry> Refresh(IRefreshContext context);
  }
}
