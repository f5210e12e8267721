namespace Selroto
{
	namespace GH
	{
		namespace Connection
		{
			public partial class GHSqlFieldBase
			{
				// The size in bytes of the value m_value points to
				private int m_size;

				/// <summary>
				/// Copies the type and the value of the other field into memory of its own, so both
				/// fields can be disposed independently.
				/// </summary>
				public unsafe GHSqlFieldBase(GHSqlFieldBase field)
				{
					m_type = field.m_type;
					m_size = field.m_size;
					m_value = CopyValue(field.m_value, m_size);
				}

				/// <summary>
				/// Reads the type of the native field and copies its value; the native field is not
				/// kept. A native field without a value gives a NULL field.
				/// </summary>
				public unsafe GHSqlFieldBase(CVDBFieldBase* field)
				{
					m_type = (GHSqlFieldType) (*(Module1.GetFieldDataType(field)));
					m_size = Module1.GetFieldSize(field);
					m_value = CopyValue(Module1.GetFieldValue(field), m_size);
				}

				/// <summary>
				/// True when the field holds no value (SQL NULL).
				/// </summary>
				public unsafe bool IsNull()
				{
					return m_value == null;
				}

				private unsafe void PDispose()
				{
					if (m_value != null)
					{
						System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr) m_value);
						m_value = null;
					}
				}

				private static unsafe void* CopyValue(void* value, int size)
				{
					if (value == null)
					{
						return null;
					}
					void* copy = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Math.Max(size, 1)).ToPointer();
					System.Buffer.MemoryCopy(value, copy, size, size);
					return copy;
				}
			}

			public partial class VizDbI
			{
				private unsafe void ReleaseSession()
				{
					if (m_dbi != null)
					{
						Module1.ReleaseSession(m_dbi);
						m_dbi = null;
					}
				}
			}
		} //namespace Connection
	} // namespace GH
} // namespace Selroto
