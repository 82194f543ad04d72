using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.ViewParameters;

namespace Allalio.Bf.Client.App.Mvc.Controllers.FullTextSearch
{
    /// <summary>
    /// Параметры вида полнотекстового поиска
    /// </summary>
    [MvcViewService]
    public interface IBfcSearchViewParameters
    {
        /// <summary>
        /// Блокировать постраничный просмотр результатов поиска
        /// </summary>
        bool AllLoaded { get; }

        /// <summary>
        /// Текст поиска
        /// </summary>
        string SearchText { get; set; }

        /// <summary>
        /// Фактическое количество найденных и отображаемых результатов
        /// </summary>
        int CurrentResultsCount { get; set; }
    }
}
