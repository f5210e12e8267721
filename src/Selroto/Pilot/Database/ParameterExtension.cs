/*
 * Gives DbParameterCollection one AddWithValue for both Npgsql and Oracle collections, chosen by
 * the collection's exact runtime type. bool values are rejected for both providers, so callers
 * pass 0 or 1. Npgsql collections receive the value through their own AddWithValue with null
 * mapped to DBNull.Value. Oracle collections go through private overloads that strip '@' from the
 * name, pick an OracleDbType from the value's type and store DBNull.Value for null. Any other
 * collection type throws NotImplementedException.
 */
using System;
using System.Data.Common;
using Npgsql;
using Oracle.ManagedDataAccess.Client;

namespace Selroto.Pilot.Database
{
    public static class ParameterExtension
    {
        public static DbParameter AddWithValue(this DbParameterCollection collection, string paramName, Object value)
        {
            if ( value != null && value.GetType() == typeof (bool))
            {
                throw new ArgumentException("AddWithValue: bool values are not supported in Oracle. Convert to int!");
            }
            // Exact type comparison: a subclass of either collection type reaches the
            // NotImplementedException.
            if (collection.GetType() == typeof (NpgsqlParameterCollection))
            {
                // Callers pass null for a NULL value; Npgsql takes DBNull.Value for that.
                return ((NpgsqlParameterCollection)collection).AddWithValue(paramName, value ?? DBNull.Value);
            }
            if (collection.GetType() == typeof(OracleParameterCollection))
            {
                return AddWithValue((OracleParameterCollection)collection, paramName, value);
            }
            throw new NotImplementedException("DbParameterCollection of type " + collection.GetType() + " is not supported");
        }

        private static OracleParameter AddWithValue(this OracleParameterCollection collection, string paramName, Object value, OracleDbType oraType, bool isNullable = false)
        {
            var np = new OracleParameter();
            np.ParameterName = GetParameterName(paramName);
            np.OracleDbType = oraType;
            np.IsNullable = isNullable;
            if (value != null && value.GetType() == typeof(bool))
            {
                if ((Boolean) value) np.Value = 1; else np.Value = 0;
            } else
            {
                np.Value = value ?? DBNull.Value;
            }
            
            collection.Add(np);

            return np;
        }

        private static OracleParameter AddWithValue(this OracleParameterCollection collection, string paramName, Object value )
        {
            // A null value has no type to inspect, so it binds as a nullable Varchar2 holding
            // DBNull.Value.
            if (value == null)
                return AddWithValue(collection, paramName, value, OracleDbType.Varchar2, true);
            var oraType = TryGetOracleType(value);
            return AddWithValue(collection, paramName, value, oraType, false);
        }

        private static string GetParameterName(string paramName)
        {
            return paramName.Trim('@');
        }

        private static OracleDbType TryGetOracleType(object value)
        {
            if (value.GetType() == typeof(int))
            {
                return OracleDbType.Int32;
            }
            // Checked before the plain string case: 3999 characters bind as Varchar2, and 4000 or
            // more bind as Clob.
            if (value.GetType() == typeof(string) &&  ((string)value).Length >= 4000)
            {
                return OracleDbType.Clob;
            }
            if (value.GetType() == typeof(string))
            {
                return OracleDbType.Varchar2;
            }
            if (value.GetType() == typeof(byte[]))
            {
                return OracleDbType.Blob;
            }
            if (value.GetType() == typeof(bool)) //Is handled differently, cause OracleDbType.Byte is not supported
            {
                return OracleDbType.Int32;
            }
            if (value.GetType() == typeof(DateTime))
            {
                return OracleDbType.TimeStamp;
            }
            if (value.GetType() == typeof(long))
            {
                return OracleDbType.Int64;
            }
            // Types not listed here, such as double or decimal, end with this exception.
            throw new ArgumentOutOfRangeException("TryGetOracleType -> Unable to cast:"+value.GetType());
        }

    }
}
