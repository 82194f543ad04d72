/*
 * A configuration node for one remembered host entry under a host history parent, keyed and
 * displayed by its host name and holding a port.
 */
using Allalio.Components.Data;
using Allalio.Configuration;
namespace Allalio.Bf.ServerManager.Configuration
{
      [AllalioConfigurationNode(true, typeof(ICfgHostHistory))]
    public interface ICfgHostHistoryItem : IAllalioConfigurationNode
    {
          [AllalioKey] [AllalioDisplayProperty]
        string Host { get; set; }
          int Port { get; set; }
    }
}
