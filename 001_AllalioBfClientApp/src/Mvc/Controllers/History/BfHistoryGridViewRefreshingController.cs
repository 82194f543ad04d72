/*
 * Loads the change history of the entity shown in the root detail view and fills the history grid
 * in two steps. The UpdateDataSource event sends a history command through the connection, and the
 * callback stores the deserialized result in data. The DataUpdateDirect event clears the grid and
 * adds one record per history item from data. Deactivation drops data, so the grid stays empty
 * until the next response arrives.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Extensions;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration.Extensions;
using Allalio.Components.Data;
using Allalio.Components.DispatcherService;
using Allalio.Components.MessageBroker;
using Ninject.Core;
using Allalio.Client.Connection;

namespace Allalio.Bf.Client.App.Mvc.Controllers.History
{
    [MvcController(MvcControllerFlags.RoleViewAtach)]
#pragma warning disable
    class BfHistoryGridViewRefreshingController 
        : MvcBaseDataSourceController
    {

        [Ninject.Core.Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcRefreshingFilterParameters FilterParameters { get; set; }


        /// <summary>
        /// Returns Guid.Empty when there is no root detail view or the entity is new (not yet
        /// stored). Otherwise it returns the first editable id; First throws if that list is empty.
        /// </summary>
        private Guid FindEntityId()
        {

            IMvcDetailView mvcDetailView = View.FindRootDetailView();
            if (mvcDetailView == null)
            {
                return Guid.Empty;
            }

            IBfcDetailViewGeneralEntityItemController controller
                = mvcDetailView.GetService<IBfcDetailViewGeneralEntityItemController>();

            if (controller.State == MvcDetailViewState.New)
            {
                return Guid.Empty;
            }

            return controller.EditableEntityIds.First();

        }

        BfdEntityHystoryData data;

        [Subscribe(MvcEventKeys.MvcBaseView_Deactivate)]
        void DoView_Deactivate(object sender, EventArgs ea)
        {
            // Dropping the cached data means a DataUpdateDirect before the next response leaves
            // the grid empty.
            data = null;
        }
        
        [Subscribe(MvcEventKeys.MvcDataRefreshingController_UpdateDataSource)]
        void DoViewDataRefreshingController_UpdateDataSource(object sender, EventArgs ea)
        {

            Guid entityId = FindEntityId();
            if (entityId == Guid.Empty)
            {
                return;
            }

            // The response is expected as a byte array and is only stored here. Filling the grid
            // waits for DataUpdateDirect.
            Connection.AddCommand(new BfdCommandGetEntityHystoryData(entityId)
                , r =>
                {

                    data = BfdEntityHystoryData.FromByteArray(r as byte[]);

                });
        }


        [Subscribe(MvcEventKeys.MvcBaseView_DataUpdateDirect)]
        void DoView_DataUpdateDirect(object sender, EventArgs ea)
        {

            // The grid is cleared before the null checks, so stale rows never stay visible.
            DataSource.With(i => i.Clear());

            if (data == null)
            {
                return;
            }

            Guid entityId = FindEntityId();
            if (entityId == Guid.Empty)
            {
                return;
            }

            // Sessions are flattened, so the grid gets one record per item across all sessions.
            foreach (BfdHystorySessionItem hsi in

                data.Sessions.SelectMany(i => i.Items))
            {

                IDBfEntityHistoryGridView record
                    = (IDBfEntityHistoryGridView)DataSource.AddNew();

                ((BfHistoryGridViewDataObject)record).ActionKind = hsi.Session.ActionKind.ToEnumValue();

                // The session comment is shown only on the row for the comment field; other rows
                // get null.
                record.CommentEx = (
                    (hsi.FieldName == CfgEntitiesExtensions.STR_CommentFieldName))
                    ? hsi.Session.Comment : null;

                record.EntityId = entityId;

                record.FieldName = hsi.FieldName;

                // A fresh Id is made on every fill, so ids are not stable between refreshes.
                record.Id = Guid.NewGuid();

                record.SessionTimeStamp = hsi.Session.SessionTimeStamp;

                record.Text = hsi.Text;

                record.User = new AllalioLookupValue(hsi.Session.UserId, hsi.Session.UserName);

            }

        }

#pragma warning restore
        private class Checker : IChecker
        {

            #region IChecker Members

            /// <summary>
            /// Also stays off while the view is in layout edit mode.
            /// </summary>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsNotInLayoutEditMode()
                    && view.ViewInfo.IsViewGrid<IDBfEntityHistoryGridView>();
            }

            #endregion

        }
    }
}
