/*
 * Base for controllers that refresh a view's data source through injected refresh parameters and a
 * data source provider. It builds the full filter from the hard filter of the refresh parameters
 * and the user filter of a table view. It also offers a deferred warning for too many records.
 */
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using Ninject;
using Ninject.Core;
using Allalio;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Presenters;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Components.Data;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource {
    public abstract class BfcBaseDataRefreshingController : MvcBaseController, IBfcBaseDataRefreshingController {

        [Inject]
        public IMvcDataRefreshingParameters DataRefreshingStrategy { get; set; }

        [Inject]
        public IMvcDataSourceProvider DataSourceProvider { get; set; }

        [Inject]
        public IKernel Kernel { get; set; }


        protected IBindingList DataSource { get { return DataSourceProvider.DataSource; } }

        /// <summary>
        /// Refresh is disabled while the view is in layout edit mode.
        /// </summary>
        protected bool DisableRefreshInternal {
            get { return View.IsInLayoutEditMode(); }
        }

        /// <summary>
        /// Schedules the warning through the timer manager under a key built from ThisClassId. If
        /// an update is still running when the timer fires, the warning reschedules itself instead
        /// of showing.
        /// </summary>
        protected void ShowTooManyRecordsMessage() 
        {
            Kernel.Get<IMvcTimerManager>().SetTimer(ThisClassId + "TooManyResultsMsg", 300, DoShowTooManyRecordsMessage);
        }

        private void DoShowTooManyRecordsMessage(object data) {
            if (Kernel.Get<IMvcViewUpdatingStrategy>().IsInUpdate)
            {
                ShowTooManyRecordsMessage(); 
            }else{
            Kernel.Get<IMvcMessagingService>().ShowLocalizedWarning("TheResultsContainsTooManyRecords",
                View.DefaultViewCaption, Configuration.DatabaseSettings().MaxResultsRecordsCount); }
        }

        public CriteriaOperator UserFilter {
            get { return (View as IMvcTableView).With(i => i.CalcViewUserFilter()); }
        }

        public CriteriaOperator HardFilter {
            get { return DataRefreshingStrategy.CalcHardFilter(); }
        }

        public CriteriaOperator FullFilterCriteria {
            get { return HardFilter & UserFilter; }
        }
    }
}
