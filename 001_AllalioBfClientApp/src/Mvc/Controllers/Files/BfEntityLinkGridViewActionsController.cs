/*
 * Drives the entity-link grid: it sets the Title column's editor, groups rows by source kind when
 * more than one kind is present, limits edit and delete to rows of the Default source kind, and
 * routes Title clicks to a file, a hyperlink, an entity URL or a read-only detail view. Detail
 * views are looked up from each row's entity meta name and kept in detailViewInfos. That same
 * lookup decides both whether a Title cell keeps its default editor and whether a click can open
 * anything. Initialize must run before grid events arrive, since it attaches the cell-editor
 * handler and creates the plain text editor that handler hands out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.DataServices;
using Allalio.Bf.Client.DataTypeServices.DataNavigation;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Module;
using Allalio.Bf.Configuration.Module.Xml;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration.Views.EditorItems;
using Allalio.Bf.Configuration.Views.FilterView;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Configuration.Views.ReportView;
using Allalio.Bf.Configuration.Views.TableLayout;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Dtl.Services;
using Allalio.Dtl.Services.FilterAndSort;
using Allalio.Configuration.Images;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
    /// <summary>
    /// Attached only to views the nested Checker accepts; it also gives IBfcEntityCodeProvider the
    /// focused row's Code.
    /// </summary>
    [MvcController]
    public class BfEntityLinkGridViewActionsController : MvcBaseGridViewController, IBfcEntityCodeProvider
    {
        /// <summary>
        /// Property names are resolved once from the interface expressions, so comparisons with
        /// grid item names follow renames of Title and EntityLinkSourceKind.
        /// </summary>
        private static readonly string property_Title = ReflectOn<IDBfEntityLinkGridView>.GetPropertyName(i => i.Title);
        private static readonly string property_SourceKind = ReflectOn<IDBfEntityLinkGridView>.GetPropertyName(i => i.EntityLinkSourceKind);

        /// <summary>
        /// Plain text editor put into Title cells that have nothing to open; created in Initialize.
        /// </summary>
        private DevExpress.XtraEditors.Repository.RepositoryItem textEditItem;

        [InjectAttribute]
        public IMvcViewSpaceManager ViewSpaceManager { get; set; }
        [InjectAttribute]
        public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }
        [InjectAttribute]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [InjectAttribute]
        public IBfcConnection Connection { get; set; }

        /// <summary>
        /// Asked first on every Title click, so rows it can open as files never reach the hyperlink
        /// or entity handling.
        /// </summary>
        [InjectAttribute]
        public IBfcFilesOpenSaveActionsController FilesOpenSaveActionsController { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            ((DevExpress.XtraGrid.Views.Grid.GridView)GridView.ControlGridView).CustomRowCellEdit += ControlGridView_CustomRowCellEdit;
            // Built once from the registered TextEdit editor and shared by every cell that needs
            // it.
            textEditItem = DevExpress.XtraEditors.Registrator.EditorRegistrationInfo.Default.Editors["TextEdit"].CreateRepositoryItem();

            ((GridOptionsView)View.ControlGridView.OptionsView).ShowColumnHeaders = View.Template.Services.Service<IMvcDockPanelSupport>() != null;
            View.CurrentLayout().HideColumnsHeader = View.Template.Services.Service<IMvcDockPanelSupport>() == null;
        }

        private static readonly string pKind = ReflectOn<IDBfEntityLinkGridView>.GetPropertyName(j => j.EntityLinkSourceKind);
        private static readonly string pTitle = ReflectOn<IDBfEntityLinkGridView>.GetPropertyName(j => j.Title);

        /// <summary>
        /// Null until the first data update, so the first pass always applies a layout; after that
        /// the layout is rebuilt only when group mode flips.
        /// </summary>
        private bool? prevGroupMode;

        [Subscribe(MvcEventKeys.DoView_DataUpdated)]
        void DoView_DataUpdated(object sender, System.EventArgs ea)
        {
            // Group mode means the rows carry more than one distinct source kind: Default and
            // Related rows together count 2 and turn it on, while all-Default rows count 1 and
            // leave it off.
            var isGroupMode = (View.DataSource as System.Collections.IEnumerable).With(i => i.Cast<IDBfEntityLinkGridView>().Select(j => j.EntityLinkSourceKind.ToValue<BfdEntityLinkSourceKind>()).Distinct().Count() > 1);
            if (prevGroupMode.HasValue && prevGroupMode.Value == isGroupMode)
                return;
            prevGroupMode = isGroupMode;
            foreach (var i in View.CurrentLayout().Columns())
            {
                // Every column other than Title, and also the kind column outside group mode,
                // loses any grouping and sorting.
                if (pKind != i.ItemName || !isGroupMode)
                {
                    if (pTitle != i.ItemName)
                    {
                        i.GroupIndex = -1;
                        i.SortIndex = -1;
                        continue;
                    }
                }
                if (pTitle == i.ItemName)
                {
                    i.GroupIndex = -1;
                    // In group mode Title is the second sort key, after the kind column, so titles
                    // sort ascending inside each kind group.
                    i.SortIndex = isGroupMode ? 1 : 0;
                    i.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                }
                else
                {
                    // Reached only for the kind column in group mode, which becomes the single
                    // group level and the first sort key.
                    i.GroupIndex = 0;
                    i.SortIndex = 0;
                    i.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                }
            }
            // Pushes the changed column settings into the grid control.
            View.LoadControlLayout();
        }

        private IMvcGridView GridView
        {
            get { return View; }
        }

        IMvcTableView TableView
        {
            get { return View; }
        }

        /// <summary>
        /// Attaches only to entity-link grid views that are not in layout edit mode.
        /// </summary>
        private class Checker : Allalio.Bf.Client.Mvc.IChecker
        {
            public bool IsAttachableToView(Allalio.Bf.Client.Mvc.IMvcBaseView view, Allalio.Bf.Client.Mvc.IMvcTemplate template)
            {
                return
                    view.IsNotInLayoutEditMode() &&
                    view.ViewInfo.IsViewOf<IDBfEntityLinkGridView>();
            }
        }

        [Subscribe(MvcEventKeys.DoEdit_CanEdit)]
        void DoEdit_CanEdit(object sender, MvcCanActionEventArgs ea)
        {
            // The answer is left as is when another handler has already refused (CanAction
            // explicitly false) or no row is focused. Precedence groups the first two operands
            // before the ||.
            if (!ea.CanAction.GetValueOrDefault() && ea.CanAction.HasValue || !TableView.HasFocusedValue())
            {
                return;
            }

            // Only links of the Default source kind can be edited; any other kind, such as
            // Related, refuses.
            if (TableView.GetFocusedValue<AllalioEnumValue>(property_SourceKind) != BfdEntityLinkSourceKind.Default.ToEnumValue())
            {
                ea.CanAction = false;
            }
        }

        [Subscribe(MvcEventKeys.DoEdit_CanDelete)]
        void DoEdit_CanDelete(object sender, MvcCanActionEventArgs ea)
        {
            if (!ea.CanAction.GetValueOrDefault() && ea.CanAction.HasValue || !TableView.HasSelectedValues())
            {
                return;
            }

            // A single selected row of a non-Default kind is enough to block deleting the whole
            // selection.
            if (TableView.GetSelectedValues<AllalioEnumValue>(property_SourceKind).Any(i => i != BfdEntityLinkSourceKind.Default.ToEnumValue()))
            {
                ea.CanAction = false;
            }
        }

        /// <summary>
        /// True only for a focused row whose entity meta name resolves to a detail view
        /// configuration.
        /// </summary>
        public bool CanOpenEntity
        {
            get { return TableView.HasFocusedValue() && FindDetailViewInfo(TableView.GetFocusedDataObject()) != null; }
        }

        private static bool IsHyperLink(object dataObject)
        {
            // True when the object implements IDBfEntityLink and its HyperLink is not empty.
            return (dataObject as IDBfEntityLink).With(i => i.HyperLink).IsNotEmpty();
        }

        private static Guid GetEntityId(object dataObject)
        {
            // The casts assume an AllalioBaseDataObject whose Entity value is a lookup with a Guid
            // Id; other shapes throw InvalidCastException.
            return (Guid)((AllalioLookupValue)((AllalioBaseDataObject)dataObject).GetValue<IDBfEntityLink>(i => i.Entity)).Id;
        }

        private static string GetEntityMetaName(object dataObject)
        {
            return (string)((AllalioBaseDataObject)dataObject).GetValue<IDBfEntityLinkGridView>(i => i.EntityMetaName);
        }

        public string Code
        {
            get { return (string)((AllalioBaseDataObject)TableView.GetFocusedDataObject()).With(i => i.GetValue<IDBfEntityLinkGridView>(j => j.Code)); }
        }

        /// <summary>
        /// Returns false only for an empty entity id; a true result can still carry a null
        /// detailViewInfo, which callers must check.
        /// </summary>
        private bool GetEntityInfo(object dataObject, out Guid entityId, out ICfgDetailView detailViewInfo)
        {
            entityId = Guid.Empty;
            detailViewInfo = null;

            entityId = GetEntityId(dataObject);
            if (entityId == Guid.Empty)
            {
                return false;
            }

            detailViewInfo = FindDetailViewInfo(dataObject);
            return true;
        }

        private readonly Dictionary<object, ICfgDetailView> detailViewInfos = new Dictionary<object, ICfgDetailView>();
        /// <summary>
        /// Finds the entity configuration by the row's meta name, then that entity's detail view,
        /// with false passed to both lookups. Results are cached per data object, so repeated
        /// cell-editor and click checks reuse them.
        /// </summary>
        private ICfgDetailView FindDetailViewInfo(object dataObject)
        {
            return detailViewInfos.GetCacheValue(dataObject, i =>
                View.ViewInfo.Configuration.FindEntityInfoByMetaName(GetEntityMetaName(i), false).With(j => j.FindDetailViewInfo(false)));
        }

        private void ShowDetailEntityInfo(object dataObject)
        {
            Guid entityId;
            ICfgDetailView detailViewInfo;
            if (!GetEntityInfo(dataObject, out entityId, out detailViewInfo))
            {
                return;
            }

            if (detailViewInfo == null)
            {
                return;
            }

            // Opens the entity in the read state, passing this view along.
            detailViewInfo.Show(entityId, View, null, null, MvcDetailViewState.Read);
        }

        [Subscribe(MvcEventKeys.DoView_HyperLinkClick)]
        void DoView_HyperLinkClick(object sender, MvcHyperLinkClickEventArgs ea)
        {
            if (ea.Handle)
            {
                return;
            }
            // Every Title click is marked handled, even when none of the branches below ends up
            // opening anything; clicks on other columns are left for other handlers.
            ea.Handle = ea.ItemName == property_Title;
            if (!ea.Handle)
            {
                return;
            }

            var dataObject = ea.DataObject;
            if (dataObject == null)
            {
                return;
            }

            // Order of precedence is file, then hyperlink, then entity code URL, then detail view,
            // and the first match wins.
            if (FilesOpenSaveActionsController.IsCanOpenFile(dataObject))
            {
                FilesOpenSaveActionsController.OpenFile(dataObject);
                return;
            }

            if (IsHyperLink(dataObject))
            {
                MvcHyperLinkColumnsController.StartProcess(((IDBfEntityHyperLink) dataObject).HyperLink);
                return;
            }

            var code = (dataObject as IDBfEntityLinkGridView).With(i => i.Code);
            // Ctrl held alone, with no other modifier, opens the find URL for the code; a plain
            // click opens the view URL instead.
            if (Control.ModifierKeys == Keys.Control && code.IsNotEmpty())
            {
                AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.FindEntity(code), false);
                return;
            }
            if (code.IsNotEmpty())
            {
                AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.ViewEntity(code), false);
                return;
            }

            // Rows without a code fall back to the configured detail view, if one resolves.
            if (FindDetailViewInfo(dataObject) != null)
            {
                ShowDetailEntityInfo(dataObject);
            }
        }

        private void ControlGridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            // Only Title cells are changed; all other columns keep their configured editors.
            if (GridView == null || e.Column.FieldName != property_Title)
            {
                return;
            }

            var dataObject = GridView.GetDataObject(e.RowHandle);
            if (dataObject == null)
            {
                return;
            }

            // Hyperlink rows keep the default editor because a click can always open them.
            if (IsHyperLink(dataObject))
            {
                return;
            }

            // A row whose meta name matches no configured entity or detail view gets the plain
            // text editor, since clicking its title would open nothing.
            if (FindDetailViewInfo(dataObject) == null)
            {
                e.RepositoryItem = textEditItem;
            }
        }
    }
}
