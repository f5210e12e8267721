using System;
using System.Collections.Generic;

namespace Selroto.Browsing.Core.Interfaces
{
  /// <summary>
  /// Implemented by folders that can rebuild the chain of folders above the entry at the context
  /// path.
  /// </summary>
  public interface ICanGetAncestors
  {
    /// <summary>
    /// Get current ancestors
    /// </summary>
    /// <param name="refreshContext">The current refresh context.</param>
    /// <param name="entry">The entry correlating to the <see cref="IRefreshContext.Path"/>.</param>
    /// <returns>All ancestory folders in order of specificity; get elements by Pop() until it's exhausted</returns>
    /// <exception cref="ArgumentNullException">If refreshContext is <value>null</value></exception>
    /// <remarks>
    /// The retrieval should take place withoud modifying the state of the outer scope.<br/>
    /// If arguments and/or external states are incorrectly tied to each other, an exception <b>SHOULD</b> be thrown.<br/>
    /// <br/>
    /// The returned stack <b>MUST</b> state the first returned ancestor first.<br/>
    /// It <b>MUST</b> state the root folder (or root of all folders if more than one qualify for the current path) last.<br/>
    /// However, the returned stack <b>MUST NOT</b> contain <paramref name="entry"/> within itself if it returns non-<value>null</value>.
    /// </remarks>
    Stack<IFolder> GetAncestors(IRefreshContext refreshContext, out IEntry entry);
  }
}
