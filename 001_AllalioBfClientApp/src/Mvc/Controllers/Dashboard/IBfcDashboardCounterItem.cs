using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration.Views.DashboardView;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Dashboard
{
    /// <summary>
    /// Интерфейс элемента, отображающего в себе посчитанную по запросу величину.
    /// </summary>
    public interface IBfcDashboardCounterItem
    {
        /// <summary>
        /// Возможность обновления
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Обновить "Visible"
        /// </summary>
        void UpdateVisible();

        /// <summary>
        /// Игнорировать условия фильтра сущности при обработке события OnClick счетчика
        /// </summary>
        bool IgnoreFilterWhenProcessClick { get; set; }

        /// <summary>
        /// Имя поля, по которому построен FIELDTYPE_COUNTER_QUERY.
        /// </summary>
        string FieldName { get; }

        /// <summary>
        /// Действие, совершаемое при клике по счетчику.
        /// </summary>
        /// <param name="value">Передаваемое значение.</param>
        void Click(long value);

        /// <summary>
        /// Обновить значение счетчика.
        /// </summary>
        void Update();
    }
}
