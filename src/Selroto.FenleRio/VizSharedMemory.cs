/*
 * Reads the status of running engine instances from the named memory-mapped file ENGINE_STATUS.
 * GetEngineStatus takes the first Int32 as a byte length and divides it by the marshalled size of
 * SystemCharacteristics to get the record count. It then marshals each record and converts it with
 * GetInstanceStatus into a VizInstanceStatus. OpenExisting throws when no such mapping exists.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace Selroto.FenleRio
{
    public class VizSharedMemory
    {
        public static List<VizInstanceStatus> GetEngineStatus()
        {
            var result = new List<VizInstanceStatus>();

            using (var sharedMem = MemoryMappedFile.OpenExisting("ENGINE_STATUS"))
            {
                var systemCharacteristicsSize = Marshal.SizeOf(typeof(SystemCharacteristics));
                using (var stream = sharedMem.CreateViewStream())
                {
                    var reader = new BinaryReader(stream);
                    // Integer division drops a trailing partial record, so a length worth 2.5
                    // records gives two.
                    var systemCount = reader.ReadInt32() / systemCharacteristicsSize;
                    for (var i = 0; i < systemCount; i++)
                    {
                        var systemCharacteristicsBytes = reader.ReadBytes(systemCharacteristicsSize);
                        // Pinning keeps the byte array at a fixed address while PtrToStructure
                        // copies it. The handle is freed after each record.
                        var handle = GCHandle.Alloc(systemCharacteristicsBytes, GCHandleType.Pinned);
                        var systemCharacteristics = (SystemCharacteristics)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(SystemCharacteristics));
                        result.Add(GetInstanceStatus(i, systemCharacteristics));
                        handle.Free();
                    }
                }
            }
            
            return result;
        }

        private static VizInstanceStatus GetInstanceStatus(int gpuIndex, SystemCharacteristics status)
        {
            return new VizInstanceStatus
            {
                GPUIndex = gpuIndex,
                Genlock = status.Genlock,
                Port = status.ReadyForConnect,
                ConnectedToDb = status.ConnectedToDb == 1, 
                MaxFrameRate = status.CurrentFrameRate,
                IsOnAir = status.OnAir == 1,
                IsInPostrenderMode = status.Post == 1,
                SystemId = status.SystemId,
                VizVersionStr = status.VizVersionStr,
                SceneFront = status.SceneFront,
                SceneMid = status.SceneMid,
                SceneBack = status.SceneBack,
                EditorFront = status.SceneEditorFront,
                EditorMid = status.SceneEditorMid,
                EditorBack = status.SceneEditorBack,
                PostFront = status.ScenePostFront,
                PostMid = status.ScenePostMid,
                PostBack = status.ScenePostBack,
            };
        }
    }
}
