/*
 * Holds the module's database settings: the connection string name, plus a table prefix and schema
 * that can be reassigned at startup.
 */
namespace Melteria.Integration;

/// <summary>
/// Used for database table name prefixes and schema names.
/// </summary>
public static class IntegrationDbProperties
{
    /// <summary>
    /// Connection string name for the Ris database.
    /// </summary>
    public const string ConnectionStringName = "Ris";

    public static string DbTablePrefix { get; set; } = "Integration";
    public static string DbSchema { get; set; } = null;
}
