using Allalio.Bf.Configuration.Views.WorkflowItems;
using Allalio.Components.Data.Expressions;
using System;
using Allalio.Bf.Client.Connection;
using Allalio.Dtl;
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    ///<summary>
    /// Контроллер управления состояниями выбранных записей сущности в множественном окне редактирования
    ///</summary>
    [MvcViewService]
    public interface IBfcDetailViewMultipleEditWorkflowService
    {
        /// <summary>
        /// Находится ли указанная запись в системном состоянии.
        /// </summary>
        bool IsInSystemState(Guid id);
    }
}
