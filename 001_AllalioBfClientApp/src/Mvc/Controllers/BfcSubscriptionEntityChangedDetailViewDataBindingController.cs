/*
 * Binding controller for the detail view of an entity-change subscription: it supplies the list of
 * entities to pick from and keeps the filter editor's column source matched to the entity chosen
 * in the data row. Both the tracker's property-change events and the DataUpdated event lead to
 * UpdateFilterColumns, which looks up the selected entity in the view's configuration and passes
 * its root item info to FilterColumnInfos. Initialize dereferences the injected FilterColumnInfos
 * and DataObjectTrackingService, so it must run after injection.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	using Allalio;
	using System.Collections.Generic;
	using System.Linq;
	using Allalio.Components.Controls.ImageComboLookupEditor;
	using System;
	using System.Linq.Expressions;
	using Ninject;
	using Ninject.Core;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Client.Mvc.Controllers;
	using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
	using Allalio.Bf.Client.Mvc.Views.DetailView;
	using Allalio.Bf.Client.Connection;
	using Allalio.Bf.Dtl.Data;
	
	using Allalio.Components;
	using Allalio.Components.Data;
	using Allalio.Components.DataObjectTracker;
    using Allalio.Components.MessageBroker;
    using Allalio.Configuration;

    using Allalio.Bf.Configuration;
	using Allalio.Bf.Server.EntityManager;
	using Allalio.Bf.Server.EntityManager.Configuration;
	using Allalio.Bf.Configuration.Notifications;
	
	
	/// <summary>
	/// Контроллер привязки данных для детальной панели
	/// </summary>
	[MvcController]
	public class BfcSubscriptionEntityChangedDetailViewDataBindingController : MvcBaseBindingsController, IMvcDataObjectTypeProvider
	{
		/// <summary>
		/// Имя свойства объекта данных, в котором хранится выбранная сущность
		/// </summary>
		private readonly string propertyName_EntityInfo;

		/// <summary>
		/// Конструктор
		/// </summary>
		public BfcSubscriptionEntityChangedDetailViewDataBindingController()
		{
			// Resolved once here so each tracker event only needs a string comparison.
			propertyName_EntityInfo = ReflectOn<IDBfSubscriptionEntityChangedDetailView>.GetPropertyName(i => i.EntityInfo);
		}

		#region Провайдеры данных контрола
		
		#region FilterColumnInfos

		/// <summary>
		/// Источник данных "FilterColumnInfos".
		/// </summary>
		[Inject]
		public BfcEntityOrStorageRegistryFilterColumnInfosDataSourceController FilterColumnInfos
		{
			get;
			set;
		}

		#endregion

		#endregion // Контролы источников данных
		
		
		[Inject]
		public IBfcConnection Connection
		{
			get;
			set;
		}

		
		/// <summary>
		/// Сервис отслеживания изменений полей объектов данных
		/// </summary>
		[Inject]
		public IMvcDataObjectTrackingService DataObjectTrackingService
		{
			get;
			set;
		}

		/// <summary>
		/// Инициализация
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			FilterColumnInfos.ChangedClausesEnbaled = true;
			FilterColumnInfos.ActionKindFieldEnbaled = true;
			
			DataObjectTrackingService.Tracker.PropertyChanged += Tracker_PropertyChanged;
		}
		
		
		/// <summary>
		/// Обработка изменения объекта данных тркера
		/// </summary>
		private void Tracker_PropertyChanged(object sender, AllalioObjectPropertyChangedEventArgs e)
		{
			// An empty property name is treated as a change of the whole object, so it refreshes
			// too; a named change refreshes only for EntityInfo, e.g. "Filter" returns here while
			// "" or the EntityInfo name goes on.
			if(e.PropertyName.IsNotEmpty() && e.PropertyName != propertyName_EntityInfo)
				return;

			UpdateFilterColumns(e.DataObject);
		}


		private void UpdateFilterColumns(object dataRow)
		{
			var value = (dataRow as IDBfSubscriptionEntityChangedDetailView).With(i => i.EntityInfo);

			// An empty EntityInfo clears the column source to null; otherwise the entity is found
			// by its Id among the configuration's entities and its root item info drives the
			// filter columns.
			FilterColumnInfos.EntityItemInfo = value.IsEmpty ? null : View.ViewInfo.Configuration
				.Entities()
				.GetChild<ICfgEntityInfo>(value.Id)
				.RootEntityItemInfo();
		}

		
		/// <summary>
		/// Обновление содержимого контролов по обновлению данных
		/// </summary>
		[Subscribe((MvcEventKeys.DataUpdated))]
		private void DoView_DataUpdated(object sender, EventArgs ea)
		{
			// A reload can bring a different row, so the columns are rebuilt from the view's
			// current DataRow.
			UpdateFilterColumns(((IMvcDetailView)View).DataRow);
		}

		/// <summary>
		/// Привязки контролов данных вида
		/// </summary>
		public override IEnumerable<MvcViewControlBinding> ControlBindings
		{
			get
			{
                // The filter editor takes its columns from FilterColumnInfos, and the entity
                // lookup takes its items from EntityTypes.
                yield return AddFilterEditColumnInfosBinding<IDBfSubscriptionEntityChangedDetailView>(i => i.Filter, FilterColumnInfos);
				yield return AddLookupDataSourceBinding<IDBfSubscriptionEntityChangedDetailView>(i => i.EntityInfo, EntityTypes);
			}
		}

		private MvcBindingSource<AllalioImageComboBoxItem> entityTypes;

		/// <summary>The entities the subscription can watch (the entity lookup's list), by display name.</summary>
		public MvcBindingSource<AllalioImageComboBoxItem> EntityTypes
		{
			get
			{
				// Built on first access and then reused, so it needs View to be set by then;
				// entries are ordered by root display name and carry MetaName as the lookup value.
				return entityTypes ?? (entityTypes = new MvcBindingSource<AllalioImageComboBoxItem>().SetupDataSource(
					View.ViewInfo.Configuration.EntityInfos().OrderBy(i => i.RootEntityItemInfo().DisplayName)
						.Select(i => AllalioImageComboBoxItem.CreateWithValueAsLookup(i.MetaName, i.RootEntityItemInfo().DisplayName, i.SmallImageSafe()))));
			}
		}
		
		/// <summary>
		/// Тип основного объекта данных
		/// </summary>
		public Type BaseDataObjectType
		{
			get
			{
				return typeof (BfcSubscriptionEntityChangedDataObject);
			}
		}

		#region Checker
		
		/// <summary>
		/// Верификатор прикрепляемости
		/// </summary>
		protected class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				// Attaches only to detail views whose view info matches the entity-change
				// subscription detail interface.
				return view.ViewInfo.IsViewDetail<IDBfSubscriptionEntityChangedDetailView>();
			}
		}

		#endregion

	}
}
