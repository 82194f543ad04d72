using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    /// <summary>
    /// Базовый класс контроллера обновления данных представления.
    /// </summary>
    [MvcViewService]
    public interface IBfcBaseDataRefreshingController
    {
        /// <summary>
        /// Строка условий фильтра, определенная пользователем.
        /// </summary>
        CriteriaOperator UserFilter { get; }

        /// <summary>
        /// Строка условий фильтра, определенная конфигурацией.
        /// </summary>
        CriteriaOperator HardFilter { get; }

        /// <summary>
        /// Строка условий фильтра, объединенная из условий фильтра пользователя, фильтра конфигурации и контекста навигации.
        /// </summary>
        CriteriaOperator FullFilterCriteria { get; }

    }
}
