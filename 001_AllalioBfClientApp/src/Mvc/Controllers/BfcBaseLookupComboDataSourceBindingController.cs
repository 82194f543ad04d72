/*
 * An abstract base for controllers that rebuild lookup data from the row a view currently shows,
 * and that pass changes reported by the data object tracker on to DoTrackingPropertyChanged. The
 * row comes from the detail view's DataRow or, in other views, from the BindingSource's current
 * item. Setup runs on the first data update, on some detail view state changes, after a save,
 * after a reinit caused by an invalid entity revision, and when the current item of a non-detail
 * view changes. The changedInView and prevState fields carry state between events, and
 * SetupDataObject resets them. Initialize must run so that the tracker handler is attached.
 */
using System;
using System.Linq;
using Allalio.Bf.Client.Controllers.DetailView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Extensions;
using System.Windows.Forms;
using Allalio.Components.DataObjectTracker;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Ninject.Core;
using Allalio.Components.MessageBroker;
using Allalio.Components.DataObject;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    public abstract class BfcBaseLookupComboDataSourceBindingController : MvcBaseController
    {

        /// <summary>
        /// This may be null. If it is, IsNeedSetupDataObject returns false and changedInView is
        /// never set.
        /// </summary>
        [OptionalAttribute]
        [Inject]
        public IBfcDetailViewGeneralEntityItemController DetailViewGeneralEntityItemController { get; set; }


        [Inject]
        public IMvcDataObjectTrackingService DataObjectTrackingService { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            DataObjectTrackingService.Tracker.PropertyChanged +=

                new EventHandler<AllalioObjectPropertyChangedEventArgs>(Tracker_PropertyChanged);
        }

        void Tracker_PropertyChanged(object sender, AllalioObjectPropertyChangedEventArgs e)
        {
            // The flag is sticky because of |=. It stays true until SetupDataObject clears it, so
            // a later switch to Edit caused by a change in the view does not trigger a setup.
            changedInView |= DetailViewGeneralEntityItemController != null && DetailViewGeneralEntityItemController.State == MvcDetailViewState.View;
            DoTrackingPropertyChanged(e);
        }

        protected abstract void DoTrackingPropertyChanged(AllalioObjectPropertyChangedEventArgs e);

        /// <summary>
        /// This is null when the view's DataSource is not a BindingSource.
        /// </summary>
        protected BindingSource BindingSource { get { return View.DataSource as BindingSource; } }

        private void BindingSource_CurrentChanged(object sender, EventArgs e)
        {
            // Detail views get their setup from the data update events, not from changes of the
            // current item.
            if (View is IMvcDetailView)
            {
                return;
            }
            SetupDataObject();
        }

        bool subscribed;


        [Subscribe(MvcEventKeys.MvcBaseView_Initialized)]
        void DoViewInitialized(object sender, EventArgs ea)
        {

            try
            {

                // subscribed is set in the finally block, so the hookup is tried only once. If
                // BindingSource was null at that point, no later attempt is made.
                if (!subscribed)
                {
                   
                    if (!View.IsDetailView() && BindingSource != null)
                    {
                        BindingSource.CurrentChanged += new EventHandler(BindingSource_CurrentChanged);
                    }
                }

            }
            finally
            {
                subscribed = true;
            }
        }

        /// <summary>
        /// Returns true for Cancel right after Edit (to restore the reverted row), for Edit not
        /// caused by a view change, for CopyNew and for Reinit. It returns false in every other
        /// case, and when there is no controller or no DataRow.
        /// </summary>
        bool IsNeedSetupDataObject()
        {

            if (DetailViewGeneralEntityItemController == null)
            {
                return false;
            }
            IMvcDetailView mvcDetailView = this.View as IMvcDetailView;
            if (mvcDetailView == null || mvcDetailView.DataRow == null)
            {
                return false;
            }
            MvcDetailViewState state = DetailViewGeneralEntityItemController.State;

            if ((state == MvcDetailViewState.Cancel) &&

                (prevState == MvcDetailViewState.Edit))
            {
                return true;
            }
            // an edit begun by a change in the view keeps the setup of the row as it was read
            if ((state == MvcDetailViewState.Edit && !changedInView)
                || (state == MvcDetailViewState.CopyNew))
            {
                return true;
            }
            return (state == MvcDetailViewState.Reinit);
        }

        /// <summary>
        /// The Guid key of the last row set up. Keys of other types leave it unchanged.
        /// </summary>
        Guid prevDetailViewDataRowId;

        bool changedInView;

        /// <summary>
        /// This stays null until the first setup and is reset on activation. So a Cancel right
        /// after activation does not count as "Cancel after Edit".
        /// </summary>
        MvcDetailViewState? prevState;

        [Subscribe(MvcEventKeys.MvcBaseView_DataUpdated)]
        void DoViewDataUpdated(object sender, MvcFirstEventEventArgs ea)
        {

            // FirstEvent forces a setup whatever the detail view state is.
            if (ea.FirstEvent || IsNeedSetupDataObject())
            {

                SetupDataObject();

            }
        }


        [Subscribe(MvcEventKeys.EntityDetailView_Saved)]
        void DetailViewSaved(object sender, EventArgs ea)
        {

            SetupDataObject();

        }

        [Subscribe(MvcEventKeys.MvcBaseView_Activate)]
        void DoView_Activate(object sender, MvcFirstEventEventArgs ea)
        {

            prevState = null;
        }



        [Subscribe(MvcEventKeys.EntityDetailView_ReinitByInvalidEntityRevision)]
        void DoEntityDetailView_ReinitByInvalidEntityRevision(object sender, EventArgs ea)
        {
            SetupDataObject();
        }


        void SetupDataObject()
        {

            object dataRow = null;

            try
            {
                BindingSource.With(i => i.Position);
                if (this.View is IMvcDetailView)
                {
                    dataRow = ((IMvcDetailView)this.View).DataRow;
                }
                else if (BindingSource != null && BindingSource.Position != -1
                    && BindingSource.Count > 0 && BindingSource.Position < BindingSource.Count)
                {

                    // The range checks keep Current from being read on an empty list or a position
                    // outside it.
                    dataRow = BindingSource.Current;

                }

            }
            catch (IndexOutOfRangeException e)
            {
                // An index error is logged and treated as "no row", so the setup is skipped.
                Logger.Warn(e, "Error get current data row in View '{0}' (ViewState={1})",
                    View.ViewInfo, View.ViewState);
            }

            if (dataRow == null)
            {
                return;
            }

            if (View.KeyFieldName.IsNotEmpty())
            {
                // Assumes the row is a AllalioBaseDataObject; a key is remembered only when it is
                // a Guid.
                object key = ((AllalioBaseDataObject)dataRow).Get(View.KeyFieldName);
                if (key is Guid) prevDetailViewDataRowId = (Guid)key;
            }


            // This records the state for the next IsNeedSetupDataObject comparison. Clearing
            // changedInView makes later edits be judged afresh.
            prevState = DetailViewGeneralEntityItemController.With(i => i.State);
            changedInView = false;

            DoSetupDataObject(dataRow);


        }

        /// <summary>
        /// Called with a non-null row after the state above has been updated.
        /// </summary>
        protected abstract void DoSetupDataObject(object dataRow);
    }
}
