/*
 * Enumerations used by the database wizard: the pages it can show, the database engine to create,
 * and how a SQL Server connection authenticates.
 */
namespace Allalio.Bf.ServerManager.DatabaseWizard.Enums
{
    public enum BfDatabaseWizardPage
    {
        Welcome,
        DatabaseSourceKind,
        Backups,
        Databases,
        Solutions,
        DatabaseType,
        DatabaseOptions,
        FirebirdOptions,
        DatabaseSummary,
        Finish
    }

    public enum BfDatabaseType
    {
        FirebirdEmbedd,
        MsSqlServer
    }

    public enum BfDatabaseAuthType
    {
        WindowsAuthentification,
        SqlServerAuthentification
    }
}
