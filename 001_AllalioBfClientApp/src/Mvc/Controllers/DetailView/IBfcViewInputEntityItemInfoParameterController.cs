using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Dtl.Commands;


namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    ///<summary>
    /// Контроллер представления с входящими параметрами - информацией записей сущностей.
    ///</summary>
    [MvcViewService]
    public interface IBfcViewInputEntityItemInfoParameterController
    {
        ///<summary>
        /// Состояние.
        ///</summary>
        MvcDetailViewState? State { get; set; }

        ///<summary>
        /// Информация записей сущностей.
        ///</summary>
        BfdEntityInfo[] EntityInfos { get; set; }
    }
}
