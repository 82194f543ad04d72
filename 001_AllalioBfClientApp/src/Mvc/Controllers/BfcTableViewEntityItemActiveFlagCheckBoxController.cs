/*
 * Lets the Active check box in main grid or tree views of entity items change the active flag
 * through server commands. A click flips the clicked row's state and applies the same new value to
 * selected rows that share its current state. A single item's commands go to the connection's top
 * packet context. With several items, each is sent in its own command, under a progress wait, with
 * a summary of any errors at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList.StyleFormatConditions;

using Ninject.Core;

using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Controllers.TreeView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	[MvcController]
	public class BfcTableViewEntityItemActiveFlagCheckBoxController 
		: MvcBaseGridCheckBoxController<IDBfActiveFlagSupport>
	{
		#region nested types

		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				if (view.IsGridView() || view.IsTreeView())
					if (view.ViewInfo.IsEntityItemDefined() &&
						view.ViewInfo.IsViewOf<IDBfActiveFlagSupport>())
						return view.IsMainView();

				return false;
			}
		} 

		#endregion

		public override void Initialize()
		{
			base.Initialize();
			this.ProcessCheckBoxClickWithoutViewUpdate = false;
		}

		[Inject]
		public IBfcConnection Connection
		{
			get;
			set;
		}

		[Inject]
		public IMvcMessagingService MessagingService
		{
			get;
			set;
		}

		protected override Expression<Func<IDBfActiveFlagSupport, bool>> GetCheckPropertyName()
		{
			Expression<Func<IDBfActiveFlagSupport, bool>> res = i => i.Active;
			return res;
		}

		protected override void DoCheckClick(IDBfActiveFlagSupport row, IDBfActiveFlagSupport[] selectedRows)
		{
			// Selected rows whose Active already differs from the clicked row are left out, since
			// every item is set to !row.Active. The clicked row is always included, and Union
			// drops duplicates. Example: clicking an active row while it and two other rows, one
			// active and one inactive, are selected gives two items.
			var items = selectedRows.Where(i => i.Active == row.Active)
									.Cast<IBfBaseEntityItem>()
									.Union(new[] { (IBfBaseEntityItem)row })
									.Distinct()
									.ToList();
			var metaName = View.ViewInfo.EntityItemInfo().MetaName;
			if (items.Count == 1)
			{
				// Here the commands are added to the top packet context instead of being wrapped
				// in a separate send.
				AddCommands(!row.Active, metaName, items[0], this.Connection.TopPacketContext);
				return;
			}
			double position = 0;
			// Progress step per item; for example, 4 items advance the wait by 25 each, reaching
			// 100.
			double percent = 100.0 / items.Count;
			var sb = new StringBuilder();
			int errorCount = 0;

			using (MessagingService.BeginWait("UpdatingActiveState"))
				while (items.Any())
				{
					// Each item is sent on its own, so a failure affects only that item and the
					// loop goes on with the rest.
					var item = items[0];
					items.Remove(item);
					try
					{
						this.Connection.WrapSendCommand(this.Configuration.DatabaseId(),
							(ctx) =>
							{
								AddCommands(!row.Active, metaName, item, ctx);
							});
					}
					catch (Exception ex)
					{
						// OutOfMemoryException is rethrown; any other error has its message
						// collected and is counted.
						if (ex is OutOfMemoryException)
							throw;
						sb.Append(ex.Message);
						sb.AppendLine();
						errorCount++;
					}
					position += percent;
					MessagingService.UpdateWait(position);
				}
			if (errorCount > 0)
			{
				var text = sb.ToString();
				// The summary shows the collected messages cut to 10 lines, and the full text is
				// passed as well.
				MessagingService.ShowLocalizedMessage("UpdateHaveFinishedWithSomeErrors", (uint)errorCount, text.CutLines(10), "", "", text, 0, 0, "Ok");
			}
		}

		/// <summary>
		/// Adds three commands for one item: set up editing of its entity, set the Active property
		/// to the given value for the item's id, then end editing of that entity.
		/// </summary>
		private static void AddCommands(bool active, string metaName, IBfBaseEntityItem item, IBfcPacketContext ctx)
		{
			ctx.AddCommand(new BfdCommandSetupEditEntity(item.EntityId, BfdEntityEditViewMode.Default));

			var updateVals = new Dictionary<string, object>();
			updateVals[propertyName] = active;
			ctx.AddCommand(new BfdCommandEditEntityItem(metaName, updateVals, false, new[] { item.Id }));
			ctx.AddCommand(new BfdCommandEndEditEntity(new[] { item.EntityId }));
		}

		static readonly string propertyName = ReflectOn<IDBfActiveFlagSupport>.GetPropertyName(i => i.Active);
	}
}
