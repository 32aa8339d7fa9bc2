/*
 * Builds a list of named database command parameters. For input values the DBParameterType is
 * inferred from the runtime type, so callers pass plain objects. Output parameters take an
 * explicit type and optional size instead, because there is no value to infer from. DBParameter is
 * the plain record each entry holds, and Find looks one up by name after execution.
 */
using System.Collections.Generic;
using System.Data;

namespace ElbeZa.Entities
{
    public class DBParameters : List<DBParameter>
    {
        public void AddIn(string name, object value)
        {
            Add(new DBParameter(name, value, GetDBParameterType(value), ParameterDirection.Input));
        }

        public void AddInOut(string name, object value)
        {
            Add(new DBParameter(name, value, GetDBParameterType(value), ParameterDirection.InputOutput));
        }

        /// <summary>
        /// Value starts null and is filled in by whatever executes the command.
        /// </summary>
        public void AddOut(string name, DBParameterType dbParameterType, int? size = null)
        {
            Add(new DBParameter(name, null, dbParameterType, ParameterDirection.Output, size));
        }

        /// <summary>
        /// Returns the first parameter whose name is exactly equal (case-sensitive), or null;
        /// duplicate names are allowed, so later ones are never found.
        /// </summary>
        public DBParameter Find(string name)
        {
            return Find(delegate (DBParameter dbParameter) { return dbParameter.Name == name; });
        }

        /// <summary>
        /// Matches exact runtime types only, so derived or unlisted types fall through to the
        /// length and byte[] checks; null gives NULL.
        /// </summary>
        private DBParameterType GetDBParameterType(object value)
        {
            if (value == null)
                return DBParameterType.NULL;

            // Checks run in order. int, short and long give INTEGER; float and double give FLOAT;
            // TimeSpan, DateTime and bool come next. Any other value whose ToString exceeds 4000
            // characters becomes CLOB, and then byte[] becomes BLOB, since its ToString is only
            // the type name. Everything else is STRING, e.g. a decimal or a 10-character string.
            if (value.GetType() == typeof(int))
                return DBParameterType.INTEGER;
            else if (value.GetType() == typeof(short))
                return DBParameterType.INTEGER;
            else if (value.GetType() == typeof(int))
                return DBParameterType.INTEGER;
            else if (value.GetType() == typeof(long))
                return DBParameterType.INTEGER;
            else if (value.GetType() == typeof(float))
                return DBParameterType.FLOAT;
            else if (value.GetType() == typeof(double))
                return DBParameterType.FLOAT;
            else if (value.GetType() == typeof(TimeSpan))
                return DBParameterType.TIMESPAN;
            else if (value.GetType() == typeof(DateTime))
                return DBParameterType.DATETIME;
            else if (value.GetType() == typeof(bool))
                return DBParameterType.BOOLEAN;
            else if (value.ToString().Length > 4000)
                return DBParameterType.CLOB;
            else if (value.GetType() == typeof(byte[]))
                return DBParameterType.BLOB;
            else
                return DBParameterType.STRING;
        }
    }

    /// <summary>
    /// Size is set only by the AddOut helper and stays null for inputs.
    /// </summary>
    public class DBParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public DBParameterType Type { get; set; }
        public ParameterDirection Direction { get; set; }
        public int? Size { get; set; }

        public DBParameter(string name, object value, DBParameterType type, ParameterDirection direction, int? size = null)
        {
            Name = name;
            Value = value;
            Type = type;
            Direction = direction;
            Size = size;
        }
    }
}
