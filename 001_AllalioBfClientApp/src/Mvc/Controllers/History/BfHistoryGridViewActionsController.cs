/*
 * Adds a sort-direction action to entity history grids that toggles the order of the session-title
 * column when it is the first grouping column. The column is looked up lazily in the current
 * layout and cached until the layout is about to change. The update handler keeps the action's
 * image, caption and enabled state in step with that column, and the execute handler flips the
 * order in the layout and copies it onto the matching DevExpress grid column.
 */
using System;
using System.Linq;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Ninject.Core;

namespace Allalio.Bf.Client.App.Mvc.Controllers.History
{
  [MvcController]
  internal class BfHistoryGridViewActionsController : MvcBaseController
  {
    /// <summary>
    /// Image index returned when the ascending image is added; index 0 is used for the descending
    /// state.
    /// </summary>
    private int sortAscIndex;
    private string DescCaption;
    private string AscCaption;
    private ICfgTableViewColumn groupColumn;
    private static readonly string property_SessionTitle = ReflectOn<IDBfEntityHistoryGridView>.GetPropertyName(j => j.SessionTitle);

    [MvcAction("General view commands", "Sort Asc/Desc")]
    [AllalioImage("SortDesc")]
    [Inject]
    public MvcSimpleAction ActionSortDirection { get; set; }

    public override void Initialize()
    {
      base.Initialize();
      // Connects execute and update handlers before the extra image and localized captions are
      // prepared.
      SetupSimpleAction(ActionSortDirection, DoActionSortDirectionExecute, DoActionSortDiectionUpdate);
      sortAscIndex = ActionSortDirection.AddImages("SortAsc");
      DescCaption = GetString("SortDescending");
      AscCaption = GetString("SortAscending");
    }

    private ICfgTableViewColumn GroupColumn
    {
      get 
      {
        if (groupColumn == null)
        {
          // SingleOrDefault gives null when no session-title column is grouped first, and throws
          // if more than one layout column matches.
          groupColumn = ((IMvcGridView)View).ViewInfo.CurrentLayout(View.LayoutContext()).Columns()
            .SingleOrDefault(i => i.ItemName == property_SessionTitle && ((ICfgGridViewColumn)i).GroupIndex == 0);
        }
        return groupColumn;
      }
    }

    [Subscribe(MvcEventKeys.DoView_LayoutChanging)]
    private void DoView_LayoutChanging(object sender, System.EventArgs ea)
    {
      // Clearing the cache makes the next GroupColumn read search the new layout.
      groupColumn = null;
    }

    private void DoActionSortDiectionUpdate(object sender, System.EventArgs e)
    {
      // With yields false for a missing column, so with no column the action shows the ascending
      // image and caption and is disabled below.
      var column = GroupColumn;
      ((MvcSimpleAction) sender).ImageIndex = column.With(i=>i.SortOrder == ColumnSortOrder.Descending) ? 0 : sortAscIndex;

      ((MvcSimpleAction) sender).Caption = column != null && column.SortOrder == ColumnSortOrder.Descending ? DescCaption : AscCaption;
      ((MvcSimpleAction)sender).Enabled.SetItemValue(ThisClassId, !(column == null));
    }

    private void DoActionSortDirectionExecute(object sender, System.EventArgs e)
    {
      var column = GroupColumn;
      if (column == null)
        return;
      // Ascending becomes Descending; any other order, including None, becomes Ascending.
      column.SortOrder = (column.SortOrder == ColumnSortOrder.Ascending) ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
      BandedGridColumn controlGridViewColumn = ((IMvcGridView)View).ControlGridView.Columns.ColumnByFieldName(property_SessionTitle);
      // The grid column can be missing, in which case only the layout column changes.
      if (controlGridViewColumn != null)
        controlGridViewColumn.SortOrder = column.SortOrder;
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
