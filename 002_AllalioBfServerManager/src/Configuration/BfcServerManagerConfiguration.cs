/*
 * Sets up the server manager's local configuration and gives typed access to its settings tree.
 * The class registers the node interfaces the configuration schema knows, loads the base
 * connection defaults, and keeps the current thread's culture in step with the configuration
 * language. The extension methods let code that holds only an IBfcLocalApplicationSettingsProvider
 * walk from the local application settings to the server manager settings, then to the host
 * history and its items.
 */
using System.Linq;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Configuration;
using System.Collections.Generic;
using System.Collections;
using Allalio.Configuration.Common;
using Ninject.Core;
using Allalio.Components.ObjectBuilder;
using Allalio.Configuration.Images;

namespace Allalio.Bf.ServerManager.Configuration
{
    /// <summary>
    /// Ninject's Singleton attribute makes the container hand out one shared instance, so every
    /// consumer reads and changes the same configuration data.
    /// </summary>
    [Singleton]
    public class BfcServerManagerConfiguration : BfcBaseLocalConfiguration, IBfcServerManagerConfiguration
    {
        protected override void RegisterObjects(AllalioConfigurationSchema schema)
        {
            // Besides the shared client types, the list names the node types the server manager's
            // own accessors walk to: server manager settings, host history and host history items.
            schema.RegisterObjects(
                typeof(ICfgLocalApplicationSettings)
                , typeof(ICfgClientApplicationProperty)
                , typeof(ICfgServerManagerApplicationSettings)
                , typeof(ICfgHostHistory)
                , typeof(ICfgHostHistoryItem)
                , typeof(ICfgConnectionSettings)
                , typeof(ICfgStrings)
                , typeof(ICfgStringItem)
                , typeof(ICfgImages)
                , typeof(ICfgImage)
                , typeof(ICfgImageHolder)
                , typeof(ICfgDefaultImageHolder)
                , typeof(ICfgSiteUrls)
                , typeof(ICfgPrintSettings)
                , typeof(ICfgViewPrintSettings));
        }

        protected override void  LoadDefaultSettings()
        {
            // The only defaults are the connection parameters that the base class sets up.
            base.SetupConnectionDefaultParameters();
        }

        protected override void Initialized()
        {
            base.Initialized();
        }

        public ICfgServerManagerApplicationSettings ServerManagerSettings
        {
            get
            {
                // Walks from the data root to the local application settings node and then to its
                // server manager child, whereas the ServerManagerApplicationSettings extension
                // starts from LocalApplicationSettings.
                return base.Data.Root.GetNodeByPath<ICfgServerManagerApplicationSettings>(AllalioPath.Begin<ICfgLocalApplicationSettings>().Add<ICfgServerManagerApplicationSettings>(), false);
            }
        }

        public override void SetLanguage(string cultureInfoName)
        {
            // The base call comes first, then the same culture name is applied to the thread, so
            // the configuration and the current thread end up on one language.
            base.SetLanguage(cultureInfoName);
            BfcConfigurationHelper.SetThreadLanguage(cultureInfoName);
        }

        #region IBfcLocalApplicationSettingsProvider Members

        /// <summary>
        /// An explicit interface implementation, so this member is reached only through an
        /// IBfcLocalApplicationSettingsProvider reference, which is the type the
        /// ServerManagerApplicationSettings extension takes.
        /// </summary>
        Allalio.Bf.Client.Configuration.ICfgLocalApplicationSettings Allalio.Bf.Client.Configuration.IBfcLocalApplicationSettingsProvider.LocalApplicationSettings
        {
            get
            {
                return base.LocalApplicationSettings;
            }
        }

        #endregion
    }

    /// <summary>
    /// These methods chain in order: provider to server manager settings, then to host history,
    /// then to its items.
    /// </summary>
    public static class BfcServerManagerApplicationConfigurationExtensions
    {
        public static ICfgServerManagerApplicationSettings ServerManagerApplicationSettings(this Bf.Client.Configuration.IBfcLocalApplicationSettingsProvider configuration)
        {
            return configuration.LocalApplicationSettings.GetChild<ICfgServerManagerApplicationSettings>(false);
        }

        public static ICfgHostHistory HostHistory(this ICfgServerManagerApplicationSettings configuration)
        {
            return configuration.GetChild<ICfgHostHistory>(false);
        }

        public static IEnumerable<ICfgHostHistoryItem> Items(this ICfgHostHistory hostHistory)
        {
            // OfType drops child nodes that are not history items, so a history with no such
            // children gives an empty sequence.
            return hostHistory.ChildNodes.OfType<ICfgHostHistoryItem>();
        }
    }
}
