/*
 * Refreshes data for tree views with a defined entity item and supplies each row's parent key. The
 * key is read from the parent item's field, a lookup value is unwrapped to its Id, and the parent
 * field is added to the queried fields.
 */
using System;
using Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.TreeView
{
	[MvcController]
	public class BfcEntityItemTreeViewRefreshingController : BfcBaseRecordLiteDataRefreshingController
	{
		public new IMvcTreeView View { get { return (IMvcTreeView)base.View; } }

		public string ParentKeyFieldName
		{
			get { return View.ViewInfo.ParentItem.FieldName; }
		}

		[Subscribe(MvcEventKeys.TreeView_GettingParentKeyValue)]
		void TreeView_GettingParentKeyValue(object sender, MvcGetParentKeyValueEventArgs e)
		{
			// Marking the event handled lets the resolved value, read from the field named by the
			// parent item, be used as the row's parent key.
			e.ParentKeyValue = ((IAllalioPropertyAccessor)e.dataRow)[ParentKeyFieldName];

			if (e.ParentKeyValue is AllalioLookupValue)
				e.ParentKeyValue = ((AllalioLookupValue)e.ParentKeyValue).Id;

			e.Handled = true;
		}

		protected override void DoRefreshingDataSource(object o, System.EventArgs ea)
		{
			base.DoRefreshingDataSource(o, ea);

			// Adding the field after the base refresh makes sure the loaded rows carry the parent
			// field that the handler above reads.
			FieldsParameters.Add(View.ViewInfo.ParentItem.ToQueryField());
		}

		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return
					view.ViewInfo.IsTreeView()
					&& view.ViewInfo.IsEntityItemDefined();
			}
		}


	}
}
