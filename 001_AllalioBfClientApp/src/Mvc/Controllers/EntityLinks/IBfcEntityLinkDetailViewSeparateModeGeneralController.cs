using Allalio.Bf.Client.Mvc;
using System;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityLinks
{
    /// <summary>
    /// Контроллер абстрактной формы, связанной с записями сущностей, в независимом режиме.
    /// </summary>
    [MvcViewService]
    public interface IBfcEntityLinkDetailViewSeparateModeGeneralController 
    {
        ///<summary>
        /// Заголовки связей.
        ///</summary>
        string[] Titles { get; set; }

        ///<summary>
        /// Идентификаторы связываемых записей сущности (источников).
        ///</summary>
        Guid[] EntityIds { get; set; }
    }
}
