/*
 * Adjusts check-list views of sub-entity items whose entity item is a user. On each direct data
 * update it calls RemoveFilteredUsers on the bound list, giving it each row's Check flag. It also
 * grays the text of rows for deleted users. The Checker matches the entity item's meta name
 * against the meta name of IDBfUser.
 */
using System;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using Ninject.Core;
using Allalio;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Bf.Configuration.DataModel;

namespace Allalio.Bf.Client.App
{
	[MvcController]
	public class BfcUserMembersCheckListViewController: MvcBaseGridViewController
	{
		#region Check

		private class Checker: IChecker
		{
			/// <summary>
			/// Computed once and reused by every Checker call.
			/// </summary>
			private static readonly string pUserMetaName = AllalioMetaNameAttribute.GetMetaName( typeof( IDBfUser ) );

			public bool IsAttachableToView( IMvcBaseView view, IMvcTemplate template )
			{
				return view.ViewInfo.IsViewOf<IDBfSubEntityItemCheckListView>() &&
					view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.EntityItemInfo().MetaName == pUserMetaName;
			}
		}

		#endregion



		[Inject]
		public IMvcDataSourceProvider DataSourceProvider { get; set; }

		[Subscribe( MvcEventKeys.ViewDataUpdateDirect, Int32.MaxValue )]
		private void DoViewDataUpdateDirect( object sender, EventArgs ea )
		{
			((System.ComponentModel.IBindingList)DataSourceProvider.DataSource).RemoveFilteredUsers( i => ( (IDBfSubEntityItemCheckListView)i ).Check );
		}

		[Subscribe( MvcEventKeys.RowCellStyle )]
		private void DoGridView_RowCellStyle(
			object sender, RowCellStyleEventArgs e )
		{
			var user = View.GetDataObject( e.RowHandle ) as IDBfUser;

			// Rows that are not IDBfUser, or users not marked deleted, keep their default
			// appearance.
			if( user != null && user.Deleted )
			{
				e.Appearance.ForeColor = AllalioColors.GrayedTextColor;
			}
		}
	}
}
