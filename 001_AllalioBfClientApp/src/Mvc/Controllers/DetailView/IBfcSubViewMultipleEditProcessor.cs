using System;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Client.Mvc.Controllers.TagPanelViews;


namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    /// <summary>
    /// Процессор редактирования списка-установщика, разделенного панелью (основной и подчиненный списки).
    /// </summary>
    [MvcViewService]
    public interface IBfcSubViewMultipleEditProcessor
    {
        /// <summary>
        /// Были ли произведены модификации.
        /// </summary>
        bool IsModified { get; }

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
    }
}
