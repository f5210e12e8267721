/*
 * Flags for drag contents; All (7) is the union of the single bits 1, 2 and 4.
 */
using System;
using System.Windows;

namespace Selroto.Mse.Playlist.DragDrop
{
    [Flags]
    public enum DragObjectContent
    {
        None         = 0x000,
        ObjectEntries= 0x001,
        Paths        = 0x002,
        XmlEntries   = 0x004,
        All          = 0x007
    }
}
