/*
 * Adds "current user" shortcuts to filters over user data: an extra quick filter entry and a "Me"
 * button on user lookup editors. The Checker accepts four kinds of detail view, plus grid, tree
 * and calendar views that have a filter item on the user data source. It does so only when the
 * configuration names an IDBfUser entity item. Initialize stores that entity item's name, and both
 * event handlers compare filter or editor data sources against it, leaving everything else
 * unchanged.
 */
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.Data.Filtering;
using Allalio;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.QuickFilters;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.QuickFilters;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App
{
	#region CfgEntityItemIdAutomaticUpdateData

    [MvcController( MvcControllerFlags.GridViewData )]
    public class BfUserPropertyController: MvcBaseController
    {
		private class Checker: IChecker
		{
			public bool IsAttachableToView( IMvcBaseView view, IMvcTemplate template )
			{
				var userDataSource = view.ViewInfo.Configuration
				                         .FindEntityItemInfo<IDBfUser>().With( i => i.Name );
				
				// A configuration without a named user entity item never gets this controller.
				if( userDataSource.IsNullOrEmpty() )	return false;

				// The four detail views qualify by type alone, while list-like views also need a
				// filter item bound to the user data source.
				return
					view.ViewInfo.IsViewDetail<IDBfSubscriptionEntityChangedDetailView>() ||
					view.ViewInfo.IsViewDetail<IDBfArchivationRule>() ||
					view.ViewInfo.IsViewDetail<IDBfSubscriptionEntityTimeEventDetailView>() ||
					view.ViewInfo.IsViewDetail<IDBfPermissionEntityDetailView>() ||
					(
						(
							view.IsGridView() || view.IsTreeView() || view.IsCalendarView()
						) &&
						view.ViewInfo.FilterItems().ItemsWithBase( true ).Any(
							i =>
								i.DataSourceName == userDataSource )
					);
			}
		}

		private string userDataSource;

		public override void Initialize()
		{
			base.Initialize();

			// Uses GetEntityItemInfo without a null check, since the Checker already required the
			// user entity item to have a name.
			userDataSource = View.ViewInfo.Configuration.GetEntityItemInfo<IDBfUser>().Name;
		}

		[Subscribe( MvcEventKeys.QuickFilterItems )]
		private void DoGetQuickFilterItems( object sender, MvcGetQuickFilterItemsEventArgs ea )
		{
			ICfgTableViewItem tableViewItem;
			ICfgFilterItem filterItem;

			// Only value-list quick filters over the user data source are extended; all other
			// items return untouched.
			if( !View.IsQuickFilterByValues( ea.ItemName, out tableViewItem, out filterItem ) ) return;

			if( filterItem.DataSourceName != userDataSource )	return;

			var userMe = Configuration.UserMe();

			// Inserted at index 0 so the current-user entry comes first; it filters on
			// filterItem.Name equal to the current user.
			ea.Items.Insert( 0, 
				View.CreateQuickFilterCheckItem(
					ea.ItemName, userMe.ToString(), new BinaryOperator( filterItem.Name, userMe ),
					MvcQuickFilterCheckListItemKind.UserDefined ) );
		}

		#region Filter repository item updaters

		[Subscribe( "FilterRepositoryItemCreated" )]
		private void DoFilterRepositoryItemCreated(
			object sender, MvcFilterRepositoryItemCreatedEventArgs ea )
		{
			var itemInfo = ea.ItemInfo;

			// Because && binds tighter than ||, the handler leaves when the data source differs,
			// or when the editor is neither of the two user editor kinds.
			if( itemInfo.DataSourceName != userDataSource || 
				itemInfo.EditorName != AllalioEditorKind.UserLookUpEdit.ToString() &&
				itemInfo.EditorName != AllalioEditorKind.UserRepositoryItemGeneralLookupValueComboBox.ToString() ) return;

			// The cast assumes both accepted editor kinds produce a RepositoryItemButtonEdit.
			var repo = (RepositoryItemButtonEdit)ea.RepositoryItem;
			// Defines a "Me" glyph button. The first callback sets its caption and tooltip to the
			// current user's display text, and the second writes the current user into the edit
			// value.
			repo.DefineEditorButton( itemInfo, "Me", ButtonPredefines.Glyph,
			                         b =>
			                         	{
											var userMe = Configuration.UserMe();
			                         		b.Caption = userMe.DisplayText;
										 	b.ToolTip = userMe.DisplayText;
			                         	},
			                         ( b, r ) => b.EditValue = Configuration.UserMe() );
		}

		#endregion
    }
    #endregion
}
