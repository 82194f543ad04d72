using System;
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    ///<summary>
    /// Поддержка фокуса для MVC представлений, использующих записи сущностей.
    ///</summary>
    [MvcViewService]
    public interface IBfcEntityItemViewFocuseSupport
    {
        ///<summary>
        /// Установить фокус на указанной записи.
        ///</summary>
        /// <param name="entityItemId">Идентификатор записи.</param>
        bool SetFocuseByEntityItemId(Guid entityItemId);
    }
}
