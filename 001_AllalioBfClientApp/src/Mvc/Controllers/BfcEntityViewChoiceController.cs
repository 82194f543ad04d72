/*
 * Provides three pieces for table views of the client app. The view-choice controller fills a
 * choice action with the grid, calendar or tree views that belong to the current view's entity
 * item and are available for the main form. It checks the item that matches the current view name,
 * switches views when an item is executed, and shows the action only when it holds more than one
 * item. The lookup combobox controller registers binding item types by name with the binding
 * source provider and hands it the view's repository items once. It also refreshes the provider's
 * data sources before data refresh and seeds initial lookup values from each data object. The
 * comparer treats two rows as equal by the value of one column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Permissions;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;




namespace Allalio.Bf.Client.App.Mvc.Controllers
{

    [MvcController]
    public class BfcEntityViewChoiceController : MvcBaseController
    {

        /// <summary>
        /// Attaches only when the template belongs to the client app and the view is a table view
        /// with a defined entity item.
        /// </summary>
        protected class Checker : IChecker
        {

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return (BfcApplication.IsClientApp(template) && view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.IsTableView());
            }

        }




        [Inject]
        public IMvcMessagingService MessagingService { get; set; }
        [Inject]
        public IBfcLocalApplicationSettingsProvider LocalApplicationSettingsProvider { get; set; }
        [MvcAction("General", "Views")][Inject]
        public MvcChoiceAction ActionEntityViewChoice { get; set; }

        /// <summary>
        /// The order matters: the action is wired first, then its items are filled, and then Update
        /// runs once so the checked state and visibility are correct before any event fires.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            SetupChoiceAction(ActionEntityViewChoice, actionChoice_Execute, actionChoice_Update);
            SetupActionEntityViewChoice();
            actionChoice_Update(ActionEntityViewChoice, EventArgs.Empty);
        }

        /// <summary>
        /// An item is checked when its stored view name equals the current view name under a
        /// case-sensitive, invariant-culture comparison. Visibility is set under this controller's
        /// own key, so zero or one item hides the action.
        /// </summary>
        private void actionChoice_Update(Object sender, EventArgs e)
        {
            foreach (MvcChoiceActionItem item in ActionEntityViewChoice.Items)
            {
                item.Checked = String.Compare((String)item.Value, View.ViewName, false, CultureInfo.InvariantCulture) == 0;
            }
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, ActionEntityViewChoice.Items.Count() > 1);
        }

        private void SetupActionEntityViewChoice()
        {
            ICfgEntityItemInfo entityItemInfo = View.ViewInfo.EntityItemInfo();
            // A view qualifies only if it is a grid, calendar or tree view, is available for the
            // main form, and belongs to the current entity item.
            IEnumerable<ICfgView> views = Configuration.Views().Where(v => (v.IsGridView() || v.IsCalendarView() || v.IsTreeView()) && (v.IsAvailableForMainFormView() && v.IsViewOfEntityItem(entityItemInfo)));
            ActionEntityViewChoice.Clear();
            // With one qualifying view the action stays empty after Clear, which the later Update
            // turns into a hidden action.
            if (views.Count() > 1)
            {
                String cap;
                foreach (ICfgView view in views)
                {
                    cap = view.Caption;
                    ActionEntityViewChoice.AddItem(view.ViewName, cap, null);
                }
            }
        }

        /// <summary>
        /// The item value is the view name stored by AddItem, so the cast to String holds for items
        /// added there.
        /// </summary>
        private void actionChoice_Execute(Object sender, MvcChoiceActionItemEventArgs e)
        {
            var viewName = (String)e.Item.Value;
            View.SwitchToView(viewName);
        }

    }




    [MvcController(MvcControllerFlags.DependOnEntityObjects)]
    public class BfcLookupComboboxBindingsController : BfcBaseLookupComboDataSourceBindingController, IMvcControlBindingsProvider
    {

        /// <summary>
        /// Attaches to any table view, regardless of template or entity item.
        /// </summary>
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsTableView();
            }
        }




        [Inject]
        public IBfcBindingSourceProvider BindingSourceProvider { get; set; }

        /// <summary>
        /// Registers item types by key. "EntityInfo" and "StorageRegistryInfo" are registered
        /// always. The user table name and user entity item name map to the users item type. Each
        /// storage-registry dimension whose source table is the user table maps its own table name
        /// to the users-dimension type. Roles get the same treatment. When no table info is found,
        /// the registration for users or roles is skipped.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            BindingSourceProvider.RegisterBindingItemType("EntityInfo", typeof(BfcLookupComboBindingItemEntityInfo));
            BindingSourceProvider.RegisterBindingItemType("StorageRegistryInfo", typeof(BfcLookupComboBindingItemStorageRegistry));

            ICfgEntityItemInfo userEntityItemInfo = View.ViewInfo.Configuration.FindEntityItemInfo<IDBfUser>();
            ICfgTableInfo userTableInfo = userEntityItemInfo.With(i => i.TableInfo);
            if (userTableInfo != null)
            {
                BindingSourceProvider.RegisterBindingItemType(userTableInfo.Name, typeof(BfcLookupComboBindingItemUsers));
                BindingSourceProvider.RegisterBindingItemType(userEntityItemInfo.Name, typeof(BfcLookupComboBindingItemUsers));
                View.ViewInfo.Configuration.StorageRegistries().Dimensions().Where(i => i.SourceTable == userTableInfo).ForEach(i => BindingSourceProvider.RegisterBindingItemType(i.Table.Name, typeof(BfcLookupComboBindingItemUsersDimension)));
            }

            ICfgEntityItemInfo roleEntityItemInfo = View.ViewInfo.Configuration.FindEntityItemInfo<IDBfRole>();
            ICfgTableInfo roleTableInfo = roleEntityItemInfo.With(i => i.TableInfo);
            if (roleTableInfo != null)
            {
                BindingSourceProvider.RegisterBindingItemType(roleTableInfo.Name, typeof(BfcLookupComboBindingItemRoles));
                BindingSourceProvider.RegisterBindingItemType(roleEntityItemInfo.Name, typeof(BfcLookupComboBindingItemRoles));
            }
        }

        /// <summary>
        /// Guards DoView_Initialized so repository items reach the provider only once, even if the
        /// initialized event fires again.
        /// </summary>
        private Boolean processed;

        [Subscribe(MvcEventKeys.DoViewInitialized)]
        private void DoView_Initialized(Object sender, EventArgs ea)
        {
            if (processed)
            {
                return;
            }
            processed = true;
            var view = (ICfgTableView)View.ViewInfo;
            var ri = view.Items().Items().Cast<ICfgRepositoryItem>().ToList();
            // Filter items, including base ones, are added only for views that are not detail
            // views.
            if (!View.IsDetailView())
            {
                ri.AddRange(((ICfgView)view).FilterItems().ItemsWithBase(true).Cast<ICfgRepositoryItem>());
            }
            BindingSourceProvider.ProcessRepositoryItems(ri.ToArray());
        }

        [Subscribe(MvcEventKeys.DoViewDataRefreshing)]
        private void DoViewDataRefreshing(Object sender, EventArgs ea)
        {
            BindingSourceProvider.UpdateDataSources(true);
        }

        #region Добавление связанных с данными обработчиков

        /// <summary>
        /// Built lazily, so each enumeration reflects the provider's current bindings.
        /// </summary>
        public IEnumerable<MvcViewControlBinding> ControlBindings
        {
            get
            {
                return BindingSourceProvider.Bindings.Select(i => i.ToBinding());
            }
        }

        protected override void DoTrackingPropertyChanged(AllalioObjectPropertyChangedEventArgs e)
        {
            BfcLookupComboBindingItemUsers editValueProvider = BindingSourceProvider.Bindings.OfType<BfcLookupComboBindingItemUsers>().FirstOrDefault(i => i.RepositoryItem.Name == e.PropertyName);
        }

        #endregion Добавление связанных с данными обработчиков

        #region Добавление тех, кто НЕ запустился в Initialize

        /// <summary>
        /// Rows that are not AllalioBaseDataObject are ignored. Every lookup binding item except
        /// the grid-lookup-edit kind gets its InitialValue from the property named after its
        /// repository item. A missing or non-lookup value becomes AllalioLookupValue.Empty. ToArray
        /// takes a snapshot before the loop runs.
        /// </summary>
        protected override void DoSetupDataObject(Object dataRow)
        {
            AllalioBaseDataObject dataObject = dataRow as AllalioBaseDataObject;
            if (dataObject == null)
            {
                return;
            }
            BindingSourceProvider.Bindings.OfType<BfcLookupComboBindingItem>()
                    .Where(i => i.Kind != MvcViewControlBindingKind.BindingGridLookupEditWith)
                .ToArray()
                .ForEach(i => i.InitialValue = dataObject.Get(i.RepositoryItem.Name) as AllalioLookupValue? ?? AllalioLookupValue.Empty);
        }

        #endregion Добавление тех, кто НЕ запустился в Initialize

    }




    public class DataRowsByColumnEqualityComparer : IEqualityComparer<AllalioDataRow>
    {

        public DataRowsByColumnEqualityComparer(String columnNameToCompare)
        {
            this.ColumnNameToCompare = columnNameToCompare;
        }

        private String ColumnNameToCompare { get; set; }

        /// <summary>
        /// Values are compared with Object.Equals, so two rows whose column is null count as equal.
        /// With a null or empty column name, no pair is equal.
        /// </summary>
        public Boolean Equals(AllalioDataRow x, AllalioDataRow y)
        {
            if (String.IsNullOrEmpty(this.ColumnNameToCompare))
            {
                return false;
            }

            return Object.Equals(x[this.ColumnNameToCompare], y[this.ColumnNameToCompare]);
        }

        /// <summary>
        /// Follows the same column as Equals. Without a column name it falls back to the row's own
        /// hash, and a null column value hashes to 0.
        /// </summary>
        public Int32 GetHashCode(AllalioDataRow obj)
        {
            if (String.IsNullOrEmpty(this.ColumnNameToCompare))
            {
                return obj.GetHashCode();
            }

            Object value = obj[this.ColumnNameToCompare];
            return value == null ? 0 : value.GetHashCode();
        }

    }

}
