// Stand-in for Oracle's managed client and server (Oracle.ManagedDataAccess), handing statements to SQLite.
// Oracle.ManagedDataAccess.Types: the custom type (UDT) mapping interfaces and attributes, and OracleUdt.
using Oracle.ManagedDataAccess.Client;

namespace Oracle.ManagedDataAccess.Types
{
    public interface INullable
    {
        bool IsNull { get; }
    }

    public interface IOracleCustomType
    {
        void FromCustomObject(OracleConnection con, object udt);
        void ToCustomObject(OracleConnection con, object udt);
    }

    public interface IOracleCustomTypeFactory
    {
        IOracleCustomType CreateObject();
    }

    public interface IOracleArrayTypeFactory
    {
        Array CreateArray(int numElems);
        Array CreateStatusArray(int numElems);
    }

    /// <summary>The null status of each element of a collection, in the array CreateStatusArray makes.</summary>
    public enum OracleUdtStatus { NotNull, Null }

    /// <summary>Marks a factory class as the mapping of a database object or collection type.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class OracleCustomTypeMappingAttribute : Attribute
    {
        public OracleCustomTypeMappingAttribute(string udtTypeName) { UdtTypeName = udtTypeName; }
        public string UdtTypeName { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class OracleObjectMappingAttribute : Attribute
    {
        public OracleObjectMappingAttribute(string attrName) { AttributeName = attrName; }
        public string AttributeName { get; }
    }

    /// <summary>Reads and writes the attributes of an object value handed to IOracleCustomType.</summary>
    public sealed class OracleUdt
    {
        private OracleUdt() { }

        public static object GetValue(OracleConnection con, object udt, string attrName) => Obj(udt).Get(attrName);
        public static void SetValue(OracleConnection con, object udt, string attrName, object value) => Obj(udt).Set(attrName, value);

        private static UdtValue Obj(object udt) => udt as UdtValue ?? throw new ArgumentException("Not an Oracle object value", nameof(udt));
    }
}
