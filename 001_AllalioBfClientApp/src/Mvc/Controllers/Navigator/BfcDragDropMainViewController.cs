/*
 * Turns drag-and-drop gestures on a table view of entity items into server commands. Dropped row
 * keys are looked up in the view's data objects and turned into entity or entity-item ids, each
 * paired with configuration info. The optional extractor is given a fallback tuple read straight
 * from the row. Adding a reference sends one command. Setting a reference value sends a setup,
 * edit and end-edit command for each row through a batching update. Moving to a date sends one
 * move command. The nested checker decides which views the controller attaches to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraScheduler;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Common;
using Allalio.Bf.Client.Mvc.Controllers.Navigator;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Configuration;
using Allalio.Dtl;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Ninject.Core;
using Environment = System.Environment;
using Message = System.Windows.Forms.Message;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Navigator {
    [MvcController]
    class BfcDragDropMainViewController : MvcBaseDragDropMainViewController, IMvcDropProcessService {
        /// <summary>
        /// Only the Name of these fields is used, as the key for reading a Guid from each row's
        /// data object.
        /// </summary>
        private readonly BfdQueryField QF_Id = BfdQueryField.Create<IBfBaseEntityItem>(i => i.Id);
        private readonly BfdQueryField QF_EntityId = BfdQueryField.Create<IBfBaseEntityItem>(i => i.EntityId);

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject, Optional]
        public IBfcEntityItemInputParametersExtractor EntityItemInputParametersExtractor { get; set; }

        /// <summary>
        /// Stays Forbidden unless both the dropped table view and this view define an entity item.
        /// Identical item infos give SelfReference; an info listed among this view's sub-entity
        /// item infos gives SubEntityItemReference.
        /// </summary>
        protected override MvcNavigatorReferenceKind GetReferenceKind(ICfgTableViewItem tableItem) {
            var kind = MvcNavigatorReferenceKind.Forbidden;

            if (tableItem.TableView().IsEntityItemDefined() && this.View.ViewInfo.IsEntityItemDefined()) {
                var entityInfo = this.View.ViewInfo.EntityItemInfo();
                var itemView = tableItem.TableView().EntityItemInfo();

                if (entityInfo == itemView) {
                    kind = MvcNavigatorReferenceKind.SelfReference;
                } else if (entityInfo.SubEntityItemInfos().Contains(itemView)) {
                    kind = MvcNavigatorReferenceKind.SubEntityItemReference;
                }
            }

            return kind;
        }

        /// <summary>
        /// The typed range variable makes the query cast each looked-up row to
        /// AllalioBaseDataObject, so a row of another type throws InvalidCastException. The result
        /// keeps the order of objectIds.
        /// </summary>
        private Tuple<Guid, ICfgEntityInfo>[] GetEntityIds(Object[] objectIds) {
            return
                (from AllalioBaseDataObject i in from i in objectIds select ((IMvcTableView)this.View).GetDataObjectByKey(i)
                 select EntityItemInputParametersExtractor.With(k => k.GetEntityIdEx(i),
                     Tuple.Create(i.Get<Guid>(this.QF_EntityId.Name), this.View.ViewInfo.EntityItemInfo().EntityInfo()))).ToArray();
        }

        /// <summary>
        /// Reads the row's own Id rather than its EntityId. SetReferenceCore pairs this result with
        /// GetEntityIds by index, so both must keep the same length and order.
        /// </summary>
        private Tuple<Guid, ICfgEntityItemInfo>[] GetEntityItemIds(Object[] objectIds) {
            return
                (from AllalioBaseDataObject i in from i in objectIds select ((IMvcTableView)this.View).GetDataObjectByKey(i)
                 select
                    EntityItemInputParametersExtractor.With(k => k.GetEntityItemIdEx(i),
                        Tuple.Create(i.Get<Guid>(this.QF_Id.Name),
                            this.View.ViewInfo.EntityItemInfo()))).ToArray();
        }

        protected override void AddReferenceCore(Object[] objectIds, Object id, ICfgTableViewItem tableItem) {
            if (id == null) {
                throw new ArgumentNullException("id", "id is null.");
            }
            if (objectIds == null || objectIds.Length == 0) {
                throw new ArgumentException("selectedIds is null or empty.", "objectIds");
            }
            if (tableItem == null) {
                throw new ArgumentNullException("tableItem", "tableItem is null.");
            }

            // Ids are resolved before the update runs, so the lookups use the rows currently shown
            // in the view.
            var entityIds = GetEntityIds(objectIds);
            try {
                // All dropped entities go in a single command, with the target entity item's meta
                // name, the column name and the drop target id. Only BfdServerException is shown
                // to the user; any other exception propagates.
                this.ViewUpdatingStrategy.Update(() => {
                    Connection.AddCommand(new BfdCommandSubEntityItemSetReference(entityIds.Select(i => i.Item1).ToArray(), tableItem.TableView().EntityItemInfo().MetaName, tableItem.Name, (Guid)id, true));
                }, null, false);
            } catch (BfdServerException ex) {
                this.MessagingService.ShowError(ex);
            }
        }

        protected override void SetReferenceCore(Object[] objectIds, Object newReferenceValue, ICfgTableViewItem tableItem) {
            if (objectIds == null || objectIds.Length == 0) {
                throw new ArgumentException("objectIds is null or empty.", "objectIds");
            }
            if (newReferenceValue == null) {
                throw new ArgumentNullException("newReferenceValue", "newReferenceValue is null.");
            }
            if (tableItem == null) {
                throw new ArgumentNullException("tableItem", "tableItem is null.");
            }

            var entityIds = GetEntityIds(objectIds);
            var entityItemIds = GetEntityItemIds(objectIds);
            // One field-value map, keyed by the column name, is shared by the edit command of
            // every row.
            var values = new Dictionary<String, Object> { { tableItem.Name, newReferenceValue } };

            // The callback receives its own id arrays and a context, and its commands go to that
            // context, not to Connection.
            this.ViewUpdatingStrategy.UpdateWithSplitIfNeed("STR_UpdatingEntities", entityIds, entityItemIds,
                this.Configuration.DatabaseId(), (context, _entityIds, _entityItemIds) => {
                    // Skipped when the view offers no such service. Otherwise the selection is
                    // reset to exactly the dropped row keys.
                    this.View.FindService<IMvcViewNextFocusAndSelectValueProvider>().With(i => {
                        i.SelectionClear();
                        objectIds.ForEach(k => i.SelectionAddValue(k));
                    });

                    // Index j pairs the entity and entity-item arrays. For example, two dropped
                    // rows produce six commands: setup, edit and end-edit for the first row, then
                    // the same for the second.
                    for (int j = 0; j < _entityIds.Length; ++j) {
                        context.AddCommand(new BfdCommandSetupEditEntity(
                            _entityIds[j].Item1, _entityItemIds[j].Item1, _entityItemIds[j].Item2.MetaName, BfdEntityEditViewMode.None));
                        context.AddCommand(new BfdCommandEditEntityItem(_entityItemIds[j].Item2.MetaName, values, false,
                            new[] { _entityItemIds[j].Item1 }));
                        context.AddCommand(new BfdCommandEndEditEntity(new[] { _entityIds[j].Item1 }));
                    }
                }, 10, 5);
        }

        /// <summary>
        /// Only startPropertyName is checked; finishPropertyName is passed on unvalidated.
        /// </summary>
        protected override void MoveToDataCore(DateTime date, MvcDragDropContext context, String startPropertyName, String finishPropertyName) {
            if (context == null) {
                throw new ArgumentNullException("context", "context is null.");
            }
            if (String.IsNullOrEmpty(startPropertyName)) {
                throw new ArgumentException("startPropertyName is null or empty.", "startPropertyName");
            }

            // Uses row Ids, not entity ids, together with this view's entity item meta name.
            Connection.AddCommand(new BfdCommandEntityItemMoveToDate(
                this.GetEntityItemIds(context.GetObjectIds()).Select(i => i.Item1).ToArray(),
                View.ViewInfo.EntityItemInfo().MetaName, startPropertyName, finishPropertyName, date));
        }

        /// <summary>
        /// Attaches only to a non-navigator view that defines an entity item. That view must list
        /// navigator views itself, or have an owner view that does.
        /// </summary>
        private class Checker : IChecker {
            public Boolean IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                if (view.IsNavigatorView() == false && view.ViewInfo.IsEntityItemDefined()) {
                    if (view.ViewInfo.NavigatorViews().Any() == false) {
                        return view.OwnerView.With(i => i.ViewInfo.NavigatorViews().Any());
                    } else {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
