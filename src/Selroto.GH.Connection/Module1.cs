internal partial class Module1 {
    /// <summary>
    /// Takes the 8-byte slot at the start of a TAO.DwTarget and returns its contents as an sbyte
    /// pointer, then leaves the slot zeroed. Unlike the later Release methods, the parameter here
    /// is the target type itself, not a NativeHandles wrapper.
    /// </summary>
    internal static unsafe sbyte* ReleaseRawDwValue(TAO.DwTarget* handle) {
        // The slot is read as a 64-bit integer whatever type is pointed to, so the handle must
        // point at 8 or more readable and writable bytes. A null handle is dereferenced here
        // without any check.
        long p = *(long*)handle;
        *(long*)handle = 0L;
        // The slot was cleared before this return, so the caller now holds the only copy. A second
        // call on the same handle reads the 0 written above and returns a null pointer.
        return (sbyte*)p;
    }
    /// <summary>
    /// Returns the pointer from nmz as it is, with no check or conversion, so any rule about null
    /// or ownership belongs to nmz alone.
    /// </summary>
    internal static unsafe short* GetNativeShortPointer() {
        return nmz();
    }
    /// <summary>
    /// Returns the same pointer-to-pointers value it was given, null included, and neither reads
    /// nor writes anything through it.
    /// </summary>
    internal static unsafe sbyte** PassThroughBytePointers(sbyte** _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Moves a TAO.WyTarget pointer out of a WyHandle: it copies the first 8 bytes and then zeroes
    /// them, so responsibility for the pointer passes from the handle to the caller.
    /// </summary>
    internal static unsafe TAO.WyTarget* ReleaseWyTarget(NativeHandles.WyHandle* handle) {
        // The read has to happen before the clear below; in the other order this method would
        // always return null.
        long p = *(long*)handle;
        *(long*)handle = 0L;
        // Trace: if the handle holds pointer P, this returns P and the handle then holds 0, so
        // calling again returns a null TAO.WyTarget pointer.
        return (TAO.WyTarget*)p;
    }
    /// <summary>
    /// Does the reverse of ReleaseWyTarget. It stores the pointer in the handle's first 8 bytes and
    /// overwrites the old value without reading it, so a pointer still needed must first be taken
    /// out with ReleaseWyTarget.
    /// </summary>
    internal static unsafe NativeHandles.WyHandle* AttachWyTarget(NativeHandles.WyHandle* handle, TAO.WyTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        // Returning the same handle lets the caller attach and pass it on in one expression.
        // AttachWyTarget(h, P) followed by ReleaseWyTarget(h) gives back P.
        return handle;
    }
    /// <summary>
    /// Uses the same take-and-clear steps as ReleaseWyTarget, for a VizDatabaseBlock.HQLEngineError
    /// held in its own handle type.
    /// </summary>
    internal static unsafe VizDatabaseBlock.HQLEngineError* ReleaseHQLEngineError(NativeHandles.HQLEngineErrorHandle* handle) {
        // The read and the clear are two separate plain memory operations, not one atomic
        // exchange, so threads that share a handle must order their calls themselves.
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.HQLEngineError*)p;
    }
    /// <summary>
    /// Stores an HQLEngineError pointer in the handle. Passing null leaves the handle in the same
    /// zero state that a release produces.
    /// </summary>
    internal static unsafe NativeHandles.HQLEngineErrorHandle* AttachHQLEngineError(NativeHandles.HQLEngineErrorHandle* handle, VizDatabaseBlock.HQLEngineError* _Ptr) {
        *(long*)handle = (long)_Ptr;
        // Returns the handle it was given, not the stored pointer, so chained calls keep working
        // with the handle.
        return handle;
    }
    /// <summary>
    /// Treats only the first 8 bytes of a Record8Bytes97 as the pointer slot; nothing else in the
    /// record is read or changed.
    /// </summary>
    internal static unsafe TAO.WxTarget* ReleaseWxTarget(NativeHandles.Record8Bytes97* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WxTarget*)p;
    }
    /// <summary>
    /// Pairs with ReleaseWxTarget. An attach followed by a release leaves the record zeroed and
    /// returns the attached pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes97* AttachWxTarget(NativeHandles.Record8Bytes97* handle, TAO.WxTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Zeroes the CantGetNextFileNameHandle slot after copying it out, so the handle no longer
    /// refers to the object.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetNextFileName* ReleaseCantGetNextFileName(NativeHandles.CantGetNextFileNameHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetNextFileName*)p;
    }
    /// <summary>
    /// Writes the pointer without checking the old value, so an earlier pointer in this slot is
    /// lost unless it was released first.
    /// </summary>
    internal static unsafe NativeHandles.CantGetNextFileNameHandle* AttachCantGetNextFileName(NativeHandles.CantGetNextFileNameHandle* handle, VizDatabaseBlock.CantGetNextFileName* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the TAO.WwTarget pointer out of a Record8Bytes84. If the record is already zero, for
    /// example just after a release, the result is null.
    /// </summary>
    internal static unsafe TAO.WwTarget* ReleaseWwTarget(NativeHandles.Record8Bytes84* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WwTarget*)p;
    }
    /// <summary>
    /// Places a TAO.WwTarget pointer in the record's first 8 bytes; the pointer becomes a 64-bit
    /// value through the cast to long.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes84* AttachWwTarget(NativeHandles.Record8Bytes84* handle, TAO.WwTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// After this call the caller owns the CantGetFragmentID pointer, and the handle is empty until
    /// something is attached again.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetFragmentID* ReleaseCantGetFragmentID(NativeHandles.CantGetFragmentIDHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetFragmentID*)p;
    }
    /// <summary>
    /// The handle must be writable for 8 bytes. A null handle causes a fault on the store, with no
    /// check first.
    /// </summary>
    internal static unsafe NativeHandles.CantGetFragmentIDHandle* AttachCantGetFragmentID(NativeHandles.CantGetFragmentIDHandle* handle, VizDatabaseBlock.CantGetFragmentID* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes80 carries the TAO.WvTarget pointer. Reading it clears it, so each stored value
    /// comes out once.
    /// </summary>
    internal static unsafe TAO.WvTarget* ReleaseWvTarget(NativeHandles.Record8Bytes80* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WvTarget*)p;
    }
    /// <summary>
    /// Setting Wv after an earlier attach with no release in between replaces the first pointer;
    /// only the second can then be released.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes80* AttachWvTarget(NativeHandles.Record8Bytes80* handle, TAO.WvTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns whatever was last attached to this CantGetAttributeIDHandle, or null if it was
    /// released or never filled.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetAttributeID* ReleaseCantGetAttributeID(NativeHandles.CantGetAttributeIDHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetAttributeID*)p;
    }
    /// <summary>
    /// Attaching and then releasing the same CantGetAttributeID pointer returns it unchanged; this
    /// method changes no bits.
    /// </summary>
    internal static unsafe NativeHandles.CantGetAttributeIDHandle* AttachCantGetAttributeID(NativeHandles.CantGetAttributeIDHandle* handle, VizDatabaseBlock.CantGetAttributeID* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Empties a Record8Bytes83 of its TAO.WuTarget pointer. The 0 written back is what a later
    /// release reads as null.
    /// </summary>
    internal static unsafe TAO.WuTarget* ReleaseWuTarget(NativeHandles.Record8Bytes83* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WuTarget*)p;
    }
    /// <summary>
    /// Chainable store of a TAO.WuTarget pointer, counterpart to ReleaseWuTarget.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes83* AttachWuTarget(NativeHandles.Record8Bytes83* handle, TAO.WuTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantGetFileUnitID; the caller must deal with the returned pointer,
    /// because the handle keeps no copy.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetFileUnitID* ReleaseCantGetFileUnitID(NativeHandles.CantGetFileUnitIDHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetFileUnitID*)p;
    }
    /// <summary>
    /// Overwrites the handle's slot in a single 8-byte store and returns the handle.
    /// </summary>
    internal static unsafe NativeHandles.CantGetFileUnitIDHandle* AttachCantGetFileUnitID(NativeHandles.CantGetFileUnitIDHandle* handle, VizDatabaseBlock.CantGetFileUnitID* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// WtHandle version of the release steps: read the 8-byte slot, zero it, and return it cast to
    /// TAO.WtTarget.
    /// </summary>
    internal static unsafe TAO.WtTarget* ReleaseWtTarget(NativeHandles.WtHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WtTarget*)p;
    }
    /// <summary>
    /// Fills a WtHandle. Both the release and the attach treat the slot as a long, so their casts
    /// must match.
    /// </summary>
    internal static unsafe NativeHandles.WtHandle* AttachWtTarget(NativeHandles.WtHandle* handle, TAO.WtTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Removes the FileIDAlreadyOpen pointer from its handle. Two releases in a row give the
    /// pointer and then null.
    /// </summary>
    internal static unsafe VizDatabaseBlock.FileIDAlreadyOpen* ReleaseFileIDAlreadyOpen(NativeHandles.FileIDAlreadyOpenHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.FileIDAlreadyOpen*)p;
    }
    /// <summary>
    /// Puts a FileIDAlreadyOpen pointer into the handle, replacing whatever was there.
    /// </summary>
    internal static unsafe NativeHandles.FileIDAlreadyOpenHandle* AttachFileIDAlreadyOpen(NativeHandles.FileIDAlreadyOpenHandle* handle, VizDatabaseBlock.FileIDAlreadyOpen* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Same take-and-clear for a WsHandle holding a TAO.WsTarget.
    /// </summary>
    internal static unsafe TAO.WsTarget* ReleaseWsTarget(NativeHandles.WsHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WsTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WsTarget pointer. The handle passed in is also the return value, with no copy
    /// made.
    /// </summary>
    internal static unsafe NativeHandles.WsHandle* AttachWsTarget(NativeHandles.WsHandle* handle, TAO.WsTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the FileIDNotOpen pointer out of its handle. A handle that is already zero gives null,
    /// and no error is raised.
    /// </summary>
    internal static unsafe VizDatabaseBlock.FileIDNotOpen* ReleaseFileIDNotOpen(NativeHandles.FileIDNotOpenHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.FileIDNotOpen*)p;
    }
    /// <summary>
    /// Writes a FileIDNotOpen pointer into the handle's first 8 bytes without reading the old
    /// value.
    /// </summary>
    internal static unsafe NativeHandles.FileIDNotOpenHandle* AttachFileIDNotOpen(NativeHandles.FileIDNotOpenHandle* handle, VizDatabaseBlock.FileIDNotOpen* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// WrHandle release: copy the pointer, clear the slot, and return the copy as a TAO.WrTarget
    /// pointer.
    /// </summary>
    internal static unsafe TAO.WrTarget* ReleaseWrTarget(NativeHandles.WrHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WrTarget*)p;
    }
    /// <summary>
    /// Pairs with ReleaseWrTarget; the value attached here is exactly what the next release
    /// returns.
    /// </summary>
    internal static unsafe NativeHandles.WrHandle* AttachWrTarget(NativeHandles.WrHandle* handle, TAO.WrTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Clears the FileIDNotFoundHandle slot after reading it, so the handle cannot return the same
    /// pointer twice.
    /// </summary>
    internal static unsafe VizDatabaseBlock.FileIDNotFound* ReleaseFileIDNotFound(NativeHandles.FileIDNotFoundHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.FileIDNotFound*)p;
    }
    /// <summary>
    /// Attaches a FileIDNotFound pointer; passing null makes the handle look just as it does after
    /// a release.
    /// </summary>
    internal static unsafe NativeHandles.FileIDNotFoundHandle* AttachFileIDNotFound(NativeHandles.FileIDNotFoundHandle* handle, VizDatabaseBlock.FileIDNotFound* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Only the leading 8 bytes of Record8Bytes73 are used here, as the TAO.WqTarget slot.
    /// </summary>
    internal static unsafe TAO.WqTarget* ReleaseWqTarget(NativeHandles.Record8Bytes73* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WqTarget*)p;
    }
    /// <summary>
    /// Stores into that same leading slot, which keeps this method in step with ReleaseWqTarget.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes73* AttachWqTarget(NativeHandles.Record8Bytes73* handle, TAO.WqTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantCloseFile. Callers that only want to look at the pointer must not use
    /// this, because it empties the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantCloseFile* ReleaseCantCloseFile(NativeHandles.CantCloseFileHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantCloseFile*)p;
    }
    /// <summary>
    /// Replaces the CantCloseFileHandle contents with the given pointer and returns the handle.
    /// </summary>
    internal static unsafe NativeHandles.CantCloseFileHandle* AttachCantCloseFile(NativeHandles.CantCloseFileHandle* handle, VizDatabaseBlock.CantCloseFile* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the TAO.WpTarget pointer out of a Record8Bytes119 and zeroes the slot.
    /// </summary>
    internal static unsafe TAO.WpTarget* ReleaseWpTarget(NativeHandles.Record8Bytes119* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WpTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WpTarget pointer in the Record8Bytes119 slot. An earlier value is not released,
    /// only overwritten.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes119* AttachWpTarget(NativeHandles.Record8Bytes119* handle, TAO.WpTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantOpenUpdateUnit pointer and leaves its handle at 0.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantOpenUpdateUnit* ReleaseCantOpenUpdateUnit(NativeHandles.CantOpenUpdateUnitHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantOpenUpdateUnit*)p;
    }
    /// <summary>
    /// Attaches a CantOpenUpdateUnit pointer so that a later release can give it back.
    /// </summary>
    internal static unsafe NativeHandles.CantOpenUpdateUnitHandle* AttachCantOpenUpdateUnit(NativeHandles.CantOpenUpdateUnitHandle* handle, VizDatabaseBlock.CantOpenUpdateUnit* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes120 release: one read, one zeroing write, and a cast to TAO.WoTarget.
    /// </summary>
    internal static unsafe TAO.WoTarget* ReleaseWoTarget(NativeHandles.Record8Bytes120* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WoTarget*)p;
    }
    /// <summary>
    /// Writes a TAO.WoTarget pointer; the 64-bit cast keeps the full pointer value in the slot.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes120* AttachWoTarget(NativeHandles.Record8Bytes120* handle, TAO.WoTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantOpenWrite pointer out of its handle. The handle no longer refers to it
    /// afterwards.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantOpenWrite* ReleaseCantOpenWrite(NativeHandles.CantOpenWriteHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantOpenWrite*)p;
    }
    /// <summary>
    /// Fills a CantOpenWriteHandle; the pointer is stored as is and is neither checked nor copied.
    /// </summary>
    internal static unsafe NativeHandles.CantOpenWriteHandle* AttachCantOpenWrite(NativeHandles.CantOpenWriteHandle* handle, VizDatabaseBlock.CantOpenWrite* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Empties a Record8Bytes118 of its TAO.WnTarget pointer.
    /// </summary>
    internal static unsafe TAO.WnTarget* ReleaseWnTarget(NativeHandles.Record8Bytes118* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WnTarget*)p;
    }
    /// <summary>
    /// Counterpart store for TAO.WnTarget. The handle must not be null, since it is written to with
    /// no check.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes118* AttachWnTarget(NativeHandles.Record8Bytes118* handle, TAO.WnTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantOpenTruncate, the same as the other VizDatabaseBlock release methods.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantOpenTruncate* ReleaseCantOpenTruncate(NativeHandles.CantOpenTruncateHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantOpenTruncate*)p;
    }
    /// <summary>
    /// Stores a CantOpenTruncate pointer; release it before attaching another if the old one is
    /// still needed.
    /// </summary>
    internal static unsafe NativeHandles.CantOpenTruncateHandle* AttachCantOpenTruncate(NativeHandles.CantOpenTruncateHandle* handle, VizDatabaseBlock.CantOpenTruncate* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Moves the TAO.WmTarget pointer out of a Record8Bytes116, leaving 0.
    /// </summary>
    internal static unsafe TAO.WmTarget* ReleaseWmTarget(NativeHandles.Record8Bytes116* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WmTarget*)p;
    }
    /// <summary>
    /// Puts a TAO.WmTarget pointer into the record's leading 8 bytes.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes116* AttachWmTarget(NativeHandles.Record8Bytes116* handle, TAO.WmTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantOpenCreate pointer held by the handle and clears the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantOpenCreate* ReleaseCantOpenCreate(NativeHandles.CantOpenCreateHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantOpenCreate*)p;
    }
    /// <summary>
    /// Attaches a CantOpenCreate pointer and returns the same handle for chaining.
    /// </summary>
    internal static unsafe NativeHandles.CantOpenCreateHandle* AttachCantOpenCreate(NativeHandles.CantOpenCreateHandle* handle, VizDatabaseBlock.CantOpenCreate* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes117 release for TAO.WlTarget; a zeroed record gives null.
    /// </summary>
    internal static unsafe TAO.WlTarget* ReleaseWlTarget(NativeHandles.Record8Bytes117* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WlTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WlTarget pointer, dropping the previous slot value.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes117* AttachWlTarget(NativeHandles.Record8Bytes117* handle, TAO.WlTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantOpenRead; after it the handle reads as empty.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantOpenRead* ReleaseCantOpenRead(NativeHandles.CantOpenReadHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantOpenRead*)p;
    }
    /// <summary>
    /// Attaches a CantOpenRead pointer; releasing it afterwards returns the same address.
    /// </summary>
    internal static unsafe NativeHandles.CantOpenReadHandle* AttachCantOpenRead(NativeHandles.CantOpenReadHandle* handle, VizDatabaseBlock.CantOpenRead* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// WkHandle release: read, zero, and cast to TAO.WkTarget.
    /// </summary>
    internal static unsafe TAO.WkTarget* ReleaseWkTarget(NativeHandles.WkHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WkTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WkTarget pointer in the WkHandle's 8-byte slot.
    /// </summary>
    internal static unsafe NativeHandles.WkHandle* AttachWkTarget(NativeHandles.WkHandle* handle, TAO.WkTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the TimeOut pointer out of its handle. Because the slot is cleared, a repeated call
    /// returns null.
    /// </summary>
    internal static unsafe VizDatabaseBlock.TimeOut* ReleaseTimeOut(NativeHandles.TimeOutHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.TimeOut*)p;
    }
    /// <summary>
    /// Puts a TimeOut pointer in the handle without looking at what was there before.
    /// </summary>
    internal static unsafe NativeHandles.TimeOutHandle* AttachTimeOut(NativeHandles.TimeOutHandle* handle, VizDatabaseBlock.TimeOut* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Empties a Record8Bytes78 of its TAO.WjTarget pointer.
    /// </summary>
    internal static unsafe TAO.WjTarget* ReleaseWjTarget(NativeHandles.Record8Bytes78* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WjTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WjTarget pointer, the mirror of ReleaseWjTarget.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes78* AttachWjTarget(NativeHandles.Record8Bytes78* handle, TAO.WjTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantDeleteUser pointer and leaves the handle zeroed, handing ownership to the
    /// caller.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantDeleteUser* ReleaseCantDeleteUser(NativeHandles.CantDeleteUserHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantDeleteUser*)p;
    }
    /// <summary>
    /// Attaches a CantDeleteUser pointer and returns the handle unchanged in identity.
    /// </summary>
    internal static unsafe NativeHandles.CantDeleteUserHandle* AttachCantDeleteUser(NativeHandles.CantDeleteUserHandle* handle, VizDatabaseBlock.CantDeleteUser* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// WiHandle release for TAO.WiTarget, using the same read-then-zero order as the others.
    /// </summary>
    internal static unsafe TAO.WiTarget* ReleaseWiTarget(NativeHandles.WiHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WiTarget*)p;
    }
    /// <summary>
    /// Writes a TAO.WiTarget pointer into the WiHandle.
    /// </summary>
    internal static unsafe NativeHandles.WiHandle* AttachWiTarget(NativeHandles.WiHandle* handle, TAO.WiTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantSetUserStatus pointer out of its handle and clears the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetUserStatus* ReleaseCantSetUserStatus(NativeHandles.CantSetUserStatusHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetUserStatus*)p;
    }
    /// <summary>
    /// Stores a CantSetUserStatus pointer; the old value in the slot is discarded.
    /// </summary>
    internal static unsafe NativeHandles.CantSetUserStatusHandle* AttachCantSetUserStatus(NativeHandles.CantSetUserStatusHandle* handle, VizDatabaseBlock.CantSetUserStatus* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// WhHandle release; the result is null if nothing was attached since the last release.
    /// </summary>
    internal static unsafe TAO.WhTarget* ReleaseWhTarget(NativeHandles.WhHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WhTarget*)p;
    }
    /// <summary>
    /// Attaches a TAO.WhTarget pointer to a WhHandle.
    /// </summary>
    internal static unsafe NativeHandles.WhHandle* AttachWhTarget(NativeHandles.WhHandle* handle, TAO.WhTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantSetUserRights.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetUserRights* ReleaseCantSetUserRights(NativeHandles.CantSetUserRightsHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetUserRights*)p;
    }
    /// <summary>
    /// Fills a CantSetUserRightsHandle and returns it.
    /// </summary>
    internal static unsafe NativeHandles.CantSetUserRightsHandle* AttachCantSetUserRights(NativeHandles.CantSetUserRightsHandle* handle, VizDatabaseBlock.CantSetUserRights* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// WgHandle release, moving the TAO.WgTarget pointer to the caller.
    /// </summary>
    internal static unsafe TAO.WgTarget* ReleaseWgTarget(NativeHandles.WgHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WgTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WgTarget pointer; a later ReleaseWgTarget returns exactly this value.
    /// </summary>
    internal static unsafe NativeHandles.WgHandle* AttachWgTarget(NativeHandles.WgHandle* handle, TAO.WgTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantSetUserPassWord pointer and zeroes the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetUserPassWord* ReleaseCantSetUserPassWord(NativeHandles.CantSetUserPassWordHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetUserPassWord*)p;
    }
    /// <summary>
    /// Attaches a CantSetUserPassWord pointer with no check on the handle's previous content.
    /// </summary>
    internal static unsafe NativeHandles.CantSetUserPassWordHandle* AttachCantSetUserPassWord(NativeHandles.CantSetUserPassWordHandle* handle, VizDatabaseBlock.CantSetUserPassWord* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// WfHandle release for TAO.WfTarget.
    /// </summary>
    internal static unsafe TAO.WfTarget* ReleaseWfTarget(NativeHandles.WfHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WfTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WfTarget pointer in the WfHandle slot.
    /// </summary>
    internal static unsafe NativeHandles.WfHandle* AttachWfTarget(NativeHandles.WfHandle* handle, TAO.WfTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantSetUserFullName; the caller now holds the only reference.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetUserFullName* ReleaseCantSetUserFullName(NativeHandles.CantSetUserFullNameHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetUserFullName*)p;
    }
    /// <summary>
    /// Attaches a CantSetUserFullName pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantSetUserFullNameHandle* AttachCantSetUserFullName(NativeHandles.CantSetUserFullNameHandle* handle, VizDatabaseBlock.CantSetUserFullName* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// WeHandle release: read the slot, zero it, and return it as TAO.WeTarget.
    /// </summary>
    internal static unsafe TAO.WeTarget* ReleaseWeTarget(NativeHandles.WeHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WeTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WeTarget pointer; a null value makes the handle look released.
    /// </summary>
    internal static unsafe NativeHandles.WeHandle* AttachWeTarget(NativeHandles.WeHandle* handle, TAO.WeTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantSetUserNickName pointer out of its handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetUserNickName* ReleaseCantSetUserNickName(NativeHandles.CantSetUserNickNameHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetUserNickName*)p;
    }
    /// <summary>
    /// Fills the CantSetUserNickNameHandle with the given pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantSetUserNickNameHandle* AttachCantSetUserNickName(NativeHandles.CantSetUserNickNameHandle* handle, VizDatabaseBlock.CantSetUserNickName* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// WdHandle release for TAO.WdTarget.
    /// </summary>
    internal static unsafe TAO.WdTarget* ReleaseWdTarget(NativeHandles.WdHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WdTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WdTarget pointer and returns the same WdHandle.
    /// </summary>
    internal static unsafe NativeHandles.WdHandle* AttachWdTarget(NativeHandles.WdHandle* handle, TAO.WdTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantSetUserGroupID.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetUserGroupID* ReleaseCantSetUserGroupID(NativeHandles.CantSetUserGroupIDHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetUserGroupID*)p;
    }
    /// <summary>
    /// Attaches a CantSetUserGroupID pointer, overwriting the old one.
    /// </summary>
    internal static unsafe NativeHandles.CantSetUserGroupIDHandle* AttachCantSetUserGroupID(NativeHandles.CantSetUserGroupIDHandle* handle, VizDatabaseBlock.CantSetUserGroupID* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Empties a Record8Bytes123 of its TAO.WcTarget pointer.
    /// </summary>
    internal static unsafe TAO.WcTarget* ReleaseWcTarget(NativeHandles.Record8Bytes123* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WcTarget*)p;
    }
    /// <summary>
    /// Writes a TAO.WcTarget pointer into the Record8Bytes123 slot.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes123* AttachWcTarget(NativeHandles.Record8Bytes123* handle, TAO.WcTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantSaveUserCollection pointer and clears its handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSaveUserCollection* ReleaseCantSaveUserCollection(NativeHandles.CantSaveUserCollectionHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSaveUserCollection*)p;
    }
    /// <summary>
    /// Attaches a CantSaveUserCollection pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantSaveUserCollectionHandle* AttachCantSaveUserCollection(NativeHandles.CantSaveUserCollectionHandle* handle, VizDatabaseBlock.CantSaveUserCollection* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes113 release for TAO.WbTarget.
    /// </summary>
    internal static unsafe TAO.WbTarget* ReleaseWbTarget(NativeHandles.Record8Bytes113* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WbTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WbTarget pointer in the leading 8 bytes.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes113* AttachWbTarget(NativeHandles.Record8Bytes113* handle, TAO.WbTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantLoadUserCollection.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantLoadUserCollection* ReleaseCantLoadUserCollection(NativeHandles.CantLoadUserCollectionHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantLoadUserCollection*)p;
    }
    /// <summary>
    /// Fills a CantLoadUserCollectionHandle and returns it.
    /// </summary>
    internal static unsafe NativeHandles.CantLoadUserCollectionHandle* AttachCantLoadUserCollection(NativeHandles.CantLoadUserCollectionHandle* handle, VizDatabaseBlock.CantLoadUserCollection* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes110 release for TAO.WaTarget; a zero slot gives null.
    /// </summary>
    internal static unsafe TAO.WaTarget* ReleaseWaTarget(NativeHandles.Record8Bytes110* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.WaTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.WaTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes110* AttachWaTarget(NativeHandles.Record8Bytes110* handle, TAO.WaTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantGetUserStatus pointer out of its handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetUserStatus* ReleaseCantGetUserStatus(NativeHandles.CantGetUserStatusHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetUserStatus*)p;
    }
    /// <summary>
    /// Attaches a CantGetUserStatus pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantGetUserStatusHandle* AttachCantGetUserStatus(NativeHandles.CantGetUserStatusHandle* handle, VizDatabaseBlock.CantGetUserStatus* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes109 release for TAO.VzTarget.
    /// </summary>
    internal static unsafe TAO.VzTarget* ReleaseVzTarget(NativeHandles.Record8Bytes109* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VzTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VzTarget pointer, replacing any earlier one.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes109* AttachVzTarget(NativeHandles.Record8Bytes109* handle, TAO.VzTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantGetUserRights.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetUserRights* ReleaseCantGetUserRights(NativeHandles.CantGetUserRightsHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetUserRights*)p;
    }
    /// <summary>
    /// Fills a CantGetUserRightsHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantGetUserRightsHandle* AttachCantGetUserRights(NativeHandles.CantGetUserRightsHandle* handle, VizDatabaseBlock.CantGetUserRights* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes107 release for TAO.VyTarget.
    /// </summary>
    internal static unsafe TAO.VyTarget* ReleaseVyTarget(NativeHandles.Record8Bytes107* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VyTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VyTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes107* AttachVyTarget(NativeHandles.Record8Bytes107* handle, TAO.VyTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantGetUserNickName pointer and zeroes the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetUserNickName* ReleaseCantGetUserNickName(NativeHandles.CantGetUserNickNameHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetUserNickName*)p;
    }
    /// <summary>
    /// Attaches a CantGetUserNickName pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantGetUserNickNameHandle* AttachCantGetUserNickName(NativeHandles.CantGetUserNickNameHandle* handle, VizDatabaseBlock.CantGetUserNickName* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes108 release for TAO.VxTarget.
    /// </summary>
    internal static unsafe TAO.VxTarget* ReleaseVxTarget(NativeHandles.Record8Bytes108* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VxTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VxTarget pointer and returns the record.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes108* AttachVxTarget(NativeHandles.Record8Bytes108* handle, TAO.VxTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantGetUserPassWord.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetUserPassWord* ReleaseCantGetUserPassWord(NativeHandles.CantGetUserPassWordHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetUserPassWord*)p;
    }
    /// <summary>
    /// Fills a CantGetUserPassWordHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantGetUserPassWordHandle* AttachCantGetUserPassWord(NativeHandles.CantGetUserPassWordHandle* handle, VizDatabaseBlock.CantGetUserPassWord* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes104 release for TAO.VwTarget.
    /// </summary>
    internal static unsafe TAO.VwTarget* ReleaseVwTarget(NativeHandles.Record8Bytes104* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VwTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VwTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes104* AttachVwTarget(NativeHandles.Record8Bytes104* handle, TAO.VwTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantGetUserFullName pointer out of its handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetUserFullName* ReleaseCantGetUserFullName(NativeHandles.CantGetUserFullNameHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetUserFullName*)p;
    }
    /// <summary>
    /// Attaches a CantGetUserFullName pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantGetUserFullNameHandle* AttachCantGetUserFullName(NativeHandles.CantGetUserFullNameHandle* handle, VizDatabaseBlock.CantGetUserFullName* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes105 release for TAO.VvTarget.
    /// </summary>
    internal static unsafe TAO.VvTarget* ReleaseVvTarget(NativeHandles.Record8Bytes105* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VvTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VvTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes105* AttachVvTarget(NativeHandles.Record8Bytes105* handle, TAO.VvTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantGetUserGroupID.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetUserGroupID* ReleaseCantGetUserGroupID(NativeHandles.CantGetUserGroupIDHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetUserGroupID*)p;
    }
    /// <summary>
    /// Fills a CantGetUserGroupIDHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantGetUserGroupIDHandle* AttachCantGetUserGroupID(NativeHandles.CantGetUserGroupIDHandle* handle, VizDatabaseBlock.CantGetUserGroupID* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes106 release for TAO.VuTarget.
    /// </summary>
    internal static unsafe TAO.VuTarget* ReleaseVuTarget(NativeHandles.Record8Bytes106* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VuTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VuTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes106* AttachVuTarget(NativeHandles.Record8Bytes106* handle, TAO.VuTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantGetUserID pointer and clears the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetUserID* ReleaseCantGetUserID(NativeHandles.CantGetUserIDHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetUserID*)p;
    }
    /// <summary>
    /// Attaches a CantGetUserID pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantGetUserIDHandle* AttachCantGetUserID(NativeHandles.CantGetUserIDHandle* handle, VizDatabaseBlock.CantGetUserID* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes72 release for TAO.VtTarget.
    /// </summary>
    internal static unsafe TAO.VtTarget* ReleaseVtTarget(NativeHandles.Record8Bytes72* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VtTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VtTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes72* AttachVtTarget(NativeHandles.Record8Bytes72* handle, TAO.VtTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantAddUser.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantAddUser* ReleaseCantAddUser(NativeHandles.CantAddUserHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantAddUser*)p;
    }
    /// <summary>
    /// Fills a CantAddUserHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantAddUserHandle* AttachCantAddUser(NativeHandles.CantAddUserHandle* handle, VizDatabaseBlock.CantAddUser* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes76 release for TAO.VsTarget.
    /// </summary>
    internal static unsafe TAO.VsTarget* ReleaseVsTarget(NativeHandles.Record8Bytes76* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VsTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VsTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes76* AttachVsTarget(NativeHandles.Record8Bytes76* handle, TAO.VsTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantDeleteGroup pointer out of its handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantDeleteGroup* ReleaseCantDeleteGroup(NativeHandles.CantDeleteGroupHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantDeleteGroup*)p;
    }
    /// <summary>
    /// Attaches a CantDeleteGroup pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantDeleteGroupHandle* AttachCantDeleteGroup(NativeHandles.CantDeleteGroupHandle* handle, VizDatabaseBlock.CantDeleteGroup* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes133 release for TAO.VrTarget.
    /// </summary>
    internal static unsafe TAO.VrTarget* ReleaseVrTarget(NativeHandles.Record8Bytes133* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VrTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VrTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes133* AttachVrTarget(NativeHandles.Record8Bytes133* handle, TAO.VrTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantSetGroupStatus.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetGroupStatus* ReleaseCantSetGroupStatus(NativeHandles.CantSetGroupStatusHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetGroupStatus*)p;
    }
    /// <summary>
    /// Fills a CantSetGroupStatusHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantSetGroupStatusHandle* AttachCantSetGroupStatus(NativeHandles.CantSetGroupStatusHandle* handle, VizDatabaseBlock.CantSetGroupStatus* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes132 release for TAO.VqTarget.
    /// </summary>
    internal static unsafe TAO.VqTarget* ReleaseVqTarget(NativeHandles.Record8Bytes132* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VqTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VqTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes132* AttachVqTarget(NativeHandles.Record8Bytes132* handle, TAO.VqTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantSetGroupRights pointer and zeroes the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetGroupRights* ReleaseCantSetGroupRights(NativeHandles.CantSetGroupRightsHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetGroupRights*)p;
    }
    /// <summary>
    /// Attaches a CantSetGroupRights pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantSetGroupRightsHandle* AttachCantSetGroupRights(NativeHandles.CantSetGroupRightsHandle* handle, VizDatabaseBlock.CantSetGroupRights* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes131 release for TAO.VpTarget.
    /// </summary>
    internal static unsafe TAO.VpTarget* ReleaseVpTarget(NativeHandles.Record8Bytes131* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VpTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VpTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes131* AttachVpTarget(NativeHandles.Record8Bytes131* handle, TAO.VpTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantSetGroupName.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetGroupName* ReleaseCantSetGroupName(NativeHandles.CantSetGroupNameHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetGroupName*)p;
    }
    /// <summary>
    /// Fills a CantSetGroupNameHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantSetGroupNameHandle* AttachCantSetGroupName(NativeHandles.CantSetGroupNameHandle* handle, VizDatabaseBlock.CantSetGroupName* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes130 release for TAO.VoTarget.
    /// </summary>
    internal static unsafe TAO.VoTarget* ReleaseVoTarget(NativeHandles.Record8Bytes130* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VoTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VoTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes130* AttachVoTarget(NativeHandles.Record8Bytes130* handle, TAO.VoTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantSetGroupID pointer out of its handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetGroupID* ReleaseCantSetGroupID(NativeHandles.CantSetGroupIDHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetGroupID*)p;
    }
    /// <summary>
    /// Attaches a CantSetGroupID pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantSetGroupIDHandle* AttachCantSetGroupID(NativeHandles.CantSetGroupIDHandle* handle, VizDatabaseBlock.CantSetGroupID* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes121 release for TAO.VnTarget.
    /// </summary>
    internal static unsafe TAO.VnTarget* ReleaseVnTarget(NativeHandles.Record8Bytes121* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VnTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VnTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes121* AttachVnTarget(NativeHandles.Record8Bytes121* handle, TAO.VnTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantSaveGroupCollection.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSaveGroupCollection* ReleaseCantSaveGroupCollection(NativeHandles.CantSaveGroupCollectionHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSaveGroupCollection*)p;
    }
    /// <summary>
    /// Fills a CantSaveGroupCollectionHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantSaveGroupCollectionHandle* AttachCantSaveGroupCollection(NativeHandles.CantSaveGroupCollectionHandle* handle, VizDatabaseBlock.CantSaveGroupCollection* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes111 release for TAO.VmTarget.
    /// </summary>
    internal static unsafe TAO.VmTarget* ReleaseVmTarget(NativeHandles.Record8Bytes111* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VmTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VmTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes111* AttachVmTarget(NativeHandles.Record8Bytes111* handle, TAO.VmTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantLoadGroupCollection pointer and clears the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantLoadGroupCollection* ReleaseCantLoadGroupCollection(NativeHandles.CantLoadGroupCollectionHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantLoadGroupCollection*)p;
    }
    /// <summary>
    /// Attaches a CantLoadGroupCollection pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantLoadGroupCollectionHandle* AttachCantLoadGroupCollection(NativeHandles.CantLoadGroupCollectionHandle* handle, VizDatabaseBlock.CantLoadGroupCollection* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes87 release for TAO.VlTarget.
    /// </summary>
    internal static unsafe TAO.VlTarget* ReleaseVlTarget(NativeHandles.Record8Bytes87* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VlTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VlTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes87* AttachVlTarget(NativeHandles.Record8Bytes87* handle, TAO.VlTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantGetGroupMemberCount.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetGroupMemberCount* ReleaseCantGetGroupMemberCount(NativeHandles.CantGetGroupMemberCountHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetGroupMemberCount*)p;
    }
    /// <summary>
    /// Fills a CantGetGroupMemberCountHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantGetGroupMemberCountHandle* AttachCantGetGroupMemberCount(NativeHandles.CantGetGroupMemberCountHandle* handle, VizDatabaseBlock.CantGetGroupMemberCount* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes90 release for TAO.VkTarget.
    /// </summary>
    internal static unsafe TAO.VkTarget* ReleaseVkTarget(NativeHandles.Record8Bytes90* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VkTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VkTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes90* AttachVkTarget(NativeHandles.Record8Bytes90* handle, TAO.VkTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantGetGroupStatus pointer out of its handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetGroupStatus* ReleaseCantGetGroupStatus(NativeHandles.CantGetGroupStatusHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetGroupStatus*)p;
    }
    /// <summary>
    /// Attaches a CantGetGroupStatus pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantGetGroupStatusHandle* AttachCantGetGroupStatus(NativeHandles.CantGetGroupStatusHandle* handle, VizDatabaseBlock.CantGetGroupStatus* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes89 release for TAO.VjTarget.
    /// </summary>
    internal static unsafe TAO.VjTarget* ReleaseVjTarget(NativeHandles.Record8Bytes89* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VjTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VjTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes89* AttachVjTarget(NativeHandles.Record8Bytes89* handle, TAO.VjTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantGetGroupRights.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetGroupRights* ReleaseCantGetGroupRights(NativeHandles.CantGetGroupRightsHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetGroupRights*)p;
    }
    /// <summary>
    /// Fills a CantGetGroupRightsHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantGetGroupRightsHandle* AttachCantGetGroupRights(NativeHandles.CantGetGroupRightsHandle* handle, VizDatabaseBlock.CantGetGroupRights* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes88 release for TAO.ViTarget.
    /// </summary>
    internal static unsafe TAO.ViTarget* ReleaseViTarget(NativeHandles.Record8Bytes88* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.ViTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.ViTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes88* AttachViTarget(NativeHandles.Record8Bytes88* handle, TAO.ViTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantGetGroupName pointer and zeroes the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetGroupName* ReleaseCantGetGroupName(NativeHandles.CantGetGroupNameHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetGroupName*)p;
    }
    /// <summary>
    /// Attaches a CantGetGroupName pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantGetGroupNameHandle* AttachCantGetGroupName(NativeHandles.CantGetGroupNameHandle* handle, VizDatabaseBlock.CantGetGroupName* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes86 release for TAO.VhTarget.
    /// </summary>
    internal static unsafe TAO.VhTarget* ReleaseVhTarget(NativeHandles.Record8Bytes86* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VhTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VhTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes86* AttachVhTarget(NativeHandles.Record8Bytes86* handle, TAO.VhTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantGetGroupID.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetGroupID* ReleaseCantGetGroupID(NativeHandles.CantGetGroupIDHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetGroupID*)p;
    }
    /// <summary>
    /// Fills a CantGetGroupIDHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantGetGroupIDHandle* AttachCantGetGroupID(NativeHandles.CantGetGroupIDHandle* handle, VizDatabaseBlock.CantGetGroupID* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes70 release for TAO.VgTarget.
    /// </summary>
    internal static unsafe TAO.VgTarget* ReleaseVgTarget(NativeHandles.Record8Bytes70* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VgTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VgTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes70* AttachVgTarget(NativeHandles.Record8Bytes70* handle, TAO.VgTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantAddGroup pointer out of its handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantAddGroup* ReleaseCantAddGroup(NativeHandles.CantAddGroupHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantAddGroup*)p;
    }
    /// <summary>
    /// Attaches a CantAddGroup pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantAddGroupHandle* AttachCantAddGroup(NativeHandles.CantAddGroupHandle* handle, VizDatabaseBlock.CantAddGroup* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes77 release for TAO.VfTarget.
    /// </summary>
    internal static unsafe TAO.VfTarget* ReleaseVfTarget(NativeHandles.Record8Bytes77* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VfTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VfTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes77* AttachVfTarget(NativeHandles.Record8Bytes77* handle, TAO.VfTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantDeleteKeyword.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantDeleteKeyword* ReleaseCantDeleteKeyword(NativeHandles.CantDeleteKeywordHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantDeleteKeyword*)p;
    }
    /// <summary>
    /// Fills a CantDeleteKeywordHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantDeleteKeywordHandle* AttachCantDeleteKeyword(NativeHandles.CantDeleteKeywordHandle* handle, VizDatabaseBlock.CantDeleteKeyword* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// VeHandle release for TAO.VeTarget.
    /// </summary>
    internal static unsafe TAO.VeTarget* ReleaseVeTarget(NativeHandles.VeHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VeTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VeTarget pointer in the VeHandle.
    /// </summary>
    internal static unsafe NativeHandles.VeHandle* AttachVeTarget(NativeHandles.VeHandle* handle, TAO.VeTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Returns the CantSetKeywordID pointer and clears the handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetKeywordID* ReleaseCantSetKeywordID(NativeHandles.CantSetKeywordIDHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetKeywordID*)p;
    }
    /// <summary>
    /// Attaches a CantSetKeywordID pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantSetKeywordIDHandle* AttachCantSetKeywordID(NativeHandles.CantSetKeywordIDHandle* handle, VizDatabaseBlock.CantSetKeywordID* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// VdHandle release for TAO.VdTarget.
    /// </summary>
    internal static unsafe TAO.VdTarget* ReleaseVdTarget(NativeHandles.VdHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VdTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VdTarget pointer in the VdHandle.
    /// </summary>
    internal static unsafe NativeHandles.VdHandle* AttachVdTarget(NativeHandles.VdHandle* handle, TAO.VdTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantSetKeyword.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantSetKeyword* ReleaseCantSetKeyword(NativeHandles.CantSetKeywordHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantSetKeyword*)p;
    }
    /// <summary>
    /// Fills a CantSetKeywordHandle.
    /// </summary>
    internal static unsafe NativeHandles.CantSetKeywordHandle* AttachCantSetKeyword(NativeHandles.CantSetKeywordHandle* handle, VizDatabaseBlock.CantSetKeyword* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes92 release for TAO.VcTarget.
    /// </summary>
    internal static unsafe TAO.VcTarget* ReleaseVcTarget(NativeHandles.Record8Bytes92* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VcTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VcTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes92* AttachVcTarget(NativeHandles.Record8Bytes92* handle, TAO.VcTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Takes the CantGetKeyword pointer out of its handle.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetKeyword* ReleaseCantGetKeyword(NativeHandles.CantGetKeywordHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetKeyword*)p;
    }
    /// <summary>
    /// Attaches a CantGetKeyword pointer.
    /// </summary>
    internal static unsafe NativeHandles.CantGetKeywordHandle* AttachCantGetKeyword(NativeHandles.CantGetKeywordHandle* handle, VizDatabaseBlock.CantGetKeyword* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes98 release for TAO.VbTarget.
    /// </summary>
    internal static unsafe TAO.VbTarget* ReleaseVbTarget(NativeHandles.Record8Bytes98* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VbTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VbTarget pointer.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes98* AttachVbTarget(NativeHandles.Record8Bytes98* handle, TAO.VbTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Take-and-clear for CantGetNextKeyword; a second call returns null.
    /// </summary>
    internal static unsafe VizDatabaseBlock.CantGetNextKeyword* ReleaseCantGetNextKeyword(NativeHandles.CantGetNextKeywordHandle* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (VizDatabaseBlock.CantGetNextKeyword*)p;
    }
    /// <summary>
    /// Fills a CantGetNextKeywordHandle and returns it.
    /// </summary>
    internal static unsafe NativeHandles.CantGetNextKeywordHandle* AttachCantGetNextKeyword(NativeHandles.CantGetNextKeywordHandle* handle, VizDatabaseBlock.CantGetNextKeyword* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
    /// <summary>
    /// Record8Bytes93 release for TAO.VaTarget. It uses the same read-then-zero order as every
    /// other release method here, so it too gives null on an empty record.
    /// </summary>
    internal static unsafe TAO.VaTarget* ReleaseVaTarget(NativeHandles.Record8Bytes93* handle) {
        long p = *(long*)handle;
        *(long*)handle = 0L;
        return (TAO.VaTarget*)p;
    }
    /// <summary>
    /// Stores a TAO.VaTarget pointer in the Record8Bytes93 slot, overwriting the old value.
    /// ReleaseVaTarget then returns this pointer and clears the slot.
    /// </summary>
    internal static unsafe NativeHandles.Record8Bytes93* AttachVaTarget(NativeHandles.Record8Bytes93* handle, TAO.VaTarget* _Ptr) {
        *(long*)handle = (long)_Ptr;
        return handle;
    }
}
