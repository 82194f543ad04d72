/*
 * Turns check box clicks in the sub-entity check list view into set-reference commands for the
 * record being edited. After a click it adds the parent view and its sub-views to the views
 * collected for update. Check state itself is bound to the row's Check property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.SubEntityItemCheckListView
{
    /// <summary>
    /// Контроллер "СПИСОК ВЫБОРА дочерней сущности из сущности"
    /// </summary>
    [MvcController]
    public class BfcSubEntityItemGridCheckBoxController : MvcBaseGridCheckBoxController<IDBfSubEntityItemCheckListView>
    {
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

        [Inject]
        public IBfcConnection Connection { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            // Assigned after base.Initialize(), so this value is the one in force once
            // initialization finishes.
            ProcessCheckBoxClickWithoutViewUpdate = false;
        }

        /// <summary>
        /// Текущая операция из которой производится выбор
        /// </summary>
        private Guid EntityId
        {
            // Throws if the detail controller holds several editable ids and yields the empty Guid
            // if it holds none. A missing controller service is not checked here.
            get { return View.ParentView.GetService<IBfcDetailViewGeneralEntityItemController>().EditableEntityIds.SingleOrDefault(); }
        }

        protected override void CollectViewsForUpdate(List<IMvcBaseView> viewsForUpdate)
        {
            base.CollectViewsForUpdate(viewsForUpdate);
            // Also updates the parent view and its sub-views so they can reflect the changed
            // references.
            viewsForUpdate.AddRange(View.ParentView.WithSubViews());
        }

        protected override bool IsCheckForViewReadOnly
        {
            get
            {
                // Returns false in every case, whatever the view's own read-only state.
                return false;
            }
        }

        protected override Expression<Func<IDBfSubEntityItemCheckListView, bool>> GetCheckPropertyName()
        {
            // Binds the check column to Check, the property the refreshing controller sets from
            // stored references.
            return i => i.Check;
        }

        protected override void DoCheckClick(IDBfSubEntityItemCheckListView row,
                                             IDBfSubEntityItemCheckListView[] selectedRows)
        {
            var propertyInfo = View.ViewInfo.SubEntityItemCheckListView().PropertyInfo;

            // Union already removes duplicates, so the clicked row gets one command even when it
            // is also selected.
            foreach (var row1 in selectedRows.Union(new[] { row }).Distinct())
            {
                // The new state is the negation of the clicked row's Check, applied to every
                // affected row. If the clicked row is unchecked, all selected rows get true, even
                // those already checked.
                Connection.AddCommand(
                    new BfdCommandSubEntityItemSetReference(new[] { EntityId },
                                                            propertyInfo.EntityItemInfo().MetaName, propertyInfo.Name, row1.Id, !row.Check));
            }
        }
    }
}
