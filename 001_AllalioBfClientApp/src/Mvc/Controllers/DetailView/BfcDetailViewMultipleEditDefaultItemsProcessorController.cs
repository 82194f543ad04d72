/*
 * Handles the default editable items of a detail view in multiple-edit mode. It takes the view's
 * field-bound items that no other multiple-edit processor in the scope has claimed, and saves any
 * changed values as one edit command. On refresh it queries each item's values. For items whose
 * property has a hash value it runs two queries and keeps both results per item name, and the
 * direct data update event later reads those pairs to set up each item's property options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView {
    [MvcController]
    public class BfcDetailViewMultipleEditDefaultItemsProcessorController :
        BfcBaseDetailViewMultipleEditItemsProcessorController {
        #region Nested classes

        /// <summary>
        /// Attaches the controller only outside layout edit mode, and only to a multiple-edit
        /// detail view that has an entity item defined.
        /// </summary>
        private class Checker : IChecker {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                return view.IsNotInLayoutEditMode() &&
                    view.ViewInfo.IsDetailViewMultipleEdit() &&
                    view.ViewInfo.IsEntityItemDefined();
            }
        }

        #endregion

        #region Static

        private static readonly string pComment;

        static BfcDetailViewMultipleEditDefaultItemsProcessorController() {
            // Takes the name of the Comment property from the expression, so that refresh can skip
            // the comment item by name.
            pComment = ReflectOn<IDBfEntityComments>.GetPropertyName(i => i.Comment);
        }

        #endregion

        /// <summary>
        /// Keyed by item name. Slot 0 of each array holds the result of the item's own field query,
        /// and slot 1 holds the result of the hash field query.
        /// </summary>
        private readonly Dictionary<string, BfdSelectQueryResult[]> hashResults =
            new Dictionary<string, BfdSelectQueryResult[]>();

        #region Properties

        [Ninject.Core.Optional]
        [Ninject.Core.Inject]
        public IBfcDetailViewMultipleEditWorkflowService WorkflowEditService {
            get;
            set;
        }

        #endregion

        #region Base overrides

        /// <summary>
        /// Items named by any other multiple-edit processor in the view's scope are left out. This
        /// controller is excluded from that search so that its own names don't rule out its own
        /// items.
        /// </summary>
        protected override string[] DoSetupItems() {
            List<IBfcMultipleEditItemsProcessor> processrs = View.Scope.Services
                .OfType<IBfcMultipleEditItemsProcessor>()
                .Where(i => i != this)
                .ToList();

            string[] customItemNames = processrs
                .SelectMany(i => i.ItemNames)
                .ToArray();

            ICfgDetailViewItem[] customItems = View.ViewInfo.Items().Items()
                .Where(
                    i => !i.ManualRequest && !i.Hidden &&
                    !customItemNames.Contains(i.Name) && i.SubViewName.IsNullOrEmpty()
                )
                .ToArray();
            return customItems
                .Where(i => i.FieldName.IsNotEmpty())
                .Select(i => i.Name)
                .ToArray();
        }

        /// <summary>
        /// No command is sent when no value changed.
        /// </summary>
        protected override void DoSave(IBfcCommandsSupport context, Guid originalEntityItemId) {
            Dictionary<string, object> changedValues = GetChangedValues();
            if(changedValues.Any()) {
                SendEntityEditCommand(context, originalEntityItemId, changedValues);
            }
        }

        protected override void DoRefresh() {
            // Cleared first so that pairs from an earlier refresh don't reach the update handler.
            hashResults.Clear();
            foreach(ICfgDetailViewItem item in ManagedViewItems) {
                if(item.Name == pComment) {
                    continue;
                }
                ICfgEntityItemPropertyInfo propertyInfo = View.ViewInfo.EntityItemInfo().GetPropertyInfo(item.Name);
                if(propertyInfo.HashValue != null) {
                    SimpleSelectData<IBfBaseEntityItem>(
                        i => i.Field(propertyInfo.HashValue.RepositoryItem().ToQueryField()),
                        r => DoProcessHashResult(item.Name, true, r),
                        2, true);
                    SimpleSelectData<IBfBaseEntityItem>(
                        i => i.Field(item.ToQueryField()),
                        r => DoProcessHashResult(item.Name, false, r),
                        2, true);
                } else {
                    // Without a hash value the query has no callback, so the item gets no entry in
                    // the results.
                    SimpleSelectData<IBfBaseEntityItem>(
                        i => i.Field(item.ToQueryField()),
                        null, 2, true);
                }
            }
        }

        #endregion

        #region Commands events

        private void DoProcessHashResult(string itemName, bool isHash, BfdSelectQueryResult result) {
            // Creates the two-slot array when the first result for an item arrives. If the hash
            // result comes first, slot 1 is filled and slot 0 waits for the field query.
            hashResults.GetCacheValue(itemName, i => new BfdSelectQueryResult[2])[isHash ? 1 : 0] = result;
        }

        [Subscribe(MvcEventKeys.View_DataUpdateDirect)]
        private void DoView_DataUpdateDirect(object sender, EventArgs ea) {
            foreach(KeyValuePair<string, BfdSelectQueryResult[]> pcKv in hashResults) {
                BfdSelectQueryResult qr = pcKv.Value[0];
                BfdSelectQueryResult sqr = pcKv.Value[1];
                // Setup gets the first column of the field query's first row, or the default when
                // there are no rows, together with the row count of the hash query.
                GetPropertyOptions(pcKv.Key).Setup(qr.Table.Select(i => i.GetValue(0)).FirstOrDefault(),
                    sqr.Table.Count);
            }
        }

        #endregion
    }
}
