using Allalio.Bf.Client.Connection;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Client.Mvc;


namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityWorkflow
{
    /// <summary>
    /// Контроллер общих привязок жизненного цикла записей сущности
    /// </summary>
    [MvcViewService]
    public interface IBFcEntityWorkflowCommonBindingsController
    {
        /// <summary>
        /// Получить состояния для детальных представлений
        /// </summary>
        /// <param name="entityInfo">Информация об источнике данных</param>
        /// <returns>Состояния</returns>
        MvcBindingSource<BfcEntityWorkflowItem> GetStates(ICfgEntityInfo entityInfo);

        /// <summary>
        /// Получить причины для детальных представлений
        /// </summary>
        /// <param name="entityInfo">Информация об источнике данных</param>
        /// <returns>Причины</returns>
        MvcBindingSource<BfcEntityWorkflowItem> GetReasons(ICfgEntityInfo entityInfo);
    }
}
