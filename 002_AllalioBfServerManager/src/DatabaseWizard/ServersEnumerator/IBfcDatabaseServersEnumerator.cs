/*
 * Produces the database servers as an array of server items.
 */
namespace Allalio.Bf.ServerManager.DatabaseWizard.ServersEnumerator
{
    public interface IBfcDatabaseServersEnumerator
    {
        BfcDatabaseServerItem[] EnumerateDatabaseServers();
    }
}
