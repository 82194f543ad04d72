/*
 * Adds archive handling to grid, tree and calendar views of entities that carry an Archive flag.
 * While archive mode is off, each data refresh adds a hard filter that hides archived rows, except
 * in lookups over filter items. Edit, delete and add-sub-item checks consult each object's flag,
 * and archived ids are removed from delete requests. In archive mode, or in those filter-item
 * lookups, archived rows are drawn in gray text. Two actions send the selected entity ids, grouped
 * by entity info, to the server as archive or restore jobs and then refresh the view.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using Ninject.Core;
using Allalio;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Client.Mvc.Views.TreeView;

using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityArch
{
	[MvcController]
	public class BfcArchActionsController : MvcBaseController
	{
		/// <summary>
		/// Фильтр на архивные объекты, который накладывается всегда,
		/// когда диаграмма "сидит" на объекте, который может хранится в архиве.
		/// При этом, если объектом является элемент из иерархии объектов, то для
		/// построения фильтра будет использован PropertyInfo доступный через
		/// ICfgEntityItemInfo.ParentEntityItemInfo.
		/// </summary>
		private static readonly CriteriaOperator hardFilter = Criteria.Build<IDBfEntityArchSupport>(
			i => i.Property(j => j.Archive).Eq(false.Operand()));
		/// <summary>
		/// Used for non-root entity items, whose own rows have no Archive property, so the flag is
		/// read through the parent entity item path.
		/// </summary>
		private static readonly CriteriaOperator hardFilterSubEntityItem = new BinaryOperator("ParentEntityItem.Archive", false);
		/// <summary>
		/// Property name resolved from the interface, so data objects that only expose the flag
		/// dynamically can be queried by the same name.
		/// </summary>
		private static readonly string pArchive = ReflectOn<IDBfEntityArchSupport>.GetPropertyName(p => p.Archive);

		/// <inheritdoc />
		[Optional, Inject]
		public IMvcViewPrintingController ViewPrintingController { get; set; }

		/// <inheritdoc />
		[Inject]
		public IMvcRefreshingFilterParameters RefreshingFilterParameters { get; set; }

		/// <inheritdoc />
		[Optional, Inject]
		public IBfcEntityItemInputParametersExtractor EntityItemParameterExtractor { get; set; }

		/// <inheritdoc />
		[Inject]
		public IBfcConnection Connection { get; set; }

		/// <inheritdoc />
		[Inject]
		public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

		/// <inheritdoc />
		[Inject, Optional]
		public IBfcEntityListTemplateModeController TemplateModeController { get; set; }


    /// <summary>
    /// When its repository item is a filter item, the hard filter is skipped and archived rows are
    /// grayed, as in archive mode.
    /// </summary>
    [Inject, Optional]
    public IMvcLookupViewController LookupViewController { get; set; }


		[Inject]
		[AllalioImage("ArchivePush")]
		[MvcAction("General view commands", "Archive Entity")]
		public MvcSimpleAction ActionPutToArch { get; set; }


		[Inject]
		[AllalioImage("ArchiveExtract")]
		[MvcAction("General view commands", "Restore Entity")]
		public MvcSimpleAction ActionExtractFromArch { get; set; }

		/// <inheritdoc />
		public override void Initialize()
		{
			base.Initialize();
			// Binds each action to its execute and update handlers; the update handlers set the
			// enabled and visible state per refresh.
			SetupSimpleAction(ActionPutToArch, DoActionPutToArchExecute, DoActionPutToArchUpdate);
			SetupSimpleAction(ActionExtractFromArch, DoActionExtractFromArchExecute, DoActionExtractFromArchUpdate);
		}

		/// <summary>
		/// Read from the user options on every access, so a change to the option takes effect on
		/// the next check without resubscribing.
		/// </summary>
		private bool ArchMode
		{
			get
			{
				return Configuration.UserOptions().GeneralUserOptions().ArchMode;
			}
		}

		/// <summary>
		/// Attaches the controller to views that either show archive-capable entities directly or
		/// show non-root entity items whose parent has the Archive property.
		/// </summary>
		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				if (BfcApplication.ApplicationKind == BfcMainFormKind.ServerManager)
					return false;
				if (!view.IsGridView() && !view.IsTreeView() && !view.IsCalendarView())
					return false;
				if (view.ViewInfo.IsViewOf<IDBfEntityArchSupport>())
					return true;
				// For entity items, attachment requires a defined, non-root item whose parent
				// entity item has the Archive property; otherwise the view is refused.
				if (!view.ViewInfo.IsEntityItemDefined() || view.ViewInfo.EntityItemInfo().IsRoot()
					|| view.ViewInfo.EntityItemInfo().ParentEntityItemInfo().FindPropertyInfoByName(pArchive, false) == null)
					return false;
				// A nested item view attaches only if it is the main view, sits on a dashboard, or
				// is inside a detail view of a different entity.
				if (view.IsMainView() || view.ParentView.IsDashboardSafe())
					return true;
				return view.ParentView.With(i => i.IsDetailView()) && view.ParentView.ViewInfo.IsEntityItemDefined()
					&& !ReferenceEquals(view.ParentView.ViewInfo.EntityItemInfo().EntityInfo(), view.ViewInfo.EntityItemInfo().EntityInfo());
			}
		}

		/// <summary>
		/// Тут мы не контролируем, когда вызывается наш вызов - впереди или позади других событий.
		/// Предполагаем, что после того, как в таблице установят свои значения, мы внесем
		/// соответствующие коррективы.
		/// </summary>
		[Subscribe(MvcEventKeys.ViewDataRefreshingController_PrepareUpdateDataSource)]
		private void DoViewDataRefreshingController_PrepareUpdateDataSource(object sender, EventArgs ea)
		{
			// The hard filter is combined with &=, so existing restrictions from other handlers
			// are kept and this one is added on top.
			if (ArchMode || LookupViewController.With(i => i.RepositoryItemInfo is ICfgFilterItem))
				return;
			// Non-root entity items use the parent-path filter; root items and views without
			// entity item info use the direct Archive filter.
			if (View.ViewInfo.FindEntityItemViewInfo().With(i => i.EntityItemInfo).With(i => !i.IsRoot()))
				RefreshingFilterParameters.HardFilter &= hardFilterSubEntityItem;
			else
				RefreshingFilterParameters.HardFilter &= hardFilter;
		}

		/// <summary>
		/// Returns true only when the object reports Archive = true; null, objects of other types
		/// and base data objects without the Archive property all count as not archived.
		/// </summary>
		private static bool GetArchValue(object dataObject)
		{
			if (ReferenceEquals(dataObject, null))
				return false;
			if (dataObject is IDBfEntityArchSupport)
				return ((IDBfEntityArchSupport)dataObject).Archive;
			var baseObject = dataObject as AllalioBaseDataObject;
			if (baseObject == null)
				return false;
			if (!baseObject.HasProperty(pArchive))
				return false; ;
			var archiveValue = baseObject.Get<bool>(pArchive);
			return archiveValue;
		}

		[Subscribe(MvcEventKeys.ActionEdit_CanAddSubItem)]
		private void DoEdit_CanAddSubItem(object sender, MvcCanActionEventArgs ea)
		{
			// A null CanAction is treated as allowed; an earlier false is never turned back to
			// true here.
			if (ea.CanAction ?? true)
			{
				var view = (IMvcTableView)View;
				if (!view.HasFocusedValue())
					return;
				var focusedDataRow = view.GetFocusedDataObject();
				if (GetArchValue(focusedDataRow))
				{
					ea.CanAction = false;
				}
			}
		}

		[Subscribe(MvcEventKeys.ActionEdit_CanEdit)]
		private void DoEdit_CanEdit(object sender, MvcCanActionEventArgs ea)
		{
			var view = (IMvcTableView)View;
			if (ea.CanAction ?? true)
			{
				// Only multi-row selections are checked here, and editing is blocked only when
				// every selected row is archived; with 3 rows of which 2 are archived it stays
				// allowed.
				if (((IMvcViewSelectSupport)view).GetSelectedCount() <= 1)
					return;
				var dataObjects = ((IMvcViewSelectSupport)view).GetSelectedDataObjects();
				if (dataObjects.OfType<object>().All(i => GetArchValue(i)))
				{
					ea.CanAction = false;
				}
			}
		}

		[Subscribe(MvcEventKeys.ActionEdit_CanDelete)]
		private void DoEdit_CanDelete(object sender, MvcCanActionEventArgs ea)
		{
			if (ea.CanAction ?? true)
			{
				var view = (IMvcTableView)View;
				if (!view.HasSelectedValues())
					return;
				var dataObjects = view.GetSelectedDataObjects();
				// A mixed selection keeps delete enabled; the archived ids in it are dropped later
				// by the delete-list handler.
				if (dataObjects.OfType<object>().All(i => GetArchValue(i)))
				{
					ea.CanAction = false;
				}
			}
		}

		/// <summary>
		/// Strips archived ids from the delete list, e.g. ids {a, b, c} with b archived become {a,
		/// c}; an empty list is left untouched.
		/// </summary>
		[Subscribe(MvcEventKeys.ActionEdit_GetSeletedObjectsForDelete, 1000)]
		private void DoEdit_GetSeletedObjectsForDelete(object sender, MvcGetSelectedObjectsForDeleteEventArgs ea)
		{
			if (((object[])ea.SelectedIds).With(i => i.Length) == 0)
				return;
			var tableView = (IMvcTableView)View;
			ea.SelectedIds = ((object[])ea.SelectedIds).Where(i => !GetArchValue(tableView.GetDataObjectByKey(i))).ToArray();
		}
		/// <summary>
		/// Only tree views get the cell-style handler; removing it on deactivation keeps repeated
		/// activations from adding duplicate subscriptions.
		/// </summary>
		[Subscribe(MvcEventKeys.ViewActivate)]
		private void DoView_Activate(object sender, EventArgs ea)
		{
			(View as IMvcTreeView).With(i => i.TreeListControl.NodeCellStyle += TreeListControl_NodeCellStyle);
		}

		[Subscribe(MvcEventKeys.ViewDeactivate)]
		private void DoView_Deactivate(object sender, EventArgs ea)
		{
			(View as IMvcTreeView).With(i => i.TreeListControl.NodeCellStyle -= TreeListControl_NodeCellStyle);
		}

		[Subscribe(MvcEventKeys.ViewGrid_RowCellStyle)]
		private void DoGridView_RowCellStyle(object sender, RowCellStyleEventArgs ea)
		{
			// Graying is skipped while printing, and applies only in archive mode or in
			// filter-item lookups, the only cases where archived rows can still be shown.
			if (ViewPrintingController.With(i => i.IsInPrint) || (!ArchMode && !LookupViewController.With(i => i.RepositoryItemInfo is ICfgFilterItem)))
				return;
			var view = (IMvcGridView)View;
			var archValue = GetArchValue(view.GetDataObject(ea.RowHandle));
			if (!archValue)
				return;
			ea.Appearance.ForeColor = AllalioColors.GrayedTextColor;
		}
		
		private void TreeListControl_NodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs ea)
		{
			if (ViewPrintingController.With(i => i.IsInPrint) || (!ArchMode && !LookupViewController.With(i => i.RepositoryItemInfo is ICfgFilterItem)))
				return;
			var view = (IMvcTreeView)View;
			var archValue = GetArchValue(view.GetDataRowByNode(ea.Node));
			if (!archValue)
				return;
			ea.Appearance.ForeColor = AllalioColors.GrayedTextColor;
		}

		#region ActionPutToArch

		/// <summary>
		/// Uses the optional extractor when present to map each selected object to an id and entity
		/// pair; otherwise every IBfBaseEntityItem is paired with the view's entity info. Distinct
		/// removes repeated pairs.
		/// </summary>
		private Tuple<Guid, ICfgEntityInfo>[] GetSelectedItems()
		{
			if (EntityItemParameterExtractor != null)
			{
				return ((IMvcViewSelectSupport)TableView).GetSelectedDataObjects().Select(i => EntityItemParameterExtractor.GetEntityIdEx(i)).Distinct().ToArray();
			}
			var entityInfo = View.ViewInfo.FindEntityItemViewInfo().With(i => i.EntityItemInfo.EntityInfo());
			// Without entity item info there is nothing to archive, so an empty array is returned
			// and the execute handlers stop.
			if (ReferenceEquals(entityInfo, null))
				return new Tuple<Guid, ICfgEntityInfo>[] { };
			return ((IMvcViewSelectSupport)TableView).GetSelectedDataObjects().OfType<IBfBaseEntityItem>().Select(i => Tuple.Create(i.EntityId, entityInfo)).Distinct().ToArray();
		}

		/// <summary>
		/// True, если это возможно выполнить.
		/// </summary>
		public bool CanActionPutToArch
		{
			get
			{
				// Enabled only in archive mode, outside template mode (false when no template
				// controller is injected), and when at least one selected object is not yet
				// archived.
				return TableView.HasSelectedValues() && ArchMode
					&& !TemplateModeController.With(i => i.TemplateMode, false)
					&& TableView.GetSelectedDataObjects().OfType<object>().Any(i => !GetArchValue(i));
			}
		}

		/// <summary>
		/// Обновить состояние действия.
		/// </summary>
		private void DoActionPutToArchUpdate(object sender, EventArgs ea)
		{
			((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionPutToArch);
			((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, ArchMode);
		}

		/// <summary>
		/// Выполнить действие.
		/// </summary>
		private void DoActionPutToArchExecute(object sender, EventArgs ea)
		{
			// Rechecked at execute time because the selection may have changed since the last
			// update.
			if (!CanActionPutToArch)
				return;
			var sds = GetSelectedItems();
			if (sds.Length == 0)
				return;
			// One server job per entity info: 3 ids of entity A and 2 of entity B give two jobs,
			// each carrying that entity's meta name and its ids.
			foreach (var grp in sds.GroupBy(i => i.Item2))
			{
				var par = new BfPutToArchEntitiesJobData(grp.Key.MetaName, grp.Select(i => i.Item1).ToArray());
				Connection.ExecuteJob(Configuration.DatabaseId(), "PutToArchEntities",
					"STR_Archeving", Guid.NewGuid(), par, true);
			}
			// Refreshes the view so archived rows disappear or turn gray after the jobs.
			ViewUpdatingStrategy.Update();
		}
		#endregion ActionPutToArch

		#region ActionExtractFromArch

		/// <summary>
		/// True, если это возможно выполнить.
		/// </summary>
		public bool CanActionExtractFromArch
		{
			get
			{
				// Mirror of the archive check: at least one selected object must already be
				// archived.
				return TableView.HasSelectedValues() && ArchMode
					&& !TemplateModeController.With(i => i.TemplateMode, false)
					&& TableView.GetSelectedDataObjects().OfType<object>().Any(GetArchValue);
			}
		}

		/// <summary>
		/// Обновить состояние действия.
		/// </summary>
		private void DoActionExtractFromArchUpdate(object sender, EventArgs ea)
		{
			((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionExtractFromArch);
			((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, ArchMode);
		}

		/// <summary>
		/// Выполнить действие.
		/// </summary>
		private void DoActionExtractFromArchExecute(object sender, EventArgs ea)
		{
			if (!CanActionExtractFromArch)
				return;
			var sds = GetSelectedItems();
			if (sds.Length == 0)
				return;
			foreach (var grp in sds.GroupBy(i => i.Item2))
			{
				// Same grouping as archiving: one restore job per entity info with its ids.
				var par = new BfExtractFromArchEntitiesJobData(grp.Key.MetaName, grp.Select(i => i.Item1).ToArray(), true);
				Connection.ExecuteJob(Configuration.DatabaseId(), "ExtractFromArchEntities",
					"STR_Extracting", Guid.NewGuid(), par, true);
			}
			ViewUpdatingStrategy.Update();
		}
		#endregion ActionExtractFromArch

		/// <summary>
		/// A direct cast, so a view that is not a table view throws when the actions or edit checks
		/// use it.
		/// </summary>
		private IMvcTableView TableView
		{
			get
			{
				return (IMvcTableView)View;
			}
		}
	}
}
