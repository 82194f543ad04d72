using System;
using System.Linq;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityWorkflow;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityWorkflow
{
	public partial class BFcEntityWorkflowCommonBindingsController
	{
		/// <summary>
		/// Refills a reasons source: the reasons of the entity's workflow transitions, then the
		/// reasons stored in the entity's records that the workflow does not list.
		/// </summary>
		void DoUpdateReasonsDataSource(IBfcPacketContext ctx, ICfgEntityInfo entityInfo, MvcBindingSource<BfcEntityWorkflowItem> source)
		{
			var configured = entityInfo.Workflow().Transitions()
				.SelectMany(k => k.Reasons())
				.Select(k => new BfcEntityWorkflowItem(k)).Distinct().ToList();
			var query = new BfdSelectQuery(entityInfo.RootEntityItemInfo().TableInfo.Name,
				new object[] { (Func<IAllalioCriteriaProvider<IDBfEntityWorkflow>, object>)(i => i.Property(j => j.Reason)) });
			ctx.SendSelectData(Guid.Empty, query, r =>
			{
				var stored = r.Table.Select(j => j[0] as string).Where(j => !string.IsNullOrEmpty(j)).Distinct()
					.Select(j => new BfcEntityWorkflowItem(j, j)).Where(j => !configured.Contains(j));
				source.SetupDataSource(configured.Concat(stored).ToArray());
			});
		}
	}
}
