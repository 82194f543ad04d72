// Stand-in for the maker's framework: the views configuration model.
//
// Model (what the Mvc host reads):
// - A view is an ICfgView node (or a derived kind: ICfgGridView, ICfgDetailView, ICfgAdminView, ...) kept as a list item
//   under the configuration root (key ViewName); sub views are ICfgView children of their owner view.
// - Stand-in data of a view (no interface property; read through CfgViewModel's extension methods): RowType() (the row
//   interface), ViewKind() (BfViewKind), ViewVersion(), PreviewColumn(), DetailViewName() (the detail view opened from a
//   grid), DefaultBarManagerLayoutName(flags).
// - Items(): the ICfgViewItems child; its Items() are one ICfgTableViewItem per row property, in row order (Name =
//   FieldName = the property, ValueType its type); a detail view is a table view too.
// - Context(): the ICfgViewContext child (ShowViewCaption, HideAllToolbars, DisableExport ...).
// - CurrentTableLayout(): the layout child (ICfgGridViewLayout / ICfgDetailViewLayout); a grid layout holds one
//   ICfgGridViewColumn per item (ItemName = row property, VisibleIndex -1 = hidden, Width, SortOrder/SortIndex, GroupIndex,
//   SummaryItemType).
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Components.Data;
using Allalio.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Configuration
{
	/// <summary>A view (window content) of the configuration.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgRoot), typeof(ICfgView))]
	public interface ICfgView : IAllalioConfigurationNode, Vqs.Configuration.Images.ICfgImageHolder
	{
		[AllalioKey]
		string ViewName { get; set; }
		string Caption { get; set; }
		bool AvailableForMainForm { get; set; }
		bool DisablePrecreateOnApplicationStart { get; set; }
		bool DisableCachingView { get; set; }
		bool DefaultStartView { get; set; }
		/// <summary>What the view edits in the server manager (database or application server configuration).</summary>
		Allalio.Bf.Configuration.LoggerView.BfConfigurationMode ConfigurationMode { get; set; }
		/// <summary>Tree views: the item holding the parent row's key.</summary>
		ICfgViewItem ParentItem { get; set; }
		/// <summary>Calendar views: the items holding an appointment's subject, start and finish.</summary>
		ICfgViewItem ItemSubject { get; set; }
		ICfgViewItem ItemStart { get; set; }
		ICfgViewItem ItemFinish { get; set; }
		/// <summary>The view's edit actions are done by a controller of its own (not the common edit actions).</summary>
		bool CustomEditActionsController { get; set; }
	}

	/// <summary>A view over rows shown as a table (grid, tree).</summary>
	[AllalioConfigurationNode(true, typeof(ICfgRoot), typeof(ICfgView))]
	public interface ICfgTableView : ICfgView { }

	/// <summary>The items (fields) of a view: child of the view, holding one ICfgViewItem per row property.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgView))]
	public interface ICfgViewItems : IAllalioConfigurationNode { }

	/// <summary>The items of a table view (ICfgTableViewItem children).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgTableView))]
	public interface ICfgTableViewItems : ICfgViewItems { }

	/// <summary>The items of a detail view (ICfgDetailViewItem children).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgView))]
	public interface ICfgDetailViewItems : ICfgTableViewItems { }

	/// <summary>A field of a view (Name = row property).</summary>
	public interface ICfgViewItem : ICfgRepositoryItem
	{
		string FieldName { get; set; }
		bool ReadOnly { get; set; }
		/// <summary>Free text the view's controllers attach to the item.</summary>
		string Tag { get; set; }
		bool Hidden { get; set; }
		/// <summary>Read only on request (not with the row).</summary>
		bool ManualRequest { get; set; }
		/// <summary>For items shown as a sub view: its name.</summary>
		string SubViewName { get; set; }
	}

	/// <summary>A field of a table view (also usable where any view's items are listed, see ICfgDetailViewItem).</summary>
	[AllalioConfigurationNode(true, typeof(ICfgViewItems))]
	public interface ICfgTableViewItem : Allalio.Bf.Configuration.Views.DetailView.ICfgDetailViewItem
	{
		int FixedWidth { get; set; }
	}

	/// <summary>Display settings common to views (the child node SetContextProp edits).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgView))]
	public interface ICfgViewContext : IAllalioConfigurationNode
	{
		AllalioDefBool ShowViewCaption { get; set; }
		AllalioDefBool DisableToolbarCustomize { get; set; }
		AllalioDefBool HideAllToolbars { get; set; }
		bool DisableExport { get; set; }
		bool DisablePrinting { get; set; }
		bool DisableCustomizeView { get; set; }
		/// <summary>A filter always applied to the view's rows.</summary>
		DevExpress.Data.Filtering.CriteriaOperator HardFilter { get; set; }
	}

	/// <summary>The user's ordering of rows (by their Follow value) in a view (child of the view's context).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgViewContext))]
	public interface ICfgFollowSortingContext : IAllalioConfigurationNode
	{
		/// <summary>Rows are shown in the user's order.</summary>
		bool Enabled { get; set; }
		/// <summary>The order may not be changed.</summary>
		bool Lock { get; set; }
	}
}

namespace Allalio.Bf.Configuration.TreeView
{
	[AllalioConfigurationNode(false, typeof(ICfgView))]
	public interface ICfgTreeViewContext : ICfgViewContext
	{
		bool DisableDragNodes { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Views.GridView
{
	/// <summary>A grid view.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgRoot), typeof(ICfgView))]
	public interface ICfgGridView : ICfgTableView
	{
		bool LocalFilteringEnabled { get; set; }
		bool LockEditMode { get; set; }
		bool DisableFiltering { get; set; }
		bool DisableQuickFiltering { get; set; }
	}

	/// <summary>The layout of a grid view; its children are the columns.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgTableView))]
	public interface ICfgGridViewLayout : ICfgTableViewLayout
	{
		bool SummaryVisible { get; set; }
	}

	/// <summary>A column of a table layout (Name = row property).</summary>
	[AllalioConfigurationNode(true, typeof(ICfgTableViewLayout))]
	public interface ICfgTableViewColumn : IAllalioConfigurationNode
	{
		/// <summary>The view item (row property) the column shows.</summary>
		[AllalioKey]
		string ItemName { get; set; }
		/// <summary>Position among the visible columns; -1 when hidden.</summary>
		int VisibleIndex { get; set; }
		int Width { get; set; }
		DevExpress.Data.ColumnSortOrder SortOrder { get; set; }
		int SortIndex { get; set; }
		int GroupIndex { get; set; }
		DevExpress.Data.SummaryItemType SummaryItemType { get; set; }
	}

	/// <summary>A column of a grid layout.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgTableViewLayout))]
	public interface ICfgGridViewColumn : ICfgTableViewColumn { }
}

namespace Allalio.Bf.Configuration.Views.DetailView
{
	/// <summary>A detail view (a form of labelled editors, one per item); its items are table view items too.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgRoot), typeof(ICfgView))]
	public interface ICfgDetailView : ICfgTableView { }

	/// <summary>An editor of a detail view (one per row property). The items of every view kind derive from it, so a
	/// view's Items().Items() lists ICfgDetailViewItem whatever the view is.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgViewItems), typeof(ICfgDetailViewItems))]
	public interface ICfgDetailViewItem : ICfgViewItem
	{
		bool AllowNull { get; set; }
	}

	/// <summary>The layout of a detail view.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgDetailView))]
	public interface ICfgDetailViewLayout : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Views.AdminView
{
	/// <summary>The server manager's administration view.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgRoot), typeof(ICfgView))]
	public interface ICfgAdminView : Allalio.Bf.Configuration.Views.DetailView.ICfgDetailView { }
}

namespace Allalio.Bf.Configuration.Views.PivotGridView
{
	[AllalioConfigurationNode(true, typeof(ICfgRoot), typeof(ICfgView))]
	public interface ICfgPivotGridView : ICfgTableView
	{
		/// <summary>The storage registry the pivot grid analyses.</summary>
		Allalio.Bf.StorageRegistry.Configuration.ICfgStorageRegistry StorageRegistry { get; set; }
	}

	/// <summary>The analytics of a chart view (child of the view): the pivot grid view it draws.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgView))]
	public interface ICfgChartViewAnalytics : IAllalioConfigurationNode
	{
		ICfgPivotGridView PivotGridView { get; set; }
	}
}

namespace Allalio.TableManager.Configuration
{
	/// <summary>A named layout of a table view (columns below it).</summary>
	[AllalioConfigurationNode(true, typeof(Allalio.Bf.Configuration.ICfgTableView), typeof(Allalio.Bf.Configuration.ICfgView))]
	public interface ICfgTableViewLayout : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
		bool IsCounter { get; set; }
		/// <summary>The text of the layout's filter (kept in step with GetViewFilter().Filter).</summary>
		string Filter { get; set; }
		bool HideColumnsHeader { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Views
{
	using Allalio.TableManager.Configuration;

	/// <summary>The filter of a table layout (child of the layout): the user's filter and the navigator filters.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgTableViewLayout))]
	public interface ICfgTableViewFilter : IAllalioConfigurationNode, Allalio.Bf.Client.Mvc.DataSource.ICfgViewFilter
	{
		/// <summary>The user's filter of the layout.</summary>
		new DevExpress.Data.Filtering.CriteriaOperator Filter { get; set; }
		/// <summary>The texts of the filters the user applied before (newest last).</summary>
		string[] History { get; set; }
	}

	/// <summary>A filter set by a navigator view (a side view whose selection filters the owner view).</summary>
	[AllalioConfigurationNode(true, typeof(ICfgTableViewFilter))]
	public interface ICfgTableViewFilterItem : IAllalioConfigurationNode
	{
		/// <summary>Name of the navigator view.</summary>
		[AllalioKey]
		string Name { get; set; }
		bool Active { get; set; }
		Allalio.Bf.Configuration.ICfgView NavigatorView { get; set; }
		/// <summary>What the navigator selected (e.g. the keys of the selected rows).</summary>
		object Data { get; set; }
		DevExpress.Data.Filtering.CriteriaOperator Filter { get; set; }
	}
}
