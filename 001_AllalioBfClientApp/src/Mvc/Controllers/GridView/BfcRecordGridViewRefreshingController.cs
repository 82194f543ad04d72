using System.PrivateExtensions;
using DevExpress.Data.Filtering;
using DevExpress.XtraGrid.Views.BandedGrid;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Queries;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource;

namespace Allalio.Bf.Client.App.Mvc.Controllers.GridView
{
    /// <summary>
    /// Контроллер для обновления данных в GridView на основе DataSource.
    /// </summary>
    [MvcController(MvcControllerFlags.NotCloned)]
    public class BfcRecordGridViewRefreshingController : BfcBaseRecordLiteDataRefreshingController
    {
        /// <summary>
        /// Проверка подключения контроллера к View и Template.
        /// </summary>
        protected new class Checker : IChecker
        {
            /// <summary>
            /// Вспомогательный класс, проверяющий подходит ли данный контроллер... 
            /// </summary>
            /// <param name="view">... для данного View?</param>
            /// <param name="template">... для данного шаблона?</param>        
            /// <returns>
            /// <c>True</c> - подключение контроллера корректно,
            /// <c>False</c> - неверный тип View или Template.
            /// </returns>        
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches only to grid views whose configuration defines a table; the template is
                // not checked.
                return view.ViewInfo.IsGridView() && view.ViewInfo.IsTableInfoDefined();
            }
        }
    }    
}
