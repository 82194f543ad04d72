using Allalio.Bf.Client.Configuration;
using Allalio.Configuration;

namespace Allalio.Bf.ServerManager.Configuration
{
    /// <summary>
    /// The list of servers connected to, kept under the server manager settings; its children are
    /// ICfgHostHistoryItem nodes keyed by host.
    /// </summary>
    [AllalioConfigurationNode(false, typeof(ICfgServerManagerApplicationSettings))]
    public interface ICfgHostHistory : IAllalioConfigurationNode
    {
    }
}
