using System.Collections.Generic;
using Allalio.Bf.Configuration;


namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
    /// <summary>
    /// Сервис предоставляющий возможность передавать дополнительные параметры для команд дублирования (копирования) записи сущности.
    /// </summary>
    public interface IBfcGetAdditionalDuplicateParamsService
    {
        ///<summary>
        /// Информация о дополнительных параметрах.
        ///</summary>
        IEnumerable<KeyValuePair<object, object>> AdditionalParams { get; }
    }
}
