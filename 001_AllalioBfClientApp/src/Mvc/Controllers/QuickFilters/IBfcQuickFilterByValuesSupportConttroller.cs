/*
 * View-service contract with two overloads that fill quick-filter items into the event args for a
 * filter item. One takes its values from a configured table view item, the other from a select
 * query result already in hand.
 */
using Allalio.Bf.Client.Mvc.Views.QuickFilters;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Dtl.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers.QuickFilters
{
    [Allalio.Bf.Client.Mvc.MvcViewServiceAttribute]
    public interface IBfcQuickFilterByValuesSupportConttroller
    {
        void FillQuickFilterItemsByValues(MvcGetQuickFilterItemsEventArgs ea, ICfgTableViewItem valueSourceViewItem, ICfgFilterItem filterItem);
        void FillQuickFilterItemsByValues(MvcGetQuickFilterItemsEventArgs ea, ICfgFilterItem filterItem, BfdSelectQueryResult result);
    }
}
