/*
 * Update counts the records of the counter's data type that match its filter by sending one select
 * query with a single count column over the dashboard's connection. The dashboard configuration
 * supplies both the table name and the database id. The reply is handed back to
 * ProcessCounterResults through the command's callback.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers.Dashboard
{
    using System;
    using Allalio.Bf.Client.Connection;
    using Allalio.Bf.Configuration;
    using Allalio.Bf.Dtl.Commands;
    using Allalio.Bf.Dtl.Data;
    using Allalio.Bf.Server.EntityManager.Configuration;
    using Allalio.Bf.StorageRegistry.Configuration;

    public partial class BfcBaseDashboardCounterController
    {
        private partial class CounterItem<TView, TData>
        {
            /// <summary>
            /// Counts the records of the counter's data (an entity, else a storage registry) that
            /// pass its filter, and shows the number.
            /// </summary>
            public void Update()
            {
                var cfg = this.dashBoardView.ViewInfo.Configuration;
                // The entity's table name is used first; the storage registry's meta name is tried
                // only when that chain gives null.
                var tableName = cfg.FindEntityItemInfo(typeof(TData)).With(i => i.TableInfo).With(i => i.Name)
                    ?? cfg.FindStorageRegistry(typeof(TData)).With(i => i.MetaName);
                // The query's only column is named after FieldName, typed long and computed with
                // Count, so the result holds the number of matching records.
                var counter = new BfdQueryField(this.FieldName, typeof(long), "Count", false, false);
                // The callback casts the result to BfdSelectQueryResult, so a result of any other
                // type throws InvalidCastException there.
                this.connection.WrapSendCommand(cfg.DatabaseId(), ctx => ctx.AddCommand(
                    new BfdCommandSelectQuery(tableName, new[] { counter }, this.Filter),
                    r => this.ProcessCounterResults((BfdSelectQueryResult)r)));
            }
        }
    }
}
