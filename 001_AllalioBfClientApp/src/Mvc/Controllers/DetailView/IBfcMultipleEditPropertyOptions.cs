using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    ///<summary>
    /// Контроллер множественного редактирования свойства.
    ///</summary>
    public interface IBfcMultipleEditPropertyOptions
    {
        /// <summary>
        /// Наименование свойства.
        /// </summary>
        string PropertyName { get; }

        /// <summary>
        /// Состояние доступности на редактирование.
        /// </summary>
        bool ReadOnly { get; set; }

        ///<summary>
        /// Наличие различий в записях сущности.
        ///</summary>
        bool IsDiff { get; }

        /// <summary>
        /// Признак очистки свойства.
        /// </summary>
        bool IsCleaned { get; set; }

        ///<summary>
        /// Первоначальное значение свойства.
        ///</summary>
        object InitialValue { get; }

        ///<summary>
        /// Значение свойства для нескольких записей сущности.
        ///</summary>
        object Value { get; }

        /// <summary>
        /// Инициализация значения свойства множественного редактирования.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="valueCount">
        /// Количество разных значений.
        /// Если 0 - еще идет заполнение.
        /// Если 1 - все значения одинаковые (свойству можно сразу присвоить его значение).
        /// Если больше 1 - иначе.
        /// </param>
        void Setup(object value, int valueCount);
    }
}
