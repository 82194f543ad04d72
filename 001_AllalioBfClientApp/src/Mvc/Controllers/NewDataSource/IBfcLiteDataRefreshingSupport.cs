using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    /// <summary>
    /// Интерфейс, определяющий работу режима "облегченого" обновления.
    /// </summary>
    [MvcViewService]
    public interface IBfcLiteDataRefreshingSupport : IBfcBaseDataRefreshingController
    {
        /// <summary>
        /// Временно отключить последующие обращения к серверу в режиме LiteRefreshing 
        /// </summary>
        bool SuspendLiteRefresh { get; set; }

        /// <summary>
        /// Сбросить последний запрошенный фильтр (для дальнейшего запроса различий при облегчённом обновлении)
        /// </summary>
        void ResetLastStoredFilter();

        /// <summary>
        /// Указание о том что режим есть режим "облегченного обновления":
        /// только запрашиваем изменения за время простоя. 
        /// </summary>
        bool SupportLiteRefreshingMode { get; set; }
    }
}
