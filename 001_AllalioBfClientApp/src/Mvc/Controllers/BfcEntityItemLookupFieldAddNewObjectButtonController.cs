/*
 * Adds buttons to lookup fields in detail views. A plus button opens a detail view to create a new
 * entity, then writes the created id and title back into the field. A combo button opens a popup
 * menu with Add, Find and Open actions. Buttons are defined when view settings load or when an
 * inplace editor is initialized, recorded in a shared list, and their visibility is recomputed on
 * every idle tick and whenever permissions change. A menu click stores the clicked editor, item,
 * meta name and title in fields that the three actions read, and closing the popup clears them. In
 * entity link detail views the Entity field gets its own add button, whose target view comes from
 * the lookup control's view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Ninject.Core;
using Allalio;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controls;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Components.ServiceProvider;
using Allalio.Configuration;
using Allalio.TableManager.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components.DataObject;
using Allalio.Bf.Configuration.Permissions2;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcController]
    public class BfcEntityItemLookupFieldAddNewObjectButtonController : MvcBaseController, IMvcPopupMenuProvider
    {
        /// <summary>
        /// Lets the controller attach only to views whose view info is a detail view; the template
        /// is ignored.
        /// </summary>
        private class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsDetailView();
            }

            #endregion
        }

        /// <summary>
        /// Both tags serve as button tags, which UpdateButtonVisible compares against to tell the
        /// two kinds apart; this one is also the popup menu key used by PopupMenus and
        /// ShowPopupMenu.
        /// </summary>
        private const string EntityMenuButtonTag = "EntityMenuButton";
        private const string AddNewObjectButtonTag = "AddNewObject";

        /// <summary>
        /// Meta name of the area entity, resolved once in Initialize; CanActionFindEntity treats an
        /// empty value as no restriction.
        /// </summary>
        private string areaMetaName;
        /// <summary>
        /// These four fields describe the lookup field whose menu button was clicked; they are
        /// filled in DoProcessMenuButtonClick and reset to null when the popup closes, so the
        /// actions only see them while the menu is open.
        /// </summary>
        private BaseEdit currentEditor;
        private ICfgRepositoryItem currentItemInfo;
        private string currentMetaName;
        private string currentTitle;
        /// <summary>
        /// Separate add button for the Entity field of an entity link detail view; its state is
        /// driven by DoView_Idle rather than by the buttons list.
        /// </summary>
        private EditorButton entityLinkButton;

        #region Injects

        [Inject]
        public IMvcLookupViewNameFinder LookupViewNameFinder { get; set; }

        [Inject]
        public IBfcBindingSourceProvider BindingSourceProvider { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        [MvcAction("General view commands", "Add")]
        [AllalioImage("AddAction")]
        public MvcSimpleAction ActionAddEntity { get; set; }

        [Inject]
        [MvcAction("General view commands", "Find Entity")]
        [AllalioImage("entity_find")]
        public MvcSimpleAction ActionFindEntity { get; set; }

        [Inject]
        [MvcAction("General view commands", "Open Entity")]
        [AllalioImage("entity_view")]
        public MvcSimpleAction ActionViewEntity { get; set; }

        #endregion

        /// <summary>
        /// Wires each injected action to its execute and update handlers before anything can be
        /// clicked.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            SetupSimpleAction(ActionAddEntity, DoActionAddEntityExecute, DoActionAddEntityUpdate);
            SetupSimpleAction(ActionFindEntity, DoActionFindEntityExecute, DoActionFindEntityUpdate);
            SetupSimpleAction(ActionViewEntity, DoActionViewEntityExecute, DoActionViewEntityUpdate);

            areaMetaName = Configuration.FindEntityItemInfo<IDBfArea>().With(i => i.EntityInfo().MetaName);
        }

        #region ActionViewEntity
        /// <summary>
        /// Open is disabled when the clicked editor holds one of the system user or role ids in
        /// exceptIds.
        /// </summary>
        public bool CanActionViewEntity
        {
            get { return !exceptIds.Contains(EntityId); }
        }

        private void DoActionViewEntityUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction) sender).Enabled.SetItemValue(ThisClassId, CanActionViewEntity);
        }

        private void DoActionViewEntityExecute(object sender, EventArgs ea)
        {
            if (!CanActionViewEntity)
            {
                return;
            }

            // The action only opens a URL when the registry holds a code for the entity; an empty
            // code makes the click do nothing.
            string code = FindCode();
            if (code.IsNotEmpty())
            {
                AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.ViewEntity(code));
            }
        }

        #endregion

        #region ActionFindEntity

        public bool CanActionFindEntity
        {
            // Find is also disabled when the clicked lookup field points at the area entity,
            // unless no area entity is configured.
            get { return (areaMetaName.IsNullOrEmpty() || currentMetaName != areaMetaName) && !exceptIds.Contains(EntityId); }
        }

        private void DoActionFindEntityUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionFindEntity);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, CanActionFindEntity);
        }

        private void DoActionFindEntityExecute(object sender, EventArgs ea)
        {
            if (!CanActionFindEntity)
            {
                return;
            }

            string code = FindCode();
            if (code.IsNotEmpty())
            {
                AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.FindEntity(code));
            }
        }

        #endregion

        #region ActionAddEntity

        public bool CanActionAddEntity
        {
            get {
                // Add requires, in order, a known meta name, create permission on that entity, an
                // editor that is not read-only, an item and a configured add-new detail view. The
                // read-only test compares with true, so a null editor fails it.
                return currentMetaName.IsNotEmpty() && Configuration.IsAllowEntityOperation(Connection, BfdPermissionEntityOperationFlags.AllowCreate, currentMetaName) &&
                    currentEditor.With(i => !i.Properties.IsReadOnlyEx()) == true &&
                    currentItemInfo != null &&
                    LookupViewNameFinder.GetAddNewObjectDeatilViewName(currentItemInfo, Configuration).IsNotEmpty(); 
            }
        }

        private void DoActionAddEntityUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionAddEntity);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, CanActionAddEntity);
            ((MvcBaseAction)sender).Caption = GetString("CreateNew").FormatEx(currentTitle);     
        }

        private void DoActionAddEntityExecute(object sender, EventArgs ea)
        {
            if (!CanActionAddEntity)
            {
                return;
            }
            
            // Both fields are already implied by CanActionAddEntity; this check keeps the call
            // from receiving nulls.
            if (currentEditor != null && currentItemInfo != null)
            {
                ProcessClick_AddNewObject(currentEditor, currentItemInfo);
            }        
        }

        #endregion

        [Subscribe(MvcEventKeys.View_SettingsLoaded)]
        private void DoView_SettingsLoaded(object sender, EventArgs ea)
        {
            InitializeAddButtons();
        }

        private void InitializeAddButtons()
        {
            // Calendar views do not get lookup buttons.
            if (View.IsCalendarView())
            {
                return;
            }

            // Walks every configured item and handles only those whose repository item is a button
            // edit; other editors cannot host buttons.
            foreach (ICfgTableViewItem itemInfo in ((ICfgTableView)View.ViewInfo).Items().Items())
            {
                RepositoryItemButtonEdit item = ((IMvcViewItemsSupport)View).FindRepositoryItem(itemInfo) as RepositoryItemButtonEdit;
                if (item != null)
                {
                    ProcessItem(itemInfo, item);
                }
            }
        }

        [Subscribe(MvcEventKeys.ControlBindings_InplaceEditInitialization)]
        private void DoControlBindings_InplaceEditInitialization(object sender, MvcRepositoryItemForInplaceEditInitializationEventArgs ea)
        {
            // Inplace editors, such as grid cells, go through the same ProcessItem path as the
            // view's own repository items.
            RepositoryItemButtonEdit edit = ea.Item as RepositoryItemButtonEdit;
            if (edit == null)
            {
                return;
            }

            ProcessItem(ea.ItemInfo, edit);
        }

        [Subscribe(MvcEventKeys.View_Idle)]
        private void DoView_Idle(object sender, EventArgs ea)
        {
            if (!View.IsInitialized)
            {
                return;
            }

            // Visibility depends on the focused record's value, so it is recomputed on each idle
            // tick once the view is initialized.
            UpdateButtons();

            // process entity link
            if (entityLinkButton == null)
            {
                return;
            }

            var detailView = EntityLinkDetailViewInfo;

            // Visible is false when no detail view is found, and the && then stops before
            // detailView is dereferenced for the permission check.
            entityLinkButton.Visible = detailView != null;
            entityLinkButton.Enabled = entityLinkButton.Visible && Configuration.IsAllowEntityOperation(
                Connection, BfdPermissionEntityOperationFlags.AllowCreate, detailView.EntityItemInfo().EntityInfo().MetaName);

            if (detailView != null)
            {
                entityLinkButton.ToolTip = GetString("CreateNew").FormatEx(detailView.EntityItemInfo().EntityInfo().RootEntityItemInfo().DisplayName);
            }
        }

        private ICfgDetailView EntityLinkDetailViewInfo
        {
            get
            {
                // Finds the MvcLookupDialogEdit named after the Entity property and takes the
                // detail view of the entity its lookup view shows; the result is null when there
                // is no entity link button or any step is missing.
                return entityLinkButton.With(_ => 
                    ((IMvcDetailView)View).Controls.OfType<MvcLookupDialogEdit>()
                        .FirstOrDefault(i => i.Name == pEntity)
                        .With(i => i.Properties.ViewInfo)
                        .With(i => i.EntityItemInfo().EntityInfo().FindDetailViewInfo()));
            }
        }

        private void ProcessItem(ICfgTableViewItem itemInfo, RepositoryItemButtonEdit item)
        {
            // Fields that show a sub view are left without buttons.
            if ((itemInfo as ICfgDetailViewItem).With(i => i.SubViewName).IsNotEmpty())
            {
                return;
            }

            if (View.ViewInfo.IsViewOf<IDBfEntityLinkDetailView>() && itemInfo.Name == pEntity)
            {
                // for entity link use another button
                entityLinkButton = CreateButton(itemInfo, item, "", "");
                // The button is passed an empty meta name, so UpdateButtonVisible leaves it alone;
                // it stays hidden until DoView_Idle finds a target view.
                entityLinkButton.With(i => i.Visible = false);
                return;
            }

            string metaName = null, title = null;
            ICfgEntityItemInfo entityItemInfo = null;

            // The entity is taken from the add-new view when one is configured and defines an
            // entity item; otherwise the data source name is tried first as a meta name and then
            // as an item name.
            string viewName = LookupViewNameFinder.GetAddNewObjectDeatilViewName(itemInfo, View.ViewInfo.Configuration);
            if (!viewName.IsNullOrEmpty())
            {
                ICfgView viewInfo = Configuration.GetView(viewName);
                if (viewInfo.IsEntityItemDefined())
                {
                    entityItemInfo = viewInfo.EntityItemInfo();
                }
            }
            else if (itemInfo.DataSourceName.IsNotEmpty())
            {
                entityItemInfo = Configuration.FindEntityItemInfoByMetaName(itemInfo.DataSourceName, false) ??
                    Configuration.FindEntityItemInfo(itemInfo.DataSourceName);
            }

            if (entityItemInfo == null)
            {
                return;
            }

            metaName = entityItemInfo.EntityInfo().MetaName;
            title = entityItemInfo.DisplayName;

            // The menu button is added for any field whose entity resolves; the plus button
            // additionally needs a writable field and an add-new view.
            CreateMenuButton(itemInfo, item, metaName, title);

            if (!itemInfo.ReadOnly && viewName.IsNotEmpty())
            {
                CreateButton(itemInfo, item, metaName, title);
            }
        }

        private EditorButton CreateMenuButton(ICfgTableViewItem itemInfo, RepositoryItemButtonEdit item, 
            string metaName, string title)
        {
            // The click handler captures metaName and title, so each field's menu carries its own
            // entity; a null result means no button was defined and nothing is registered.
            var button = (EditorButton) item.DefineEditorButton(
                itemInfo,
                EntityMenuButtonTag,
                DevExpress.XtraEditors.Controls.ButtonPredefines.Combo,
                null,
                (info, _item) => DoProcessMenuButtonClick(info, _item, metaName, title));

            if (button == null)
            {
                return null;
            }

            RegisterButton(itemInfo, metaName, title, button, "STR_EntityInformationButtonHint");

            return button;
        }

        private EditorButton CreateButton(ICfgTableViewItem itemInfo, RepositoryItemButtonEdit item,
            string metaName, string title)
        {
            var button = (EditorButton)item.DefineEditorButton(
                itemInfo,
                AddNewObjectButtonTag,
                DevExpress.XtraEditors.Controls.ButtonPredefines.Plus,
                null,
                ProcessClick_AddNewObject);

            if (button == null)
            {
                return null;
            }

            RegisterButton(itemInfo, metaName, title, button, "CreateNew");

            return button;
        }

        private void RegisterButton(ICfgTableViewItem itemInfo, string metaName, string title, EditorButton button, string tooltipKey)
        {
            // A button already in the list is skipped, so repeated settings-loaded or
            // inplace-initialization events do not add duplicate entries.
            if (!buttons.All(i => i.Item1 != button))
            {
                return;
            }

            if (title.IsNotEmpty())
            {
                button.ToolTip = GetString(tooltipKey).FormatEx(title);
            }

            // Each entry stores the button, its entity meta name and the item name used later to
            // read the field value.
            buttons.Add(Tuple.Create(button, metaName, itemInfo.Name));

            UpdateButtonVisible(button, metaName, itemInfo.Name);
        }

        [Subscribe(BfcPermissionUpdateEventKind.PermissionsChanged)]
        private void DoPermissionsChanged(object sender, EventArgs ea)
        {
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Reapplies visibility to every registered button.
            buttons.ForEach(i => UpdateButtonVisible(i.Item1, i.Item2, i.Item3));
        }

        private void UpdateButtonVisible(EditorButton button, string entityMetaName, string itemName)
        {
            // An empty meta name marks the entity link button, whose visibility DoView_Idle
            // handles instead.
            if (entityMetaName.IsNullOrEmpty())
            {
                return;
            }

            // The record comes from the focused data object when the view supports focus;
            // otherwise it is the detail view's DataRow, but only once the view is initialized.
            // The field's lookup value is then read by item name.
            AllalioLookupValue value = (View as IMvcViewFocuseSupport).With(i => i.GetFocusedDataObject() as AllalioBaseDataObject,
                    (View as IMvcDetailView).With(d => View.IsInitialized ? d.DataRow as AllalioBaseDataObject : null))
                .With(i => i.GetSafe<AllalioLookupValue>(itemName));

            if (Equals(button.Tag, AddNewObjectButtonTag))
            {
                // The plus button shows only for an empty field with create permission. When the
                // view is a detail view and holds a ButtonEdit with this name, that control must
                // also be enabled and not read-only; otherwise the trailing With defaults to true.
                button.Visible = (value == null || value.IsEmpty) 
                    && Configuration.IsAllowEntityOperation(Connection, BfdPermissionEntityOperationFlags.AllowCreate, entityMetaName)
                    && View.As<IMvcDetailView>().With(i => i.Controls.OfType<ButtonEdit>().FirstOrDefault(k => k.Name == itemName))
                    .With(i => i.Enabled && !i.Properties.IsReadOnlyEx(), true);
            }

            if (Equals(button.Tag, EntityMenuButtonTag))
            {
                // The menu button shows only for a filled field whose id is not one of the system
                // ids in exceptIds.
                button.Visible = value != null && !value.IsEmpty && !exceptIds.Contains(value.Id.As<Guid>());
            }
        }

        private void DoProcessMenuButtonClick(BaseEdit baseEdit, ICfgRepositoryItem itemInfo, string metaName, string title)
        {
            // Stores the clicked field so the Add, Find and Open handlers know which editor they
            // act on; the close callback below clears it again.
            this.currentEditor = baseEdit;
            this.currentItemInfo = itemInfo;
            this.currentMetaName = metaName;
            this.currentTitle = title;

            var mousePosition = System.Windows.Forms.Control.MousePosition;

            ((IAllalioServiceProviderHolder)View.Template).Services.Service<IMvcPopupMenuService>().ShowPopupMenu(EntityMenuButtonTag, mousePosition.X, mousePosition.Y, (e, a) =>
            {
                this.currentEditor = null;
                this.currentItemInfo = null;
                this.currentMetaName = null;
                this.currentTitle = null;
            });
        }

        private void ProcessClick_AddNewObject(BaseEdit baseEdit, ICfgRepositoryItem itemInfo)
        {
            // A read-only editor cannot accept the new value, so no view is opened.
            if (baseEdit.Properties.IsReadOnlyEx())
            {
                return;
            }

            string viewName = null;

            // for entity link use another button
            bool isEntityLinkButton = itemInfo.Name == pEntity && View.ViewInfo.IsViewOf<IDBfEntityLinkDetailView>();
            // For the entity link Entity field, the target view comes from the lookup control; if
            // none is found, it falls back to the configured add-new view below.
            if (isEntityLinkButton)
            {
                // use detail view info by link info
                viewName = EntityLinkDetailViewInfo.With(i => i.ViewName);
            }

            // use view name by item config
            if (viewName.IsNullOrEmpty())
            {
                viewName = LookupViewNameFinder.GetAddNewObjectDeatilViewName(itemInfo, View.ViewInfo.Configuration);
            }

            if (viewName.IsNullOrEmpty())
            {
                return;
            }

            ICfgDetailView cfgViewInfo = Configuration.FindView<ICfgDetailView>(viewName);
            if (cfgViewInfo == null)
            {
                return;
            }

            var focuse = View as IMvcViewFocuseSupport;
            if (focuse != null)
            {
                var dataObject = focuse.GetFocusedDataObject();
            }

            Dictionary<object, object> values = new Dictionary<object, object>();

            // The lookup id field defaults to the Id property, and the display field defaults to
            // EntityItemTitle. For example, an item with no lookup field names reads back Id and
            // EntityItemTitle.
            string id = itemInfo.LookupIdFieldName.IsNullOrEmpty() ?
                ReflectOn<IBfBaseEntityItem>.GetPropertyName(i => i.Id) :
                itemInfo.LookupIdFieldName;
            string display = !itemInfo.LookupDisplayFieldName.IsNullOrEmpty() ?
                itemInfo.LookupDisplayFieldName :
                ReflectOn<IBfBaseEntityItem>.GetPropertyName(i => i.EntityItemTitle);

            BfdQueryField idField = new BfdQueryField(id, typeof(Guid)),
                displayField = new BfdQueryField(display, typeof(string));

            // Entity link records are written through EntityId and EntityItemTitle instead of the
            // item's lookup fields.
            if (isEntityLinkButton)
            {
                idField = BfdQueryField.Create<IBfBaseEntityItem>(i => i.EntityId);
                displayField = BfdQueryField.Create<IBfBaseEntityItem>(i => i.EntityItemTitle);
            }

            // Both keys are preset to null; Show in Edit state is given this dictionary, and a
            // null id after it returns means no new record came back, so the editor is left
            // unchanged.
            values[idField] = null;
            values[displayField] = null;

            // show
            cfgViewInfo.Show(null, null, values, null, MvcDetailViewState.Edit);
            if (values[idField] == null)
            {
                return;
            }

            // Data sources are refreshed before the value is set, so lookups can include the newly
            // created record.
            BindingSourceProvider.UpdateDataSources(true);

            // view value
            var value = new AllalioLookupValue(values[idField], values[displayField] as string);

            // set value
            MvcEditorProvider.SetEditValue(baseEdit, value);
        }

        /// <summary>
        /// Reads the editor's value as a lookup value and converts its id to a Guid.
        /// </summary>
        private static Guid GetId(BaseEdit editor)
        {
            return editor.With(i => i.EditValue.As<AllalioLookupValue>().Id.As<Guid>());
        }

        /// <summary>
        /// Id held by the editor whose menu is open.
        /// </summary>
        Guid EntityId
        {
            get { return GetId(currentEditor); }
        }

        /// <summary>
        /// For a non-empty id, queries the entity registry record matching the current database and
        /// this entity, and takes the first column of the first row as the code; it returns an
        /// empty string when the id is empty or nothing is found.
        /// </summary>
        private string FindCode()
        {
            string code = "";
            var id = EntityId;

            if (id != Guid.Empty)
            {
                Connection.WrapSendCommand(Configuration.DatabaseId(), ctx =>
                {
                    code = ctx.Query<IDBfEntityRegistryRecord, BfdSelectQueryResult>(BfdSelectQuery.Create<IDBfEntityRegistryRecord>(
                        i => i.Database == BfqRef.Param(BfdSettingsConst.DatabaseId) && i.Entity == BfqRef.Param(id)))
                    .With(i => i.Table).With(i => i.FirstOrDefault()).With(j => j[0] as string);
                });
            }

            return code;
        }

        /// <summary>
        /// Registered buttons with their entity meta name and item name; filled by RegisterButton
        /// and read on idle and on permission changes.
        /// </summary>
        private readonly List<Tuple<EditorButton, string, string>> buttons = new List<Tuple<EditorButton, string, string>>();

        #region IMvcPopupMenuProvider Members

        /// <summary>
        /// Declares the single popup menu that the combo button opens through the popup menu
        /// service.
        /// </summary>
        public IEnumerable<MvcPopupMenuItem> PopupMenus
        {
            get
            {
                yield return new MvcPopupMenuItem(EntityMenuButtonTag);
            }
        }

        #endregion

        /// <summary>
        /// System user and role ids for which Open, Find and the menu button are suppressed.
        /// </summary>
        private static readonly Guid[] exceptIds = new[]
        {
            BfdServerSettingsConst.SystemUserId, BfdServerSettingsConst.SystemUserPersonalRoleId,
            BfdServerSettingsConst.UnassignedRoleId, BfdServerSettingsConst.UnassignedUserId
        };

        /// <summary>
        /// Property name of Entity on the entity link detail view, used to recognize that field and
        /// its lookup control by name.
        /// </summary>
        private static readonly string pEntity = ReflectOn<IDBfEntityLinkDetailView>.GetPropertyName(i => i.Entity);
    }
}
