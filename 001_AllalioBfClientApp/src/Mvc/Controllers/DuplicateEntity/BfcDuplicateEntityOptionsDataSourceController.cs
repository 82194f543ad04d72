/*
 * Provides the duplicate-options detail view with its data object of
 * BfcBaseDuplicateEntityDetailViewDataObject type; the Checker attaches it only to detail views
 * configured as IDBfDuplicateEntityOptionsDetailView.
 */
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DuplicateEntity;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
	[MvcController]
	public class BfcDuplicateEntityOptionsDataSourceController : MvcBaseCustomObjectDataSourceController<BfcBaseDuplicateEntityDetailViewDataObject>
	{
		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.IsDetailView() && view.ViewInfo.IsViewOf<IDBfDuplicateEntityOptionsDetailView>();
			}
		}
	}
}
