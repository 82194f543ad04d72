using System;
using System.Collections.Generic;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration;
using Ninject.Core;
using Allalio.Bf.Dtl;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Client.Configuration;
using Allalio.Configuration;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Dtl;
using Allalio.Components.Data.Expressions;
using Allalio.Bf.Client.Mvc.Extensions;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    ///<summary>
    /// Поставщик источников данных.
    ///</summary>
    [MvcViewService]
    public interface IBfcBindingSourceProvider
    {
        ///<summary>
        /// Зарегистрировать тип дата объекта для объявленного источника данных.
        ///</summary>
        /// <param name="dataSourceName">Имя источника данных.</param>
        /// <param name="bindingItemType">Регистрируемый тип.</param>
        void RegisterBindingItemType(string dataSourceName, Type bindingItemType);

        /// <summary>
        /// Создать привязки по провайдерам данных из переданных узлов конфигурации репозитория.
        /// </summary>
        /// <param name="itemsForProcess">Список узлов конфигурации.</param>
        MvcViewControlBinding[] ProcessRepositoryItems(params ICfgRepositoryItem[] itemsForProcess);

        /// <summary>
        /// Обновить источники данных.
        /// </summary>
        /// <param name="forceUpdate">Принудительное обновление.</param>
        void UpdateDataSources(bool forceUpdate);

        /// <summary>
        /// Список привязок.
        /// </summary>
        IEnumerable<BfcLookupComboBindingItem> Bindings { get; }
    }
}
