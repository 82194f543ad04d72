/*
 * Runs the dialog that adds a user or group from the current Active Directory domain. Initialize
 * stores the domain, and each assignment to Kind rebuilds the lookup list and the form icon. A
 * null Kind lists users and groups, while Group or any other value narrows it. The Name field is
 * bound to that lookup, and saving queues a BfdCommandUserDomainAdd with the chosen entry's Id and
 * the stored domain. Kind is read from View and DomainName, so it should be assigned after
 * Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data.AdminUserListView;
using Allalio.Components.ActiveDirectory;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;

namespace Allalio.Bf.ServerManager.Mvc.UserListView {
    [MvcController(MvcControllerFlags.Manual)]
    public class BfcUserAddFromDomainDetailViewController: MvcBaseCustomObjectDetailViewController<BfdAdminUserAddFromDomainDetailViewDataRow, IBfdAdminUserAddFromDomainDetailViewDataRow>, IBfcUserAddFromDomainDetailViewController {
        [Inject]
        public IBfcConnection Connection { get; set; }
        public override void Initialize() {
            base.Initialize();
            // The domain is read once, and DomainName has no setter, so listing and saving use the
            // same domain.
            domainName = AllalioActiveDirectoryHelper.CurrentDomain;
        }
        public String DomainName {
            get { return domainName; }
        }
        [Subscribe(MvcEventKeys.OnDataUpdate)]
        private void actionApply_Update(object sender, EventArgs e) {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, false);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, false);
        }
        [Subscribe(MvcEventKeys.Activate)]
        private void DoView_Activate(Object sender, EventArgs ea) {
            View.Template.Services.Service<IMvcFormService>().With(i => {
                i.FormBorderStyle = FormBorderStyle.FixedDialog;
                i.MinimizeBox = false;
                i.MaximizeBox = false;
            });
        }
        private String domainName;
        private Nullable<BfDomainObjectKind> kind;
        /// <summary>
        /// Every assignment, even of an unchanged value, calls SetupList again and queries the
        /// directory again.
        /// </summary>
        public Nullable<BfDomainObjectKind> Kind {
            get { return kind; }
            set {
                kind = value;
                SetupList();
            }
        }
        [Subscribe(MvcEventKeys.GetCaption)]
        private void DoView_GetCaption(Object sender, GetCaptionEventArgs ea) {
            // With no Kind the template caption is left alone and not marked as handled.
            if (Kind == null)
                return;

            switch (Kind) {
                case BfDomainObjectKind.User:
                    ea.TemplateCaption = GetString("AddDomainUser");
                    break;
                case BfDomainObjectKind.Group:
                    ea.TemplateCaption = GetString("AddDomainUserGroup");
                    break;
            }
            // If Kind matched neither case, the caption is unchanged but still marked handled.
            ea.HandledTemplateCaption = true;
        }
        private MvcBindingSource<AllalioLookupValue> usersAndGroups;
        public MvcBindingSource<AllalioLookupValue> UsersAndGroups {
            get {
                // Created lazily once, so the binding in FillControlBindigs and the list in
                // SetupList use the same instance, whichever runs first.
                if(usersAndGroups == null) {
                    usersAndGroups = new MvcBindingSource<AllalioLookupValue>();
                }
                return usersAndGroups;
            }
        }
        private void SetupList() {
            IMvcFormService control = View.Template.Services.Service<IMvcFormService>();
            if (control != null) {
                // The icon is set only if the form service exists; Group gets the group image,
                // while User and null get the user image.
                var image = Kind == BfDomainObjectKind.Group ? "Domain_user_group_16".ImageSafe() : "Domain_user_16".ImageSafe();
                if (image != null)
                    control.SetIconFromImage(image);
            }
            // A group entry keeps the raw name as its Id and shows it through the
            // DomainGroupFormat string, so a group "Admins" saves as "Admins" but displays
            // formatted.
            var format = GetString("DomainGroupFormat");
            var groups = AllalioActiveDirectoryHelper.GetGroupNames(DomainName)
                .Select(i => new AllalioLookupValue(i, format.FormatEx(i)))
                .OrderBy(i => i.DisplayText);
            // User entries use the name for both Id and display text.
            var users = AllalioActiveDirectoryHelper.GetUserNames(DomainName)
                .Select(i => new AllalioLookupValue(i, i))
                .OrderBy(i => i.DisplayText);
            if (Kind == null) {
                // Users come first, then groups, each sorted separately, so the combined list is
                // not sorted as a whole.
                UsersAndGroups.SetupDataSource(users.Concat(groups));
            }
            else if (Kind == BfDomainObjectKind.Group) {
                UsersAndGroups.SetupDataSource(groups);
            }
            else {
                UsersAndGroups.SetupDataSource(users);
            }
        }

        protected override void FillControlBindigs(List<MvcViewControlBinding> bindings) {
            base.FillControlBindigs(bindings);
            bindings.Add(MvcViewControlBinding.CreateLookupDataSourceBinding<BfdAdminUserAddFromDomainDetailViewDataRow>(i => i.Name, UsersAndGroups));
        }
        protected override void DoSaveData(Boolean continueEdit, BfdAdminUserAddFromDomainDetailViewDataRow dataRow) {
            // If Name.Id is not a string, the as cast passes null as the user name; continueEdit
            // is ignored.
            Connection.AddCommand(new BfdCommandUserDomainAdd(dataRow.Name.Id as string, DomainName));
        }
        protected override BfdAdminUserAddFromDomainDetailViewDataRow CreateAndInitializeDataRow(Boolean isNew) {
            return base.CreateAndInitializeDataRow(isNew);
        }
    }
}
