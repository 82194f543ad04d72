using System;
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    /// <summary>
    /// Базовый класс контроллера "Общей детальной формы" с учетом записей сущностей.
    /// </summary>
    [MvcViewService]
    public interface IBfcBaseDetailViewGeneralEntityItemController : IMvcDetailViewGeneralController
    {
        /// <summary>
        /// Перезагружать данные при изменении свойств-идентификаторов записей сущности
        /// </summary>
        bool RefreshByEditableData { get; }

        /// <summary>
        /// Информация о записях сущности, отображаемой на данном представлении.
        /// </summary>
        BfdEntityInfo[] EntityItemInfos { get; set; }

        /// <summary>
        /// Перечень записей сущностей, которые можно редактировать (если разрешено управление)
        /// </summary>
        Guid[] EditableEntityIds { get; }

        /// <summary>
        /// Перечень записей, которые можно редактировать (если разрешено управление)
        /// </summary>
        Guid[] EditableEntityItemIds { get; }
    }

    /// <summary>
    /// Базовый класс контроллера "Общей детальной формы" с учетом записей сущностей.
    /// </summary>
    [MvcViewService]
    public interface IBfcDetailViewGeneralEntityItemController : IBfcBaseDetailViewGeneralEntityItemController
    {
        /// <summary>
        /// Идентификатор 
        /// </summary>
        Guid SourceId { get; set; }

        /// <summary>
        /// Независимость от стандартного механизма обработки записей при SourceId==null 
        /// </summary>
        bool ManualEditEntityItemData { get; set; }
    }
}
