using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc
{
    /// <summary>
    /// Окончания названий оформлений MVC форм клиентского приложения.
    /// </summary>
    public static class BfcViewSufixes
    {
        ///<summary>
        /// Список, режим редактирования.
        ///</summary>
        public const int ENTITY_EDITMODE = 190;

        ///<summary>
        /// Список, режим блокировок.
        ///</summary>
        public const int ENTITY_LOCK = 195;

        ///<summary>
        /// Список, архивные записи.
        ///</summary>
        public const int ENTITY_ARCHIVED = 200;

        ///<summary>
        ///Список, шаблоны записей.
        ///</summary>
        public const int ENTITY_TEMPLATE = 210;

        ///<summary>
        /// Список с дополнительными опциями в режиме архивации.
        ///</summary>
        public const int ARCHIVATION_MODE = 1000;
    }
}
