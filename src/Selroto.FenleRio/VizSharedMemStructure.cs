/*
 * Declares the managed mirror of a status block read from shared memory. Field order, types and
 * marshaling sizes must match the native layout, since each field's offset follows from those
 * before it.
 */
using Selroto.Utilities;
using System.Linq;
using Selroto.FenleRio.Client;
using System.Runtime.InteropServices;

namespace Selroto.FenleRio
{
    struct Constants
    {
        /// <summary>
        /// Character counts of the fixed inline string buffers below; changing one shifts every
        /// later field.
        /// </summary>
        public const int SysidLen = 1024;
        public const int VersLen = 128;
        public const int SceneLen = 1024; // Structure read from shared memory
    };

    /// <summary>
    /// Pack 8 aligns each ulong to 8 bytes: the fields before TextureMemoryFree take 28 bytes, so
    /// it lands at offset 32 after 4 padding bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct SystemCharacteristics
    {
        public ushort ReadyForConnect;
        public ushort OnAir;
        public ushort ConnectedToDb;
        public ushort Genlock;
        public float CurrentFrameRate;
        /// <summary>
        /// Marshaled as exactly 8 inline bytes rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1)]
        public byte[] VideoIn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1)]
        public byte[] Clip;
        public ulong TextureMemoryFree;
        public uint RetraceCounter;
        public uint BlockVersion;
        public uint VizVersion; // INT 10.1, 10.2, 11...
        public ushort Post;
        public ushort IsNle;
        public ushort ComputerType;
        public ushort Pad;
        /// <summary>
        /// Pad ends at offset 60, so 4 more padding bytes put this field at offset 64.
        /// </summary>
        public ulong TextureMemoryTotal;
        /// <summary>
        /// Fixed inline buffers of SizeConst characters; the marshaler reads each one up to its
        /// first null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SysidLen)]
        public string SystemId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.VersLen)]
        public string VizVersionStr;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SceneLen)]
        public string SceneFront;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SceneLen)]
        public string SceneMid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SceneLen)]
        public string SceneBack;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SceneLen)]
        public string SceneEditorFront;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SceneLen)]
        public string SceneEditorMid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SceneLen)]
        public string SceneEditorBack;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SceneLen)]
        public string ScenePostFront;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SceneLen)]
        public string ScenePostMid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.SceneLen)]
        public string ScenePostBack;
    }
}
