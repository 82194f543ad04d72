using Allalio.Bf.Client.Mvc;
using Allalio.Dtl;
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Server.NodeTypes;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Components;
using Allalio.Bf.Client.Mvc.Extensions;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    /// <summary>
    /// Сервис обработки данных во множественном окне редактирования.
    /// </summary>
    [MvcViewService]
    public interface IBfcMultipleEditDataProcessService
    {
        /// <summary>
        /// Перечень процессоров редактирования записей сущности.
        /// </summary>
        IBfcMultipleEditItemsProcessor[] ItemProcessors { get; }

        /// <summary>
        /// Контроллеры прав доступа к значениям указанного свойства.
        /// </summary>
        IBfcMultipleEditPropertyOptions[] PropertyOptionsList { get; }
    }
}
