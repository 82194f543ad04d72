/*
 * Drives the detail view of a subscription entity time event, keeping its filter editors in step
 * with the entity chosen in the EntityInfo lookup. The control bindings connect the two filter
 * editors to two filter column info sources and connect the EntityInfo lookup to a lazily built
 * list of entity types. After Initialize, a property change on the tracked data object, or a
 * DataUpdated event, sends the current row to UpdateFilterColumns. That method resolves the chosen
 * entity's root item and passes it to both filter sources, so both always describe the same
 * entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.DetailView.DataBootstrapping;
using Allalio.Bf.Client.Mvc.Views.GridView.Views.BindableGridView.Presenters.Components;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.AppEnv;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

using Ninject;
using Ninject.Core;

using Allalio.Components.Data;

using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Dtl;
using Allalio.Configuration;
using Allalio.Bf.Configuration;
using Allalio.TableManager.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Bf.Client.Mvc.Views.GridView.Views.BindableGridView.Presenters.Components;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	[MvcController]
	public class BfcSubscriptionEntityTimeEventDetailViewDataBindingController : MvcBaseBindingsController, IMvcDataObjectTypeProvider
	{
		[Inject]
		public BfcEntityOrStorageRegistryFilterColumnInfosDataSourceController FilterColumnInfos { get; set; }

		[Inject]
		public BfcEntityOrStorageRegistryFilterColumnInfosDataSourceSimpleController SimpleFilterColumnInfos { get; set; }

		[Inject]
		public IBfcConnection Connection { get; set; }

		[Inject]
		public IMvcDataObjectTrackingService DataObjectTrackingService { get; set; }

		#region Data binding
		public override IEnumerable<MvcViewControlBinding> ControlBindings
		{
			get
			{
				// Filter gets the simple column source; ResetFilter gets the full one configured
				// in Initialize.
				yield return AddFilterEditColumnInfosBinding<IDBfSubscriptionEntityTimeEventDetailView>(i => i.Filter, SimpleFilterColumnInfos);
				yield return AddFilterEditColumnInfosBinding<IDBfSubscriptionEntityTimeEventDetailView>(i => i.ResetFilter, FilterColumnInfos);
				yield return AddLookupDataSourceBinding<IDBfSubscriptionEntityTimeEventDetailView>(i => i.EntityInfo, EntityTypes);
			}
		}
		#endregion

		public override void Initialize()
		{
			base.Initialize();

			// This runs after base.Initialize and changes only the full column source; the simple
			// one keeps its defaults.
			FilterColumnInfos.ChangedClausesEnbaled = true;
			FilterColumnInfos.ActionKindFieldEnbaled = false;

			DataObjectTrackingService.Tracker.PropertyChanged += new EventHandler<AllalioObjectPropertyChangedEventArgs>(Tracker_PropertyChanged);
		}

	    private void Tracker_PropertyChanged(object sender, AllalioObjectPropertyChangedEventArgs e)
		{
			// An empty property name is not filtered out, so it triggers an update just as an
			// EntityInfo change does; any other named property returns early.
			if (((AllalioObjectPropertyEventArgs) e).PropertyName.IsNotEmpty() && ((AllalioObjectPropertyEventArgs) e).PropertyName != propertyName_EntityInfo)
			{
				return;
			}
			UpdateFilterColumns(((AllalioObjectPropertyEventArgs) e).DataObject);
		}

		/// <summary>
		/// The property name is resolved once from the expression, so the handler can compare it as
		/// a plain string.
		/// </summary>
		readonly string propertyName_EntityInfo = ReflectOn<IDBfSubscriptionEntityTimeEventDetailView>.GetPropertyName(i => i.EntityInfo);

		private void UpdateFilterColumns(object dataRow)
		{
			AllalioLookupValue entityInfo = (dataRow as IDBfSubscriptionEntityTimeEventDetailView).With<IDBfSubscriptionEntityTimeEventDetailView, AllalioLookupValue>(i => i.EntityInfo);
			// An empty lookup clears the entity item info to null; otherwise the lookup's Id
			// selects the entity in the configuration, and that entity's root item is used.
			FilterColumnInfos.EntityItemInfo = entityInfo.IsEmpty ? null : View.ViewInfo.Configuration.Entities().GetChild<ICfgEntityInfo>(entityInfo.Id).RootEntityItemInfo();
			// The simple source copies the full source's value, so both end up with the same
			// entity or both with null.
			SimpleFilterColumnInfos.EntityItemInfo = FilterColumnInfos.EntityItemInfo;
		}

		[Subscribe(MvcEventKeys.DataUpdated)]
		private void DoView_DataUpdated(object sender, EventArgs ea)
		{
			// A data refresh can replace the row without a property change, so the filter columns
			// are rebuilt from the view's current row here as well.
			UpdateFilterColumns(((IMvcDetailView) View).DataRow);
		}


		#region IMvcDataObjectTypeProvider Members

		public Type BaseDataObjectType
		{
			get { return typeof(BfcSubscriptionEntityTimeEventDataObject); }
		}

		#endregion

		#region Checker
		/// <summary>
		/// Attaches only to detail views of the subscription entity time event interface.
		/// </summary>
		protected class Checker : IChecker
		{
			#region Checker Members
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewDetail<IDBfSubscriptionEntityTimeEventDetailView>();
			}
			#endregion
		}
		#endregion


		MvcBindingSource<AllalioImageComboBoxItem> entityTypes;
		/// <summary>
		/// Built on first access, which needs View to be set; later reads return the same source.
		/// </summary>
		public MvcBindingSource<AllalioImageComboBoxItem> EntityTypes
		{
			get
			{
				if (entityTypes == null)
				{
					entityTypes = new MvcBindingSource<AllalioImageComboBoxItem>();

					#region Init
					View.ViewInfo.Configuration.EntityHyperLinkValue();
					// Only entities whose root item has the time event flags property are listed,
					// sorted by display name, with the meta name as the lookup value.
					entityTypes.SetupDataSource(
						View.ViewInfo.Configuration.EntityInfos()
							.Where(i => i.RootEntityItemInfo().FindPropertyInfoByName(pTimeEventFlags) != null)
							.OrderBy(i => i.RootEntityItemInfo().DisplayName)
							.Select(i => AllalioImageComboBoxItem.CreateWithValueAsLookup(i.MetaName, i.RootEntityItemInfo().DisplayName, i.SmallImageSafe())));
					#endregion
				}

				return entityTypes;
			}
		}

		/// <summary>
		/// Static property name used by EntityTypes to pick entities that support time event
		/// subscriptions.
		/// </summary>
		readonly static string pTimeEventFlags = ReflectOn<IDBfTimeEventSubscriptionSupport>.GetPropertyName(i => i.TimeEventSubscriptionFlags);
	}
}
