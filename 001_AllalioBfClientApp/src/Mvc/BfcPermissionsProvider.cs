/*
 * Decides whether a configured view may be shown by passing the injected connection to the view's
 * own check, using one shared provider instance.
 */
using Ninject.Core;

using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration;

namespace Allalio.Bf.Client.App.Mvc
{
	[Singleton]
	public class BfcPermissionsProvider : IMvcPermissionsProvider
	{
		[Inject]
		public IBfcConnection Connection
		{
			get;
			set;
		}

		public bool IsAllowShowView(ICfgView view)
		{
			return view.IsAllowShowView(this.Connection);
		}
	}
}
