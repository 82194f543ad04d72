/*
 * Adds behaviour to the user detail view that the nested Checker accepts. The password is editable
 * only for new users. When settings load, a "TestEMail" button is added to the Mail editor, except
 * in multiple edit. On each idle tick that button is enabled only while the mail text is
 * non-empty. Clicking it sends a BfdCommandCheckMail for the current database and shows a
 * notification naming the address.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Components.ResourceTools;

namespace Allalio.Bf.ServerManager.Mvc.UserListView {
    [MvcController]
    public class BfcUserDetailViewController: MvcBaseDetailViewController, IMvcDataObjectTypeProvider {
        /// <summary>
        /// The Mail property name serves as the editor's control name and as the key into ViewInfo,
        /// which is how both handlers find the same editor.
        /// </summary>
        static readonly String pMail = ReflectOn<IDBfUser>.GetPropertyName(i => i.Mail);

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcDetailViewGeneralController DetailViewGeneralController { get; set; }

        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Subscribe(MvcEventKeys.DataUpdateDirect)]
        private void DoView_DataUpdateDirect(Object sender, EventArgs ea) {
            (View.DataRow as BfcBaseUserDetailViewDataObject).With(i =>
                i.EnabledPassword = DetailViewGeneralController.IsNew
            );
        }
        [Subscribe(MvcEventKeys.Idle)]
        private void DoView_Idle(Object sender, EventArgs ea) {
            // The button is found by its Tag, which must match the "TestEMail" tag given to
            // DefineEditorButton below.
            View.Controls
                .OfType<ButtonEdit>()
                .FirstOrDefault(i => i.Name == pMail)
                .With(i => i.Properties.Buttons
                    .OfType<EditorButton>()
                    .FirstOrDefault(j => "TestEMail".Equals(j.Tag))
                    .With(j => j.Enabled = (((BaseEdit)i).EditValue as String).IsNotEmpty()));
        }
        [Subscribe(MvcEventKeys.SettingsLoaded)]
        private void DoView_SettingsLoaded(Object sender, EventArgs ea) {
            // In multiple edit no test button is added, so the idle handler finds nothing to
            // enable.
            if (View.IsDetailViewMultipleEdit()) {
                return;
            }
            
            ButtonEdit mail = View.Controls
                .OfType<ButtonEdit>()
                .FirstOrDefault(i => i.Name == pMail);
            if(mail == null) {
                return;
            }

            mail.Properties
                .DefineEditorButton(View.ViewInfo.Item(pMail), "TestEMail", ButtonPredefines.Glyph,
                    i => {
                        i.Image = AllalioResourceTools.FindImageStrong(GetType().Assembly, "Send_test_email_16", ".png");
                        i.ToolTip = GetString("STR_SendTestEmailMessage");
                    },
                    (i, r) => {
                        // The value is checked again on click, so an empty address never sends
                        // even if the button is enabled.
                        String email = i.EditValue as String;
                        if(email.IsNullOrEmpty()) {
                            return;
                        }
                        // The command is sent through WrapSendCommand for the configured database,
                        // and the notification follows once that call returns.
                        Connection.WrapSendCommand(Configuration.DatabaseId(), k =>
                            k.AddCommand(new BfdCommandCheckMail(email))
                        );
                        MessagingService.ShowLocalizedNotification("STR_TestEmailMessageHaveBeenSentToTheMailAddress", email);
                    });
        }
        public Type BaseDataObjectType { get { return typeof(BfcBaseUserDetailViewDataObject); } }
        class Checker: Allalio.Bf.Client.Mvc.IChecker {
            #region IChecker Members
            public Boolean IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                // The controller attaches only to detail views whose view info is for
                // IDBfUserDetailView.
                return view.ViewInfo.IsViewDetail<IDBfUserDetailView>();
            }

            #endregion
        }
    }
}
