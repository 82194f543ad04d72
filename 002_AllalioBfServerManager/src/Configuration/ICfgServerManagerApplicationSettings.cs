/*
 * The server manager's own configuration node, placed under the local application settings node,
 * holding a server class name as text.
 */
using Allalio.Bf.Client.Configuration;
using Allalio.Configuration;
using Allalio.Components.Utils;

namespace Allalio.Bf.ServerManager.Configuration
{
    [AllalioConfigurationNode(false, typeof(ICfgLocalApplicationSettings))]
    // ReSharper disable ClassNeverInstantiated.Global
    public interface ICfgServerManagerApplicationSettings : IAllalioConfigurationNode 
    {
        string ServerClassName { get; set; }
    }

}
