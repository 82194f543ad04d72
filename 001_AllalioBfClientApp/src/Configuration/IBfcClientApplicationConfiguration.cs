/*
 * Exposes a client settings node holding the last database, the last user name and recent servers,
 * alongside the local MVC application configuration.
 */
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Configuration;

namespace Allalio.Bf.Client.App.Configuration
{
    ///<summary>
    /// Конфигурация клиентского приложения.
    ///</summary>
    public interface IBfcClientApplicationConfiguration : IMvcLocalApplicationConfiguration
    {
        ICfgClientApplicationSettings ClientApplicationSettings { get; }
    }
}
