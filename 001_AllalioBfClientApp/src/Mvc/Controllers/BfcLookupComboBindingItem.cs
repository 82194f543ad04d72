/*
 * Builds and refreshes the item list behind a lookup-bound control in an MVC view. Init must run
 * first: it stores the view, repository item, binding kind, data source name and archive flag, and
 * creates the binding source. Fields tells the caller which query columns to fetch. Update
 * receives the resulting table, and DoUpdate turns rows into values and pushes them into the
 * binding source, which ToBinding hands to the view. The derived classes replace the field list
 * and list building for entity types, reference sub-entity filter values (with special handling
 * for users) and roles.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;

	using Allalio;
	using Allalio.Bf.Configuration;
	using Allalio.Bf.Configuration.Permissions2;
	using Allalio.Bf.Dtl;
	using Allalio.Bf.Dtl.Data;
    using Allalio.Bf.Client.Connection;
    using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Client.Mvc.Controllers;
	using Allalio.Bf.Server.EntityManager.Configuration;
	using Allalio.Components;
	using Allalio.Components.Controls.ImageComboLookupEditor;
	using Allalio.Components.Data;
	using Allalio.Components.DataObject;
	using Allalio.Components.Log;
	using Allalio.Configuration;

	public class BfcLookupComboBindingItem
	{
		public BfcLookupComboBindingItem()
		{
		}

		/// <summary>
		/// Returns this so it can be chained after the constructor. CreateDataSource runs before
		/// View, Kind and the other properties are assigned, so an override must not read them.
		/// </summary>
		public BfcLookupComboBindingItem Init(IMvcBaseView view, ICfgRepositoryItem repositoryItem,
										MvcViewControlBindingKind kind, string dataSourceName, bool archSupport)
		{
			if (repositoryItem == null)
			{
				throw new ArgumentNullException("repositoryItem", "repositoryItem is null.");
			}
			if (view == null)
			{
				throw new ArgumentNullException("view", "view is null.");
			}
			DataSource = CreateDataSource();
			View = view;
			Kind = kind;
			RepositoryItem = repositoryItem;
			DataSourceName = dataSourceName;
			ArchSupport = archSupport;
            return this;
		}

		protected virtual IMvcBindingSource CreateDataSource()
		{
			return new MvcBindingSource<AllalioLookupValue>();
		}

		public IMvcBindingSource DataSource { get; private set; }

		public MvcViewControlBindingKind Kind { get; private set; }

		public ICfgRepositoryItem RepositoryItem { get; private set; }

		public IMvcBaseView View { get; private set; }

		public string DataSourceName { get; private set; }

		public bool ArchSupport { get; private set; }

		public override string ToString()
		{
            return "{0}; {1}; {2}".FormatEx(GetType().Name, Kind, (RepositoryItem as IAllalioConfigurationNode).With(i => i.GetPath(false).ToString()));
		}

		/// <summary>
		/// Filled once by FillFields on the first read of Fields and cached. Each read returns a
		/// new array, so callers cannot alter the cache.
		/// </summary>
		List<BfdQueryField> fields;
		public IEnumerable<BfdQueryField> Fields
		{
			get
			{
				if (fields == null)
				{
					fields = new List<BfdQueryField>();
					FillFields(fields);
				}
				return fields.ToArray();
			}
		}

		/// <summary>
		/// The archive column is requested only with ArchSupport, because the filter in DoUpdate
		/// reads it only in that case.
		/// </summary>
		protected virtual void FillFields(List<BfdQueryField> fields)
		{
			fields.Add(new BfdQueryField(RepositoryItem.LookupIdFieldName, typeof(Guid)));
			fields.Add(new BfdQueryField(RepositoryItem.LookupDisplayFieldName, typeof(string)));
			if (ArchSupport)
			{
				fields.Add(new BfdQueryField(BfcBindingSourceProviderController.pArchive, typeof(bool)));
			}
		}

		protected virtual AllalioLookupValue ToLookupValue(AllalioDataRow dataRow)
		{
			return new AllalioLookupValue(dataRow[RepositoryItem.LookupIdFieldName], "{0}".FormatEx(dataRow[RepositoryItem.LookupDisplayFieldName]));
		}

		AllalioDataTable lastData;
		/// <summary>
		/// The table is kept after DoUpdate so the InitialValue setter can rebuild the list from it
		/// later.
		/// </summary>
		public void Update(AllalioDataTable data)
		{
			DoUpdate(data);
			lastData = data;
		}

		protected virtual void DoUpdate(AllalioDataTable data)
		{
			var list = new List<AllalioLookupValue>();
			if (data != null)
			{
				// A row is dropped only when all of these hold: ArchSupport is on, Kind is not
				// FilterView, the user's ArchMode is off, and the row's archive flag is true. For
				// example, an archived row in a NormalDetailView with ArchMode off is dropped.
				var arch_mode = View.ViewInfo.Configuration.UserOptions().GeneralUserOptions().ArchMode;
				list = data.
						Where(i => !ArchSupport || Kind == MvcViewControlBindingKind.FilterView || arch_mode || !i[BfcBindingSourceProviderController.pArchive].As<bool>(null)).
						Select(i => ToLookupValue(i)).
						ToList();
				// In detail bindings the current value is appended when it is missing, so the
				// control can still show it after the archive filter removed it or the query did
				// not return it.
				if (Kind == MvcViewControlBindingKind.NormalDetailView ||
					(Kind == MvcViewControlBindingKind.CombinedView && View.IsDetailView()))
				{
					if (!InitialValue.IsNull && !list.Contains(InitialValue))
					{
						list.Add(InitialValue);
					}
				}
			}
			// With null data the hook still runs, on an empty list. It runs before the list is
			// sorted by display text and assigned, so overrides can add or remove items.
			DoUpdating(data, list);
			((MvcBindingSource<AllalioLookupValue>)DataSource).SetupDataSource(list.OrderBy(i => i.DisplayText));
		}

		protected virtual void DoUpdating(AllalioDataTable data, List<AllalioLookupValue> list)
		{
		}

		public MvcViewControlBinding ToBinding()
		{
			return MvcViewControlBinding.CreateLookupDataSourceBinding(RepositoryItem.Name, DataSource, Kind);
		}

		AllalioLookupValue initialValue;
		public AllalioLookupValue InitialValue
		{
			get { return initialValue; }
			// Equal values return early. Otherwise, if a table was already loaded and this is a
			// detail binding, the list is rebuilt so that the new value gets appended.
			set
			{
				if (initialValue == value)
				{
					return;
				}
				initialValue = value;
				if (lastData != null)
				{
					if (Kind == MvcViewControlBindingKind.NormalDetailView ||
						(Kind == MvcViewControlBindingKind.CombinedView && View.IsDetailView()))
					{
						Update(lastData);
					}
				}
			}
		}

		/// <summary>
		/// For list-style bindings, adds the lookup values held by the view's own data objects to
		/// this source. Every value shown in the rows then has an entry. Union removes duplicates,
		/// and OfType drops values that are not lookup values.
		/// </summary>
		public virtual void CombineWithViewDataSourceValues()
		{
			if (View.With(i => i.DataSource as System.Collections.IEnumerable) == null)
			{
				return;
			}
			if (Kind == MvcViewControlBindingKind.FilterView ||
				Kind == MvcViewControlBindingKind.NormalDetailView ||
				(Kind == MvcViewControlBindingKind.CombinedView && View.IsDetailView()))
			{
				return;
			}
			var values = DataSource.DataSource.OfType<object>().
						Union(View.DataSource.OfType<AllalioBaseDataObject>().
						Select(i => (object)i.Get(RepositoryItem.Name, false)).Distinct()).ToArray();
			((MvcBindingSource<AllalioLookupValue>)DataSource).SetupDataSource(values.OfType<AllalioLookupValue>().OrderBy(i => i.DisplayText));
		}
	}

	public class BfcLookupComboBindingItemEntityInfo : BfcLookupComboBindingItem
	{
		public BfcLookupComboBindingItemEntityInfo()
		{
		}

		protected override IMvcBindingSource CreateDataSource()
		{
			return new MvcBindingSource<AllalioImageComboBoxItem>();
		}

		/// <summary>
		/// Clears the list, so no query columns are requested. DoUpdate here builds items from
		/// configuration instead of rows.
		/// </summary>
		protected override void FillFields(List<BfdQueryField> fields)
		{
			fields.Clear();
		}

		Allalio.Bf.Client.Connection.IBfcConnection connection;
		/// <summary>
		/// Resolved from the application kernel on first use and then cached.
		/// </summary>
		protected Allalio.Bf.Client.Connection.IBfcConnection Connection
		{
			get
			{
				if (connection == null)
				{
					connection = Allalio.Components.AllalioAppKernel.Kernel.Get<Allalio.Bf.Client.Connection.IBfcConnection>();
				}
				return connection;
			}
		}

		/// <summary>
		/// In a combined list view every entity type is offered. Otherwise the user needs create
		/// permission on the type, and the email template type also needs a lookup view to exist.
		/// </summary>
		private bool IsEntityInfoAvailable(string metaName)
		{
			if (Kind == MvcViewControlBindingKind.CombinedView && !View.IsDetailView())
			{
				return true;
			}
			if (!View.ViewInfo.Configuration.IsAllowEntityOperation(this.Connection, BfdPermissionEntityOperationFlags.Create, metaName))
			{
				return false;
			}
			if (metaName == AllalioMetaNameAttribute.GetMetaName<Allalio.Cm.Shared.IDBfEmailTemplate>())
			{
				var view = View.ViewInfo.Configuration.GetEntityItemInfo<Allalio.Cm.Shared.IDBfEmailTemplate>().FindLookupView();
				if (view == null)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Ignores data. An entity type whose meta name matches InitialValue is kept even when
		/// IsEntityInfoAvailable would reject it.
		/// </summary>
		protected override void DoUpdate(AllalioDataTable data)
		{
			var list = View.ViewInfo.Configuration.EntityInfos().
						Where(i => InitialValue.Equals(i.MetaName) || IsEntityInfoAvailable(i.MetaName)).
						Select(i => ToItem(i)).
						OrderBy(i => i.Description);
			((MvcBindingSource<AllalioImageComboBoxItem>)DataSource).SetupDataSource(list);
		}

		private static AllalioImageComboBoxItem ToItem(Allalio.Bf.Server.EntityManager.Configuration.ICfgEntityInfo entityInfo)
		{
			var item = new AllalioImageComboBoxItem(new AllalioLookupValue(entityInfo.MetaName, entityInfo.RootEntityItemInfo().DisplayName), 
						entityInfo.RootEntityItemInfo().DisplayName, entityInfo.SmallImageSafe());
			return item;
		}

		/// <summary>
		/// Empty, so entity-type lists are never merged with the view's values.
		/// </summary>
		public override void CombineWithViewDataSourceValues()
		{
		}
	}

	public class BfcLookupComboBindingItemForReferenceSubEntityFilterValue : BfcLookupComboBindingItem
	{
		static readonly BfdQueryField propertyCode = new Allalio.Bf.Dtl.Data.BfdQueryField<Allalio.Bf.Server.EntityManager.Configuration.IBfEntityCodeSupport>(i => i.Code);
		static readonly BfdQueryField propertyTitle = new Allalio.Bf.Dtl.Data.BfdQueryField<Allalio.Bf.Server.EntityManager.Configuration.IDBfTitleSupport>(i => i.EntityItemTitle);
		static readonly BfdQueryField propertyId = new BfdQueryField<Allalio.Bf.Server.EntityManager.Configuration.IBfBaseEntityItem>(i => (object)i.Id);

		/// <summary>
		/// Orders user rows by the deleted flag, the active flag and the title columns.
		/// </summary>
		readonly UserDataRowComparer comparer = new UserDataRowComparer(BfcLookupComboBindingItemUsers.deletedUserFlag.Name, BfcLookupComboBindingItemUsers.activeUserFlag.Name, propertyTitle.Name);

		public BfcLookupComboBindingItemForReferenceSubEntityFilterValue()
		{
		}

		/// <summary>
		/// Id, code and title are always fetched. The user flag and kind columns are fetched only
		/// when the source is the user table.
		/// </summary>
		protected override void FillFields(List<BfdQueryField> fields)
		{
			fields.Add(propertyId);
			fields.Add(propertyCode);
			fields.Add(propertyTitle);
			if (!IsUsers)
			{
				return;
			}
			fields.Add(BfcLookupComboBindingItemUsers.deletedUserFlag);
			fields.Add(BfcLookupComboBindingItemUsers.activeUserFlag);
			fields.Add(BfcLookupComboBindingItemUsers.userKind);
		}

		static readonly string userItemMetaName = AllalioMetaNameAttribute.GetMetaName<Allalio.Bf.Configuration.DataModel.IDBfUser>();
		string userDataSourceName;
		/// <summary>
		/// Resolved from the configured user entity's table and cached once it is non-empty.
		/// </summary>
		string UserDataSourceName
		{
			get
			{
				if (userDataSourceName.IsNullOrEmpty())
				{
					userDataSourceName = View.ViewInfo.Configuration.GetEntityItemInfo<Allalio.Bf.Configuration.DataModel.IDBfUser>().TableInfo.Name;
				}
				return userDataSourceName;
			}
		}

		private bool IsUsers
		{
			get
			{
				return DataSourceName == UserDataSourceName;
			}
		}

		/// <summary>
		/// Each value's id is the row's Code column, not its Id. Non-user rows are sorted by
		/// display text. User rows are sorted by the comparer instead.
		/// </summary>
		protected override void DoUpdate(AllalioDataTable data)
		{
			if (data == null)
			{
				((MvcBindingSource<AllalioLookupValue>)DataSource).SetupDataSource(new AllalioLookupValue[0]);
				return;
			}
			if (!IsUsers)
			{
				((MvcBindingSource<AllalioLookupValue>)DataSource).SetupDataSource(data.Select(i => new AllalioLookupValue(i[propertyCode.Name], (string)i[propertyTitle.Name])).OrderBy(i => i.DisplayText));
				return;
			}

			// Removes the system user, the unassigned user and rows whose kind is UserGroup before
			// ordering.
			var list = data.
						Where(i => !object.Equals(i[propertyId.Name], (object)BfdServerSettingsConst.SystemUserId)).
						Where(i => !object.Equals(i[propertyId.Name], (object)BfdServerSettingsConst.UnassignedUserId)).
						Where(i => (AdminUserListView.ActiveDirectoryUserKind)i[BfcLookupComboBindingItemUsers.userKind.Name] != AdminUserListView.ActiveDirectoryUserKind.UserGroup).
						OrderBy(i => i, comparer).
						Select(i => new AllalioLookupValue(i[propertyCode.Name], (string)i[propertyTitle.Name])).
						ToList();
			// Inserted after sorting so this entry always stays first.
			list.Insert(0, CfgEntitiesExtensions._UserMeCode);
			((MvcBindingSource<AllalioLookupValue>)DataSource).SetupDataSource(list);
		}
	}

	public class BfcLookupComboBindingItemRoles : BfcLookupComboBindingItem
	{
		public static readonly BfdQueryField roleKind = new BfdQueryField<Allalio.Bf.Configuration.Permissions.IDBfRole>(i => i.RoleKind);

		public BfcLookupComboBindingItemRoles()
		{
		}

		protected override void FillFields(List<BfdQueryField> fields)
		{
			// Keeps the base id, display and archive columns and adds the role kind, which
			// DoUpdating reads.
			base.FillFields(fields);
			fields.Add(roleKind);
		}

		/// <summary>
		/// Only group roles remain from the query results. Items whose id is not found among those
		/// results stay, such as an initial value that no row carries.
		/// </summary>
		protected override void DoUpdating(AllalioDataTable data, List<AllalioLookupValue> list)
		{
			base.DoUpdating(data, list);
			if (data == null)
			{
				return;
			}
			// This set holds the ids of roles whose kind is not Group. Kinds stored as
			// AllalioEnumValue are converted before comparing. Empty ids are skipped, so they
			// never cause a removal.
			var notGroups = data.
							Where(i =>
							{
								var value = i[roleKind.Name];
								if (value is AllalioEnumValue)
								{
									value = ((AllalioEnumValue)value).ToValue<BfRoleKind>();
								}
								return !((BfRoleKind)BfRoleKind.Group).Equals(value);
							}).
							Select(i => i[RepositoryItem.LookupIdFieldName].As<Guid>(null)).
							Where(i => i != Guid.Empty).
							ToHash();
			// Item ids are converted to Guid to match the set's keys.
			list.RemoveAll(i => notGroups.Contains(i.Id.As<Guid>(null)));
		}
	}
}
