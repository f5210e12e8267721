/*
 * Read-only view of a parsed path-tree node: its path, children, modification time and folder
 * flags.
 */
using System;
using System.Collections.Generic;

namespace Selroto.FenleRio.Interfaces
{
    public interface IVizDetail
    {
        string Path { get; }

        IList<IVizDetail> Items { get; }

        DateTime LastModifiedDateTime { get; }

        bool HasSubFolders { get; }

        bool IsFolder { get; }
    }
}
