/*
 * Two MVC controllers serve grid views of entity items that carry a numeric Follow value. The
 * first keeps such a grid ordered by Follow while FollowSorting is on: it switches every column to
 * custom sorting and answers CustomColumnSort by comparing Follow values. It also decides whether
 * the selection can move up or down, and splits the selected rows into runs of adjacent rows
 * (GroupItem) that are later given new Follow values. The second handles rows dropped within the
 * same grid by passing their ids and the insert position to the tree view drag-drop controller's
 * ProcessDrop, then restores selection and focus.
 */
using System.Collections.Generic;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.MessageBroker;
using Allalio.Dtl;
using System;
using System.Collections;
using System.Linq;
using Allalio.Dtl.Utils;
using Allalio.Bf.Client.LogIn;
using Allalio.Bf.Client.Mvc.Controllers.Common;
using Allalio.Bf.Client.Mvc.Views.DataMappingManager;
using Allalio.Bf.Client.Mvc.Services;
using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Base;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Client.App.Mvc.Controllers.TreeView;

namespace Allalio.Bf.Client.App.Mvc.Controllers {
	[MvcController]
	public class BfcEntityItemGridViewFollowSortingController : BfcBaseEntityItemFollowSortingController {
		/// <summary>
		/// Attaches only to grid views that have an entity item defined and show IBfFollowSorting
		/// objects.
		/// </summary>
		class Checker : IChecker {
			#region IChecker Members

			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
				return view.IsGridView()
					&& view.ViewInfo.IsEntityItemDefined()
					&& view.ViewInfo.IsViewOf<IBfFollowSorting>();
			}
			#endregion
		}

		#region <Hadlers>
		public override void Initialize() {
			base.Initialize();
			View.ControlGridView.CustomColumnSort += ControlGridView_CustomColumnSort;
		}

		/// <summary>
		/// Rows that are not both IBfFollowSorting leave Handled false, so the grid sorts them its
		/// own way. For descending order the operands are swapped: Follow 1 and 2 give -1 ascending
		/// and 1 descending.
		/// </summary>
		void ControlGridView_CustomColumnSort(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnSortEventArgs e) {
			if (!FollowSorting) {
				return;
			}
			var obj1 = e.RowObject1 as IBfFollowSorting;
			var obj2 = e.RowObject2 as IBfFollowSorting;
			if (obj1 == null || obj2 == null) {
				return;
			}
			e.Handled = true;
			if (e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending) {
				e.Result = Comparer.Default.Compare(obj1.Follow, obj2.Follow);
			} else {
				e.Result = Comparer.Default.Compare(obj2.Follow, obj1.Follow);
			}
		}
		#endregion <Hadlers>

		#region <Func Extentitions>
		protected override bool IsQuickFilterButtonClick(int x, int y) {
			return View.IsQuickFilterButton(x, y);
		}

		protected override void DoUpdateActionUpDownEnableStateUpdate() {
			var objs = View.GetSelectedDataObjects().Cast<object>().ToArray();
			var allowMove = IsAllSelectedNotArch;

			// Both flags are false on an empty selection. Otherwise every selected object needs a
			// neighbour in that direction, and IsAllSelectedNotArch must hold.
			_canMoveDown = (objs.Length > 0 && objs.All(i => View.CanNext(i))) && allowMove;
			_canMoveUp = (objs.Length > 0 && objs.All(i => View.CanPrev(i))) && allowMove;
		}

		protected override bool IsColumnClick(int x, int y) {
			var info = View.ControlGridView.CalcHitInfo(x, y);
			// Only a hit on a column header counts, not a band, cell or empty area.
			return info.Column != null && info.HitTest == BandedGridHitTest.Column;
		}

		protected override bool DoCanActionSortAlphabatically() {
			// Sorting needs at least two rows.
			return !View.IsDisposed && View.ControlGridView.RowCount > 1;
		}

		[Subscribe(MvcEventKeys.MVC_CONTROLLER_VIEW_SETTINGS_LOADED)]
		void DoView_SettingsLoaded(object sender, EventArgs ea) {
			// Reapplies the column sort modes once the saved view settings are loaded.
			SetSortMarkerVisible(!FollowSorting);
		}

		protected override void SetSortMarkerVisible(bool visible) {
			// The mode comes from FollowSorting, not from the argument. Custom sends sorting
			// through CustomColumnSort, while Value sorts by cell value.
			foreach (var column in View.ControlGridView.Columns.Cast<BandedGridColumn>()) {
				column.SortMode = FollowSorting ? DevExpress.XtraGrid.ColumnSortMode.Custom : DevExpress.XtraGrid.ColumnSortMode.Value;
			}
		}
		#endregion

		protected override List<IBfcMovedGroupItem> PrepareGroupItems() {
			var groupItems = new List<IBfcMovedGroupItem>();

			var grid = View.ControlGridView;
			GroupItem groupItem = null;
			var prevIndex = -1;
			// Rows are taken in visible order, and a new group starts wherever a visible index is
			// not the previous one plus one. For example, visible indices 2, 3 and 5 give the
			// groups [2,3] and [5].
			foreach (var v in grid.GetSelectedRows().Select(i => Tuple.Create(i, grid.GetVisibleIndex(i))).OrderBy(i => i.Item2)) {
				if (prevIndex > -1 && prevIndex + 1 != v.Item2) {
					groupItem = null;
				}

				if (groupItem == null) {
					groupItem = new GroupItem((IMvcGridView)View);
					groupItems.Add(groupItem);
				}

				groupItem.Add(View.GetDataObject(v.Item1));
				prevIndex = v.Item2;
			}

			return groupItems;
		}

		class GroupItem : IBfcMovedGroupItem {
			/// <summary>
			/// After SetupNewValues, newValues lines up with items by index. ResultItems reads
			/// newValues[i], so SetupNewValues must be called first.
			/// </summary>
			List<double> newValues = new List<double>();
			List<IBfBaseEntityItem> items = new List<IBfBaseEntityItem>();

			public GroupItem(IMvcGridView view) {
				View = view;
			}

			public void Add(object dataObject) {
				items.Add((IBfBaseEntityItem)dataObject);
			}

			public int ItemsCount { get { return items.Count; } }
			public void SetupNewValues(double val, double delta) {
				newValues.Clear();

				for (int i = 0; i < ItemsCount; i++) {
					// With val 10, delta 1 and three items this gives 10, 11, 12. With delta -1
					// each value goes to the front, giving 8, 9, 10, so the list ascends either
					// way. A delta of 0 gives val for every item.
					if (delta > 0) {
						newValues.Add(val + delta * i);
					} else {
						newValues.Insert(0, val + delta * i);
					}
				}
			}

			public IEnumerable<Tuple<Guid, Guid, double>> ResultItems {
				get {
					for (int i = 0; i < ItemsCount; i++) {
						yield return Tuple.Create(GetEntityId(i), Guid.Empty, newValues[i]);
					}
				}
			}

			public IMvcGridView View { get; private set; }

			public Guid GetEntityId(int groupedNodeIndex) {
				return items[groupedNodeIndex].EntityId;
			}

			public bool IsAllowMove(MoveKind kind) {
				// Every item must allow the move in the requested direction. Any other kind
				// returns false on the first item, and an empty group returns true.
				foreach (var item in items) {
					if (!(View.CanPrev(item) && kind == MoveKind.Up
						|| View.CanNext(item) && kind == MoveKind.Down)) {
						return false;
					}
				}
				return true;
			}

			object GetTarget(MoveKind kind) {
				object target = null;
				// The target is the neighbour of the item with the lowest Follow for Up, or the
				// highest for Down. This follows Follow order, not the order items were added.
				var ordered = items.OrderBy(i => ((IBfFollowSorting)i).Follow);
				switch (kind) {
				case MoveKind.Up: target = View.GetPrevObject(ordered.First()); break;
				case MoveKind.Down: target = View.GetNextObject(ordered.Last()); break;
				default: throw new InvalidOperationException("Invalid kind");
				}
				return target;
			}

			public double GetTargetFollowValue(MoveKind kind) {
				// The second argument to With is the fallback used when there is no target object.
				return GetTarget(kind).With(i => ((IBfFollowSorting)i).Follow, 0);
			}

			public Guid GetTargetId(MoveKind kind) {
				return GetTarget(kind).With(i => ((IBfBaseEntityItem)i).EntityId, Guid.Empty);
			}
		}
	}

	[MvcController]
	public class BfcEntityItemGridViewFollowSortingDragDropController : MvcBaseGridDragDropController<IBfBaseEntityItem> {

		class Checker : IChecker {
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
				return view.IsGridView()
					&& view.ViewInfo.IsEntityItemDefined()
					&& view.ViewInfo.IsViewOf<IBfFollowSorting>();
			}
		}

		[Inject]
		public IBfcConnection Connection { get; set; }

		protected override void DoDragDrop(IMvcAdditionalView additionalView, MvcDragDropContext context, int x, int y) {
			// Only drops that start in this same view are handled.
			if (context.View != View) {
				return;
			}

			var rows = GetRows(context).ToArray();
			if (rows.With(i => i.Length) == 0) {
				return;
			}

			// Inside a detail view, the parent must enter edit mode first, and the drop is dropped
			// if BeginEdit fails.
			if (View.With(i => i.ParentView).With(i => i.IsDetailView())) {
				if (!parentDetailViewGeneralController.With(i => i.BeginEdit(true))) {
					return;
				}
			}

			var pos = GetInsertBeforeColumn(x, y);
			var grid = View.ControlGridView;
			// The last visible row's Id is the fallback target. With no column under the pointer,
			// pos is null and the rows are inserted after that row; otherwise they go before pos.
			var targetEntityItem = (View.GetDataObject(grid.GetVisibleRowHandle(grid.RowCount - 1)) as IBfBaseEntityItem).With(i => i.Id);
			var ids = rows.Select(i => i.Id).Cast<object>().ToArray();
			BfcEntityItemTreeViewDragDropController.ProcessDrop(ViewUpdatingStrategy, Connection, View, Configuration.DatabaseId(), ids
																, pos.With(i => i.Id, targetEntityItem)
																, Guid.Empty, (pos == null) ? BfdEntiyTreeInsertDirection.After : BfdEntiyTreeInsertDirection.Before);

			// A standalone grid selects and focuses the moved ids at once; inside a detail view
			// this is deferred through DoApplyDragDrop.
			if (!View.ParentView.With(i => i.IsDetailView())) {
				View.SetSelection(ids);
				View.SetFocus(ids.First());
			} else {
				DoApplyDragDrop(() => UpdateFocuseAndSelect(rows));
			}
		}

		protected override bool DoCanDrop(MvcDragDropContext context, int x, int y, MvcDragOverEventArgs e) {
			// Accepts only drags from this view that carry at least one row.
			if (context.View != View) {
				return false;
			}

			return GetRows(context).ToArray()
				.With(i => i.Length) != 0;
		}
	}
}
