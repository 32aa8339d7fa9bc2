/*
 * Holds two optional DBParams settings, either of which may be null.
 */
using ElbeZa.Services;

namespace ElbeZa.Entities;

public class Connections
{
    public DBParams? DB { get; set; }
    public DBParams? DB_SYSTEM { get; set; }
}
