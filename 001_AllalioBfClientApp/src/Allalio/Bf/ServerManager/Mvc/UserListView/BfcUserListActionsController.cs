/*
 * Adds two user-list actions, "Reset password..." and "Add Domain User/Group...", to grids of
 * IDBfUser rows, and handles the grid's delete events. Initialize wires each action to an execute
 * handler and an update handler, then stores the current domain name. The add action's update
 * handler enables it only when that domain name is non-empty. Both execute handlers open a modal
 * detail view through ViewCreatingStrategy and use an onBeforeShowView callback to prime that
 * view's controller first. Delete is refused when every selected row is a logged-in user, and
 * deletion itself becomes one BfdCommandUserRemove per selected id.
 */
using System;
using System.Linq;
using Ninject.Core;
using Allalio;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Components.ActiveDirectory;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.App.Mvc.Controllers;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Data.AdminUserListView;
using Allalio.Bf.Server.EntityManager.Configuration;

namespace Allalio.Bf.ServerManager.Mvc.UserListView
{
	[MvcController]
	internal class BfcUserListActionsController : MvcBaseController
	{
		/// <summary>
		/// Attaches this controller only to grid views whose rows are IDBfUser.
		/// </summary>
		private class Checker : IChecker
		{
			public bool IsAttachableToView( IMvcBaseView view, IMvcTemplate template )
			{
				return view.ViewInfo.IsViewGrid<IDBfUser>();
			}
		}

		/// <summary>
		/// Property name read from the lambda, used to fetch the focused row's user kind as a
		/// AllalioEnumValue.
		/// </summary>
		private static readonly string propertyUserKind = ReflectOn<IDBfUser>.GetPropertyName( i => (ActiveDirectoryUserKind)i.UserKind );
		/// <summary>
		/// Filled once in Initialize from the current Active Directory domain, and holds null until
		/// then.
		/// </summary>
		private string domainName;

		[Inject]
		public IKernel Kernel { get; set; }

		[Inject]
		public IBfcConnection Connection { get; set; }

		[Inject]
		public IMvcViewNextFocusAndSelectValueProvider ViewNextFocusAndSelectValueProvider { get; set; }

		[Inject]
		public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }

		[Inject]
		public IBfcEntityViewPermissionController PermissionController { get; set; }


		[MvcAction( "Admin view", "Reset password..." )]
		[Inject]
		public MvcSimpleAction ActionResetPassword { get; set; }

		[Inject]
		[MvcAction( "Admin view", "Add Domain User/Group..." )]
		[AllalioImage( "Domain_user_group" )]
		public MvcSimpleAction ActionAddDomainUserOrGroup { get; set; }

		
		/// <summary>
		/// Casts the base view to IMvcGridView, which relies on the Checker attaching this
		/// controller only to grids.
		/// </summary>
		public new IMvcGridView View { get { return (IMvcGridView)base.View; } }

		public override void Initialize()
		{
			base.Initialize();
			
			SetupSimpleAction(
				ActionAddDomainUserOrGroup, addDomainUserOrGroupAction_Execute,
				addDomainUserOrGroupAction_Update );

			SetupSimpleAction(
				ActionResetPassword, resetPasswordAction_Execute,
				resetPasswordAction_Update );
			
			// Read once here, so addDomainUserOrGroupAction_Update does not see a domain change
			// made after initialization.
			domainName = AllalioActiveDirectoryHelper.CurrentDomain;
		}

		public string DomainName { get { return domainName; } }

		[Subscribe( MvcEventKeys.CanDelete )]
		private void DoEdit_CanDelete( object sender, MvcCanActionEventArgs ea )
		{
			if( View.HasSelectedValues() )
			{
				// Removes the ids of authenticated users from the selected ids; if nothing is
				// left, every selected row is a logged-in user and delete is refused. Example:
				// selecting only the current user's own row leaves an empty set, so CanAction
				// becomes false.
				var intersection = View.GetSelectedKeyValues<Guid>().Except(
					Connection.AuthenticatedUserInfos.Select( i => i.UserId ) );

				if( !intersection.Any() )	ea.CanAction = false;
			}
		}

		/// <summary>
		/// True only when a row is focused and its user kind column holds LocalSystemUser; domain
		/// users and groups give false.
		/// </summary>
		private bool IsFocusedLocalUser()
		{
			// Compared as AllalioEnumValue, because that is the type the grid returns for this
			// column.
			return View.HasFocusedValue() && View.GetFocusedValue<AllalioEnumValue>( propertyUserKind ) ==
					new AllalioEnumValue( ActiveDirectoryUserKind.LocalSystemUser );
		}

		private void addDomainUserOrGroupAction_Execute( object o, EventArgs ea )
		{
			var wait = true;
			var saveState = true;
			Action<IMvcBaseView> initView = 
				( v ) => 
					{
						// Clears Kind on the detail controller so the add dialog opens without a
						// preset kind.
						v.GetService<IBfcUserAddFromDomainDetailViewController>().Kind = null;
					};

			// Passes saveState true here, while the reset dialog passes false; both calls wait.
			ViewCreatingStrategy.ShowModalView(
				View, Configuration.GetDetailView<IBfdAdminUserAddFromDomainDetailViewDataRow>(),
				onBeforeShowView: initView, saveState: saveState, wait: wait );
		}

		private void addDomainUserOrGroupAction_Update( object o, EventArgs ea )
		{
			( (MvcBaseAction)o ).Enabled.SetItemValue( ThisClassId, DomainName.IsNotEmpty() && PermissionController.AllowCreate );
		}


		/// <summary>
		/// Requires a focused local user and edit permission. The system user is never resettable,
		/// and the admin user only when the admin is among the authenticated users. Example: with
		/// the admin row focused and edit rights, the result is true only if some
		/// AuthenticatedUserInfos entry has UserId equal to AdminUserId.
		/// </summary>
		private bool CanResetPassword
		{
			get
			{
				if( IsFocusedLocalUser() && PermissionController.AllowEdit )
				{
					var id = View.GetFocusedKeyValue<Guid>();

					return !id.Equals( BfdServerSettingsConst.SystemUserId ) && 
						(
							!View.GetFocusedKeyValue<Guid>().Equals( BfdServerSettingsConst.AdminUserId ) || 
							Connection.AuthenticatedUserInfos.Any( i => i.UserId == BfdServerSettingsConst.AdminUserId )
						);
				}

				return false;
			}
		}

		private void resetPasswordAction_Execute( object o, EventArgs ea )
		{
			// Applies the same test the update handler uses, so execution does nothing once the
			// conditions fail.
			if( !CanResetPassword )	return;

			var focused = View.GetFocusedDataObject();

			var wait = true;
			var saveState = false;

			Action<IMvcBaseView> initView= 
				( v ) => 
					{
						// Hands the focused user's id and login to the reset controller before the
						// modal view shows; both are read from the focused object at callback
						// time.
						v.GetService<IBfcLocalUserResetPasswordDetailViewController>().UserId = ( (IDBfUser)View.GetFocusedDataObject() ).Id;
						v.GetService<IBfcLocalUserResetPasswordDetailViewController>().UserName = ( (IDBfUser)View.GetFocusedDataObject() ).Login;
					};

			ViewCreatingStrategy.ShowModalView(
				View, Configuration.GetDetailView<IBfdAdminUserResetPasswordDetailViewDataRow>(),
				null, saveState, null, focused, onBeforeShowView: initView, wait: wait );
		}

		private void resetPasswordAction_Update( object o, EventArgs ea )
		{
			( (MvcSimpleAction)o ).Enabled.SetItemValue( ThisClassId, CanResetPassword );
		}


		[Subscribe( MvcEventKeys.GetDeleteEntityCommands )]
		private void DoEdit_GetDeleteEntityCommands( object sender, BfcGetDeleteCommandsEventArgs ea )
		{
			// Adds one removal command per selected id, each with SafeMode on, and then marks the
			// event as handled.
			ea.SelectedIds.ForEach( i =>
				ea.Commands.Add(
					new BfdCommandUserRemove( i ) { SafeMode = true } ) );

			ea.Handled = true;
		}
	}
}
