/*
 * Declares fixed-size opaque value types that represent native C++ objects in memory, so managed
 * code can hold them inline and pass pointers to them into native routines. Each type fixes only
 * its total byte size through StructLayout. The single long field gives every type 8-byte
 * alignment, and all remaining bytes stay unnamed. Only the 8-byte block has operations, and both
 * simply forward raw pointers to Module1 routines.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#region Structures

/// <summary>
/// Here Size equals the long field, so no undeclared bytes follow it. Unlike every larger block, it
/// carries no UnsafeValueType mark.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8
{
    /// <summary>
    /// Opaque 8-byte slot that managed code never reads directly. All access goes through the
    /// pointer helpers below.
    /// </summary>
    private long _storage;

    /// <summary>
    /// Copies one block into another by handing both pointers to Module1.AssignAik, so the copy
    /// semantics are those of the native routine. Neither pointer is checked for null here, so
    /// callers must pass the addresses of live blocks.
    /// </summary>
    public static unsafe void CopyFrom(NativeBlock8* target, NativeBlock8* source)
    {
        Module1.AssignAik(target, source);
    }

    /// <summary>
    /// Passes the block to Module1.DestroyAik for teardown. Nothing here records that it already
    /// ran, so calling it twice on the same block repeats the native call.
    /// </summary>
    public static unsafe void Destroy(NativeBlock8* target)
    {
        Module1.DestroyAik(target);
    }
}

/// <summary>
/// Size 116 reserves 116 bytes per instance, though only the first 8 are declared as a field. The
/// other 108 bytes have no name, so managed code can reach them only through pointers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 116)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock116
{
    /// <summary>
    /// As in every block below, this field gives the struct 8-byte alignment and at least one
    /// member. Its value has no meaning to managed code.
    /// </summary>
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 118)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock118
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 120)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock120
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 124)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock124
{
    private long _storage;
}

/// <summary>
/// Block sizes are neither sorted nor multiples of 8: this one is 28 bytes and a later one is 19.
/// Each size is used exactly as written.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock28
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 142)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock142
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 146)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock146
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 30)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock30
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 158)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock158
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 159)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock159
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 161)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock161
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 31)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock31
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 33)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock33
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 35)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock35
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock36
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 37)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock37
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 38)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock38
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 39)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock39
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock40
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 41)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock41
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 42)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock42
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 43)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock43
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock44
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 45)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock45
{
    private long _storage;
}

/// <summary>
/// At 19 bytes this is the smallest block. It is still larger than the 8-byte field, which the Size
/// argument must not undercut.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 19)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock19
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 46)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock46
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock47
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock48
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 49)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock49
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 50)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock50
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 51)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock51
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock52
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 53)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock53
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 54)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock54
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 55)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock55
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock56
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 57)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock57
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 59)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock59
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 60)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock60
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 61)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock61
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 62)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock62
{
    private long _storage;
}

/// <summary>
/// The last block follows the same pattern: 63 bytes made of an 8-byte field plus 55 undeclared
/// bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 63)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock63
{
    private long _storage;
}

#endregion
