/*
 * Grays out rows in grid and tree views whose items support the active flag. The checker attaches
 * the controller only to those views. On each row cell style event it looks up the row's data
 * object and, when that object is inactive, sets the cell's foreground to the grayed text color.
 */
using DevExpress.XtraGrid.Views.Grid;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;
using Vqs.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcController]
    public class BfcTableViewActiveFlagAppearanceController: MvcBaseGridViewController
    {
        #region Private Classes

        private class Checker: IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return (view.IsGridView() || view.IsTreeView()) && view.ViewInfo.IsViewOf<IDBfActiveFlagSupport>();
            }
        }

        #endregion

        #region Private Methods

        [Subscribe(MvcEventKeys.GridView_RowCellStyle)]
        private void DoGridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            IDBfActiveFlagSupport dataObject = View.GetDataObject(e.RowHandle) as IDBfActiveFlagSupport;
            // Rows whose object lacks the active flag keep their default appearance.
            if (dataObject == null)
            {
                return;
            }

            if (!dataObject.Active)
            {
                e.Appearance.ForeColor = System.VqsColors.GrayedTextColor;
            }
        }

        #endregion

    }
}
