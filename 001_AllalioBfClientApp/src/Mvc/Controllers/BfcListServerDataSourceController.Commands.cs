using System;
using System.Linq;
using Allalio.Bf.Client.Mvc.DataSource;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    public partial class BfcListServerDataSourceController
    {
        /// <summary>
        /// Sends a command of the list to the server through the view's connection (in the packet being filled, else
        /// at once); onResult gets the answer.
        /// </summary>
        private void AddCommand(IDtlCommand command, Action<object> onResult)
        {
            Connection.AddCommand(command, onResult);
        }

        /// <summary>
        /// The grid asks for its cached rows again (after its sorting changed): as many rows as it holds, at least one
        /// page, are read from the first one in the order the grid sends, and replace the cache.
        /// </summary>
        private void DataSource_SendUpdateCache(object sender, ListServerEventArgs e)
        {
            if (!View.IsInitialized)
                return;

            BfdQueryFieldCollection fields = new BfdQueryFieldCollection();
            fields.Setup(this.Fields);
            foreach (var field in fields)
            {
                var sort = e.SortDescriptions.FirstOrDefault(p => ((OperandProperty)p.SortExpression).PropertyName == field.Name);
                field.SortDirection = sort == null ? AllalioSortDirection.Unknown : sort.IsDesc ? AllalioSortDirection.Desc : AllalioSortDirection.Asc;
            }

            BfdCommandSelectQuery cmd = new BfdCommandSelectQuery(TableMetaName, fields, FullFilterCriteria);
            cmd.TopReturnedRecords = Math.Max(ListServerDataSource.Count, 400);
            ListServerDataSource.Clear();
            ListServerDataSource.FetchedLessThanExpected = false;
            ListServerDataSource.InProcessing = true;
            AddCommand(cmd, SetResultData);
        }
    }
}
