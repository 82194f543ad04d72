#region Using Directives

using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.DataModel;

using Allalio.Components.MessageBroker;


#endregion

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityLinks
{
    /// <summary>
    /// Контроллер источника данных для dtl представления <see cref="IDBfEntityLinkDetailView"/>
    /// </summary>
    [MvcController(MvcControllerFlags.CoreController)]
	public class BfcEntityLinkDetailViewSeparateModeDataSourceController : MvcBaseDataSourceController
	{
        /// <summary>
        /// Checker for <see cref="BfcEntityLinkDetailViewSeparateModeDataSourceController"/>
        /// </summary>
        private class Checker : IChecker
        {
            /// <summary>
            /// Determines wheter this controller can be attached to <see cref="IMvcView"/>
            /// </summary>
            /// <param name="view"><see cref="IMvcView"/> to check.</param>
            /// <param name="template">шаблон</param>
            /// <returns>
            /// True - if this controller can be attached to <see cref="IMvcView"/> instance, otherwise false.
            /// </returns>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {                
                // Attaches only to the link detail view when no entity item is defined, which is
                // the separate creation dialog opened from the toolbar action.
                return view.ViewInfo.IsViewOf<IDBfEntityLinkDetailView>() &&
                        !view.ViewInfo.IsEntityItemDefined();
            }
        }


        /// <summary>
        /// Создает пустую строку, если источник данных пуст.
        /// </summary>
        [Subscribe(MvcEventKeys.View_DataUpdateDirect)]
        private void DoView_DataUpdateDirect(object sender, EventArgs ea)
        {
            // Keeps existing rows, so re-running the update never adds a second blank row.
            if (this.DataSource.Count > 0) return;
            
            // The new row starts with its link type set to the configured hyperlink value.
            var row = (IDBfEntityLinkDetailView)this.DataSource.AddNew();
            row.EntityType = 
            this.View.ViewInfo.Configuration.EntityHyperLinkValue();
        }
	}
}
