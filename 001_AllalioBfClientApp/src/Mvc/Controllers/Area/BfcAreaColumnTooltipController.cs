/*
 * Shows a tooltip with an area's path when the pointer rests on the area column of a grid or tree
 * view whose rows support area fields. On the tooltip event it reads the row's lookup id and runs
 * a select query for that area's Path through the connection. It sets the tooltip info only when a
 * non-empty path comes back.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using DevExpress.Data.Filtering;

using Ninject.Core;

using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Area
{
	[MvcController]
	public class BfcAreaColumnTooltipController : MvcBaseController
	{
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return (view.ViewInfo.IsGridView() || view.ViewInfo.IsTreeView()) &&
					view.ViewInfo.IsViewOf<IDBfAreaFieldSupport>();
			}
		}

		[Inject]
		public IBfcConnection Connection
		{
			get;
			set;
		}

		[Subscribe(MvcEventKeys.ToolTipShow)]
		void DoView_ToolTipShow(object sender, MvcToolTipEventArgs ea)
		{
			if (ea.ItemName != property_Area)
				return;
			// The cell holds a lookup value whose Id is the area Guid; an empty Guid means no area
			// is set, so no query is sent.
			var id = ea.DataRow.Get(property_Area).As<AllalioLookupValue>().Id.As<Guid>();
			if (id == Guid.Empty)
				return;
			// Starts empty, so if the query returns no path the tooltip is left unset.
			var path = String.Empty;
			this.Connection.WrapSendCommand(this.Configuration.DatabaseId(), (ctx) =>
				{
					ctx.CreateSelectQuery<IDBfArea>()
					   .Property<string>(i => i.Path)
					   .Condition(i => i.Property<Guid>(j => j.Id).Eq(id))
					   .Select()
					   .Execute((r) =>
						   {
							   path = r.Table.FirstOrDefault().With(i => i[0] as string);
						   });
				},
				true);
			if (path.IsNullOrEmpty())
				return;
			ea.Info = new DevExpress.Utils.ToolTipControlInfo(null, path) { ToolTipType = DevExpress.Utils.ToolTipType.Default, ImmediateToolTip = true };
		}

		/// <summary>
		/// Name of the Folder property, compared with ea.ItemName so that tooltips on other columns
		/// are ignored.
		/// </summary>
		static readonly string property_Area = ReflectOn<IDBfAreaFieldSupport>.GetPropertyName(i => i.Folder);
	}
}
