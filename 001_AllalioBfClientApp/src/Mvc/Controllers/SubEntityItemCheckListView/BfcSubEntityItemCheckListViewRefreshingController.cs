/*
 * Keeps the check marks of the sub-entity check list view in step with the references stored for
 * the edited record. When a data update is being prepared, it queries the sub-entity records of
 * the edited entity and keeps their Id and reference value in refIds. When rows are then updated
 * directly, each row is checked according to that map. The direct update handler relies on refIds
 * having been filled by the preceding prepare handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Accessibility;
using DevExpress.Data.Filtering;
using DevExpress.XtraGrid.Views.Grid;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.SubEntityItemCheckListView
{
    /// <summary>
    /// Контроллер обновления "СПИСОК ВЫБОРА дочерней сущности из сущности"
    /// </summary>
    [MvcController]
    public class BfcSubEntityItemCheckListViewRefreshingController : MvcBaseGridViewController
    {
        [Inject]
        public IMvcRefreshingFilterParameters FilterParameters { get; set; }

        [Inject] 
        public IBfcConnection Connection { get; set; }

        /// <summary>
        /// Attaches only to views configured as the sub-entity check list view.
        /// </summary>
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<IDBfSubEntityItemCheckListView>();
            }
        }

        /// <summary>
        /// Maps a referenced value (query column 1) to the sub-entity record's Id (column 0).
        /// </summary>
        private Dictionary<Guid, Guid> refIds = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Reads the sub items of the edited record before the rows are updated: each refers to a linked row.
        /// </summary>
        [Subscribe((int) MvcEventKeys.PrepareDataUpdate)]
        void DoView_PrepareDataUpdate(object sender, EventArgs ea)
        {
            // Cleared first so references from a previously edited record do not carry over.
            refIds.Clear();
            var propertyInfo = View.ViewInfo.SubEntityItemCheckListView().PropertyInfo;
            // SingleOrDefault throws if the detail controller holds more than one editable id, and
            // yields the empty Guid if it holds none.
            var entityId = View.ParentView.GetService<IBfcDetailViewGeneralEntityItemController>().With(i => i.EditableEntityIds.SingleOrDefault());

            Connection.WrapSendCommand(View.ViewInfo.Configuration.DatabaseId(), ctx =>
                ctx.AddCommand(new BfdCommandSelectQuery(propertyInfo.EntityItemInfo().MetaName,
                                                         new[] { new BfdQueryField("Id", typeof(Guid)), new BfdQueryField(propertyInfo.Name, typeof(Guid)) },
                                                         CriteriaOperator.Parse("EntityId = ?", entityId)),
                               r =>
                                   {
                                       foreach (var row in ((BfdSelectQueryResult)r).Table)
                                       {
                                           // Indexer assignment means a value referenced twice
                                           // keeps the last record Id read instead of throwing.
                                           refIds[row[1].As<Guid>()] = row[0].As<Guid>();
                                       }
                                   }));
        }

        [Subscribe((int) MvcEventKeys.View_DataUpdateDirect)]
        void DoView_DataUpdateDirect(object sender, EventArgs ea)
        {
            foreach (var row in View.DataSource.OfType<IDBfSubEntityItemCheckListView>())
            {
                var id = row.Id;
                // The row's Id is looked up among the referenced values, the map's keys, not among
                // sub-entity record Ids.
                row.Check = refIds.ContainsKey(id);

                var b = row.Check;
                // A checked row gets its own Id as SubEntityItemId and an unchecked row gets null.
                // For example, a row with Id X that is referenced gets Check true and
                // SubEntityItemId X.
                row.SubEntityItemId = b ? id : default(Guid?);
            }
        }
    }
}
