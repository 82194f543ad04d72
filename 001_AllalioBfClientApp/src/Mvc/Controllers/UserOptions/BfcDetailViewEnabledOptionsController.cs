/*
 * Binds a user-options detail view to the float-detail-view setting. DoLoad fills the options row
 * with a localized comment and the stored ForceUseFloatDetailView flag, DoSave writes back only
 * that flag, and validation adds no errors. The nested checker lets the controller attach only to
 * views whose ViewInfo is a user-options detail view. When the view provider's composite state
 * changes, the comment label is restyled.
 */
using System;
using System.Linq;
using Allalio.Bf.Client.App.Mvc.Controllers.UserOptions;
using Allalio.Bf.Client.Mvc.Controllers.OptionsView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration;
using Allalio.Components;
using Allalio.Components.Controls;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [MvcController(MvcControllerFlags.AllowWithoutConfiguration)]
    public class BfcDetailViewEnabledOptionsController : MvcBaseOptionsViewController<IBfcDetailViewEnabledOptions>
    {
        #region Private members

        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                return view.ViewInfo.IsUserOptionsDetailView();
            }
        }

        #endregion Private members

        #region IMvcBaseController Members

        [Subscribe(MvcEventKeys.OnViewProviderCompositeStateChanged)]
        private void DoDetailView_ControlsCreated(object sender, EventArgs ea)
        {
            // The label is found by the name of the DetailViewEnabledComment property, taken from
            // the lambda, so the lookup follows a rename of that property.
            var labelName = ReflectOn<IBfcDetailViewEnabledOptions>.GetPropertyName(i => i.DetailViewEnabledComment); 

            var label = View.Controls.FirstOrDefault(i => i.Name == labelName) as AllalioLabelEx;

            // The handler may run before the label exists or on a view without it, so the as-cast
            // and null check skip the styling in that case.
            if (label != null)
            {
                label.LabelControl.LineLocation = DevExpress.XtraEditors.LineLocation.Top;
                label.LabelControl.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            }
        }

        protected override void DoValidate(IBfcDetailViewEnabledOptions dataRow, 
            AllalioErrorInfoContainer errorInfo)
        {
        }

        protected override void DoLoad(IBfcDetailViewEnabledOptions optionsDataRow)
        {
            // The comment is display text only, and DoSave does not write it back.
            optionsDataRow.DetailViewEnabledComment = GetString("DetailViewEnabledComment");
            optionsDataRow.ForceUseFloatDetailView = Configuration.UserOptions().DetailViewUserOptions().ForceUseFloatDetailView;
        }

        protected override void DoSave(IBfcDetailViewEnabledOptions optionsDataRow)
        {
            Configuration.UserOptions().DetailViewUserOptions().ForceUseFloatDetailView = optionsDataRow.ForceUseFloatDetailView;
        }

        #endregion IMvcBaseController Members
    }
}
