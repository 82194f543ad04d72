namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    /// <summary>
    /// Ключи событий.
    /// </summary>
    public enum BfcEventKeys
    {
        /// <summary>
        /// Множественное редактирование: разрешение редактирования свойства.
        /// </summary>
        MultipleEdit_AllowEditingProperty = 0,
        /// <summary>
        /// Множественное редактирование: возврат значения.
        /// </summary>
        MultipleEdit_RevertValue = 1
    }
}
