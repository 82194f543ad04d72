/*
 * Customizes the subscription grid in five ways. It paints each Kind cell as that kind's small
 * image and fills the Add action with creatable subscription kinds. It also resolves which detail
 * view opens for adding or editing, presets the Kind field on new records, and limits the grid to
 * kinds present in the configuration. Every step reads kinds from
 * Configuration.SubscriptionEventKinds() and matches them by Name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using DevExpress.Data.Filtering;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;

using Ninject.Core;

using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Dialogs;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.ComponentModel;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Allalio.Configuration.Images;
using Allalio.Configuration.Locale;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Suscriptions
{

	[MvcController]
	public class BfcSubscriptionGridViewActionsController : MvcBaseController
	{

		/// <summary>
		/// Static, and built once from the configuration of the first view that draws a Kind cell.
		/// Later views and configurations reuse it unchanged.
		/// </summary>
		static Dictionary<string, Image> kindImageCache;

		/// <summary>
		/// FieldName_Kind is the grid column's field name and pKind is the subscription field name.
		/// Both are read once from the Kind property expressions.
		/// </summary>
		static readonly string FieldName_Kind = ReflectOn<IDBfSubscriptionGridView>.GetPropertyName(i => i.Kind);
		static readonly string pKind = ReflectOn<IDBfSubscription>.GetPropertyName(i => i.Kind);

		[Inject]
		public IMvcRefreshingFilterParameters RefreshingFilterParameters
		{
			get;
			set;
		}

		public IMvcGridView GridView
		{
			get
			{
				return (IMvcGridView)View;
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			GridView.ControlGridView.CustomDrawCell += ControlGridView_CustomDrawCell;
        }

		void ControlGridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
		{
			if (e.Column.FieldName == FieldName_Kind)
			{
				DoCustomDrawCell_SubscriptionKind(e, View);
			}
		}

		public static void DoCustomDrawCell_SubscriptionKind(RowCellCustomDrawEventArgs e, IMvcBaseView view)
		{
			if (kindImageCache == null)
			{
				kindImageCache = view.ViewInfo.Configuration.SubscriptionEventKinds().Items().ToDictionary(i => i.Name, i => i.SmallImageSafe());
			}

			Image img;
			// Unknown kinds, and kinds without an image, fall through to the grid's default cell
			// drawing.
			if (!kindImageCache.TryGetValue((string)e.CellValue, out img) || img == null)
			{
				return;
			}
			// Centers the image. For a 40-pixel-wide cell at Left 10 and a 16-pixel image, left =
			// 10 + (24 >> 1) = 22; the same halving applies vertically.
			int left = e.Bounds.Left + ((e.Bounds.Width - img.Width) >> 1);
			int top = e.Bounds.Top + ((e.Bounds.Height - img.Height) >> 1);
			e.Graphics.DrawImage(img, left, top);
			// Handled tells the grid to skip its default painting, so the kind text is not drawn
			// under the image.
			e.Handled = true;
		}

		[Subscribe(MvcEventKeys.Controller_ActionAddItemsFilling)]
		void DoEdit_ActionAddItemsFilling(object sender, MvcActionUpdateEventArgs ea)
		{
			var ac = (MvcChoiceAction)ea.Action;

			foreach (var item in View.ViewInfo.Configuration.SubscriptionEventKinds().Items().OrderBy(i => i.DisplayName))
			{
				// Only kinds that may be created and that name a detail view are offered, sorted
				// by display name.
				if (item.AllowCreate && !item.DetailViewName.IsNullOrEmpty())
				{
					ac.AddItem(item, item.DisplayName, item);
				}
			}
		}

		[Subscribe(MvcEventKeys.BfcSubscriptionListViewActionsController_GetDetailViewInfo)]
		void DoEdit_GetDetailViewInfo(object sender, MvcGetDetailViewInfoEventArgs ea)
		{
			var dtSub = ea.FocusedDataObject as IDBfBaseSubscription;
			// Editing a focused subscription picks the view from the record's own Kind. Every
			// other case takes DetailViewName from the action kind. The as-cast yields null when
			// the found view is not a detail view.
			if (Allalio.Bf.Client.Mvc.Controllers.MvcEditActionKind.EditFocused.Equals(ea.ActionKind) && dtSub != null)
			{
				ea.DetailViewInfo = GetDetailViewInfo(View.ViewInfo.Configuration, dtSub.Kind);
				ea.Handled = true;
			}
			else
			{
				ea.DetailViewInfo = View.ViewInfo.Configuration.FindView((ea.ActionKind as ICfgSubscriptionEventKind).With(i => i.DetailViewName)) as ICfgDetailView;
				ea.Handled = true;
			}
		}

		[Subscribe(MvcEventKeys.MvcBaseActionController_AddActionInitialValuesCustomization)]
		void DoEditActionsController_AddActionInitialValuesCustomization(object sender, MvcAddActionInitialValuesCustomizationEventArgs ea)
		{
			// A Kind value is preset only for single-record adds, and only when the detail view
			// contains a Kind item.
			if (ea.DetailViewInfo.IsDetailViewMultipleEdit() || !ea.IsNew)
			{
				return;
			}
			
			if (ea.DetailViewInfo.Items().Items().All(i => i.Name != pKind)) return;

            // Keys may be plain names or BfdQueryField objects, so both forms are checked. A Kind
            // value that is already present is never overwritten.
            if (ea.InitialFieldValues.Keys.Any(i => pKind.Equals(i) || pKind.Equals(i.As<BfdQueryField>().With(j => j.Name)))) return;
			ea.InitialFieldValues[pKind] = (ea.ActionKind as ICfgSubscriptionEventKind).With(i => i.Name);
		}

		public static ICfgDetailView GetDetailViewInfo(IAllalioConfiguration configuration, string kind)
		{
			// The first kind with a matching name supplies its DetailViewName. A view of another
			// type gives null.
			return configuration.FindView(configuration.SubscriptionEventKinds().Items().FirstOrDefault(i => i.Name == kind).With(i => i.DetailViewName)) as ICfgDetailView;
		}

		[Subscribe(MvcEventKeys.MvcBaseController_DataRowsCountRefreshing)]
		void DoRefreshingDataSource(object o, EventArgs ea)
		{
			// ANDs the hard filter with "Kind IN the configured kind names", so subscriptions
			// whose kinds are missing from the configuration do not appear.
			RefreshingFilterParameters.HardFilter &= Criteria.Build<IDBfBaseSubscription>(
					i => i.Property(j => j.Kind).In(View.ViewInfo.Configuration.SubscriptionEventKinds().Items().Select(k => k.Name), false));
		}

		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewGrid<IDBfSubscriptionGridView>();
			}
		}

	}

}
