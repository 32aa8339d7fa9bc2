using Oracle.ManagedDataAccess.Types;

namespace ElbeZa.Entities
{
    /// <summary>
    /// Registers the factory that the Oracle provider calls to build the mapped object for this
    /// UDT.
    /// </summary>
    [OracleCustomTypeMapping("MDSYS.SDO_POINT_TYPE")]
    public class SdoPointFactory : IOracleCustomTypeFactory
    {
        public IOracleCustomType CreateObject()
        {
            return new SdoPoint();
        }
    }

    /// <summary>
    /// Geometry columns of this UDT type are read through this factory.
    /// </summary>
    [OracleCustomTypeMapping("MDSYS.SDO_GEOMETRY")]
    public class SdoGeometryFactory : IOracleCustomTypeFactory
    {
        public IOracleCustomType CreateObject()
        {
            return new SdoGeometry();
        }
    }
}
