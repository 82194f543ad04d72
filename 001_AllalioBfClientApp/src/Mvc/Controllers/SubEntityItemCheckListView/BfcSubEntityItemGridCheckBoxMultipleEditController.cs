/*
 * Lets the user set one shared list of references for several entity items at once through a grid
 * of three-state check boxes. When the detail view refreshes its data, each row's Check is derived
 * from editedItemCheckIds, a map from edited item id to the row ids that item already references,
 * and the same value is stored in initialChecks as the baseline. Mouse clicks and the Space key
 * then cycle Check on the focused and selected rows, and rows that differ from the baseline are
 * drawn bold. The two reset actions copy the baseline back. Save turns the difference between each
 * row's Check and one item's existing references into reference commands. initialChecks is read by
 * modification checks, drawing, resets and the click cycle, so those only give meaningful results
 * after a data update has filled it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Dtl;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.SubEntityItemCheckListView {
    /// <summary>
    /// Мульти-контроллер для детальных представлений вида "множественного выбора".
    /// </summary>
    [MvcController]
    public class BfcSubEntityItemGridCheckBoxMultipleEditController: MvcBaseGridViewController, IBfcSubViewMultipleEditProcessor {
        /// <summary>
        /// Supplies the edited items' ids in GetIds when the grid is not inside a root detail view.
        /// </summary>
        [Inject]
        public IMvcViewInputFocusedSelectedParameter InputFocusedSelectedParameter { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcDataObjectTrackingService TrackingService { get; set; }

        /// <summary>
        /// Optional, so it may stay unset; it is only consulted while cells are drawn, to detect
        /// printing.
        /// </summary>
        [Inject, Optional]
        public IMvcViewPrintingController ViewPrintingController { get; set; }

        /// <summary>
        /// Bound to Backspace; it restores only the focused and selected rows.
        /// </summary>
        [MvcAction("Editing", "Reset", Keys.Back)]
        [Inject]
        public MvcSimpleAction ActionReset { get; set; }

        /// <summary>
        /// Bound to Ctrl+Backspace; it restores every row.
        /// </summary>
        [Inject]
        [MvcAction("Editing", "Reset All", Keys.Back | Keys.Control)]
        public MvcSimpleAction ActionResetAll { get; set; }

        /// <summary>
        /// The base initialization runs first, because View.ControlGridView is used right after it.
        /// </summary>
        public override void Initialize() {
            base.Initialize();
            View.ControlGridView.CustomDrawCell += ControlGridView_CustomDrawCell;

            SetupSimpleAction(ActionReset, actionReset_Execute, actionReset_Update);
            SetupSimpleAction(ActionResetAll, actionResetAll_Execute, actionResetAll_Update);
        }

        // Выбранные записи
        private IEnumerable<IDBfSubEntityItemCheckListMultipleEditView> SelectedRows {
            // Combines the focused row with the selected rows and drops nulls. Union removes the
            // duplicate when the focused row is also selected.
            get {
                return ((new object[] { View.GetFocusedDataObject() })
                    .Union(View.GetSelectedDataObjects().OfType<object>()).Where(i => i != null))
                    .Cast<IDBfSubEntityItemCheckListMultipleEditView>();
            }
        }

        // Все записи
        private IEnumerable<IDBfSubEntityItemCheckListMultipleEditView> Rows {
            get {
                return (View.DataSource as IEnumerable).With(i => i.Cast<IDBfSubEntityItemCheckListMultipleEditView>());
            }
        }

        // Начальное состояние check-бокса для записи (в БД)
        private readonly Dictionary<Guid, bool?> initialChecks = new Dictionary<Guid, bool?>();

        /// <summary>
        /// A missing id leaves result at its default null, so a row with no recorded baseline reads
        /// the same as one that started in the mixed state.
        /// </summary>
        private bool? GetInitialCheck(IDBfSubEntityItemCheckListMultipleEditView row) {
            bool? result;
            initialChecks.TryGetValue(row.Id, out result);
            return result;
        }

        // Строка была изменена
        private bool IsModifiedRow(IDBfSubEntityItemCheckListMultipleEditView row) {
            // Uses lifted bool? comparison: null against null is unchanged, while null against
            // true counts as modified.
            var initial = GetInitialCheck(row);
            var current = row.Check;
            return initial != current;
        }

        // Во вьюшке есть изменения
        public bool IsModified {
            // True once any row differs from its baseline; it enables Reset All.
            get { return Rows.AnySafe(i => IsModifiedRow(i)); }
        }

        private ICfgEntityItemPropertyInfo RefPropertyInfo {
            get { return View.ViewInfo.SubEntityItemCheckListView().PropertyInfo; }
        }

        #region Reset

        private void actionReset_Execute(object o, EventArgs ea) {
            SelectedRows.ForEach(i => i.Check = GetInitialCheck(i));
        }

        private void actionReset_Update(object o, EventArgs ea) {
            // Enabled only when a selected or focused row differs from its baseline, and visible
            // only while the grid has a focused value.
            UpdateActionEnable(o, SelectedRows.Any(i => IsModifiedRow(i)));
            UpdateActionVisible(o, View.HasFocusedValue());
        }

        #endregion

        #region ResetAll

        private void actionResetAll_Execute(object o, EventArgs ea) {
            // Returns early when there are no rows; otherwise every row gets its baseline back,
            // including mixed (null) values.
            if (!Rows.AnySafe()) {
                return;
            }
            Rows.ForEach(i => i.Check = GetInitialCheck(i));
        }

        private void actionResetAll_Update(object o, EventArgs ea) {
            UpdateActionEnable(o, IsModified);
        }

        #endregion

        private void ControlGridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e) {
            // Bold marking is skipped while printing, so the printout uses the grid's normal
            // fonts.
            if (ViewPrintingController.With(i => i.IsInPrint)) {
                return;
            }

            var row = (IDBfSubEntityItemCheckListMultipleEditView)View.GetDataObject(e.RowHandle);
            var rowId = row.Id;
            bool? initial;
            // Regular font only when the row has a baseline entry and its Check still equals it.
            // Any row without an entry is drawn bold, whatever its Check is.
            e.Appearance.Font = initialChecks.TryGetValue(rowId, out initial) && row.Check == initial ?
                e.Appearance.Font.GetFontDef(FontStyle.Regular) :
                e.Appearance.Font.GetFontDef(FontStyle.Bold);
        }

        [Subscribe(MvcEventKeys.GridView_MouseDoubleClick)]
        private void View_MouseDoubleClick(object sender, MouseEventArgs e) {
            DoMouseClick(e);
        }

        [Subscribe(MvcEventKeys.GridView_MouseClick)]
        private void View_MouseClick(object sender, MouseEventArgs e) {
            DoMouseClick(e);
        }

        private void DoMouseClick(MouseEventArgs e) {
            // The check box is looked up at the click point in the "Check" column, and
            // DoCheckClick receives the clicked row and the selection.
            View.ProcessCheckBoxClick<IDBfSubEntityItemCheckListMultipleEditView>(e.X, e.Y, "Check", DoCheckClick, false);
        }

        [Subscribe(MvcEventKeys.GridView_ProcessKey)]
        private void View_ProcessKey(object sender, KeyEventArgs e) {
            // Only an unmodified Space toggles; Shift+Space, Ctrl+Space and other keys keep their
            // grid behaviour.
            if (e.Modifiers != Keys.None) {
                return;
            }

            if (e.KeyCode != Keys.Space) {
                return;
            }

            var row = View.GetFocusedDataObject() as IDBfSubEntityItemCheckListMultipleEditView;
            if (row == null) {
                return;
            }
            // Handled is set so the grid does not also process this Space press itself.
            e.Handled = true;

            DoCheckClick(row, View.GetSelectedDataObjects().Cast<IDBfSubEntityItemCheckListMultipleEditView>().ToArray());
        }

        private void DoCheckClick(IDBfSubEntityItemCheckListMultipleEditView row, IDBfSubEntityItemCheckListMultipleEditView[] selectedRows) {
            bool? newCheck;
            // The new value is decided by the focused row alone. The cycle is null → true → false,
            // and from false it goes back to true when the row started checked or unchecked. It
            // goes to null only when the row started mixed or has no baseline. Example: a row that
            // started unchecked goes false → true, while a mixed-start row goes false → null.
            if (row.Check == null) {
                newCheck = true;
            } else {
                if (row.Check.Value) {
                    newCheck = false;
                } else {
                    var initial = GetInitialCheck(row);
                    if (initial != null) {
                        newCheck = true;
                    } else {
                        newCheck = null;
                    }
                }
            }

            // The focused row and the selected rows take the same new value; the mixed state is
            // kept only for rows that started mixed.
            foreach (var r in new[] { row }.Union(selectedRows)) {
                // Example: a mixed-start focused row moves from false to null, while a selected
                // row that started as true gets true, because it has a non-null baseline.
                r.Check = newCheck == null && GetInitialCheck(r) != null ? true : newCheck;
            }

            // The tracker's changes are reset after each toggle. This view's modified state comes
            // from comparing Check with initialChecks, as IsModified does.
            TrackingService.Tracker.ResetChanges();
        }

        private T[] GetIds<T>(Func<IBfcBaseDetailViewGeneralEntityItemController, T[]> parentGetter,
            Func<IBfcEntityItemInputParametersExtractor, object, T> inputExtractor, Func<IBfBaseEntityItem, T> action2)
        {
            // The result stays null when there is neither a root detail view nor any selected
            // input object.
            T[] result = null;
            var root = View.FindRootDetailView();

            if (root != null) {
                result = parentGetter(root.GetService<IBfcBaseDetailViewGeneralEntityItemController>());
            } else if (InputFocusedSelectedParameter.SelectedObjects.Any()) {
                // Each input object is turned into an id through one of the two extractor
                // functions. Both are passed to GetEntityInputId, which picks between them.
                result = InputFocusedSelectedParameter.SelectedObjects.Select(i => View.GetEntityInputId<IBfBaseEntityItem, T>(i, c => inputExtractor(c, i), action2)).ToArray();
            }

            return result;
        }

        private IBfcBaseDetailViewGeneralEntityItemController DetailViewGeneralController {
            // Looked up on first use and cached in the field. The lookup is repeated while it
            // keeps returning null.
            get { return detailViewGeneralController ?? (detailViewGeneralController = View.FindRootDetailView().With(i => i.GetService<IBfcBaseDetailViewGeneralEntityItemController>())); }
        }

        private IBfcBaseDetailViewGeneralEntityItemController detailViewGeneralController;
        /// <summary>
        /// Maps each edited entity item id to the ids of the rows that item currently references.
        /// The data update reads it to build the check states, and ChangesFor reads it to compute
        /// changes.
        /// </summary>
        private Dictionary<Guid, Guid[]> editedItemCheckIds;
        [Subscribe(MvcEventKeys.DetailView_DataUpdateDirect)]
        private void DoView_DataUpdateDirect(object sender, EventArgs ea) {
            // Nothing is recomputed before the edited items' references are known, or while the
            // root detail view is in the None state.
            if (editedItemCheckIds == null || DetailViewGeneralController.State == MvcDetailViewState.None) {
                return;
            }

            // For user lists, deleted or inactive users and the system user are removed from the
            // binding source, unless at least one edited item already references them.
            if (View.ViewInfo.IsViewOfEntityItem<IDBfUser>()) {
                var dataSource = (BindingSource)View.DataSource;
                var users = dataSource.Cast<IDBfUser>().ToArray();

                // ids - это пользователи, которые связаны с данными записями
                var userIds = editedItemCheckIds.SelectMany(i => i.Value).Distinct().ToArray();
                // удаляем те записи, которые уже не подходят по условию фильтра
                users.Where(i => (i.Deleted || !i.Active || i.Id == BfdServerSettingsConst.SystemUserId) && !userIds.Contains(i.Id))
                    .ForEach(i => dataSource.Remove(i));
            }

            // The old baseline is cleared first, so rows that are no longer listed keep no stale
            // entries.
            initialChecks.Clear();

            // Актуализируем состояние check-ов
            if (!Rows.AnySafe()) {
                return;
            }

            Rows.ForEach(i => {
                bool? status = null;
                var rid = i.Id;
                // n counts how many edited items reference this row. Example with three edited
                // items: n = 0 gives false, n = 3 gives true, and n = 2 gives null (mixed). The
                // same value becomes both Check and the baseline, so right after an update no row
                // is modified.
                var n = editedItemCheckIds.Count(k => k.Value.Contains(rid));
                if (n == 0) {
                    status = false;
                } else if (n == editedItemCheckIds.Count) {
                    status = true;
                }
                i.Check = status;
                initialChecks[rid] = status;
            });
        }

        private IEnumerable<Tuple<IDBfSubEntityItemCheckListMultipleEditView, bool>> ChangesFor(Guid originalEntityItemId) {
            return Rows
                .Where(i => IsModifiedRow(i))
                .Select(i => {
                    // A mixed row asks for no change, so each item keeps whatever it already had
                    // for this row.
                    if (i.Check == null) {
                        return Tuple.Create(i, default(bool?));
                    }

                    Guid[] checkedRowIds;
                    // An item missing from the map is treated as referencing no rows.
                    if (!editedItemCheckIds.TryGetValue(originalEntityItemId, out checkedRowIds)) {
                        checkedRowIds = new Guid[0];
                    }

                    var needToChange = default(bool?);
                    var rowId = i.Id;
                    // Only real differences for this item become changes: a checked row the item
                    // lacks becomes true (set), and an unchecked row it has becomes false (unset).
                    // Example: a row checked for an item that already references it yields
                    // nothing.
                    if (i.Check.Value && !checkedRowIds.Contains(rowId)) {
                        needToChange = true;
                    } else if (!i.Check.Value && checkedRowIds.Contains(rowId)) {
                        needToChange = false;
                    }

                    return Tuple.Create(i, needToChange);
                })
                .Where(i => i.Item2 != null)
                .Select(i => Tuple.Create(i.Item1, i.Item2.Value));
        }

        /// <summary>
        /// True when Save would add at least one command for this item.
        /// </summary>
        public bool IsModifiedForId(Guid originalEntityItemId) {
            return ChangesFor(originalEntityItemId).Any();
        }

        // Сохранениие изменений
        public void Save(IBfcCommandsSupport context, Guid originalEntityItemId) {
            // The same entity info is built from the root detail view's items or from the input
            // objects; it is needed here only to find the item's entity id.
            var ids = GetIds(
                i => i.EntityItemInfos,
                (i, o) => new BfdEntityInfo(i.GetEntityIdEx(o).Item1, Guid.Empty, i.GetEntityItemIdEx(o).Item1, BfdEntityEditMode.Browse, Guid.Empty, string.Empty, null, null, false, null, true, true, false, false, ""),
                i => new BfdEntityInfo(i.EntityId, Guid.Empty, i.Id, BfdEntityEditMode.Browse, Guid.Empty, string.Empty, null, null, false, null, true, true, false, false, "")
            );

            // First throws InvalidOperationException when none of the ids belongs to
            // originalEntityItemId.
            var entityId = ids.First(i => i.OriginalEntityItemId == originalEntityItemId).EntityId;
            var refProperty = View.ViewInfo.SubEntityItemCheckListView().PropertyInfo;

            // One command is queued per changed row. Each command carries the item's entity id,
            // the reference property's owner meta name and name, the row id, and whether to set or
            // clear the reference.
            ChangesFor(originalEntityItemId).ForEach(i =>
                context.AddCommand(new BfdCommandSubEntityItemSetReference(
                    new[] { entityId }, refProperty.EntityItemInfo().MetaName,
                    refProperty.Name, i.Item1.Id, i.Item2), null, 0));
        }

        #region Nested

        /// <summary>
        /// Attaches this controller only to views whose view info describes
        /// IDBfSubEntityItemCheckListMultipleEditView rows.
        /// </summary>
        private class Checker: IChecker {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                return view.ViewInfo.IsViewOf<IDBfSubEntityItemCheckListMultipleEditView>();
            }
        }

        #endregion
    }
}
