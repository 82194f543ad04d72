/*
 * Loads the license key list for the admin key-management view. On each view refresh event it
 * queues a get-list command, and the command's callback fills the data source from the returned
 * enumerable.
 */
namespace Allalio.Bf.ServerManager.Mvc.LicenseKeyView
{
	using System;

	using Allalio.Components.DataObject;
	using Allalio.Components.MessageBroker;

	using Allalio.Bf.Client.Connection;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Client.Mvc.Controllers;
	
	using Allalio.Bf.Dtl.Commands;
	using Allalio.Bf.ServerManager.Configuration;
	using Ninject.Core;

	[MvcController]
	public class BfcLicenseViewDataSourceController : MvcBaseCustomObjectDataSourceController<AllalioBaseDataObject>
	{
		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsAdminKeyManagmentView();
			}
		}

		[Inject]
		public IBfcConnection Connection { get; set; }

		[Subscribe(MvcEventKeys.MVC_ACTION_VIEWREFRESH)]
		public void DoUpdateDataSource(object o, EventArgs e)
		{
			// The callback receives the result as object and casts it to IEnumerable, so a
			// non-null result that is not enumerable throws InvalidCastException.
			Connection.AddCommand(new BfdCommandLicenseKeyGetList(), (r) => FillDataSourceFromSerializableData((System.Collections.IEnumerable)r, true));
		}

	}
}
