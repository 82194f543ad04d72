#region Using Directives

using System;

using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;

using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Configuration.Views.DetailView;
#endregion

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityLinks
{
    /// <summary>
    /// Класс для события-параметра <see cref="BfAddEntityLinkActionController.GetSelectedEntityIds"/>
    /// </summary>
    public class BfcGetSelectedEntityInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BfcGetSelectedEntityInfoEventArgs"/>
        /// </summary>
        /// <param name="entityIds">Идентификаторы объектов.</param>
        /// <param name="titles">Заголовки объектов.</param>
        /// <param name="archived">Признаки архивности объектов.</param>
        public BfcGetSelectedEntityInfoEventArgs(
            Guid[] entityIds, string[] titles, bool[] archived)
        {
            // The arrays are stored as given without checks; consumers index them in parallel, so
            // handlers that replace them must keep equal lengths.
            this.EntityIds = entityIds;
            this.Titles = titles;
            this.Archived = archived;
        }


        /// <summary>
        /// набор идентификаторов объекто для которых необходимо создать ссылку/ссылки
        /// </summary>
        public Guid[] EntityIds { get; set; }

        /// <summary>
        /// заголовки объектов
        /// </summary>
        public string[] Titles { get; set; }

        /// <summary>
        /// признаки архивности объектов
        /// </summary>
        public bool[] Archived { get; set; }
    }
}
