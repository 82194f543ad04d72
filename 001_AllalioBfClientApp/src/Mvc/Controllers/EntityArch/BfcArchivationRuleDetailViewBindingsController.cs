/*
 * Keeps the filter editor of an archivation rule's detail view in step with the entity that the
 * rule targets. Initialize turns off three options of the injected filter-column data source and
 * subscribes to property changes on tracked data objects. A change to EntityMetaName, a change
 * with an empty property name, or a DataUpdated event runs UpdateFilterColumns. That method looks
 * up the entity by meta name and sets its root item info as the column source. ControlBindings
 * binds the rule's Filter property to that data source, and BaseDataObjectType reports the
 * abstract archivation-rule data object class.
 */
using System;
using System.Collections.Generic;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Components;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityArch
{
	[MvcController]
	public class BfcArchivationRuleDetailViewBindingsController : MvcBaseBindingsController, IMvcDataObjectTypeProvider
	{
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewDetail<IDBfArchivationRule>();
			}
		}

		[Inject]
		public BfcEntityOrStorageRegistryFilterColumnInfosDataSourceController FilterColumnInfos {
			get;
			set;
		}

		public override void Initialize()
		{
			base.Initialize();
			FilterColumnInfos.ChangedClausesEnbaled = false;
			FilterColumnInfos.ActionKindFieldEnbaled = false;
			FilterColumnInfos.UseCommonItemsForEmtptyEntityInfo = false;
			this.DataObjectTrackingService.Tracker.PropertyChanged += Tracker_PropertyChanged;
		}

		[Inject]
		public IBfcBindingSourceProvider BindingSourceProvider {
			get;
			set;
		}

		[Inject]
		public IMvcDataObjectTrackingService DataObjectTrackingService {
			get;
			set;
		}

		/// <summary>
		/// The property name is resolved once per instance from the expression, so
		/// Tracker_PropertyChanged compares against a string that stays correct if the property is
		/// renamed.
		/// </summary>
		readonly string propertyName_EntityInfo = ReflectOn<IDBfArchivationRule>.GetPropertyName(i => i.EntityMetaName);

		void Tracker_PropertyChanged(object sender, AllalioObjectPropertyChangedEventArgs e)
		{
			// An empty property name still triggers an update; any named property other than
			// EntityMetaName is ignored.
			if (e.PropertyName.IsNotEmpty() && e.PropertyName != propertyName_EntityInfo) return;

			UpdateFilterColumns(e.DataObject);
		}

		void UpdateFilterColumns(object dataRow)
		{
			// The "as" cast gives null for objects that are not archivation rules.
			var entityMetaName = (dataRow as IDBfArchivationRule).With(i => i.EntityMetaName);
			// A null or empty meta name clears the column source; otherwise the entity is found by
			// meta name in the view's configuration, and its root item info becomes the source.
			FilterColumnInfos.EntityItemInfo =
				entityMetaName.IsNullOrEmpty() ? null :
				((Allalio.Configuration.IAllalioConfigurationNode)View.ViewInfo).Configuration.FindEntityInfoByMetaName(entityMetaName).With(i => i.RootEntityItemInfo());
		}

		[Subscribe(MvcEventKeys.DataUpdated)]
		void DoView_DataUpdated(object sender, EventArgs ea)
		{
			// The view's current DataRow is re-read here, so the columns match the loaded record
			// even when no tracked property change was raised.
			UpdateFilterColumns(((IMvcDetailView)View).DataRow);
		}

		public override IEnumerable<MvcViewControlBinding> ControlBindings
		{
			get
			{
				// Only the archivation rule detail view gets the Filter binding; other views yield
				// nothing.
				if (View.ViewInfo.IsViewDetail<IDBfArchivationRule>())
				{
					yield return AddFilterEditColumnInfosBinding<IDBfArchivationRule>(i => i.Filter, FilterColumnInfos);
				}
			}
		}

		public Type BaseDataObjectType {
			get {
				return typeof (BfcBaseArchivationRuleDataObject);
			}
		}
	}
}
