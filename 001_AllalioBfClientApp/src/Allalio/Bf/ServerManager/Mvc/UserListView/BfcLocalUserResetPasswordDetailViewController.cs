/*
 * Runs the dialog that resets a local user's password. The caller sets UserName and UserId, and
 * CreateAndInitializeDataRow copies them into the data row. The bindings show the name as
 * read-only and mask both password fields with PasswordChar. Saving only queues a
 * BfdCommandUserSetPassword on the injected connection. While the dialog is open, the Apply action
 * is disabled and hidden, and the form is a fixed dialog with no minimize or maximize box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Data.AdminUserListView;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.ServerManager.Mvc.UserListView
{
    [MvcController(MvcControllerFlags.Manual)]
    public class BfcLocalUserResetPasswordDetailViewController: MvcBaseCustomObjectDetailViewController<BfdAdminUserResetPasswordDetailViewDataRow, IBfdAdminUserResetPasswordDetailViewDataRow>, IBfcLocalUserResetPasswordDetailViewController
    {
        /// <summary>
        /// DoSaveData only queues its command here with AddCommand; nothing in this class sends it.
        /// </summary>
        [Inject]
        public IBfcConnection Connection { get; set; }
        public override void Initialize()
        {
            base.Initialize();
            // Both password bindings read this value through i => i.PasswordChar, so one setting
            // masks the password and its confirmation alike.
            PasswordChar = '*';
            ReadOnlyName = true;
        }

        /// <summary>
        /// On each data update the sender is cast to MvcBaseAction, so a sender of another type
        /// throws InvalidCastException; the action is then switched off and hidden under this
        /// class's id.
        /// </summary>
        [Subscribe(MvcEventKeys.OnDataUpdate)]
        private void actionApply_Update(object sender, EventArgs e)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, false);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, false);
        }
        [Subscribe(MvcEventKeys.Activate)]
        private void DoView_Activate(Object sender, EventArgs ea)
        {
            View.Template.Services.Service<IMvcFormService>().With(i =>
                {
                    i.FormBorderStyle = FormBorderStyle.FixedDialog;
                    i.MinimizeBox = false;
                    i.MaximizeBox = false;
                });
        }

        /// <summary>
        /// UserName and UserId must be set before the data row is created; otherwise the row gets a
        /// null name and Guid.Empty.
        /// </summary>
        public String UserName { get; set; }
        public Guid UserId { get; set; }
        public Char PasswordChar { get; set; }
        public Boolean ReadOnlyName { get; set; }

        protected override void FillControlBindigs(List<MvcViewControlBinding> bindings)
        {
            base.FillControlBindigs(bindings);
            // Whether the name editor is read-only follows ReadOnlyName, which Initialize sets to
            // true.
            bindings.Add(MvcViewControlBinding.CreateReadOnlyBinding<BfdAdminUserResetPasswordDetailViewDataRow, BfcLocalUserResetPasswordDetailViewController>(i => i.Name, this, i => i.ReadOnlyName));
            bindings.Add(MvcViewControlBinding.CreateBinding<BfdAdminUserResetPasswordDetailViewDataRow, BfcLocalUserResetPasswordDetailViewController>(i => i.Password, MvcControlBindingsConst.STR_ButtonEditPasswordChar, this, i => i.PasswordChar));
            bindings.Add(MvcViewControlBinding.CreateBinding<BfdAdminUserResetPasswordDetailViewDataRow, BfcLocalUserResetPasswordDetailViewController>(i => i.ConfirmationPassword, MvcControlBindingsConst.STR_ButtonEditPasswordChar, this, i => i.PasswordChar));
        }

        protected override void DoSaveData(Boolean continueEdit, BfdAdminUserResetPasswordDetailViewDataRow dataRow)
        {
            // Only UserId and Password go into the command; Name and ConfirmationPassword are not
            // sent, and continueEdit is ignored.
            Connection.AddCommand(new BfdCommandUserSetPassword(dataRow.UserId, dataRow.Password));
        }

        /// <summary>
        /// isNew is ignored, so a new and an existing row are built the same way from the
        /// controller's properties.
        /// </summary>
        protected override BfdAdminUserResetPasswordDetailViewDataRow CreateAndInitializeDataRow(Boolean isNew)
        {
            BfdAdminUserResetPasswordDetailViewDataRow item = CreateNewDataObject<BfdAdminUserResetPasswordDetailViewDataRow>();
            item.UserId = UserId;
            item.Name = UserName;
            return item;
        }
    }
}
