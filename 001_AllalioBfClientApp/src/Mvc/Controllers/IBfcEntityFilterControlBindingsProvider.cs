using System.Collections.Generic;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Configuration;
using DevExpress.Data.Filtering;
using Ninject.Core;
using Allalio.Bf.Client.App.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    ///<summary>
    /// Контроллер привязок фильтра списка записи.
    ///</summary>
    public interface IBfcEntityFilterControlBindingsProvider
    {
        /// <summary>
        /// Список привязок для элементов управления.
        /// </summary>
        IEnumerable<MvcViewControlBinding> GetBindings(ICfgEntityInfo entityInfo);
    }
}
