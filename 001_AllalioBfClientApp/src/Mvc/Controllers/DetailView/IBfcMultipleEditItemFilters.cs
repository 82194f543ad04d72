using System.Collections.Generic;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    /// <summary>
    /// Фильтры записей
    /// </summary>
    public interface IBfcMultipleEditItemFilters
    {
        /// <summary>
        /// Отфильтрованный список
        /// </summary>
        IEnumerable<System.Tuple<string,CriteriaOperator>> ItemFilters { get; }
    }
}
