/*
 * Connects the storage-registry permission detail view to the list of columns offered by the
 * filter editor. The injected column-info source is told which storage registry to offer columns
 * for. It is refreshed from the data object's StorageRegistryMetaName whenever the tracker reports
 * that property changing or the view publishes new data. The Filter binding in ControlBindings
 * uses the same source, and Checker limits the controller to detail views of
 * IDBfPermissionStorageRegistry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;
using System.Windows.Forms;

using Ninject.Core;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;

using PostSharp.Extensibility;
using PostSharp.Laos;

using Allalio;
using Allalio.Components;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;
using Allalio.Bf;
using Allalio.Configuration;

using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Linq;

using Allalio.Bf.Client;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.CollectionView;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource.Linq;
using Allalio.Bf.Client.App.Mvc.Controllers.Permissions;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource.Infos;

using Allalio.Bf.Client.Controllers;
using Allalio.Bf.Client.Resources;
using Allalio.Bf.Client.Localization;
using Allalio.Bf.Client.Mvc.Views.Actions;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Navigations;
using Allalio.Bf.Configuration.Localization;
using Allalio.Bf.Configuration.Customization;
using Allalio.Bf.Configuration.Objectify;
using Allalio.Bf.Configuration.Objectify.Templates;
using Allalio.Bf.Configuration.Functions.Templates;
using Allalio.Bf.Configuration.Functions;
using Allalio.Bf.Configuration.Navigations.Templates;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Bf.EntityManager.Configuration;
using Allalio.Bf.Security.ObjectLevel;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Bf.Configuration.Security;
using Allalio.Bf.Security.Modularity;
using Allalio.Bf.Security.Modularity.RuntimeAssemblyContexts;
using Allalio.Bf.Configuration.Permissions2.Templates;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Permissions {
	[MvcControllerAttribute]
	public class BfcStorageRegistryPermissionDetailViewBindingsController : MvcBaseBindingsController {
		/// <summary>
		/// Name of the StorageRegistryMetaName property, compared against tracker change events to
		/// skip unrelated properties.
		/// </summary>
		private readonly string propertyName_StorageRegistry;
		
		public BfcStorageRegistryPermissionDetailViewBindingsController() {
			// Builds the lambda i => i.StorageRegistryMetaName by hand from the property's getter,
			// and lets ReflectOn read the property name from it.
			var p = Expression.Parameter(typeof(IDBfPermissionStorageRegistry), "i");
			propertyName_StorageRegistry = ReflectOn<IDBfPermissionStorageRegistry>.GetPropertyName(Expression.Lambda<Func<IDBfPermissionStorageRegistry, string>>(Expression.Property(p, typeof(IDBfPermissionStorageRegistry).GetMethod("get_StorageRegistryMetaName", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[0], null)), new ParameterExpression[] { p }));
		}
		
		[InjectAttribute]
		public BfcEntityOrStorageRegistryFilterColumnInfosDataSourceController FilterColumnInfos { get; set; }
		
		[InjectAttribute]
		public IMvcDataObjectTrackingService DataObjectTrackingService { get; set; }

		public override void Initialize() {
			base.Initialize();
			
			// Turns off the changed-clauses and action-kind parts of the column source for this
			// view before subscribing to tracker changes.
			FilterColumnInfos.ChangedClausesEnbaled = false;
			FilterColumnInfos.ActionKindFieldEnbaled = false;
			
			DataObjectTrackingService.Tracker.PropertyChanged += Tracker_PropertyChanged;
		}
		
		private void Tracker_PropertyChanged(Object sender, AllalioObjectPropertyChangedEventArgs e) {
			// An empty property name also triggers a refresh. Any other name except
			// StorageRegistryMetaName is ignored.
			if (e.PropertyName.IsNotEmpty() && e.PropertyName != propertyName_StorageRegistry) {
				return;
			}
			
			UpdateFilterColumns(e.DataObject);
		}
		
		private void UpdateFilterColumns(Object dataRow) {
			// A null or empty name sets StorageRegistry to null. Any other name is looked up as a
			// storage registry in the view's configuration.
			var storageRegistryMetaName = (dataRow as IDBfPermissionStorageRegistry).With(i=>i.StorageRegistryMetaName);
			FilterColumnInfos.StorageRegistry = storageRegistryMetaName.IsNullOrEmpty() ? null : View.ViewInfo.Configuration.FindStorageRegistry(storageRegistryMetaName);
		}

		/// <summary>
		/// Refreshes the column source from the detail view's current row each time the view
		/// publishes DataUpdated.
		/// </summary>
		[SubscribeAttribute(MvcEventKeys.DoView_DataUpdated)]
		private void DoView_DataUpdated(Object sender, EventArgs ea) {
			UpdateFilterColumns(((IMvcDetailView)View).DataRow);
		}

		/// <summary>
		/// Attaches this controller only to views whose ViewInfo describes a detail view of
		/// IDBfPermissionStorageRegistry.
		/// </summary>
		private class Checker : IChecker {
			public Boolean IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
				return view.ViewInfo.IsViewDetail<IDBfPermissionStorageRegistry>();
			}
		}
		public override IEnumerable<MvcViewControlBinding> ControlBindings {
			get {
				// Binds the Filter editor to FilterColumnInfos, so its column choices follow the
				// registry set in UpdateFilterColumns.
				yield return AddFilterEditColumnInfosBinding<IDBfPermissionStorageRegistry>(i=>i.Filter, FilterColumnInfos);
			}
		}
	}
}
