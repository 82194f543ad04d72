using Ninject.Extensions.MessageBroker;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Dtl.Exceptions;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    ///<summary>
    /// Контроллер перезагрузки представления сущности.
    ///</summary>
    [MvcViewService]
    public interface IBfcViewReloaderController
    {
        ///<summary>
        /// Перезагрузка клиентского представления сущности, от которого был выполнен запрос.
        ///</summary>
        void ViewReload();
    }
}
