// Stand-in for the maker's framework: quick filters of table views (check items offered for a column) and the
// lookup of items shown inside a cell.
using System;
using System.Linq;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Filter;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.Mvc.Views.QuickFilters
{
    /// <summary>One choice of a quick filter: its caption and the criteria it applies.</summary>
    public class MvcQuickFilterCheckItem
    {
        public MvcQuickFilterCheckItem(string itemName, string caption, CriteriaOperator criteria, MvcQuickFilterCheckListItemKind kind)
        {
            ItemName = itemName;
            Caption = caption;
            Criteria = criteria;
            Kind = kind;
        }

        public string ItemName { get; private set; }
        public string Caption { get; private set; }
        public CriteriaOperator Criteria { get; private set; }
        public MvcQuickFilterCheckListItemKind Kind { get; private set; }
        public bool Checked { get; set; }

        public override string ToString() { return Caption; }
    }

    public static class MvcQuickFilterExtensions
    {
        /// <summary>True when the column item of the view has a filter item of the same name (its values can be offered).</summary>
        public static bool IsQuickFilterByValues(this IMvcBaseView view, string itemName, out ICfgTableViewItem tableViewItem, out ICfgFilterItem filterItem)
        {
            tableViewItem = null;
            filterItem = null;
            if (view == null || view.ViewInfo == null || string.IsNullOrEmpty(itemName)) return false;
            var items = view.ViewInfo is ICfgTableView ? ((ICfgTableView)view.ViewInfo).Items().Items() : Enumerable.Empty<ICfgTableViewItem>();
            tableViewItem = items.FirstOrDefault(i => i.Name == itemName || i.FieldName == itemName);
            if (tableViewItem == null) return false;
            var fieldName = tableViewItem.FieldName ?? tableViewItem.Name;
            filterItem = MvcConfigurationSearch.FindNode<ICfgFilterItem>(view.ViewInfo, f => f.Name == fieldName)
                ?? MvcConfigurationSearch.FindNode<ICfgFilterItem>(view.ViewInfo.Configuration, f => f.Name == fieldName);
            return filterItem != null;
        }

        public static MvcQuickFilterCheckItem CreateQuickFilterCheckItem(this IMvcBaseView view, string itemName, string caption, CriteriaOperator criteria, MvcQuickFilterCheckListItemKind kind)
        {
            return new MvcQuickFilterCheckItem(itemName, caption, criteria, kind);
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Views
{
    /// <summary>An item drawn inside a cell (for example one link of a links column) and its data.</summary>
    public class MvcListItemViewInfo
    {
        public MvcListItemViewInfo(object data) { Data = data; }
        public object Data { get; private set; }
    }
}
