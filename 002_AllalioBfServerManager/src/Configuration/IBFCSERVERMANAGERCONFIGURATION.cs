/*
 * Combines the local application settings provider and the MVC local configuration with the server
 * manager's own settings node into one contract.
 */
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Configuration;

namespace Allalio.Bf.ServerManager.Configuration
{
    public interface IBfcServerManagerConfiguration : IBfcLocalApplicationSettingsProvider, IMvcLocalApplicationConfiguration
    {
        ICfgServerManagerApplicationSettings ServerManagerSettings { get; }
    }
}
