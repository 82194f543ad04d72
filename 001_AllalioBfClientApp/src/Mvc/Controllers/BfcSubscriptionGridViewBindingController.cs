/*
 * Fills the event kind column in grids of subscriptions or notification records with a lookup of
 * configured subscription event kinds. Both bindings share one binding source. That source is
 * created empty with the controller and refilled from the configuration each time the view is
 * activated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views.GridView.Views.BindableGridView.Presenters.Components;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Components;
using Allalio.Components.AppEnv;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Ninject;
using Ninject.Core;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Configuration;


using Allalio.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Bf.Configuration;
using Allalio.Components.Controls.ImageComboLookupEditor;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	[MvcController]
	public class BfcSubscriptionGridViewBindingController : MvcBaseBindingsController
	{
		#region Data binding
		public override IEnumerable<MvcViewControlBinding> ControlBindings
		{
			get
			{
				// The checks are independent, so a view of both types yields both bindings.
				if (View.ViewInfo.IsViewOf<IDBfBaseSubscription>())
				{
					yield return AddLookupDataSourceBinding<IDBfBaseSubscription>(i => i.Kind, subscriptionEventKinds);
				}
				if (View.ViewInfo.IsViewOf<IDBfNotificationRecord>())
				{
					yield return AddLookupDataSourceBinding<IDBfNotificationRecord>(i => i.EventKind, subscriptionEventKinds);
				}
			}
		}

		/// <summary>
		/// One source serves both the Kind and the EventKind columns, so one refill updates both.
		/// </summary>
		readonly MvcBindingSource<AllalioImageComboBoxItem> subscriptionEventKinds = new MvcBindingSource<AllalioImageComboBoxItem>();
		#endregion
		

		#region Action data

		[Subscribe(MvcEventKeys.Activate)]
		private void DoView_Activate(object sender, EventArgs ea)
		{
			#region  subscriptionEventKinds
			// The source is refilled on every activation, so it shows the configuration as it
			// stands at that moment; each item uses the kind's Name as its value.
			subscriptionEventKinds.SetupDataSource(View.ViewInfo.Configuration.SubscriptionEventKinds().Items()
				.Select(i => AllalioImageComboBoxItem.CreateWithValueAsLookup(i.Name, i.DisplayName, i.SmallImageSafe())));
			#endregion
		}
		#endregion


		#region Checker
		/// <summary>
		/// Attaches only to grid views whose type is a subscription or a notification record.
		/// </summary>
		private class Checker : IChecker
		{
			#region IChecker Members
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsGridView() &&
				       (view.ViewInfo.IsViewOf<IDBfBaseSubscription>() || view.ViewInfo.IsViewOf<IDBfNotificationRecord>());
			}
			#endregion
		}
		#endregion
	}
}
