/*
 * Binds Oracle spatial objects to .NET classes through ODP.NET custom types. Each factory is
 * registered by its attribute for one database type name and hands the provider an empty object,
 * which ToCustomObject then fills from the fetched value. FromCustomObject copies the properties
 * back when a geometry is sent as a parameter. The attribute names passed to OracleUdt must match
 * the mapped names exactly.
 */
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace ElbeZa.Entities
{
    [OracleCustomTypeMapping("MDSYS.SDO_POINT_TYPE")]
    public class SdoPointFactory : IOracleCustomTypeFactory
    {
        public IOracleCustomType CreateObject()
        {
            return new SdoPoint();
        }
    }

    [OracleCustomTypeMapping("MDSYS.SDO_GEOMETRY")]
    public class SdoGeometryFactory : IOracleCustomTypeFactory
    {
        public IOracleCustomType CreateObject()
        {
            return new SdoGeometry();
        }
    }

    /// <summary>
    /// Oracle SDO_GEOMETRY object; the mapping names are the attribute names read and written
    /// below, as in SdoPoint.
    /// </summary>
    public class SdoGeometry : IOracleCustomType
    {
        [OracleObjectMapping("SDO_GTYPE")]
        public decimal? SdoGtype { get; set; }

        [OracleObjectMapping("SDO_SRID")]
        public decimal? SdoSrid { get; set; }

        [OracleObjectMapping("SDO_POINT")]
        public SdoPoint Point { get; set; }

        /// <summary>
        /// Numeric attributes use decimal, the .NET type for Oracle NUMBER, and the element info
        /// and ordinates arrive as arrays of that type.
        /// </summary>
        [OracleObjectMapping("SDO_ELEM_INFO")]
        public decimal[] ElemInfo { get; set; }

        [OracleObjectMapping("SDO_ORDINATES")]
        public decimal[] Ordinates { get; set; }

        public void FromCustomObject(OracleConnection con, object udt)
        {
            OracleUdt.SetValue(con, udt, "SDO_GTYPE", SdoGtype);
            OracleUdt.SetValue(con, udt, "SDO_SRID", SdoSrid);
            OracleUdt.SetValue(con, udt, "SDO_POINT", Point);
            OracleUdt.SetValue(con, udt, "SDO_ELEM_INFO", ElemInfo);
            OracleUdt.SetValue(con, udt, "SDO_ORDINATES", Ordinates);
        }

        public void ToCustomObject(OracleConnection con, object udt)
        {
            SdoGtype = (decimal?)OracleUdt.GetValue(con, udt, "SDO_GTYPE");
            SdoSrid = (decimal?)OracleUdt.GetValue(con, udt, "SDO_SRID");
            Point = (SdoPoint)OracleUdt.GetValue(con, udt, "SDO_POINT");
            ElemInfo = (decimal[])OracleUdt.GetValue(con, udt, "SDO_ELEM_INFO");
            Ordinates = (decimal[])OracleUdt.GetValue(con, udt, "SDO_ORDINATES");
        }
    }
}
