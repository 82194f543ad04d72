/*
 * Builds user lookup lists for combo boxes from a queried user table. The binding item adds
 * deleted, active, kind and id fields to the query and filters rows by binding kind and view. It
 * then drops group accounts, sorts with UserDataRowComparer and turns rows into lookup values. The
 * current value, the configuration's current-user entry and a System entry are added afterwards,
 * depending on the kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Dtl;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers {
    /// <summary>
    /// Orders user rows by deleted flag, then active flag, then title. Since false sorts before
    /// true, non-deleted rows come first, but inactive rows precede active ones; rows equal in both
    /// flags fall back to default string comparison of the title.
    /// </summary>
    public class UserDataRowComparer : IComparer<AllalioDataRow> {
        public string ActiveField { get; private set; }
        private readonly string deletedField;
        private readonly string titleField;

        public UserDataRowComparer(string deletedField, string activeField, string titleField)
        {
            ActiveField = activeField;
            this.titleField = titleField;
            this.deletedField = deletedField;
        }

        public int Compare(AllalioDataRow x, AllalioDataRow y) {
            // Each named field must hold a boolean, otherwise the unboxing casts fail.
            bool xdel = (bool)(x[deletedField]), ydel = (bool)(y[deletedField]);
            bool xact = (bool)(x[ActiveField]), yact = (bool)(y[ActiveField]);

            if (xdel != ydel) return Comparer<bool>.Default.Compare(xdel, ydel);
            if (xact != yact) return Comparer<bool>.Default.Compare(xact, yact);
            string xtitle = (string)x[titleField], ytitle = (string)y[titleField];
            return Comparer<string>.Default.Compare(xtitle, ytitle);
        }
    }

    public class BfcLookupComboBindingItemUsers : BfcLookupComboBindingItem {

        public static readonly BfdQueryField deletedUserFlag = BfdQueryField.Create<IDBfUser>(i => ((IBfDeleted)i).Deleted);
        public static readonly BfdQueryField activeUserFlag = BfdQueryField.Create<IDBfUser>(i => ((IDBfActiveFlagSupport)i).Active);
        public static readonly BfdQueryField userKind = BfdQueryField.Create<IDBfUser>(i => i.UserKind);
        private static readonly BfdQueryField userId = BfdQueryField.Create<IDBfUser>(i => ((IBfBaseEntityItem)i).Id);
        private static readonly BfdQueryField userDisplayName = BfdQueryField.Create<IDBfUser>(i => ((IDBfTitleSupport)i).EntityItemTitle);


        /// <summary>
        /// With a lookup id field the base fields are used, otherwise only the display name. In
        /// both cases the flag, kind and id fields are appended because DoUpdate and ToLookupValue
        /// read them by name.
        /// </summary>
        protected override void FillFields(List<BfdQueryField> fields)
        {
            if (RepositoryItem.LookupIdFieldName.IsNotEmpty())
            {
                base.FillFields(fields);   
            }else{
                fields.Add(userDisplayName);
            }
            fields.Add(deletedUserFlag); fields.Add(activeUserFlag);
            fields.Add(userKind);
            fields.Add(userId);
        }

        protected override AllalioLookupValue ToLookupValue(AllalioDataRow dataRow)
        {
            if (RepositoryItem.LookupIdFieldName.IsNotEmpty())
            {
                return base.ToLookupValue(dataRow);
            }
            // Without a configured lookup id field, the value is the user's Id paired with its
            // title.
            return new AllalioLookupValue((Guid) dataRow[userId.Name], (string) dataRow[userDisplayName.Name]);
        }

        private UserDataRowComparer comparer;
        private UserDataRowComparer Comparer
        {
            // Built once on first use; the title column is the repository item's lookup display
            // field.
            get { return comparer ?? (comparer = new UserDataRowComparer(deletedUserFlag.Name, activeUserFlag.Name, RepositoryItem.LookupDisplayFieldName)); }
        }

        protected override void DoUpdate(AllalioDataTable data) {
            List<AllalioLookupValue> items = new List<AllalioLookupValue>();
            // When data is null the list starts empty, and only the entries added below appear.
            if (data != null){
                items = data.Where(
                    i => { 
						// do not displays "unassigned" system user allways
						if (Allalio.Bf.Dtl.BfdServerSettingsConst.UnassignedUserId.Equals(i[userId.Name])){
							return false;
						}
						
                         //  can use any user for dimension properties 
                         if( Kind == MvcViewControlBindingKind.UserDimensionPropertyValue ){
                             return true;
                         }
                           // for dimension records the user edits in view space it is no need to use the "system" user.
						if( Kind == MvcViewControlBindingKind.UserAccount && !View.IsDetailView()){
							return true;
						}
						
                         // Rows reaching here are kept when non-deleted, active and not the system
                         // user. Otherwise they are kept if nothing is selected and the row is not
                         // the system user, or if the row maps to the selected value. For example,
                         // with an empty initial value in a detail view, a deleted ordinary user
                         // is still listed.
                         bool deleted = (bool)i[deletedUserFlag.Name], active = (bool)i[activeUserFlag.Name];
                        if (!deleted && !BfdServerSettingsConst.SystemUserId.Equals(i[userId.Name]))
                        {
                            if (active) return true;
                        }

                        // disabled users can be presented only if they are  actually specified for view source
                        if ((InitialValue.IsEmpty && !BfdServerSettingsConst.SystemUserId.Equals(i[userId.Name])) 
                            || InitialValue == ToLookupValue(i))
                        {
                            return true;   
                        }

                        return false;
                    }).Where(i => (AdminUserListView.ActiveDirectoryUserKind)i[userKind.Name] !=
                                  AdminUserListView.ActiveDirectoryUserKind.Group).OrderBy(
                                  i => i, Comparer).Select(i => ToLookupValue(i)).ToList();
            }

            // The selected value is put first when filtering left it out.
            if (!InitialValue.IsEmpty && !items.Contains(InitialValue)) items.Insert(0, InitialValue);


            if (Kind == MvcViewControlBindingKind.UserDimensionPropertyValue)
            {
                items.Insert(0, View.ViewInfo.Configuration.UserMe());
            }
			// Since && binds tighter than ||, System is appended for every user-dimension binding
			// and for user-account bindings outside detail views. For user-dimension bindings the
			// current-user entry ends at index 0, ahead of the selected value.
			if (Kind == MvcViewControlBindingKind.UserDimensionPropertyValue || Kind == MvcViewControlBindingKind.UserAccount  && !View.IsDetailView()){
				 items.Add(new AllalioLookupValue(Allalio.Bf.Dtl.BfdServerSettingsConst.SystemUserId, "System"));
			}

            ((MvcBindingSource<AllalioLookupValue>) DataSource).SetupDataSource(items);
        }
    }
}
