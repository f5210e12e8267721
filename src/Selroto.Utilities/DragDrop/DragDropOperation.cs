/*
 * Combinable drag drop operation flags; Both is Copy plus Move, and All sets every defined bit.
 */
using System;

namespace Selroto.Utilities.DragDrop
{
    [Flags]
    public enum DragDropOperation { None = 0, Copy = 0x1, Move = 0x2, Reference = 0x4, Insert = 0x8, Link = 0x10, Template = 0x20, Rename = 0x40, Transpose = 0x80, Both = Copy | Move, All = 0xFF };
}
