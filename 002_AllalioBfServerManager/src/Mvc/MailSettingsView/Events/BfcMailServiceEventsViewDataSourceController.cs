/*
 * Fills the mail service events grid. The checker attaches it only to grid views of mail service
 * logging rows. Each view refresh event queues a get-events command on the connection, and the
 * command's callback fills the data source from the returned enumerable.
 */
namespace Allalio.Bf.ServerManager.Mvc.MailSettingsView.Events
{
	using System;
	using System.Collections.Generic;
	using Allalio.Components.MessageBroker;
	using Allalio.Bf.Client.Connection;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Dtl.Commands;
	using Allalio.Bf.Configuration;
	using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;

	[MvcController]
	public class BfcMailServiceEventsViewDataSourceController : MvcBaseDataSourceController
	{
		private class Checker : IChecker
		{
			#region IChecker Members

			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewGrid<Allalio.Bf.Configuration.LoggerView.IDBfMailServiceLogging>();
			}

			#endregion
		}

		[Ninject.Core.Inject]
		public IBfcConnection Connection { get; set; }

		#region Subscribe

		[Subscribe(MvcEventKeys.MVC_ACTION_VIEWREFRESH)]
		void DoViewDataRefreshingController_UpdateDataSource(object sender, EventArgs ea)
		{
			var cmd = new BfdCommand_GetMailServiceEvents();
			// A new command object is created for every refresh event. The result is cast to
			// IEnumerable before filling.
			Connection.AddCommand(cmd, (r) => FillDataSourceFromSerializableData((System.Collections.IEnumerable)r, true));
		}

		#endregion
	}
}
