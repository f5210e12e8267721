// Stand-in for the native classes and functions of the GH client library that Selroto.GH.Connection (the C++/CLI
// wrapper) uses: a result field, its row and column descriptions, a UUID and the session, laid out
// as plain blocks of unmanaged memory, and the native functions behind Module1. The GH session
// itself cannot be had here, so nothing makes a CVizDbI; fields and column descriptions are made by
// whoever plays the server (NewField, NewColumnInfo) and freed again with FreeField/FreeColumnInfo.
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// A native 16-byte UUID, in the byte order of <see cref="Guid.ToByteArray"/>.
/// </summary>
public unsafe struct CUUID
{
    internal fixed byte bytes[16];
}

/// <summary>
/// The typed value of a native field: the type code, the size of the value in bytes and the value
/// itself, which is null for a NULL field.
/// </summary>
public unsafe struct CVDBFieldBase
{
    internal int type;
    internal int size;
    internal void* value;
}

/// <summary>
/// A field of a result row. The base comes first, so a CVDBField* is also a CVDBFieldBase*.
/// </summary>
public struct CVDBField
{
    internal CVDBFieldBase field;
    internal CUUID rowId;
}

public struct CVDBRow
{
    public enum EState
    {
    }
}

/// <summary>
/// A result column: its id, the id of its table, the type code, the table name and the column name
/// (NUL-terminated UTF-8).
/// </summary>
public unsafe struct CVDBColumnInfo
{
    internal CUUID columnId;
    internal CUUID tableId;
    internal int dataType;
    internal sbyte* description;
    internal sbyte* name;
}

/// <summary>
/// A session of the native client (opaque).
/// </summary>
public struct CVizDbI
{
}

namespace msclr.interop
{
    /// <summary>
    /// Base of the marshalling contexts of msclr.
    /// </summary>
    public abstract class context_node_base
    {
    }
}

namespace Selroto.GH.Connection.Native
{
    /// <summary>
    /// The native functions the wrapper calls through Module1 (which derives from this class).
    /// </summary>
    public unsafe class NativeFunctions
    {
        private static readonly short* nmzSlot = (short*) Marshal.AllocHGlobal(sizeof(short));

        /// <summary>
        /// Native assignment of an 8-byte block.
        /// </summary>
        public static void AssignAik(void* target, void* source)
        {
            *(long*) target = *(long*) source;
        }

        /// <summary>
        /// Native destruction of an 8-byte block: it is left empty.
        /// </summary>
        public static void DestroyAik(void* target)
        {
            *(long*) target = 0L;
        }

        /// <summary>
        /// Compares two version numbers: negative, zero or positive.
        /// </summary>
        public static int CompareVersions(uint managed, uint native)
        {
            return managed.CompareTo(native);
        }

        /// <summary>
        /// The library's shared short slot.
        /// </summary>
        public static short* nmz()
        {
            return nmzSlot;
        }

        public static Guid ToGuid(CUUID* uuid)
        {
            var bytes = new byte[16];
            Marshal.Copy((IntPtr) uuid, bytes, 0, 16);
            return new Guid(bytes);
        }

        public static string ToManagedString(sbyte* text)
        {
            if (text == null)
            {
                return null;
            }
            int length = 0;
            while (text[length] != 0)
            {
                length++;
            }
            return new string(text, 0, length, Encoding.UTF8);
        }

        public static CUUID* GetFieldGuid(CVDBField* field)
        {
            return &field->rowId;
        }

        public static int* GetFieldDataType(CVDBFieldBase* field)
        {
            return &field->type;
        }

        public static int GetFieldSize(CVDBFieldBase* field)
        {
            return field->size;
        }

        public static void* GetFieldValue(CVDBFieldBase* field)
        {
            return field->value;
        }

        public static CUUID* GetColumnGuid(CVDBColumnInfo* column)
        {
            return &column->columnId;
        }

        public static CUUID* GetColumnUuid(CVDBColumnInfo* column)
        {
            return &column->tableId;
        }

        public static int* GetColumnDataType(CVDBColumnInfo* column)
        {
            return &column->dataType;
        }

        public static sbyte* GetColumnDescription(CVDBColumnInfo* column)
        {
            return column->description;
        }

        public static sbyte* GetColumnName(CVDBColumnInfo* column)
        {
            return column->name;
        }

        public static void ReleaseSession(CVizDbI* session)
        {
            Marshal.FreeHGlobal((IntPtr) session);
        }

        /// <summary>
        /// Makes a native field of the given type code; a null value makes a NULL field.
        /// </summary>
        public static CVDBField* NewField(int type, byte[] value, Guid rowId)
        {
            var field = (CVDBField*) Marshal.AllocHGlobal(sizeof(CVDBField));
            field->field.type = type;
            field->field.size = value == null ? 0 : value.Length;
            field->field.value = value == null ? null : Copy(value);
            SetUuid(&field->rowId, rowId);
            return field;
        }

        public static void FreeField(CVDBField* field)
        {
            Marshal.FreeHGlobal((IntPtr) field->field.value);
            Marshal.FreeHGlobal((IntPtr) field);
        }

        public static CVDBColumnInfo* NewColumnInfo(Guid columnId, Guid tableId, int type, string table, string name)
        {
            var column = (CVDBColumnInfo*) Marshal.AllocHGlobal(sizeof(CVDBColumnInfo));
            SetUuid(&column->columnId, columnId);
            SetUuid(&column->tableId, tableId);
            column->dataType = type;
            column->description = (sbyte*) Copy(Encoding.UTF8.GetBytes(table + "\0"));
            column->name = (sbyte*) Copy(Encoding.UTF8.GetBytes(name + "\0"));
            return column;
        }

        public static void FreeColumnInfo(CVDBColumnInfo* column)
        {
            Marshal.FreeHGlobal((IntPtr) column->description);
            Marshal.FreeHGlobal((IntPtr) column->name);
            Marshal.FreeHGlobal((IntPtr) column);
        }

        private static void* Copy(byte[] value)
        {
            var copy = Marshal.AllocHGlobal(Math.Max(value.Length, 1));
            Marshal.Copy(value, 0, copy, value.Length);
            return copy.ToPointer();
        }

        private static void SetUuid(CUUID* uuid, Guid id)
        {
            Marshal.Copy(id.ToByteArray(), 0, (IntPtr) uuid, 16);
        }
    }
}
