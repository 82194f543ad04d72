/*
 * Fills the server events grid. It attaches only to grid views of server logging rows, queues a
 * get-server-events command on every view refresh, and fills the data source from the enumerable
 * that the callback receives.
 */
namespace Allalio.Bf.ServerManager.Mvc.ServerEventsView.Events
{
	using System;
	using Allalio.Components.MessageBroker;
	using Allalio.Bf.Client.Connection;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Dtl.Commands;
	using Allalio.Bf.Configuration;
	using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;


	[MvcController]
	public class BfcServerEventsViewDataSourceController : MvcBaseDataSourceController
	{
		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewGrid<Allalio.Bf.Configuration.LoggerView.IDBfServerLogging>();
			}
		}

		[Ninject.Core.Inject]
		public IBfcConnection Connection { get; set; }

		[Subscribe(MvcEventKeys.MVC_ACTION_VIEWREFRESH)]
		void DoViewDataRefreshingController_UpdateDataSource(object sender, EventArgs ea)
		{
			var cmd = new BfdCommand_GetServerEvents();
			// The cast throws InvalidCastException if the command returns a non-null result that
			// is not enumerable.
			Connection.AddCommand(cmd,
				(r) => FillDataSourceFromSerializableData((System.Collections.IEnumerable)r, true));
		}
	}
}
