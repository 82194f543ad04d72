/*
 * Binds the read and write filter editors of the permission entity detail view to the filter
 * columns of the entity the record names. Initialize configures the shared column source and
 * subscribes to the data object tracker. When EntityMetaName changes or the data is reloaded, the
 * entity is looked up in the configuration and its root item info becomes the column source for
 * both editors. The view's data object type is reported as BfcPermissionEntityDataObject.
 */
using System;
using System.Collections.Generic;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Vqs.Components;
using Vqs.Components.Data;
using Vqs.Components.DataObject;
using Vqs.Components.DataObjectTracker;
using Vqs.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Permissions
{
    [MvcController]
    public class BfcPermissionEntityDetailViewBindingsController : MvcBaseBindingsController, IMvcDataObjectTypeProvider
    {
        #region Private Classes

        private class Checker: IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<IDBfPermissionEntityDetailView>();
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Holds the name of EntityMetaName, which the tracker handler compares against incoming
        /// notifications.
        /// </summary>
        private readonly string propertyName_EntityInfo = ReflectOn<IDBfPermissionEntityDetailView>.GetPropertyName(i => i.EntityMetaName);

        #endregion

        #region Public Properties

        [Ninject.Core.InjectAttribute]
        public BfcEntityOrStorageRegistryFilterColumnInfosDataSourceController FilterColumnInfos { get; set; }

        [Ninject.Core.InjectAttribute]
        public IBfcBindingSourceProvider BindingSourceProvider { get; set; }

        [Ninject.Core.InjectAttribute]
        public IMvcDataObjectTrackingService DataObjectTrackingService { get; set; }

        #endregion

        #region Public Methods

        public override void Initialize()
        {
            base.Initialize();

            FilterColumnInfos.ChangedClausesEnbaled = true;
            FilterColumnInfos.ActionKindFieldEnbaled = false;
            FilterColumnInfos.UseCommonItemsForEmtptyEntityInfo = true;

            DataObjectTrackingService.Tracker.PropertyChanged += Tracker_PropertyChanged;
        }

        #endregion

        #region Private Methods

        private void Tracker_PropertyChanged(object sender, VqsObjectPropertyChangedEventArgs e)
        {
            // An empty property name is treated as a change to the whole object, so it also
            // triggers an update. Changes to any other named property are ignored.
            if(e.PropertyName.IsNotEmpty() && e.PropertyName != propertyName_EntityInfo)
            {
                return;
            }

            UpdateFilterColumns(e.DataObject);
        }

        private void UpdateFilterColumns(object dataRow)
        {
            string entityMetaName = (dataRow as IDBfPermissionEntityDetailView).With(i => i.EntityMetaName);
            // An empty or missing meta name clears the columns. Otherwise the entity is found by
            // meta name, with false as the second argument, and its root item info is used.
            FilterColumnInfos.EntityItemInfo = entityMetaName.IsNullOrEmpty() ? null : View.ViewInfo.Configuration.FindEntityInfoByMetaName(entityMetaName, false).With(i => i.RootEntityItemInfo());
        }

        [Subscribe(MvcEventKeys.DoView_DataUpdated)]
        private void DoView_DataUpdated(object sender, EventArgs ea)
        {
            // Runs after each data update, so the columns match the newly loaded row.
            UpdateFilterColumns(((IMvcDetailView) View).DataRow);
        }

        #endregion

        #region Public Properties

        public override IEnumerable<MvcViewControlBinding> ControlBindings
        {
            get
            {
                // The read and write filters share one column source, so both always offer the
                // same entity's columns.
                yield return AddFilterEditColumnInfosBinding<IDBfPermissionEntityDetailView>(i => i.ReadFilter, FilterColumnInfos);
                yield return AddFilterEditColumnInfosBinding<IDBfPermissionEntityDetailView>(i => i.WriteFilter, FilterColumnInfos);
            }
        }

        public Type BaseDataObjectType
        {
            get
            {
                return typeof(BfcPermissionEntityDataObject);
            }
        }
  
        #endregion
    }
}
