/*
 * Runs a grid of role rows, each either a plain role or a user-backed entry (local user, domain
 * user or domain group), told apart by the row's RoleKind. Handlers subscribed to view events set
 * permissions, fill the add list, pick detail views, block deleting signed-in users, build delete
 * commands and supply lock values and related items. The permission handler caches detail views
 * and the user-edit flag that later edit and reset-password checks read, so it must run first.
 * Role rows resolve to their own entity; every other kind resolves to the owning user through
 * RoleOwner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Allalio;
using Allalio.Components;
using Allalio.Components.ActiveDirectory;
using Allalio.Components.DataObject;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration.Permissions;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.App.Mvc.Controllers.EntityLinks;
using Allalio.Bf.Client.App.Mvc.Controllers.EntityReferenceNavigation;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Components.Data;
using Allalio.Bf.Dtl;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Components.DataSet;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Components.MessageBroker;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Data.AdminUserListView;
using Allalio.Bf.Dtl.Data.Filters;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.TableManager.Configuration;
using Allalio.Configuration.Images;
using Allalio.Bf.ServerManager.Mvc.UserListView;
using Allalio.Bf.Client.Mvc.Views.DetailView;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Permissions
{
	[MvcController]
	public class BfcRoleListActionsController: MvcBaseGridViewController, IBfcEntityItemInputParametersExtractor, IBfcEntityItemViewFocuseSupport
	{
		/// <summary>
		/// Read once in Initialize from the current Active Directory domain; when null or empty the
		/// add list hides the domain user and domain group kinds.
		/// </summary>
		string domainName;
		/// <summary>
		/// Single-item user detail view, handed out for editing or adding non-Role rows; this and
		/// the two fields below are set only in DoSetupEntityViewPermissionFlags and stay null
		/// before it.
		/// </summary>
		ICfgDetailView userDetailViewInfo;
		/// <summary>
		/// Filled from FindDetailViewInfo(true) on the role entity and used when several Role rows
		/// are edited together.
		/// </summary>
		ICfgDetailView roleDetailViewInfoMultiple;		
		ICfgDetailView userDetailViewInfoMultiple;										
		

		
		/// <summary>
		/// Cached user Edit permission taken in DoSetupEntityViewPermissionFlags; false until that
		/// event, which keeps password reset disabled.
		/// </summary>
		bool isAllowEditUser;
		
        
		[Inject]
        public IBfcConnection Connection { get; set; }
        
        [Inject]
        public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }


        [Inject]
		[MvcAction("Admin view", "Reset Password")]
		public MvcSimpleAction ActionResetPassword { get; set; }

		/// <summary>
		/// Base setup runs first, then the reset-password action gets its execute and update
		/// handlers, and the domain name is cached.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			SetupSimpleAction(ActionResetPassword, resetPasswordAction_Execute, resetPasswordAction_Update);
			domainName = AllalioActiveDirectoryHelper.CurrentDomain;
		}

		public string DomainName
		{
			get { return domainName; }
		}
		
        /// <summary>
        /// Property name resolved once from the expression; GetKind and IsFocusedLocalUser use it
        /// to read the kind from a data object.
        /// </summary>
        static readonly string pKind = ReflectOn<IDBfRole>.GetPropertyName(i => i.RoleKind);
        
        /// <summary>
        /// True only for a focused row of kind User, so domain users and groups never qualify for a
        /// password reset.
        /// </summary>
        bool IsFocusedLocalUser()
        {
            return View.HasFocusedValue() && View.GetFocusedValue<AllalioEnumValue>(pKind) == new AllalioEnumValue(BfRoleKind.User);
        }

     	/// <summary>
     	/// Needs a focused local user, the cached user-edit permission and an owner other than the
     	/// system user. The built-in admin passes only when the admin is among the connection's
     	/// authenticated users; any other owner passes.
     	/// </summary>
     	bool CanResetPassword
     	{
            get
            {
                if (IsFocusedLocalUser() && isAllowEditUser && GetUserId(View.GetFocusedDataObject()) != BfdServerSettingsConst.SystemUserId)
                {                    
                    if (GetUserId((View.GetFocusedDataObject())) == BfdServerSettingsConst.AdminUserId)
                    {
                        return Connection.AuthenticatedUserInfos.Any(i => i.UserId == BfdServerSettingsConst.AdminUserId);
                    }                                        
                    return true;
                }
                    
                return false;
            }
     	}
     	
     	/// <summary>
     	/// Checks CanResetPassword again at execution and does nothing unless it holds.
     	/// </summary>
     	private void resetPasswordAction_Execute(object o, EventArgs ea)
		{
			if (!CanResetPassword)
			{
				return;
			}
			
			// Runs on the created view and fills its reset-password controller with the focused
			// row's owner id and name, reading the focus at call time.
			Action<IMvcBaseView> beforeShow = v =>
				{
					v.GetService<IBfcLocalUserResetPasswordDetailViewController>().UserId = GetUserId(View.GetFocusedDataObject());
					v.GetService<IBfcLocalUserResetPasswordDetailViewController>().UserName = ((IDBfRole)View.GetFocusedDataObject()).Name;
				};

			ViewCreatingStrategy.ShowModalView(View, Configuration.GetDetailView<IBfdAdminUserResetPasswordDetailViewDataRow>(),
				null, false, null, View.GetFocusedDataObject(), null, null, beforeShow, true, null, beforeCreatedView: null);
		}

		/// <summary>
		/// Stores this controller's enabled value on the action under ThisClassId, recomputed on
		/// every update.
		/// </summary>
		private void resetPasswordAction_Update(object o, EventArgs ea)
		{
			((MvcSimpleAction)o).Enabled.SetItemValue(ThisClassId, CanResetPassword);
		}
	
	
		
		
		/// <summary>
		/// Asks the configuration whether this connection may perform the operation on the user
		/// entity; IsAllowRole does the same for the role entity.
		/// </summary>
		bool IsAllowUser(BfdPermissionEntityOperationFlags operation)
		{
            return  Configuration.IsAllowEntityOperation(Connection, operation, 
                    Configuration.GetEntityInfo<IDBfUser>().MetaName);
		}

		bool IsAllowRole(BfdPermissionEntityOperationFlags operation)
		{
			return  Configuration.IsAllowEntityOperation(Connection, operation, 
                    Configuration.GetEntityInfo<IDBfRole>().MetaName);
		}

        /// <summary>
        /// Grants the operation when either entity allows it; the non-short-circuit | evaluates
        /// both checks. Example: user Edit denied, role Edit allowed gives true.
        /// </summary>
        bool IsAllow(BfdPermissionEntityOperationFlags operation)
        {
			return  IsAllowUser(operation) | IsAllowRole(operation);
		}


       	/// <summary>
       	/// Besides the four grid flags, caches the detail views and user-edit flag that
       	/// DoEdit_GetDetailViewInfo and CanResetPassword depend on.
       	/// </summary>
       	[Subscribe(MvcEventKeys.SetupEntityViewPermissionFlags)]
		void DoSetupEntityViewPermissionFlags(object sender, BfcSetupEntityViewPermissionFlagsEventArgs ea)
		{
			ea.AllowCreate = IsAllow(BfdPermissionEntityOperationFlags.CreationNewItem);
			ea.AllowEdit = IsAllow(BfdPermissionEntityOperationFlags.Edit);
			ea.AllowDelete = IsAllow(BfdPermissionEntityOperationFlags.Delete);
			ea.AllowView = IsAllow(BfdPermissionEntityOperationFlags.ReadOnly);
			userDetailViewInfo = View.ViewInfo.Configuration.GetEntityInfo<IDBfUser>().FindDetailViewInfo(false);
			roleDetailViewInfoMultiple = View.ViewInfo.Configuration.GetEntityInfo<IDBfRole>().FindDetailViewInfo(true);
	        userDetailViewInfoMultiple = View.ViewInfo.Configuration.GetEntityInfo<IDBfUser>().FindDetailViewInfo(true);
	        isAllowEditUser = IsAllowUser(BfdPermissionEntityOperationFlags.Edit);
		}


        /// <summary>
        /// Walks the configured BfRoleKind values: Role needs role create permission, every other
        /// kind needs user create, and the two domain kinds also need a domain name. Example: role
        /// create allowed, user create denied, no domain gives only Role.
        /// </summary>
        [Subscribe(MvcEventKeys.ActionAddItemsFilling)]
		void DoEdit_ActionAddItemsFilling(object sender, MvcActionUpdateEventArgs ea)
		{
			var action = (MvcChoiceAction)ea.Action;
			var aduser = IsAllowUser(BfdPermissionEntityOperationFlags.CreationNewItem);
			var adrole = IsAllowRole(BfdPermissionEntityOperationFlags.CreationNewItem);
			foreach (var item in View.ViewInfo.Configuration.FindEnum(typeof (BfRoleKind)).With(i=> i.Values()))
			{ 				
			    if (adrole || item.IntValue != Convert.ToInt64(BfRoleKind.Role))
			    {
			        if (aduser || item.IntValue == Convert.ToInt64(BfRoleKind.Role))                                                     
			        {
     			        if(!string.IsNullOrEmpty(this.DomainName) || (item.IntValue != Convert.ToInt64(BfRoleKind.AdDomainGroup) && item.IntValue != Convert.ToInt64(BfRoleKind.AdDomainUser)))
			    	    {
			    		    action.AddItem(item.IntValue, item.DisplayName, (ICfgImageHolder)item);	
			    	    }
			    
    			    }
    			}
			} 				
		}


        
		/// <summary>
		/// The argument must be a base data object carrying RoleKind.
		/// </summary>
		static BfRoleKind GetKind(object role)
		{
			return ((AllalioBaseDataObject)role).Get<AllalioEnumValue>(pKind).ToValue<BfRoleKind>();	  
		}
	
		
		
		/// <summary>
		/// For Edit with one row, Role rows are left to default handling and other kinds get the
		/// single user view. For add, ActionKind is the chosen item's long value: User gets the
		/// user view, while Role and the domain kinds stay unhandled here.
		/// </summary>
		[Subscribe(MvcEventKeys.GetDetailViewInfo)]
		void DoEdit_GetDetailViewInfo(object sender, MvcGetDetailViewInfoEventArgs ea)
		{
            var roleDataObject = ea.FocusedDataObject as IDBfRole;

            if (MvcEditActionKind.Edit.Equals(ea.ActionKind))
			{
				// Multi-selection is always marked handled; the view stays null unless all rows
				// share one kind. Example: two Roles and a User give two kinds, so no multi-edit
				// view.
				if (ea.SelectedDataObjects.Length > 1)
				{
					ea.DetailViewInfo = null;
					ea.Handled = true;
					var allKinds = ea.SelectedDataObjects.Cast<object>().Select(i => GetKind(i)).Distinct().ToArray();
					if (allKinds.Length > 1 )
					{
						return;
					}
					// allKinds has at least one entry here, since more than one row is selected; a
					// single domain kind leaves the view null.
					if (allKinds[0] == BfRoleKind.Role)
					{
						ea.DetailViewInfo = roleDetailViewInfoMultiple;
					}
					if (allKinds[0] == BfRoleKind.User)
					{
						ea.DetailViewInfo = userDetailViewInfoMultiple;
					}
					return;
				}

				if(roleDataObject != null)
				{
					var kind = GetKind(roleDataObject);
					if (kind == BfRoleKind.Role)
					{
						return;
					}
					ea.DetailViewInfo = userDetailViewInfo;
					ea.Handled = true;
				}
				return;
			}

			
			// Action kinds other than Edit and not a long are left for other subscribers.
			if (!(ea.ActionKind is long))
			{
			    return;
			}
			var actionRoleKind = (BfRoleKind)Enum.ToObject(typeof(BfRoleKind), (long)ea.ActionKind);
			if (actionRoleKind == BfRoleKind.Role)
			{
				return;
			}
            if (actionRoleKind == BfRoleKind.User)
            {
                ea.DetailViewInfo = userDetailViewInfo;                    
                ea.Handled = true;
            }
	    }

        /// <summary>
        /// Null items are ignored, and User and Role go through the default add flow; domain kinds
        /// open the add-from-domain view, AdDomainUser mapping to User and the other kind reaching
        /// here to Group.
        /// </summary>
        [Subscribe(MvcEventKeys.DoAdd)]
		void DoEdit_DoAdd(object sender, MvcChoiceActionHandledEventArgs ea)
		{
			if (ea.Item == null)
			{
				return;
			}

			var roleKind = (BfRoleKind)Enum.ToObject(typeof (BfRoleKind), (long)ea.Item.Value);
			if (roleKind == BfRoleKind.User || roleKind == BfRoleKind.Role)
			{
				return;
			}

			ea.Handled = true;
            bool showApplyButton = true;
            bool createClone = true;
			Action<IMvcBaseView> beforeShow = (v =>
			        {
			            v.GetService<IBfcUserAddFromDomainDetailViewController>().Kind = roleKind == BfRoleKind.AdDomainUser ? BfDomainObjectKind.User : BfDomainObjectKind.Group;
			        });
            ViewCreatingStrategy.ShowModalView(View, Configuration.GetDetailView<IBfdAdminUserAddFromDomainDetailViewDataRow>(),
                null, createClone, null, null, null, null, beforeShow, showApplyButton, null, beforeCreatedView: null);
        }

 
		/// <summary>
		/// Blocks deletion only when every selected row's owner is an authenticated user of the
		/// connection. Example: selecting yourself and another user still allows deletion.
		/// </summary>
		[Subscribe(MvcEventKeys.CanDelete)]
		void DoEdit_CanDelete(object sender, MvcCanActionEventArgs ea)
		{
			var authIds = this.Connection.AuthenticatedUserInfos.Select(k => k.UserId).ToArray();
			if (View.HasSelectedValues())
			{
				if (View.GetSelectedDataObjects().Cast<object>().Select(i => GetUserId(i)).All(i=> authIds.Contains(i)))
				{
					ea.CanAction = false;
				}
			}
		}



		/// <summary>
		/// Role rows become entity deletions by EntityId; all other kinds become user removals by
		/// owner id with SafeMode set.
		/// </summary>
		[Subscribe(MvcEventKeys.GetDeleteEntityCommands)]
		void DoEdit_GetDeleteEntityCommands(object sender, BfcGetDeleteCommandsEventArgs ea)
		{
			ea.SelectedIds.Select(i => View.GetDataObjectByKey(i)).Cast<AllalioBaseDataObject>()
			.ForEach(i =>
			        {
			            var kind = GetKind(i);
			            if (kind == BfRoleKind.Role )
			            {
			                ea.Commands.Add(new BfdCommandDeleteEntity(((IBfBaseEntityItem)i).EntityId));
			            } else
			            {
							ea.Commands.Add(new BfdCommandUserRemove(GetUserId(i)) 
							{SafeMode = true} );			            	
			            }
			        });
			// Marked handled after all selected keys have been turned into commands.
			ea.Handled = true;		
		}
		
        /// <summary>
        /// The owner lookup's Id is the Guid of the user behind a row.
        /// </summary>
        static readonly string pRoleOwner = ReflectOn<IDBfRole>.GetPropertyName(i => i.RoleOwner);

		/// <summary>
		/// Null gives Guid.Empty; otherwise the owner lookup's Id is converted to Guid.
		/// </summary>
		static Guid GetUserId(object dataObject)
		{
			if (dataObject == null)
			{
				return Guid.Empty;
			}
			return ((AllalioBaseDataObject)dataObject).Get<AllalioLookupValue>(pRoleOwner).Id.As<Guid>();
		}

        static readonly string pUserSystemLock = ReflectOn<IDBfRoleGridView>.GetPropertyName(i => i.UserSystemLock);

        /// <summary>
        /// Reads UserSystemLock, a property of the grid-view row type, as BfSytemLockFlags.
        /// </summary>
        static BfSytemLockFlags GetUserSystemLock(object dataObject)
        {
            return ((AllalioBaseDataObject)dataObject).Get<AllalioEnumValue>(pUserSystemLock).ToValue<BfSytemLockFlags>();
        }

		/// <summary>
		/// Answers only for rows whose owner id is not empty; other rows are left unhandled.
		/// </summary>
		[Subscribe("GetSystemLockValueEvent")]
		void DoGetSystemLockValueEvent(object sender, BfcGetSystemLockValueEventArgs ea)
		{
			if (GetUserId(ea.DataObject) == Guid.Empty)
			{
				return;
			}
			ea.LockValue = GetUserSystemLock(ea.DataObject);
			ea.Handled = true;
		}
		
        /// <summary>
        /// Role rows give their own EntityId with the role entity info; all others give the owner
        /// user id with the user entity info.
        /// </summary>
        public Tuple<Guid, ICfgEntityInfo> GetEntityIdEx(object dataObject)
        {
	        var kind = GetKind(dataObject);
	        if (kind == BfRoleKind.Role)
	        {
	        	return Tuple.Create(((IBfBaseEntityItem)dataObject).EntityId, Configuration.GetEntityInfo<IDBfRole>());
	        }
	        return Tuple.Create(GetUserId(dataObject), Configuration.GetEntityInfo<IDBfUser>());	        
        }
        
        /// <summary>
        /// Same split as GetEntityIdEx, but Role rows give their item Id and the root item info of
        /// the role entity.
        /// </summary>
        public Tuple<Guid, ICfgEntityItemInfo> GetEntityItemIdEx(object dataObject)
        {
			var kind = GetKind(dataObject);
			if (kind == BfRoleKind.Role)
			{
				return Tuple.Create(((IBfBaseEntityItem)dataObject).Id, Configuration.GetEntityInfo<IDBfRole>().RootEntityItemInfo());	
			}					
			return Tuple.Create(GetUserId(dataObject), Configuration.GetEntityInfo<IDBfUser>().RootEntityItemInfo());
		}

        /// <summary>
        /// Matches a row by its own Id or by its owner id, so a user id focuses that user's row;
        /// focus and selection then use the row Id. Returns false when nothing matches.
        /// </summary>
        bool IBfcEntityItemViewFocuseSupport.SetFocuseByEntityItemId(Guid entityItemId)
        {
            var item = (View.DataSource as IEnumerable).With(i => 
                                        i.Cast<IDBfRole>().FirstOrDefault(j => j.Id == entityItemId || GetUserId(j) == entityItemId));
            if (item == null)
            {
                return false;
            }
            View.SetFocus(item.Id);
            View.SetSelection(new[] { item.Id });
            return true;
        }

        /// <summary>
        /// Rows that are not IDBfRole are dropped; titles come from RoleCode and ids from
        /// GetEntityIdEx, so user rows report the user id.
        /// </summary>
        [Subscribe("BfAddEntityLinkActionController.GetSelectedEntityIds")]
        void DoGetSelectedEntityInfo(object sender, BfcGetSelectedEntityInfoEventArgs ea)
        {
            var items = View.GetSelectedDataObjects().OfType<IDBfRole>().ToArray();
            ea.Titles = items.Select(i => i.RoleCode).ToArray();
            ea.EntityIds = items.Select(i => GetEntityIdEx(i).Item1).ToArray();
        }

        /// <summary>
        /// Mixed kinds clear the related items, all-Role selections keep the defaults, and a single
        /// non-Role kind gets the user entity's related items with lookup values of owner id and
        /// row title.
        /// </summary>
        [Subscribe("FillingGotoRelatedItems")]
        void DoFillingGotoRelatedItems(object sender, BfcFillingGotoRelatedItemsEventArgs ea)
        {
            if (ea.DataObjects.With(i => i.Length) == 0)
            {
                return;
            }
            var kinds = ea.DataObjects.Select(j => new lk<BfRoleKind, object>(GetKind(j), j)).ToArray();
            if (kinds.GroupBy(i => i.Kind).Count() > 1)
            {
                ea.Items.Clear();
                return;
            }
            if (kinds.All(i => i.Kind == BfRoleKind.Role))
            {
                return;
            }
            ea.Items.Clear();
            ea.Items.AddRange(BfcGotoRelatedEntitiesActionController.GetRelatedItems(View.ViewInfo.Configuration.GetEntityItemInfo<IDBfUser>()));
            ea.Values = kinds.Select(i => new AllalioLookupValue((object)GetUserId(i.DataObject), (i.DataObject as IBfBaseEntityItem)
                                    .With(k => ((IDBfTitleSupport)k).EntityItemTitle))).ToArray();
        }
				
		
		/// <summary>
		/// Attaches this controller only to views whose grid row type is IDBfRoleGridView.
		/// </summary>
		private class Checker: IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IDBfRoleGridView>();
            }
        }
	}
}
