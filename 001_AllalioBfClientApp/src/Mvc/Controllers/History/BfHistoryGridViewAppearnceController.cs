/*
 * Compacts entity history grids: it hides column headers in both the grid control and the current
 * layout, keeps the row font family but sets its size to 7 points, and sets the row height to 9.
 * It also handles group-row drawing so that first-level groups by session title display only the
 * group value as their text.
 */
using System.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components;

namespace Allalio.Bf.Client.App.Mvc.Controllers.History
{
  [MvcController]
  internal class BfHistoryGridViewAppearnceController : MvcBaseGridViewController
  {
    private static readonly string property_SessionTitle = ReflectOn<IDBfEntityHistoryGridView>.GetPropertyName(i => i.SessionTitle);

    public override void Initialize()
    {
      base.Initialize();
      AdvBandedGridView controlGridView = View.ControlGridView;
      controlGridView.OptionsView.ShowColumnHeaders = false;
      View.CurrentLayout().HideColumnsHeader = true;
      controlGridView.CustomDrawGroupRow += ControlGridView_CustomDrawGroupRow;
      // A new Font is built from the existing family so only the size changes.
      controlGridView.Appearance.Row.Font = new Font(controlGridView.Appearance.Row.Font.FontFamily, 7);
      controlGridView.RowHeight = 9;
    }

    private void ControlGridView_CustomDrawGroupRow(object sender,
      DevExpress.XtraGrid.Views.Base.RowObjectCustomDrawEventArgs e)
    {
      GridGroupRowInfo info = e.Info as GridGroupRowInfo;
      // Other group rows, and rows without group info or column, keep their default text.
      if ((info == null) || (info.Column == null) || (info.Column.GroupIndex != 0) ||
          (info.Column.FieldName != property_SessionTitle))
        return;
      // The group text becomes just the edit value rendered through the "{0}" format.
      info.GroupText = "{0}".FormatEx(info.EditValue);
    }

    #region Nested type: Checker

    private class Checker : IChecker
    {
      #region IChecker Members

      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        return view.ViewInfo.IsViewGrid<IDBfEntityHistoryGridView>();
      }

      #endregion
    }

    #endregion
  }
}
