/*
 * Adds a Get More Results action to the full-text search result grid and exposes the focused
 * result's code through IBfcEntityCodeProvider. The action enlarges the requested result count
 * held in the injected search parameters and reloads the view through the update strategy. Once
 * those parameters report AllLoaded, the action is disabled and execution stops early. The Checker
 * limits the controller to result grids, which is what FocusedRow's cast relies on.
 */
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using System;
using Allalio.Bf.Client.Connection.Reflection;
using Allalio.Bf.Dtl.FullTextSearch.Commands;
using Allalio.Bf.Client.Connection;
using Allalio.Dtl;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Dtl.FullTextSearch;
using Allalio.Components;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Helpers;
using System.Linq.Expressions;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Controls;
using DevExpress.XtraGrid.Columns;
using Allalio.Components.Data;
using Allalio.Bf.Client.Ext.Utils;
using Allalio.Bf.Configuration.FullTextSearch;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration.Views;
using Allalio.Components.MessageBroker;
using DevExpress.XtraGrid;


namespace Allalio.Bf.Client.App.Mvc.Controllers.FullTextSearch

{
  [MvcController]
  public class BfcSearchViewActionsController : MvcBaseController, IBfcEntityCodeProvider
  {
    #region Соги
    [Inject]
    public IMvcViewCreatingStrategy ViewCreationStrategy { get; set; }

    [Inject]
    public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

    [Inject]
    public IMvcViewSpaceManager ViewSpaceManager { get; set; }

    [Inject]
    public IBfcSearchViewParameters SearchViewParameters { get; set; }
    #endregion

    #region Экшены
    [Inject, MvcAction("General", "Get More Results"), AllalioImage("Down")]
    public MvcSimpleAction ActionSearchGetMore { get; set; }

    /// <summary>
    /// Stays true until the search parameters mark every result as loaded.
    /// </summary>
    public bool CanGetMoreResults {get { return !SearchViewParameters.AllLoaded; } }

    public override void Initialize()
    {
      base.Initialize();

      SetupSimpleAction(ActionSearchGetMore, searchGetMoreAction_Execute, searchGetMoreAction_Update);
    }

    private void searchGetMoreAction_Update(object sender, System.EventArgs e)
    {
      ((MvcSimpleAction)sender).Enabled[ThisClassId] = CanGetMoreResults;
    }

    private void searchGetMoreAction_Execute(object sender, System.EventArgs e)
    {
      // The guard repeats the enablement rule, so running the action after everything is loaded
      // leaves the count unchanged and skips the reload.
      if (!CanGetMoreResults) return;

      // Each request raises the wanted result count by a fetch (30) and reloads the view. For example, 30
      // becomes 60.
      ViewUpdatingStrategy.Update(View, () => { SearchViewParameters.CurrentResultsCount += BfcSearchViewDataSourceController.INT_FetchSize; });
    }
    #endregion

    #region IBfcEntityCodeProvider

    /// <summary>
    /// A hard cast: a focused object of another type throws InvalidCastException, while a missing
    /// focus gives null.
    /// </summary>
    public IBfdSearchResultRow FocusedRow { get { return (IBfdSearchResultRow)((IMvcViewFocuseSupport)View).GetFocusedDataObject(); } }
    public string Code
    {
      // The code is read from the focused result row through With.
      get { return FocusedRow.With(i => i.Code); }
    }
    #endregion

    private class Checker : IChecker
    {
      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        // Attaches only to search result grids, the views whose focused rows FocusedRow expects.
        return view.ViewInfo.IsViewGrid<IBfdViewSearchResultRow>();
      }
    }
  }
}
