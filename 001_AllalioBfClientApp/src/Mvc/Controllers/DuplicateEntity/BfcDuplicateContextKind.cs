using Allalio.Bf.Client.Mvc.Generators;
using Allalio.Bf.Client.Mvc.Controllers.DuplicateEntity;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
    /// <summary>
    /// Дублирование записи: контекст вызова.
    /// </summary>
    public enum BfcDuplicateContextKind
    {
        /// <summary>
        /// По умолчанию.
        /// </summary>
        General,
        /// <summary>
        /// Дублиирование записи -> создание шаблона записи.
        /// </summary>
        CreateTemplate,
        /// <summary>
        /// Ручное сохранение как новое для шаблона (ответ на действие создать по шаблону)
        /// </summary>
        ActionAdd
    }
}
