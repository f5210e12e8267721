// Stand-in for Oracle.ManagedDataAccess.Types.OracleDecimal: the number type of output parameters.
using System;

namespace Oracle.ManagedDataAccess.Types
{
    public struct OracleDecimal
    {
        private readonly decimal? value;

        public OracleDecimal(decimal value)
        {
            this.value = value;
        }

        public static readonly OracleDecimal Null = new OracleDecimal();

        public bool IsNull
        {
            get { return !value.HasValue; }
        }

        public decimal Value
        {
            get
            {
                if (!value.HasValue)
                {
                    // A null value throws InvalidOperationException here, where ODP.NET throws
                    // OracleNullValueException.
                    throw new InvalidOperationException("OracleDecimal is null");
                }
                return value.Value;
            }
        }

        public int ToInt32()
        {
            return decimal.ToInt32(Value);
        }
    }
}
