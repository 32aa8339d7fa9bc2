namespace ElbeZa.Entities
{
    /// <summary>
    /// Type of a database call parameter; DBParameters derives it from the value's runtime type.
    /// </summary>
    public enum DBParameterType
    {
        NULL,
        INTEGER,
        FLOAT,
        STRING,
        CLOB,
        BLOB,
        DATETIME,
        TIMESPAN,
        BOOLEAN
    }
}
