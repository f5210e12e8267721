/*
 * Basic shape of any browsable item: a title, last-update time and path.
 */
using System;

namespace Selroto.Browsing.Core.Interfaces
{
  public interface IEntry
  {
    string Title { get; }
    DateTime LastUpdated { get; }
    string Path { get; }
  }
}
