/*
 * Binds the grid's check boxes to the Check property of the entity check-list rows. A click flips
 * the clicked row's value, and that new value is then written to every selected row. For example,
 * clicking a checked row while three mixed rows are selected unchecks all three.
 */
using System;
using System.Linq.Expressions;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DatabaseDataRefresh;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseRefresh
{
	[MvcControllerAttribute]
	public class BfcDatabaseRefreshEntityListCheckBoxController : MvcBaseGridCheckBoxController<IDBfDatabaseRefreshEntityCheckListView>
	{
        #region Checker

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IDBfDatabaseRefreshEntityCheckListView>();
            }
        }

        #endregion

		protected override Expression<Func<IDBfDatabaseRefreshEntityCheckListView, bool>> GetCheckPropertyName()
		{
			return i => i.Check;
		}

		protected override void DoCheckClick(IDBfDatabaseRefreshEntityCheckListView row, IDBfDatabaseRefreshEntityCheckListView[] selectedRows)
		{
            // The value is computed from the clicked row alone before any row changes, so every
            // selected row ends up with the same value.
            var val = !row.Check;
            selectedRows.ForEach(i => i.Check = val);
		}
	}
}
