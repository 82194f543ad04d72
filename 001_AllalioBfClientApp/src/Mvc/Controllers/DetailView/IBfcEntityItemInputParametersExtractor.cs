using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Server.EntityManager.Configuration;


namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    ///<summary>
    /// Контроллер получения (расшифровки) идентификаторов/информации сущности и записи сущности по данным объекта.
    ///</summary>
    [MvcViewService]
    public interface IBfcEntityItemInputParametersExtractor
    {
        ///<summary>
        /// Получить информацию сущности и ее идентификатор.
        ///</summary>
        /// <param name="dataObject">Объект с данными.</param>
        Tuple<Guid, ICfgEntityInfo> GetEntityIdEx(object dataObject);

        ///<summary>
        /// Получить информацию записи сущности и ее идентификатор.
        ///</summary>
        /// <param name="dataObject">Объект с данными.</param>
        Tuple<Guid, ICfgEntityItemInfo> GetEntityItemIdEx(object dataObject);
    }
}
