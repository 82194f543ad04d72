/*
 * Offers to reprocess old entities when an existing time-event subscription is saved with changed
 * data. The Saving handler compares the data being saved with the stored row and records the
 * result in needUpdateOldEntity. The Saved handler depends on that flag having been set by the
 * earlier Saving event. It asks the user, and on agreement starts the TimeEventSubscriptionUpdater
 * job for the subscription.
 */
using System;
using System.ComponentModel;
using System.Linq;

using DevExpress.Data.Filtering;

using Ninject;
using Ninject.Core;

using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Dialogs;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.Data.Criteria;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	[MvcController]
	public class BfcSubscriptionEntityTimeEventGeneralDetailViewController : MvcBaseDetailViewController
	{

		[Inject]
		public IMvcMessagingService MessagingService
		{
			get;
			set;
		}

		[Inject]
		public IBfcBaseDetailViewGeneralEntityItemController DetailViewGeneralEntityItemController
		{
			get;
			set;
		}

		[Inject]
		public IBfcConnection Connection
		{
			get;
			set;
		}

		/// <summary>
		/// Set by the Saving handler, then read and reset by the Saved handler. True means the
		/// stored subscription data differed from the data being saved.
		/// </summary>
		bool needUpdateOldEntity;

		[Inject]
		public IMvcDetailViewGeneralController DetailViewGeneralController
		{
			get;
			set;
		}

		[Inject]
		public IMvcTimerManager TimerManager
		{
			get;
			set;
		}

		[Subscribe(MvcEventKeys.MvcEditActionsController_Saving)]
		void DoDetailView_Saving(object sender, CancelEventArgs ea)
		{
			// Cleared first so that a flag left from an earlier save cannot trigger the prompt for
			// a new subscription or a non-time-event subscription.
			needUpdateOldEntity = false;

			if (DetailViewGeneralEntityItemController.IsNew) return;

			var newData = ((IDBfSubscription)View.DataRow).Data;
			if (!(newData is BfdSubsciptionEntityTimeEventData)) return;

			Connection.WrapSendCommand(Configuration.DatabaseId(), i =>
			{
				var ds = Connection.ExecuteSelectQuery(
					BfdQueryInfo.Create<BfdSubscriptionQueryInfo>(j => j.ClientFilter = 
						((IAllalioCriteriaProvider<IDBfSubscription>)j.Create<IDBfSubscription>()).Property(k => k.Id).
						Eq(EntityId))).GetByQueryOrdinal(0);
				// Uses object.Equals against the first column of the first returned row. Any
				// inequality under the data type's Equals marks the subscription as changed.
				needUpdateOldEntity = !Equals(newData, ds.Table.FirstOrDefault().With(j => j[0]));
			}, false);
		}

		Guid EntityId
		{
			// Takes the first entity item info of the detail view. The same Id is used both to
			// look up the stored row and as the reprocessing job's target.
			get { return DetailViewGeneralEntityItemController.EntityItemInfos.FirstOrDefault().EntityId; }
		}

		[Subscribe(MvcEventKeys.MvcEditActionsController_Saved)]
		void DoDetailView_Saved(object sender, EventArgs ea)
		{
			if (!needUpdateOldEntity) return;
			needUpdateOldEntity = false;
			if (!MessagingService.ShowLocalizedWarningQuery("STR_SubscriptionWasChangedDoYouWantToReprocessOldEntities")) return;
			// The job is queued through TimerManager with a fresh Guid for each run, and its job
			// data carries the subscription's EntityId.
			TimerManager.Invoke(delegate
			{
				Connection.ExecuteJob(Configuration.DatabaseId(), "TimeEventSubscriptionUpdater", "STR_ResetingFlag", 
					Guid.NewGuid(), new BfdTimeEventSubscriptionUpdaterJobData(EntityId), true);
			});
		}

		protected class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewDetail<IDBfSubscriptionEntityTimeEventDetailView>();
			}
		}

	}

}
