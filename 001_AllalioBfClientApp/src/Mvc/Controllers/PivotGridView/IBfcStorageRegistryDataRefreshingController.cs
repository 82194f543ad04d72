using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration.Views.PivotGridView;

namespace Allalio.Bf.Client.App.Mvc.Controllers.PivotGridView
{
    /// <summary>
    /// Контроллер обновления данных для PivotGrid.
    /// </summary>
    [MvcViewService]
    public interface IBfcStorageRegistryDataRefreshingController
    {
        ///<summary>
        /// Параметры обновления PivotGrid.
        ///</summary>
        BfdAnalyticsDataSettings AnalyticsDataSettings { get; set; }
    }
}
