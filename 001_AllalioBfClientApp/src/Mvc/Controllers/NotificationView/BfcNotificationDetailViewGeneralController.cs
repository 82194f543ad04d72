/*
 * Sets up the read-only detail view for a single notification record. When the controls are
 * created, every editor button on the view's button edits is hidden. The update and preview-group
 * actions are hidden and disabled, the view starts in Preview, saving throws and cancelling does
 * nothing. Before each data refresh the hard filter is narrowed to the focused record's Id. After
 * the data arrives, the image of the notification's event kind is shown as the form icon and
 * through the image service.
 */
using System;
using System.Drawing;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Vqs;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Vqs.Configuration;
using Vqs.Configuration.Images;
using Vqs.Components.MessageBroker;
using Vqs.Components.ServiceProvider;
using Vqs.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NotificationView
{
    [MvcController]
    public class BfcNotificationDetailViewGeneralController : MvcBaseDetailViewGeneralController
    {
        #region Constructors

        public BfcNotificationDetailViewGeneralController()
        {
        }

        #endregion

        #region Private Classes

        private class Checker: IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewDetail<IDBfNotificationRecord>();
            }

            #endregion
        }

        #endregion

        #region Public Properties

        [Ninject.Core.InjectAttribute()]
        public IMvcRefreshingFilterParameters RefreshingFilterParameters { get; set; }

        #endregion

        #region Private Methods

        [Subscribe(MvcEventKeys.View_ControlsCreated)]
        private void DoDetailView_ControlsCreated(object sender, EventArgs ea)
        {
            (from edit in View.Controls.OfType<ButtonEdit>() from button in edit.Properties.Buttons.OfType<EditorButton>() select button).
                ForEach(i => i.Visible = false);
        }

        [Subscribe(MvcEventKeys.DetailTemplate_PreviewGroup_Disable)]
        [Subscribe(MvcEventKeys.DetailTemplate_BtnUpdate_Disable)]
        private void DoDetailTemplate_BtnUpdate_Disable(object sender, EventArgs ea)
        {
            // Both disable events route here, so the sender's action is hidden as well as
            // disabled.
            UpdateActionVisible(sender, false);
            UpdateActionEnable(sender, false);
        }

        #endregion

        #region Protected Methods

        protected override MvcDetailViewState GetInitialState()
        {
            // The view is read-only, so it opens in Preview whether or not an object is focused.
            return MvcDetailViewState.Preview;
        }

        protected override void DoSave(bool continueEdit)
        {
            throw new NotSupportedException();
        }

        protected override void DoCancel(MvcDetailViewState fromState)
        {
        }

        [Subscribe(MvcEventKeys.DoViewDataRefreshingController_PrepareUpdateDataSource)]
        private void DoViewDataRefreshingController_PrepareUpdateDataSource(object sender, EventArgs ea)
        {
            // The focused object may be a boxed Guid, which is used as is, or a record whose Id is
            // taken. The resulting id becomes a hard filter, so the refresh loads only that
            // record.
            var id = InputFocusedSelectedObjectsParameter.FocusedObject as Guid? ?? ((IVqsBaseRecord)InputFocusedSelectedObjectsParameter.FocusedObject).With(i => i.Id);
            RefreshingFilterParameters.HardFilter =  Criteria.Build<IVqsBaseRecord>(i => i.Property(p => p.Id).Eq(id));
        }

        [Subscribe(MvcEventKeys.DoView_DataUpdated)]
        private void DoView_DataUpdated(object sender, EventArgs ea)
        {
            var row = View.DataRow as IDBfNotificationRecord;
            if (row == null)
            {
                return;
            }

            // The subscription event kind whose Name equals the row's EventKind supplies the
            // image. If none matches, or the match does not hold an image, the view info supplies
            // it instead.
            ICfgImageHolder ii = (Configuration.SubscriptionEventKinds().Items().FirstOrDefault(i => i.Name == row.EventKind) as ICfgImageHolder) ?? View.ViewInfo;

            Image image = ii.SmallImageSafe();
            IMvcFormService formService = View.Template.Services.Service<IMvcFormService>();
            // Each service is optional, so a template without a form or image service just skips
            // that step.
            if (formService != null)
            {
                formService.SetIconFromImage(image);
            }

            IMvcImageSupport imageService = View.Template.Services.Service<IMvcImageSupport>();
            if (imageService != null)
            {
                imageService.Image = image;
            }
        }

        #endregion
    }
}
