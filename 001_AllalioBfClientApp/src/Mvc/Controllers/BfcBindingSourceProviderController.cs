/*
 * Supplies lookup combo data to a view. Repository items that use the combo lookup editor are
 * grouped by data source, each source gets binding items, and table sources are read from the
 * server to fill them. Sources are found or created once per table or name and then shared, so
 * several editors over one table share one query. ProcessRepositoryItems has to run before
 * UpdateDataSources, because a table source only queries the fields of the bindings already
 * attached to it. View activation changes clear the bound data, and data updates merge view values
 * into the bindings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Configuration.Query;
using Allalio.Bf.Configuration.Source;
using Allalio.Bf.Configuration.Source.Command;
using Allalio.Bf.Configuration.Source.Queries;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.DtlService.Queries;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Components.Utils;
using Allalio.Configuration;
using Allalio.Dtl;
using Allalio.Dtl.Parts;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcController(MvcControllerFlags.DataUpdateControllerFromView | MvcControllerFlags.ParentViewUpdateEnabled)]
    public class BfcBindingSourceProviderController : MvcBaseController, IBfcBindingSourceProvider
    {
        /// <summary>
        /// Binding item types registered per data source name, used when a repository item names no
        /// type of its own.
        /// </summary>
        private readonly Dictionary<string, Type> bindingItemTypes = new Dictionary<string, Type>();
        /// <summary>
        /// Every data source found so far, each holding its own bindings; lookups in
        /// GetDataSourceItem search this list.
        /// </summary>
        private readonly List<DataSourceItem> sources = new List<DataSourceItem>();

        [Inject]
        public IBfcConnection Connection { get; set; }

        private void Reset()
        {
            // Empties the data of each binding in every source but keeps the bindings and sources
            // themselves.
            sources.SelectMany(i => i.Bindings).ForEach(i => i.DataSource.Clear());
        }

        [Subscribe(MvcEventKeys.DoViewActivate)]
        private void DoView_Activate(object o, MvcFirstEventEventArgs e)
        {
            Reset();
        }

        [Subscribe(MvcEventKeys.DoViewDeactivate)]
        private void DoView_Deactivate(object o, EventArgs e)
        {
            Reset();
        }

        [Subscribe(MvcEventKeys.DataUpdated)]
        private void DoView_DataUpdated(object sender, EventArgs ea)
        {
            // Pivot grid and chart views take no merge of view values.
            if (View.IsPivotGridView() || View.IsChartView())
                return;

            Bindings.ForEach(i => i.CombineWithViewDataSourceValues());
        }

        public void RegisterBindingItemType(string dataSourceName, Type bindingItemType)
        {
            // Rejects types that fail the IsSafe check against BfcLookupComboBindingItem before
            // storing them.
            if ( ! bindingItemType.IsSafe<BfcLookupComboBindingItem>() )
                throw new InvalidOperationException("Invalid binding item type '{0}'".FormatEx(bindingItemType));

            // Dictionary.Add throws on a name that is already registered, so each data source can
            // have only one registered type.
            bindingItemTypes.Add(dataSourceName, bindingItemType);
        }

        /// <summary>
        /// Returns the bindings for the given items, creating them on the first call for an item
        /// and reusing the stored ones on later calls.
        /// </summary>
        public MvcViewControlBinding[] ProcessRepositoryItems(params ICfgRepositoryItem[] itemsForProcess)
        {
            var result = new List<MvcViewControlBinding>();

            // Only items with a data source name and the ImageComboLookupEditor editor are
            // handled; the rest give no bindings.
            foreach ( ICfgRepositoryItem item in
                itemsForProcess
                .Where(i => i.DataSourceName.IsNotEmpty())
                .Where(i => IsComboLookupEditor(i.EditorName))
                )
            {
                DataSourceItem dataSourceItem = GetDataSourceItem(View.ViewInfo.Configuration, item);

                IEnumerable<BfcLookupComboBindingItem> bindings = dataSourceItem.Bindings;
                var bindingItems =
                    bindings
                        .Where(i => i.RepositoryItem == item)
                        .ToArray();

                // No bindings exist yet for this item, so a type is chosen: first the type the
                // item names, then the type registered for the source, then
                // BfcLookupComboBindingItem.
                if ( ! bindingItems.Any() )
                {
                    Type bindingItemType = null;
                    if (item.LookupComboBindingItemTypeName.IsNotEmpty())
                        bindingItemType = TypeCache.GetType(item.LookupComboBindingItemTypeName);
                    if (bindingItemType == null && ! bindingItemTypes.TryGetValue(dataSourceItem.DataSourceName, out bindingItemType))
                        bindingItemType = typeof(BfcLookupComboBindingItem);
                    // Subscribers to GetBindingItemType may replace the chosen type; a null from
                    // them skips the item with no bindings.
                    if ( GetBindingItemType != null )
                    {
                        var bea = new BfcGetBindingItemTypeEventArgs(bindingItemType, item);
                        GetBindingItemType(this, bea);
                        bindingItemType = bea.BindingItemType;
                    }

                    if ( bindingItemType == null )
                        continue;

                    bindingItems = GetBindingItems(item, bindingItemType, dataSourceItem).ToArray();
                    dataSourceItem.AddBindings(bindingItems);
                }

                result.AddRange(bindingItems.Select(i => i.ToBinding()));
            }

            return result.ToArray();
        }

        public void UpdateDataSources(bool forceUpdate)
        {
            // Each table source is read with the fields of all its bindings and the result goes to
            // every one of them; a source already read is read again only when forced.
            foreach (var source in sources.OfType<TableDataSourceItem>().Where(i => forceUpdate || i.NeedUpdate).ToArray())
            {
                var item = source;
                var fields = item.Bindings.SelectMany(i => i.Fields).Distinct().ToArray();
                Connection.WrapSendCommand(Configuration.DatabaseId(), ctx => ctx.AddCommand(
                    new Allalio.Bf.Dtl.Commands.BfdCommandSelectQuery(item.DataSourceName, fields, item.Criteria),
                    r =>
                    {
                        item.Bindings.ForEach(i => i.Update(((BfdSelectQueryResult)r).Table));
                        item.NeedUpdate = false;
                    }));
            }
        }

        [Publish("GetBindingItemType")]
        public event EventHandler<BfcGetBindingItemTypeEventArgs> GetBindingItemType;
        
        /// <summary>
        /// Resolves a repository item to a shared source, trying entity, then table, then named
        /// query.
        /// </summary>
        private DataSourceItem GetDataSourceItem(IAllalioConfiguration configuration, ICfgRepositoryItem item)
        {
            DataSourceItem dataSourceItem = null;

            string dataSourceName = item.DataSourceName;
            CriteriaOperator criteria = item.DataSourceFlter;

            ICfgEntityItemInfo entityInfo =  configuration.FindEntityItemInfo(dataSourceName);

            // Source data is Entity
            if (entityInfo == null)
                entityInfo = configuration.FindEntityItemInfoByMetaName(dataSourceName, false);

            if (entityInfo != null)
            {
                ICfgTableInfo tableInfo = entityInfo.TableInfo;
                dataSourceItem = FindTableDataSourceItem(tableInfo);

                if (dataSourceItem == null)
                {
                    // Entity sources also filter to rows where IsOriginal holds, added to the
                    // item's own filter.
                    criteria &= Criteria.Build<IBfBaseEntityItem>(i => i.IsOriginal());
                    dataSourceItem = new TableDataSourceItem(tableInfo, criteria);
                    sources.Add(dataSourceItem);
                }
            }

            // Source data is Table
            ICfgTableInfo tableInfo1 = configuration.FindTableInfoByName(dataSourceName, false);
            // When the name also resolves to a table, the table lookup result replaces any entity
            // result from above.
            if (tableInfo1 != null)
            {
                TableDataSourceItem tableDataSourceItem = FindTableDataSourceItem(tableInfo1);
                dataSourceItem = tableDataSourceItem;
                if (tableDataSourceItem == null)
                {
                    dataSourceItem = new TableDataSourceItem(tableInfo1, criteria);
                    sources.Add(dataSourceItem);
                }
            }

            // Source data is none Table, none Entity (Named query)
            if (dataSourceItem == null &&
                (dataSourceItem = sources.FirstOrDefault(i => i.DataSourceName == dataSourceName)) == null)
            {
                dataSourceItem = new DataSourceItem { DataSourceName = dataSourceName };
                sources.Add(dataSourceItem);
            }

            // For a table source, when an entity over the same table supports templates, the
            // criteria are narrowed to rows whose Template is null.
            if (dataSourceItem.With(i => i as TableDataSourceItem, i => i.TableInfo) != null)
            {
                var ds = (TableDataSourceItem) dataSourceItem;
                configuration.EntityItemInfos().FirstOrDefault(i => i.TableInfo == ds.TableInfo && i.EntityInfo().TemplateOptions().Support)
                    .With(i => ds.Criteria = ds.Criteria & templateCriteria);
            }

            return dataSourceItem;
        }

        private TableDataSourceItem FindTableDataSourceItem(ICfgTableInfo tableInfo)
        {
            return
                sources
                .OfType<TableDataSourceItem>()
                .FirstOrDefault(i => tableInfo == i.TableInfo);
        }

        private IEnumerable<BfcLookupComboBindingItem> GetBindingItems(
                ICfgRepositoryItem repositoryItem,
                Type bindingItemType,
                DataSourceItem dataSourceItem)
        {
            // All binding items of one repository item are built from the same type through one
            // creator.
            var creator = new ObjectCreatorEx(bindingItemType);
            string dataSourceName = dataSourceItem.DataSourceName;
            // True when the source is a table whose info contains the archive field named by
            // pArchive.
            bool archSuport = (dataSourceItem as TableDataSourceItem).With(i => ! (i.TableInfo.Find<ICfgFieldInfo>(pArchive) == null));
            

            // A filter item gets one DataSourceFilter binding; any other item gets a BrowseView
            // binding plus an EditView binding unless the view is a detail view.
            if (repositoryItem is ICfgFilterItem)
            {
               yield return ((BfcLookupComboBindingItem)creator.New()).Init(View, repositoryItem, MvcViewControlBindingKind.DataSourceFilter, dataSourceName, archSuport);
            }
            else
            {
               yield return ((BfcLookupComboBindingItem)creator.New()).Init(View, repositoryItem, MvcViewControlBindingKind.BrowseView, dataSourceName, archSuport);
                if (!View.IsDetailView())
                    yield return ((BfcLookupComboBindingItem)creator.New()).Init(View, repositoryItem, MvcViewControlBindingKind.EditView, dataSourceName, archSuport);
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive match against one editor name.
        /// </summary>
        private static bool IsComboLookupEditor(string editorName)
        {
            return @"ImageComboLookupEditor".Equals(editorName);
        }

        /// <summary>
        /// Flattens the bindings of all sources in the order the sources were added.
        /// </summary>
        public IEnumerable<BfcLookupComboBindingItem> Bindings
        {
            get { return sources.SelectMany(i => i.Bindings); }
        }

        /// <summary>
        /// Matches rows with a null Template; GetDataSourceItem adds it to table sources whose
        /// entity supports templates.
        /// </summary>
        private static readonly CriteriaOperator templateCriteria =
            Criteria.Build<IDBfEntityTemplateSupport>(
                j => j.Property(k => k.Template).IsNull()
            );

        /// <summary>
        /// Name of the Archive property, taken from the expression so it follows the interface
        /// member.
        /// </summary>
        public static readonly string pArchive = ReflectOn<IDBfEntityArchSupport>.GetPropertyName(i => i.Archive);

        private class Checker : IChecker
        {
            /// <summary>
            /// Allows attaching to any view with any template.
            /// </summary>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return true;
            }
        }

        /// <summary>
        /// A named query source with its bindings; TableDataSourceItem adds the table, criteria and
        /// refresh flag.
        /// </summary>
        private class DataSourceItem
        {
            private readonly List<BfcLookupComboBindingItem> bindings = new List<BfcLookupComboBindingItem>();

            public string DataSourceName { get; set; }

            public void AddBindings(IEnumerable<BfcLookupComboBindingItem> newBindings)
            {
                bindings.AddRange(newBindings);
            }

            public IEnumerable<BfcLookupComboBindingItem> Bindings
            {
                // Returns a copy, so callers can read but not change the list.
                get {  return bindings.ToArray(); }
            }

            public override string ToString()
            {
                // Summary text giving the name and binding count.
                return "DS: {0}; Bindings: {1}".FormatEx(DataSourceName, Bindings.Count());
            }
        }

        private class TableDataSourceItem: DataSourceItem
        {
            /// <summary>
            /// The name comes from the table, so FindTableDataSourceItem and name lookups agree.
            /// </summary>
            public TableDataSourceItem(ICfgTableInfo tableInfo, CriteriaOperator criteria)
            {
                if (tableInfo == null)
                    throw new ArgumentNullException("tableInfo", "tableInfo is null.");

               DataSourceName = tableInfo.Name;
                TableInfo = tableInfo;
                Criteria = criteria;
                // Starts true, so the first UpdateDataSources reads the table even when not
                // forced.
                NeedUpdate = true;
            }

            public bool NeedUpdate { get; set; }
            public ICfgTableInfo TableInfo { get; set; }
            public CriteriaOperator Criteria { get; set; }

            public override string ToString()
            {
                // Adds the refresh flag and criteria to the base summary.
                return base.ToString() + "; {0}; {1}".FormatEx(NeedUpdate, Criteria);
            }
        }
    }
}
