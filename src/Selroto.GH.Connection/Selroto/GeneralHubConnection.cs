namespace Selroto
{
	namespace GH
	{
		namespace Connection
		{
			/// <summary>
			/// A four-part version number made of an 8-bit version, an 8-bit major, a 16-bit minor
			/// and a 32-bit revision.
			/// </summary>
			public class GHVersion
			{
				public System.Byte version;
				public System.Byte major;
				public System.UInt16 minor;
				public System.UInt32 revision;
			}

			#region Structures
			/// <summary>
			/// Members take their numeric value from declaration order, starting at 0, and native
			/// type codes are cast straight onto them. Reordering or inserting members changes how
			/// types are mapped.
			/// </summary>
			public enum GHSqlFieldType
			{
				GH_SQL_ERROR,
				GH_SQL_UUID,
				GH_SQL_TEXT,
				GH_SQL_VARCHAR,
				GH_SQL_SHORT,
				GH_SQL_LONG,
				GH_SQL_FLOAT,
				GH_SQL_DOUBLE,
				GH_SQL_TIME,
				GH_SQL_BIGINT,
				GH_SQL_FILE,
				GH_SQL_VOID,
				GH_SQL_LAST,
				// The names the importer uses, for the same codes
				kGHSqlFieldSmallint = GH_SQL_SHORT,
				kGHSqlFieldInteger = GH_SQL_LONG,
				kGHSqlFieldDateTime = GH_SQL_TIME,
				kGHSqlFieldBigint = GH_SQL_BIGINT,
			}

			public partial class GHSqlFieldBase : System.IDisposable
			{
				// A pointer to the unmanaged data
				public unsafe void* m_value;
				public GHSqlFieldType m_type;

				//
				// This are managed members ! and helper functions
				//
				public unsafe System.ValueType GetShort()
				{
					// Every getter reads the width its name implies from m_value, so the caller
					// must first check that m_type matches. A mismatch reads the wrong bytes or
					// past the value.
					return *((System.Int16*) m_value);
				}

				public unsafe System.ValueType GetLong()
				{
					return *((System.Int32*) m_value);
				}

				public unsafe System.ValueType GetFloat()
				{
					return *(float*) m_value;
				}

				public unsafe System.ValueType GetDouble()
				{
					return *(double*) m_value;
				}

				public unsafe System.ValueType GetTime()
				{
					// The native time is a 32-bit count of seconds since the Unix epoch in UTC.
					// For example, 86400 gives midnight one day after the epoch.
					double d = *(int*) m_value;
					System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
					dt = dt.AddSeconds(d);
					return dt;
				}

				public unsafe System.ValueType GetBigint()
				{
					return *((long*) m_value);
				}

				public unsafe System.ValueType GetUUID()
				{
					return Module1.ToGuid((CUUID*) m_value);
				}

				// Dispose(bool disposing) executes in two distinct scenarios.

				// If disposing equals true, the method has been called directly
				// or indirectly by a user's code. Managed and unmanaged resources
				// can be disposed.

				// If disposing equals false, the method has been called by the
				// runtime from inside the finalizer and you should not reference
				// other objects. Only unmanaged resources can be disposed.
				protected virtual void Dispose(bool disposing)
				{
					// Unmanaged cleanup runs only on the explicit path, so a finalizer call
					// releases nothing here.
					if (disposing)
					{
						PDispose();
					}
				}

				// This code added to correctly implement the disposable pattern.
				public void Dispose()
				{
					// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
					Dispose(true);
					System.GC.SuppressFinalize(this);
				}
			}

			public class GHSqlField : GHSqlFieldBase
			{
				public GHSqlField(GHSqlField field)
				: base(field) // Call the constructor in the parent class
				{
					// If the derived part fails, the base is disposed before rethrowing so a
					// half-built field does not hold native memory.
					try
					{
						// Contruct the rest of this class
						m_RowID = field.m_RowID;
					}
					catch
					{
						// Self managed memory exception freeing
						base.Dispose(true);
						throw; // Rethrow the exception is caller gets them
					}
				}

				/// <summary>
				/// The native field pointer is read only during construction, and the row id is
				/// copied into managed memory.
				/// </summary>
				public unsafe GHSqlField(CVDBField* field)
				: base((CVDBFieldBase*) field) // Call the constructor in the parent class
				{
					try
					{
						// Contruct the rest of this class
						m_RowID = Module1.ToGuid(Module1.GetFieldGuid(field));
					}
					catch
					{
						// Self managed memory exception freeing
						base.Dispose(true);
						throw; // Rethrow the exception is caller gets them
					}
				}

				//
				// This is a managed member
				//
				public System.ValueType GetRowID()
				{
					return m_RowID;
				}

				private System.ValueType m_RowID;
			}

			[System.Reflection.DefaultMember("Item")]
			public class GHSqlRow : System.Collections.Generic.List<GHSqlField>
			{
				public CVDBRow.EState m_state;

				public GHSqlRow()
				{
				}

				/// <summary>
				/// Each field is copied through its own copy constructor, so the new row shares no
				/// field objects with the source.
				/// </summary>
				public GHSqlRow(GHSqlRow row)
				{
					m_state = row.m_state;
					Clear();
					foreach (GHSqlField f in row)
					{
						Add(new GHSqlField(f));
					}
				}
			}

			public class GHSqlColumnInfo
			{
				public System.Guid m_columnId;
				public System.Guid m_tableId;
				public GHSqlFieldType m_type;
				public string m_table;
				public string m_name;

				public GHSqlColumnInfo(GHSqlColumnInfo column)
				{
					m_columnId = column.m_columnId;
					m_tableId = column.m_tableId;
					m_type = column.m_type;
					m_table = column.m_table;
					m_name = column.m_name;
				}

				public unsafe GHSqlColumnInfo(CVDBColumnInfo* column)
				{
					m_columnId = Module1.ToGuid(Module1.GetColumnGuid(column));
					m_tableId = Module1.ToGuid(Module1.GetColumnUuid(column));
					// The native data type code is cast unchecked, so a value outside
					// GHSqlFieldType still produces an unnamed enum value.
					m_type = (GHSqlFieldType) (*(Module1.GetColumnDataType(column)));
					m_table = Module1.ToManagedString(Module1.GetColumnDescription(column));
					m_name = Module1.ToManagedString(Module1.GetColumnName(column));
				}
			}

			[System.Reflection.DefaultMember("Item")]
			public class GHSqlResultInfo : System.Collections.Generic.List<GHSqlColumnInfo>
			{
				public bool m_isSelectAll;
				public bool m_isJoin;
				public bool m_hasWhere;
				public bool m_valid;
				public readonly System.Collections.Generic.List<System.Guid> m_tableIds;

				public GHSqlResultInfo()
				{
					// A new result info starts as not valid, with all query flags cleared.
					m_isSelectAll =
					m_isJoin =
					m_hasWhere =
					m_valid = false;
					m_tableIds = new System.Collections.Generic.List<System.Guid>();
				}

				[System.Runtime.CompilerServices.SpecialName]
				public GHSqlResultInfo op_Assign(GHSqlResultInfo s)
				{
					m_isSelectAll = s.m_isSelectAll;
					m_isJoin = s.m_isJoin;
					m_hasWhere = s.m_hasWhere;
					m_valid = s.m_valid;
					m_tableIds.Clear();
					foreach (System.Guid tid in s.m_tableIds)
					{
						m_tableIds.Add(tid);
					}
					return this;
				}
			}

			[System.Reflection.DefaultMember("Item")]
			public class GHSqlResult : System.Collections.Generic.List<GHSqlRow>
			{
				public readonly GHSqlResultInfo m_info = new GHSqlResultInfo();

				[System.Runtime.CompilerServices.SpecialName]
				public GHSqlResult op_Assign(GHSqlResult s)
				{
					// The flags and table ids are replaced first; the later Clear empties only the
					// column list.
					m_info.op_Assign(s.m_info); // handle the info struct
					Clear();    // Clear destination of existing data
					foreach (GHSqlRow row in s)
					{
						Add(new GHSqlRow(row));
					}
					// Columns are rebuilt as copies so the destination shares no column objects
					// with the source.
					m_info.Clear();
					foreach (GHSqlColumnInfo ci in s.m_info)
					{
						m_info.Add(new GHSqlColumnInfo(ci));
					}
					return this;
				}
				// Just a helper
				public GHSqlResultInfo GetInfo()
				{
					return m_info;
				}
			}

			public class GhSqlError
			{
				public string m_errorStr;
				public short m_exception;
				public short m_class;
				public short m_function;
				public short m_code;

				// Just a helper
				[System.Runtime.CompilerServices.SpecialName]
				public GhSqlError op_Assign(GhSqlError s)
				{
					m_errorStr = s.m_errorStr;
					m_exception = s.m_exception;
					m_class = s.m_class;
					m_function = s.m_function;
					m_code = s.m_code;
					return this;
				}
			}
			#endregion

			public partial class VizDbI : System.IDisposable
			{
				// A pointer to the unmanaged class instance
				private unsafe CVizDbI* m_dbi;
				// Nice for debug that session has a name
				private string m_SessionName;

				public unsafe VizDbI(string sessionName)
				{
					// The native instance stays null until a session is created elsewhere.
					m_dbi = null;
					m_SessionName = sessionName; // So we can debug this
					// Checks the managed layer against the native library version when the object
					// is constructed.
					Module1.CompareVersions(0u, 0u);
				}

				public void Close()
				{
					ReleaseSession();
				}
				// Dispose(bool disposing) executes in two distinct scenarios.

				// If disposing equals true, the method has been called directly
				// or indirectly by a user's code. Managed and unmanaged resources
				// can be disposed.

				// If disposing equals false, the method has been called by the
				// runtime from inside the finalizer and you should not reference
				// other objects. Only unmanaged resources can be disposed.
				[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
				protected virtual void Dispose(bool disposing)
				{
					// Both paths release the native session, since the session is unmanaged and
					// must be freed even from the finalizer.
					if (disposing)
					{
						ReleaseSession();
					}
					else
					{
						ReleaseSession();
					}
				}
				// This code added to correctly implement the disposable pattern.
				public void Dispose()
				{
					// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
					Dispose(true);
					System.GC.SuppressFinalize(this);
				}
			}
		} //namespace Connection
	} // namespace GH
} // namespace Selroto
