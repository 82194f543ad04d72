/*
 * Acts as the general controller for the refresh-options detail view. On initialize it hides the
 * Apply button under the "HardHide" key. Saving is refused with a warning unless at least one
 * update option is on and at least one entity is checked. The checked entities are found through
 * the refresh action controller's shared helper. DoSave and DoCancel are empty, so the option row
 * is never persisted.
 */
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DatabaseDataRefresh;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseRefresh
{
	[MvcControllerAttribute]
	public class BfcDatabaseRefreshGeneralDetailViewController : MvcBaseDetailViewGeneralController
    {
        #region Checker

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewDetail<IDBfDatabaseRefreshDetailView>();
            }
        }

        #endregion

        #region Override members

        public override void Initialize()
        {
            base.Initialize();
            BottomActionsController.With(i =>
            {
                i.ActionApply.Visible.SetItemValue("HardHide", false);
            });
        }

        protected override bool DoSaving(bool continueEdit)
		{
		    var row = (IDBfDatabaseRefreshDetailView) DataRow;
            // Example: with the calculated properties, full-text index and OLAP options all
            // cleared, saving stops here whatever entities are checked.
            if (!row.UpdateCalculatedProperties && !row.UpdateFullTextSearchIndex && !row.UpdateOlapData)
            {
                MessagingService.ShowLocalizedWarning("STR_YouNeedToSelectAtLeastOneUpdateOptions");
                return false;
            }
            if (!BfcDatabaseRefreshActionController.GetSelectedMetaNames(View).AnySafe())
            {
                MessagingService.ShowLocalizedWarning("STR_YouNeedToSelectAtLeastOnEntity");
                return false;
            }
		    // Validation has passed at this point, so the base saving flow continues, ending in
		    // the empty DoSave below.
		    return base.DoSaving(continueEdit);
		}

        /// <summary>
        /// Left empty so that accepting the dialog writes nothing. The options are only read from
        /// the view's row.
        /// </summary>
        protected override void DoSave(bool continueEdit)
        {}

        protected override void DoCancel(MvcDetailViewState fromState)
        {}

        #endregion
	}
}
