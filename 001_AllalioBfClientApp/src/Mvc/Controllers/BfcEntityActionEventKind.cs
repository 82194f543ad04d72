namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    /// <summary>
    /// Вид события действия над записью сущности.
    /// </summary>
    public enum BfcEntityActionEventKind
    {
        /// <summary>
        /// Возможность поиска записи.
        /// </summary>
        CanFindEntity = 0,
        /// <summary>
        /// Возможность просмотра записи.
        /// </summary>
        CanViewEntity = 1,
        /// <summary>
        /// Поиск записи.
        /// </summary>
        FindEntity = 2,
        /// <summary>
        /// Просмотр записи.
        /// </summary>
        ViewEntity = 3
    }
}
