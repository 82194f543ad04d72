using System.Collections.Generic;
using Allalio.Bf.Client.Mvc;
using System;
using Allalio.Dtl;
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Connection;
using System.Collections;
using Allalio.Bf.Server.NodeTypes;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Dtl.Exceptions;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    ///<summary>
    /// Процессор записей сущности при множественном их редактировании.
    ///</summary>
    public interface IBfcMultipleEditItemsProcessor
    {
        /// <summary>
        /// Были ли произведены модификации.
        /// </summary>
        bool IsModified { get; }

        /// <summary>
        /// Свойства, расположенные на основном представлении, которые обрабатывает сервис.
        /// </summary>
        IEnumerable<string> ItemNames { get; }

        /// <summary>
        /// Были ли произведены модификации в записи.
        /// </summary>
        /// <param name="originalEntityItemId">Идентификатор записи.</param>
        bool IsModifiedForId(Guid originalEntityItemId);

        /// <summary>
        /// Сохранение записей.
        /// </summary>
        /// <param name="context">Контекст выполнения команды.</param>
        /// <param name="originalEntityItemId">Идентификатор записи.</param>
        void Save(IBfcCommandsSupport context, Guid originalEntityItemId);

        /// <summary>
        /// Reloads the processor's data; call it after saving so that IsModified and
        /// IsModifiedForId report changes made after the save rather than before it.
        /// </summary>
        void Refresh();
    }
}
