/*
 * Fills a quick filter's check list with the distinct values of one field, read from the server
 * and cached per value-source view item until the view's data is next updated. On ViewUpdating the
 * view decides whether the requested item is a by-values filter; if so, a cached or newly queried
 * result becomes check items sorted by display text, each carrying an equality criterion on the
 * filter field. The query takes one of two paths. It reads records of another entity when the root
 * entity's property defines sub-entity filter value options. Otherwise it runs a distinct, capped
 * select of the single field under the refresh strategy's hard filter.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors.Repository;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.QuickFilters;
using Allalio.Bf.Client.Mvc.Views.QuickFilters;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Dtl;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.QuickFilters
{
    /// <summary>
    /// Контроллер "Значения в фильтре по справочнику"
    /// </summary>
    [MvcController]
    internal class BfcQuickFilterByValuesSupportConttroller : MvcBaseController, IBfcQuickFilterByValuesSupportConttroller
    {
        /// <summary>
        /// Attaches to tree or grid views with a defined table, except grid views whose
        /// configuration enables local filtering.
        /// </summary>
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                if (view.IsTreeView() || view.IsGridView())
                {
                    if (view.ViewInfo.IsTableInfoDefined())
                    {
                        // A tree view's info is not an ICfgGridView, so it is accepted here; a
                        // grid view is accepted only while LocalFilteringEnabled is false.
                        return !(view.ViewInfo is ICfgGridView) ||
                            !(((ICfgGridView) view.ViewInfo).LocalFilteringEnabled);
                    }
                }
                return false;
            }
        }

        //Закешированный результат запроса получения данных для значений фильтра.
        private readonly ConcurrentDictionary<ICfgTableViewItem, BfdSelectQueryResult> dataCache =
            new ConcurrentDictionary<ICfgTableViewItem, BfdSelectQueryResult>();

        /// <summary>
        /// Used to send the select commands to the configuration's database.
        /// </summary>
        [Inject]
        public IBfcConnection Connection { get; set; }

        /// <summary>
        /// Стратегия обновления источника данных.
        /// Кроме всего прочего является источником параметров для формирования данных для быстрого фильтра по перичню значений
        /// </summary>
        [Inject]
        public IMvcDataRefreshingParameters DataRefreshingStrategy { get; set; }

        /// <summary>
        /// Marked optional, so injection may leave it unset when no provider is bound.
        /// </summary>
        [Optional]
        [Inject]
        public IMvcFilterRepositoryItemsProvider FilterRepositoryItemsProvider { get; set; }

        /// <summary>
        /// Runs for every ViewUpdating event; items that the view does not recognise as by-values
        /// filters are left untouched.
        /// </summary>
        [Subscribe((int)MvcEventKeys.ViewUpdating)]
        void DoGetQuickFilterItems(object sender, MvcGetQuickFilterItemsEventArgs ea)
        {
            ICfgTableViewItem valueSourceViewItem;
            ICfgFilterItem filterItem;

            if (View.IsQuickFilterByValues(ea.ItemName, out valueSourceViewItem, out filterItem))
            {
                FillQuickFilterItemsByValues(ea, valueSourceViewItem, filterItem);
            }
        }

        public void FillQuickFilterItemsByValues(MvcGetQuickFilterItemsEventArgs ea,
            ICfgTableViewItem valueSourceViewItem, ICfgFilterItem filterItem)
        {
            // GetData runs only on a cache miss, and ConcurrentDictionary may run it more than
            // once under contention. The key is the value-source item alone, so filter items
            // sharing one source share a result. A null result is stored too, so no items appear
            // until the cache is cleared.
            var result = dataCache.GetOrAdd(valueSourceViewItem, i => GetData(i, filterItem));
            if (result != null)
            {
                FillQuickFilterItemsByValues(ea, filterItem, result);
            }
        }

        /// <summary>
        /// Clearing after a data update makes the next filter request query again, so listed values
        /// follow the refreshed data.
        /// </summary>
        [Subscribe((int) MvcEventKeys.View_DataUpdated)]
        void DoView_DataUpdated(object sender, EventArgs ea)
        {
            dataCache.Clear();
        }

        /// <summary>
        /// Each result is assigned inside a command callback. The method returns whatever the
        /// callback has set by the time WrapSendCommand returns, and otherwise null.
        /// </summary>
        private BfdSelectQueryResult GetData(ICfgTableViewItem valueSourceViewItem, ICfgFilterItem filterItem)
        {
            BfdSelectQueryResult result = null;

            //Если вью "Дочерние сущности", а фильтр по пропертя, мэнэджер стратегии который в качестве источника имеет другую сущность, то
            //фильтрацию делаем по сущности, иначе фильтр будет несоответвтсвоать фильтруемым записям
            if (View.ViewInfo.IsEntityItemDefined() && View.ViewInfo.EntityItemInfo().IsRoot())
            {
                // Looks up the root entity's property named like the filter item; prop may be
                // null, which the With call below is relied on to handle.
                var prop = View.ViewInfo.EntityItemInfo().FindPropertyInfoByName(filterItem.Name);
                if (prop.With(i=>i.IsDefinedSubEntityItemFilterValueOptions()))
                {
                    var sev = prop.SubEntityItemFilterValueOptions();
                    var entityItemInfo = View.ViewInfo.Configuration.GetEntityItemInfoByMetaName(sev.EntityItemMetaName);
                    var propertyInfo = entityItemInfo.GetPropertyInfoByName(sev.ReferencePropertyName);

                    // Selects records of the entity named by the options, filtered on the filter
                    // item's reference Id. For filter item "Owner" the criterion is "Owner.Id =
                    // ?", with the view's table meta name as the parameter; the reply is read as a
                    // reference result.
                    Connection.WrapSendCommand(Configuration.DatabaseId(),
                                               ctx =>
                                               {
                                                   ctx.AddCommand(new BfdCommandSelectQuery(entityItemInfo.MetaName)
                                                                      {
                                                                          Filter =
                                                                              CriteriaOperator.Parse(
                                                                                  filterItem.Name + ".Id = ?", View.ViewInfo.TableMetaName())
                                                                      },
                                                                 data =>
                                                                     {
                                                                         result =
                                                                             (BfdSelectQueryResult)
                                                                             ((BfEntityReferenceResult) data).
                                                                                 ReferenceTableResult;
                                                                     });
                                               }
                    );

                    // Returns here, so the distinct field query below is skipped for this case.
                    return result;
                }
            }

            Connection.WrapSendCommand(Configuration.DatabaseId(),
                                       ctx =>
                                           {
                                               //Получение данных запросом
                                               BfdQueryFieldCollection fields = new BfdQueryFieldCollection();
                                               // Only one field is queried because the filling
                                               // method reads column 0 of each row.
                                               fields.AddField(valueSourceViewItem.ToQueryField());

                                               result = null;

                                               // The refresh strategy's hard filter limits the
                                               // values to records this view would load.
                                               BfdCommandSelectQuery command = new BfdCommandSelectQuery(View.ViewInfo.TableMetaName(),
                                                                                                            fields,
                                                                                                            DataRefreshingStrategy.CalcHardFilter());

                                               // Distinct yields one row per value; with the
                                               // 100-row cap below, values beyond the first hundred
                                               // are not listed.
                                               command.Distinct = true;

                                               command.Tag = View.ViewName;
                                               command.TopReturnedRecords = 100;

                                               ctx.AddCommand(command, data => { result = (BfdSelectQueryResult)data; });
                                           }
            );

            return result;
        }

        public void FillQuickFilterItemsByValues(MvcGetQuickFilterItemsEventArgs ea, ICfgFilterItem filterItem,
            BfdSelectQueryResult result)
        {
            //Репоз в филтере, который будет задействован для отрисовки начений фильтра
            var repItem = FilterRepositoryItemsProvider.With(i => i.Items.FirstOrDefault(k => k.Key == filterItem)).Value;
            AllalioDataTable dataTable = result.Table;
            // Null values are dropped and items are ordered by display text, not by raw value. For
            // example, raw 2 shown as "A" and raw 1 shown as "B" list as A then B.
            var stringItems = (from AllalioDataRow i in dataTable
                               select i[0]).Where(i => !i.IsNullValue())
                .Select(i => Tuple.Create(i, repItem == null ? i.ToStringSafe() : repItem.GetDisplayText(i))).OrderBy(i => i.Item2);
            foreach (var item in stringItems)
            {

                // Each item's criterion compares the filter field to the raw value, so display
                // formatting never reaches the filter.
                ea.Items.Add(this.View.CreateQuickFilterCheckItem(ea.ItemName, item.Item2,
                                                                  new BinaryOperator(filterItem.Name, item.Item1),
                                                                  MvcQuickFilterCheckListItemKind.Slectable
                                 ));
            }
        }
    }
}
