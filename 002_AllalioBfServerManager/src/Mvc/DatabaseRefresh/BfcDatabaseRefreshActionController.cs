/*
 * Adds a "Reprocess Entity Data..." action to admin views that reruns entity processing on the
 * current database as a server job. The action is enabled and visible only while the client views
 * configuration reports it is initialized. Running it opens a modal refresh-options detail view.
 * Its onCreated callback reads the option row and the checked entity names from that view's
 * check-list sub view. When at least one entity and at least one option are chosen, the job is
 * queued through the timer manager. DoUpdateDb then runs the job, forces a view update and reports
 * success or abort.
 */
using System;
using System.Linq;
using Allalio.Bf.Client.AdminView.Configuration;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DatabaseDataRefresh;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseRefresh
{
	[MvcControllerAttribute]
	public class BfcDatabaseRefreshActionController : MvcBaseController
    {
        #region Checker

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsAdminView();
            }
        }

        #endregion

        #region Injectors

        [Ninject.Core.Inject]
        public IBfcDatabaseClientViewsConfiguration DatabaseClientViewsConfiguration { get; set; }

        [Ninject.Core.Inject]
        public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }

        [Ninject.Core.Inject]
        public IBfcConnection Connection { get; set; }

        [Ninject.Core.Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Ninject.Core.Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Ninject.Core.Inject]
        public IMvcTimerManager TimerManager { get; set; }

        #endregion

        #region Override Members

        public override void Initialize()
        {
            base.Initialize();
            // Registers the execute and update handlers for the injected action; the update
            // handler decides both its Enabled and Visible state.
            SetupSimpleAction(ActionRefreshDatabaseData, DoActionRefreshDatabaseDataExecute, DoActionRefreshDatabaseDataUpdate);
        }        

        #endregion

        #region Commands

        #region Refresh Database Information

        [MvcAction("General view commands", "Reprocess Entity Data...")]
		[Ninject.Core.Inject]
        public MvcSimpleAction ActionRefreshDatabaseData { get; set; }
        /// <summary>
        /// Single condition shared by the update handler and the execute guard, so the two cannot
        /// disagree.
        /// </summary>
        public bool CanActionRefreshDatabaseData { get { return DatabaseClientViewsConfiguration.IsInitialized; } }

        void DoActionRefreshDatabaseDataUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionRefreshDatabaseData);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, CanActionRefreshDatabaseData);
        }

        void DoActionRefreshDatabaseDataExecute(object sender, EventArgs ea)
        {
            // Checked again here because the configuration may have changed state since the last
            // update pass.
            if (!CanActionRefreshDatabaseData) return;
            Action<IMvcBaseView> onCreateControllers = v =>
            {
                // Both manual-update flags are set on the modal view's general controller as soon
                // as its controllers are created.
                v.GetService<IMvcDetailViewGeneralController>().ManualUpdateOwnerViewScope = true;
                v.GetService<IMvcDetailViewGeneralController>().ManualUpdateGeneralViews = true;
            };
            Action<IMvcBaseView> onCreated = v =>
            {
                var dv = (IMvcDetailView)v;
                var rootOptions = (IDBfDatabaseRefreshDetailView)dv.DataRow;
                var metaNames = GetSelectedMetaNames(dv);
                // All three options must not be false together; for example, two checked entities
                // with every option cleared start no job.
                if (metaNames.Any()
                    && (rootOptions.UpdateCalculatedProperties || rootOptions.UpdateFullTextSearchIndex || rootOptions.UpdateOlapData))
                {
                    // The job is handed to the timer manager instead of being run directly inside
                    // this callback.
                    TimerManager.Invoke(() => DoUpdateDb(new BfdDatabaseRefreshJobData(metaNames, rootOptions.UpdateCalculatedProperties, rootOptions.UpdateOlapData, rootOptions.UpdateFullTextSearchIndex)));
                }
            };
            ViewCreatingStrategy.ShowModalView(View, DatabaseClientViewsConfiguration.GetDetailView<IDBfDatabaseRefreshDetailView>(), ActionRefreshDatabaseData, true, null, onCreateControllers: onCreateControllers, onCreated: onCreated);
        }

        /// <summary>
        /// Shared with the refresh general controller's validation. It throws if the view has no
        /// entity check-list sub view and returns an empty array when no row is checked.
        /// </summary>
        internal static string[] GetSelectedMetaNames(IMvcDetailView dv)
        {
            return dv.SubViews.First(i => i.ViewInfo.IsViewOf<IDBfDatabaseRefreshEntityCheckListView>()).DataSource.OfType<IDBfDatabaseRefreshEntityCheckListView>().Where(i => i.Check).Select(i => i.EntityMetaName).ToArray();
        }

        void DoUpdateDb(BfdDatabaseRefreshJobData jobData)
        {
            // The database id comes from the client views configuration, and each run gets a fresh
            // Guid.
            var success = Connection.ExecuteJob(DatabaseClientViewsConfiguration.DatabaseId(),
                                "DatabaseDataRefresh",
                                "STR_ReprocessEntityData",
                                Guid.NewGuid(),
                                jobData,
                                true);
            // Views are updated whether the job succeeded or not, so reprocessed data becomes
            // visible either way.
            ViewUpdatingStrategy.Update(null, null, true);
            if (success) MessagingService.ShowLocalizedNotification("STR_ReprocessEntityDataHaveBeenCompleted");
            else MessagingService.ShowLocalizedWarning("STR_ReprocessEntityDataHaveBeenAborted");
        }

        #endregion

        #endregion
    }
}
