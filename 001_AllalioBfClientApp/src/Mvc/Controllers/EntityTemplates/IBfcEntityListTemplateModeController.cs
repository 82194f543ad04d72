using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.TagPanelViews;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates
{
    ///<summary>
    /// Контроллер режима создания/редактирования шаблонов для списка записи сущностей.
    ///</summary>
    [MvcViewService]
    public interface IBfcEntityListTemplateModeController
    {
        ///<summary>
        /// Находится ли список в режиме создания/редактирования шаблона.
        ///</summary>
        bool TemplateMode { get; }

        /// <summary>
        /// Инициализация режима создания/редактирования шаблонов.
        /// </summary>
        void SetupTemplateMode(Guid id);

        /// <summary>
        /// Закрытие режима создания/редактирования шаблонов.
        /// </summary>
        /// <param name="withUpdate">Обновлять ли список записей сущности.</param>
        void CloseTemplateMode(bool withUpdate = true);

        ///<summary>
        /// Идентификатор текущего шаблона.
        ///</summary>
        Guid? TemplateId { get; }

        ///<summary>
        /// Наименование текущего шаблона.
        ///</summary>
        string TemplateName { get; }
    }
}
