using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.AdminView.Configuration;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2;
using Allalio.Bf.Client.Mvc.Controllers.QuickFilters;
using Allalio.Bf.ServerManager.Mvc.Configuration;
using Allalio.Components.Reflection;
using Allalio.Configuration;
using Allalio.Configuration.Common;
using Allalio.Dtl;
using Allalio.TableManager.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Dtl.Paths;

namespace Allalio.Bf.ServerManager.Configuration
{
    /// <summary>
    /// Конфигурация мета-информации Серверного модуля BF
    /// </summary>
    [Singleton]
    public class BfcServerManagerViewsConfiguration : BfcBaseLocalConfiguration, IMvcConfiguration
    {
        #region BfcBaseLocalConfiguration

        /// <summary>
        /// Returns file name without any extensions.
        /// </summary>
        protected override String GetFileName()
        {
            // For an executable at C:\Tools\BfAdmin.exe this yields "BfAdminViews"; renaming the
            // executable changes which settings file is used.
            return String.Format("{0}Views", Path.GetFileNameWithoutExtension(Application.ExecutablePath));
        }

        /// <summary>
        /// A new array is built on every access; only types in these assemblies marked with
        /// AllalioConfigurationNodeAttribute become known to the schema.
        /// </summary>
        private static Assembly[] ConfigurationNodeAssemblies
        {
            get
            {

                return new[]
                {
                    typeof(ICfgTableInfo).Assembly,
                    typeof(ICfgEntityItemInfo).Assembly,
                    typeof(ICfgStorageRegistry).Assembly,
                    typeof(ICfgStrings).Assembly,
                    typeof(ICfgView).Assembly,
                };
            }
        }

        protected override void RegisterObjects(AllalioConfigurationSchema schema)
        {
            // Node types must be registered before any data is loaded or merged, or their nodes
            // cannot be read.
            schema.
                RegisterObjects(
                    ConfigurationNodeAssemblies.
                        SelectMany(i => i.
                            TypeCache_TypesByAttribute<AllalioConfigurationNodeAttribute>().
                            Select(k => k.Key)));
        }

        protected override void LoadDefaultSettings()
        {
            var defaultConfigurationFileAssemblyFilter =
                new[]
                {
                    typeof(ICfgView).Assembly,
                    typeof(Bf.Client.ClientConnectionModule).Assembly, // Конфигурация по умолчанию находится в сборке Allalio.Bf.Client
                    GetType().Assembly  // Конфигурация по умолчанию для текущей сборки
                };

            // Data types for common values, controls and filters are registered before merging, so
            // the resource files can refer to them.
            Data.RegisterCommonDataTypes();
            Data.RegisterControlsData();
            Data.RegisterFiltersData();
            // Merges every resource ending in ".dbcfg.xml" from the three assemblies above, in the
            // order they are listed.
            MergeDataFromResources(".dbcfg.xml", defaultConfigurationFileAssemblyFilter);

            // Применяем конфигурации по умолчанию для MVC-представлений
            Kernel.UpdateConfiguration<MvcLayoutSupportViewsConfigurationUpdater>(Data);
            // The updaters run in sequence over the same Data, so each one sees the changes made
            // by the ones before it.
            Kernel.UpdateConfiguration<MvcQuickFilterSupportViewsConfigurationUpdater>(Data);
            // The common server view updater takes this configuration rather than Data, and later
            // updaters modify the server view it produces.
            Kernel.UpdateConfiguration<MvcActionConfigurationUpdater>(Data);
            // Вызываем конфигуратор по умолчанию для общего вью сервера. Конфигурацию вью сервера будет ниже модифицировать независимый конфигуратор для Bf.Server MVC
            Kernel.UpdateConfiguration<MvcCommonViewsConfigurationUpdater>(this);

            // Применяем конфигурации по умолчанию для AdminView MVC-представлений
            Kernel.UpdateConfiguration<BfcAdminViewsUpdater>(Data);

            // Для конфигурации MVC серверного модуля, добавляем настойки для AdminKeyManagment
            Kernel.UpdateConfiguration<BfcAdminServerManagerViewsUpdater>(Data);
            // Clears the modified flag, so defaults applied here are not treated as user changes.
            ResetModified();

        }

        #endregion
    }
}
