/*
 * Plain settable IEntry; Title and LastUpdated are virtual so subclasses can override them.
 */
using System;
using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Core.Models
{
  public class Entry : IEntry
  {
    public virtual string Title { get; set; }
    public virtual DateTime LastUpdated { get; set; }
    public string Path { get; set; } // real path
  }
}
