/*
 * Supplies the filter control with column descriptions built from an entity item configuration,
 * from a storage registry, or, when enabled, from the common base properties of the user entity.
 * Setting EntityItemInfo or StorageRegistry rebuilds the data source and asks the binding source
 * provider to refresh. Column editors are created on first request, kept per configuration item,
 * and given settings bindings from the binding source provider and from entity filter binding
 * services in the view scope. A simple variant turns off action-kind and changed-clause columns,
 * and a lookup controller asks the server for a row count to decide whether a lookup dialog loads
 * every record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Dtl;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Components.Controls.FilterControl;
using Allalio.Components.InterfaceParser;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Ninject.Core;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcController(MvcControllerFlags.Template)]
    public class BfcEntityOrStorageRegistryFilterColumnInfosDataSourceController : MvcBaseFilterColumnInfosDataSourceController
    {
        [Inject]
        public IMvcEditorProvider EditorProvider { get; set; }

        [Inject]
        public IBfcBindingSourceProvider BindingSourceProvider { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        /// <summary>
        /// Filled only by GetRepositoryItem, so each configuration item gets one editor. It is not
        /// cleared when the view deactivates or the entity changes.
        /// </summary>
        private readonly Dictionary<ICfgRepositoryItem, RepositoryItem> repositoryItems = new Dictionary<ICfgRepositoryItem, RepositoryItem>();
        /// <summary>
        /// Names of properties declared on the base root entity interfaces. GetData uses them to
        /// keep only common items when no entity is set.
        /// </summary>
        private readonly HashSet<string> baseProperties = new HashSet<string>();

        private static readonly AllalioInterfaceInfo[] baseInterfaces = AllalioInterfaceParser.ParseInterfaces(CfgAdminExtensions.BaseRootEntityItemInterafces);

        public override void Initialize()
        {
            base.Initialize();
            // Rebuilt from the parsed interfaces on each Initialize. The set drops names that
            // several interfaces share.
            baseProperties.Clear();
            baseInterfaces
                .SelectMany(k => k.Properties.Keys)
                .ForEach(i => baseProperties.Add(i));
        }

        protected override void DoViewDeactivate(object sender, EventArgs ea)
        {
            base.DoViewDeactivate(sender, ea);
            // The fields are reset directly rather than through the setters, so deactivation
            // triggers no data-source refresh.
            entityItemInfo = null;
            storageRegistry = null;
        }

        protected override RepositoryItem GetRepositoryItem(ICfgRepositoryItem repositoryItemInfo)
        {
            return repositoryItems.GetCacheValue(repositoryItemInfo,
                _repositoryInfo =>
                    {
                        // The factory builds the editor for an item that is not yet in
                        // repositoryItems.
                        var repositoryItem = EditorProvider.CreateRepositoryItem(_repositoryInfo, View.ViewInfo.Configuration);

                        // Only bindings whose control name equals the item name and whose kind
                        // includes Settings are applied, against the new editor and the view
                        // control.
                        BindingSourceProvider
                            .ProcessRepositoryItems(new[] { repositoryItemInfo })
                            .Where(i => i.ControlName == repositoryItemInfo.Name)
                            .Where(i => i.Kind.Contains(MvcViewControlBindingKind.Settings))
                            .ForEach(i => i.Bind(repositoryItem, View.ViewControl));


                        // Entity-specific binding services in the view scope add their settings
                        // bindings only when an entity is set. With only a storage registry they
                        // are skipped.
                        if (EntityItemInfo != null)
                        {
                            View.Scope.Services.OfType<IBfcEntityFilterControlBindingsProvider>()
                            .SelectMany(i => i.GetBindings(EntityItemInfo.EntityInfo()))
                            .Where(i => i.ControlName == repositoryItemInfo.Name)
                            .Where(i => i.Kind.Contains(MvcViewControlBindingKind.Settings))
                            .ForEach(i => i.Bind(repositoryItem, View.ViewControl));
                        }

                        // Raised after all bindings are applied, so subscribers receive a
                        // configured editor.
                        RaiseFilterRepositoryItemCreatedEvent(_repositoryInfo, repositoryItem);

                        return repositoryItem;
                    });
        }

        private ICfgEntityItemInfo entityItemInfo;

        public ICfgEntityItemInfo EntityItemInfo
        {
            get { return entityItemInfo; }
            set
            {
                // An unchanged value normally returns without a refresh. Setting null again while
                // UseCommonItemsForEmtptyEntityInfo is true still rebuilds the data source each
                // time.
                if (entityItemInfo == value)
                {
                    if (entityItemInfo == null && UseCommonItemsForEmtptyEntityInfo)
                        Update();

                    return;
                }

                entityItemInfo = value;
                Update();
            }
        }

        private ICfgStorageRegistry storageRegistry;

        public ICfgStorageRegistry StorageRegistry
        {
            get { return storageRegistry; }
            set
            {
                // Unlike EntityItemInfo, an unchanged registry never triggers a refresh.
                if (storageRegistry == value)
                    return;

                storageRegistry = value;

                UpdateDataSource();
                BindingSourceProvider.UpdateDataSources(true);
            }
        }

        private void Update()
        {
            UpdateDataSource();
            BindingSourceProvider.UpdateDataSources(true);
        }

        public bool ActionKindFieldEnbaled { get; set; }

        public bool ChangedClausesEnbaled { get; set; }

        public bool UseCommonItemsForEmtptyEntityInfo { get; set; }

        protected override IEnumerable<AllalioFilterColumnInfo> GetData()
        {
            // With nothing set and common mode off, the filter has no columns.
            if (EntityItemInfo == null && StorageRegistry == null && !UseCommonItemsForEmtptyEntityInfo)
                return new AllalioFilterColumnInfo[0];

            IEnumerable<ICfgFilterItem> properties = null;

            // With no entity but common mode on, the user entity's filter items (including base
            // items) are limited to names found in baseProperties.
            if (EntityItemInfo == null && UseCommonItemsForEmtptyEntityInfo)
            {
                    properties = 
                        Configuration.GetEntityItemInfo<Bf.Configuration.DataModel.IDBfUser>().FilterItems().ItemsWithBase()
                        .Where(i => baseProperties.Contains(i.Name));
            }

            if (EntityItemInfo != null)
            {
                properties = EntityItemInfo.FilterItems().ItemsWithBase();
            }

            // Checked last, so when both an entity and a registry are set, the registry's items
            // win.
            if (StorageRegistry != null)
            {
                properties = StorageRegistry.FilterItems().ItemsWithBase();
            }

            if (properties == null)
                return new AllalioFilterColumnInfo[0];

            var result = new List<AllalioFilterColumnInfo>();

            foreach (var property in properties)
            {
                // With changed clauses off, entity-table and comment items are dropped. With them
                // on, these items are kept and every column gets its changed clauses.
                if (!ChangedClausesEnbaled && (property.IsEntityTableFilterItem() || property.IsCommentFilterItem()))
                    continue;

                var columnInfo = GetColumnInfo(property);

                if (ChangedClausesEnbaled)
                    ProcessColumnInfo(property, columnInfo);

                result.Add(columnInfo);
            }

            // The action-kind column is appended after the property columns. It is passed
            // GetRepositoryItem so its editor goes through the same cache.
            if (ActionKindFieldEnbaled)
                result.AddEntityActionKind(Configuration, GetRepositoryItem);

            return result;
        }

        /// <summary>
        /// Adds one clause for each changed flag in the item's mask, with labels read from
        /// configuration strings. For example, a mask holding PropertyChanged and PropertyChangedTo
        /// adds Changed and ChangeTo.
        /// </summary>
        protected static void ProcessColumnInfo(ICfgFilterItem filterItem, AllalioFilterColumnInfo columnInfo)
        {
            if (filterItem.ClauseChangedMask.Contains(BfClauseChangedMask.PropertyChanged))
                columnInfo.AddClauseInfo("Changed", filterItem.Configuration.GetStringValue("FilterContext_PropertyChanged"), 0);

            if (filterItem.ClauseChangedMask.Contains(BfClauseChangedMask.PropertyChangedFrom))
                columnInfo.AddClauseInfo("ChangeFrom", filterItem.Configuration.GetStringValue("FilterContext_PropertyChangedFrom"), 1);

            if (filterItem.ClauseChangedMask.Contains(BfClauseChangedMask.PropertyChangedTo))
                columnInfo.AddClauseInfo("ChangeTo", filterItem.Configuration.GetStringValue("FilterContext_PropertyChangedTo"), 1);
        }

        /// <summary>
        /// Accepts every view and template.
        /// </summary>
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return true;
            }
        }
    }

    [MvcController(MvcControllerFlags.Template)]
    public class BfcEntityOrStorageRegistryFilterColumnInfosDataSourceSimpleController : BfcEntityOrStorageRegistryFilterColumnInfosDataSourceController
    {
        /// <summary>
        /// The base Initialize runs first, then both switches are turned off. As a result, GetData
        /// adds no action-kind column and skips entity-table and comment items.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            ActionKindFieldEnbaled = false;
            ChangedClausesEnbaled = false;
        }

        /// <summary>
        /// Accepts every view and template.
        /// </summary>
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return true;
            }
        }
    }

    [MvcController]
    public class BfcLookupDialogController : MvcBaseController
    {
        [Inject]
        public IBfcConnection Connection { get; set; }

        [Subscribe(MvcEventKeys.DoLookupDialog_QueryUpdateAfterCreate)]
        private void DoLookupDialog_QueryUpdateAfterCreate(object sender, MvcQueryUpdateAfterCreateEventArgs ea)
        {
            // Stays -1 when the callback never assigns a value.
            var count = -1L;
            Connection.WrapSendCommand(View.ViewInfo.Configuration.DatabaseId(), context =>
                {
                    // Takes the first column of the first returned row as a long, falling back to
                    // -1 when there is no first row.
                    context.SendCompressedDataPacket(r => count = r.Table.FirstOrDefault().With(l => Convert.ToInt64(l[0]), -1L));
                });
            ea.ItemsCount = count;
            // All records load only for a known count below 100. For example, 42 loads everything,
            // while 100 or -1 does not.
            ea.LoadAllRecords = count >= 0 && count < 100;
        }

        protected class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches only to lookup views over entity items whose template context is the
                // full-info component.
                return view.IsLookupView() &&
                    view.ViewInfo.IsEntityItemView() &&
                    Equals(template.TemplateContext, MvcGeneralTemplateComponents.FullInfo);
            }
        }
    }
}
