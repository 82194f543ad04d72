using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DuplicateEntity;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
    /// <summary>
    /// Контроллер действия дублирования записей сущности.
    /// </summary>
    [MvcViewService]
    public interface IBfcDuplicateEntityActionController
    {
        /// <summary>
        /// Дублировать записи сущности.
        /// </summary>
        /// <param name="sourceIds">Идентификаторы исходных записей.</param>
        /// <param name="message">Сообщение.</param>
        /// <param name="templateId">Идентификатор шаблона.</param>
        /// <param name="context">Контекст вызова.</param>
        void DuplicateEntities(Guid[] sourceIds, string message = null, Guid? templateId = null, BfcDuplicateContextKind context = BfcDuplicateContextKind.General);

        /// <summary>
        /// Дублировать записи сущности по параметрам дублирования.
        /// </summary>
        /// <param name="duplicateParams">Параметры дублирования.</param>
        /// <param name="message">Сообщение.</param>
        /// <param name="templateId">Идентификатор шаблона.</param>
        void DuplicateEntities(BfcDuplicateParams duplicateParams, string message, Guid? templateId);
    }

    /// <summary>
    /// Контроллер детального представления опций дублирования записей сущности.
    /// </summary>
    [MvcViewService]
    public interface IBfcDuplicateEntityOptionsDetailViewController
    {
        /// <summary>
        /// Контекст вызова.
        /// </summary>
        BfcDuplicateContextKind ContextKind { get; set; }

        /// <summary>
        /// Идентификатор целевого шаблона.
        /// </summary>
        Guid? TargetTemplateId { get; set; }

        /// <summary>
        /// Идентификаторы исходных записей.
        /// </summary>
        Guid[] SourceIds { get; set; }
    }

    /// <summary>
    /// Контроллер источника данных списка опций дублирования записей сущности.
    /// </summary>
    [MvcViewService]
    public interface IBfcDuplicateEntityOptionsGridViewDataSourceController
    {
        /// <summary>
        /// Сбросить признак обновления.
        /// </summary>
        void ResetUpdateFlag();

        /// <summary>
        /// Принудительное обновление.
        /// </summary>
        void ForceUpdate();

        /// <summary>
        /// Проверка допустимости дублирования поля.
        /// </summary>
        event EventHandler<BfcCheckForDuplicateFieldIsAllowEventArgs> CheckForDuplicateFieldIsAllow;
    }
}
