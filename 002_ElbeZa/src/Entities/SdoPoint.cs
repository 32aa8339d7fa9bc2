/*
 * Maps the Oracle spatial point object and the two spatial number arrays onto .NET types for
 * ODP.NET user-defined type binding. SdoPoint holds three nullable coordinates. The driver copies
 * them to and from the database object through FromCustomObject and ToCustomObject, using the
 * attribute names X, Y and Z. The two factories only tell the driver which element and status
 * arrays to allocate when it reads the mapped collections.
 */
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Oracle SDO_POINT object
    /// </summary>
    public class SdoPoint : INullable, IOracleCustomType
    {
        private decimal? x;
        private decimal? y;
        private decimal? z;
        /// <summary>
        /// This flag is set only through the Null property. Instances made with new keep it false,
        /// so IsNull is false even when all three coordinates are null.
        /// </summary>
        private Boolean _isNull;

        [OracleObjectMapping("X")]
        public decimal? X
        {
            get { return x; }
            set { x = value; }
        }

        [OracleObjectMapping("Y")]
        public decimal? Y
        {
            get { return y; }
            set { y = value; }
        }

        [OracleObjectMapping("Z")]
        public decimal? Z
        {
            get { return z; }
            set { z = value; }
        }

        public virtual bool IsNull
        {
            get { return _isNull; }
        }

        public static SdoPoint Null
        {
            get
            {
                SdoPoint p = new SdoPoint();
                p._isNull = true;
                return p;
            }
        }

        /// <summary>
        /// Copies the backing fields into the database object under the same attribute names that
        /// the mapping attributes on the properties declare.
        /// </summary>
        public void FromCustomObject(OracleConnection con, object udt)
        {
            OracleUdt.SetValue(con, udt, "X", x);
            OracleUdt.SetValue(con, udt, "Y", y);
            OracleUdt.SetValue(con, udt, "Z", z);
        }

        public void ToCustomObject(OracleConnection con, object udt)
        {
            X = (decimal?)OracleUdt.GetValue(con, udt, "X");
            Y = (decimal?)OracleUdt.GetValue(con, udt, "Y");
            Z = (decimal?)OracleUdt.GetValue(con, udt, "Z");
        }
    }

    /// <summary>
    /// Oracle SDO_ORDINATE_ARRAY object
    /// </summary>
    [OracleCustomTypeMapping("MDSYS.SDO_ORDINATE_ARRAY")]
    public class OrdinatesArrayFactory : IOracleArrayTypeFactory
    {
        /// <summary>
        /// The driver gets one decimal slot per collection element, so a numElems of 0 yields an
        /// empty array.
        /// </summary>
        public Array CreateArray(int numElems)
        {
            return new decimal[numElems];
        }

        public Array CreateStatusArray(int numElems)
        {
            return new OracleUdtStatus[numElems];
        }
    }

    /// <summary>
    /// Oracle SDO_ELEM_INFO_ARRAY object
    /// </summary>
    [OracleCustomTypeMapping("MDSYS.SDO_ELEM_INFO_ARRAY")]
    public class ElemArrayFactory : IOracleArrayTypeFactory
    {
        public Array CreateArray(int numElems)
        {
            return new decimal[numElems];
        }

        public Array CreateStatusArray(int numElems)
        {
            return new OracleUdtStatus[numElems];
        }
    }
}
