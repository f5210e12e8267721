using System;

namespace Selroto.Utilities.DragDrop
{
    /// <summary>
    /// Bit flags, so operations combine; None must stay zero for HasOperation and the fallback in
    /// OperationFromString.
    /// </summary>
    [Flags]
    public enum DragDropOperation { None = 0, Copy = 0x1, Move = 0x2, Reference = 0x4, Insert = 0x8 };
}
