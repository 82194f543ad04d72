using Allalio.Bf.Client.Mvc.Controllers;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    /// <summary>
    /// Параметр для определения затребывано ли на представлении после обновления данных (читай после стартовых фильтров, тегов навигации и т.д.)
    /// выделение строки записи сущности переходом к записи сущности и переключению в редактирование.
    /// </summary>
    [Allalio.Bf.Client.Mvc.MvcViewService]
    public interface IBfcInitialEntityItemEditModeParameter
    {
        /// <summary>
        /// Сбросить после того как действие переключения в редактирование выполнилось.
        /// </summary>
        bool EntityItemEditComplete { get; set; }
    }
}
