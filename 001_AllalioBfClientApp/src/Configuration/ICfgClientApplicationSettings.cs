using System;
using Allalio.Bf.Client.Configuration;
using Allalio.Configuration;

namespace Allalio.Bf.Client.App.Configuration
{
    /// <summary>
    /// Settings of the client application: the last opened database, the last user name and the
    /// list of recently used servers.
    /// </summary>
    [AllalioConfigurationNode(false, typeof(ICfgLocalApplicationSettings))]
    public interface ICfgClientApplicationSettings : IAllalioConfigurationNode
    {
        Guid LastDatabaseId { get; set; }

        string LastUserName { get; set; }

        /// <summary>
        /// Список названий или ip адресов последних подключенных серверов.
        /// </summary>
        string[] ServerList { get; set; }
    }
}
