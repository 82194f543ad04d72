/*
 * Supplies the base user-filter transformation flow with its criteria converter, for grid views
 * that have local filtering enabled. GetTransformator creates a new Converter on each call and
 * hands it a reference back to this controller, through which it can reach the injected
 * connection.
 */
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Dtl.Extensions;
using Allalio.Components;
using Allalio.Components.Data.Filters;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	[MvcController]
	public class BfcUserMeValueFilterTransformationController : MvcBaseUserFilterTransformationController
	{
		[Inject]
		public IBfcConnection Connection { get; set; }

		protected override AllalioBaseCriteriaTransformationVisitor GetTransformator()
		{
			return new Converter(this);
		}

		/// <summary>
		/// Defines no overrides, so it transforms criteria exactly as its base visitor does.
		/// </summary>
		private class Converter : AllalioBaseCriteriaTransformationVisitor
		{
			private readonly BfcUserMeValueFilterTransformationController controller;

			public Converter(BfcUserMeValueFilterTransformationController controller)
			{
				this.controller = controller;
			}
		}

		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				// The cast holds because IsGridView is checked first, and && stops when that check
				// is false.
				return view.ViewInfo.IsGridView() && ((ICfgGridView)view.ViewInfo).LocalFilteringEnabled;
			}
		}
	}
}
