/*
 * Names two repository kinds whose names match the Connections properties.
 */
namespace ElbeZa.Services;

public enum RepositoryType
{
    DB,
    DB_SYSTEM,
}
