using System;
using System.Text.RegularExpressions;

using DevExpress.Data.Filtering;

using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.App.Mvc;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Shell;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration.Views.ListView;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.UrlHandlers
{
	/// <summary>
	/// The code is one to five Latin letters followed by at least one digit, for example "INV123";
	/// no other path shape reaches this handler.
	/// </summary>
	[MvcUrlHandler (@"^centriqs://viewentity/(?<code>[a-zA-Z]{1,5}[0-9]+)$")]
	class BfcViewEntityCommandUrlHandler : BfcBaseUrlEntityCommandHandler
	{
		protected override void DoHandle (Match match)
		{
			string entityMetaName;
			Guid codeId;
			bool isSuccess;
			var entityId = GetEntityId (GetCode (match), out entityMetaName, out codeId, out isSuccess);
			
			ICfgDetailView detailViewInfo = null;
			
			ICfgEntityInfo entityInfo = ClientViewsConfiguration.GetEntityInfoByMetaName (entityMetaName);
			// For subscriptions the right detail view depends on the record's kind, so the kind
			// column is read from the original (IsOriginal) record with the resolved id.
			if (entityInfo.Is <IDBfSubscription> ())
			{
				// The kind stays empty when the query returns no row; then no detail view is
				// chosen and the assertion below fails.
				var kind = "";
				Connection.WrapSendCommand(
					ClientViewsConfiguration.CurrentDatabaseId,
					ctx => ctx.SelectEntities<IDBfSubscription>(
						i => i.Property (j => j.EntityId).Eq (entityId) & i.IsOriginal (),
						i => i.Property (j => j.Kind),
						r => {if (r.Table.Count > 0) kind = r.Table[0]["kind"] as string;})
				);
				
				if (kind.IsNotEmpty())
				{
					detailViewInfo = Mvc.Controllers.Suscriptions.BfcSubscriptionGridViewActionsController.GetDetailViewInfo (ClientViewsConfiguration, kind);
				}
			}
			else
			{
				detailViewInfo = entityInfo.FindDetailViewInfo();
			}
			
			Assert (detailViewInfo != null, "");
			
			// The record opens visible and locked.
			detailViewInfo.Show (entityId, detailViewState: MvcDetailViewState.VisibledAndLocked);
		}
	}
}
