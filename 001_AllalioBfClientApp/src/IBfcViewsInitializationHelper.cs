using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Configuration;

namespace Allalio.Bf.Client.App
{
    /// <summary>
    /// Помощник инициализации представлений приложения.
    /// </summary>
    public interface IBfcViewsInitializationHelper
    {
        /// <summary>
        /// Инициализировать кэш представлений.
        /// </summary>
        /// <param name="startView">Стартовое представление.</param>
        /// <param name="mainForm">Главная форма.</param>
        MvcCreatedViews InializeViewsCache(ICfgView startView, IMvcFormService mainForm);

        /// <summary>
        /// Найти стартовое представление.
        /// </summary>
        ICfgView FindStartView();
    }
}
