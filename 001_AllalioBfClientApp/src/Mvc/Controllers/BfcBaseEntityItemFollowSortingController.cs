/*
 * Lets a view switch between ordinary column sorting and a manual "follow sorting" order that the
 * user changes with Move Up and Move Down actions. Initialize wires four actions to execute and
 * update handlers. The FollowSorting flag is loaded and saved with the view settings, gates every
 * move and the alphabetical sort, and is switched off by a plain click on a column. Selection
 * changes start a delayed timer so that subclasses can recompute _canMoveUp and _canMoveDown. A
 * move of one single node sends one parent-value command; a move of several nodes first fetches
 * neighbouring follow values, computes new values per group, then sends the updates in batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.TreeView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Dtl;

namespace Allalio.Bf.Client.App.Mvc.Controllers {
    /// <summary>
    /// Derived controllers supply hit testing, group preparation and the enable-state calculation
    /// through the abstract members, while this class owns the flag, the actions and the command
    /// flow.
    /// </summary>
    public abstract class BfcBaseEntityItemFollowSortingController : MvcBaseController {
        #region Actions
        /// <summary>
        /// The shortcut is a bitwise combination of Keys flags, and DoView_ProcessKey compares the
        /// whole KeyData against it, so a change here must keep the two in step.
        /// </summary>
        [AllalioImage("Move_up")]
        [MvcAction("General view commands", "Move Up", Keys.Control | Keys.Space | Keys.RButton | Keys.MButton
                                                     , Flags = MvcActionFlags.NotIcon)]
        [Inject]
        public MvcSimpleAction ActionMoveUp { get; set; }

        [AllalioImage("Move_down")]
        [MvcAction("General view commands", "Move Down", Keys.Control | Keys.Space | Keys.Back
                                                         , Flags = MvcActionFlags.NotIcon)]
        [Inject]
        public MvcSimpleAction ActionMoveDown { get; set; }

        [AllalioImage("Follow_sorting")]
        [Inject]
        [MvcAction("General view commands", "Sort Manually")]
        public MvcSimpleAction ActionFollowSorting { get; set; }

        [AllalioImage("SortAsc")]
        [Inject]
        [MvcAction("General view commands", "Sort Alphabetically", Flags = MvcActionFlags.NotIcon)]
        public MvcSimpleAction ActionSortAlphabatically { get; set; }
        #endregion
        /// <summary>
        /// Assigned in Initialize, so it is null before that; UpdateMoveActions and
        /// DoView_Deactivate both use this key to refer to the same pending timer.
        /// </summary>
        String TIMER_ID_UpdateActions;

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcTimerManager TimerManager { get; set; }

        public override void Initialize() {
            base.Initialize();
            SetupSimpleAction(ActionMoveUp, DoMoveUpExecute, DoMoveUpUpdate);
            SetupSimpleAction(ActionMoveDown, DoMoveDownExecute, DoMoveDownUpdate);
            SetupSimpleAction(ActionFollowSorting, DoFollowSortingExecute, DoFollowSortingUpdate);
            SetupSimpleAction(ActionSortAlphabatically, DoActionSortAlphabaticallyExecute,
                              DoActionSortAlphabaticallyUpdate);
            // The "HardHide" visibility entry is true only when the view shows IDBfBaseName items,
            // so the alphabetical sort is offered only in such views.
            ActionSortAlphabatically.Visible.SetItemValue<String>("HardHide",
                                                                  View.ViewInfo.IsViewOf<IDBfBaseName>());
            // Prefixing with ThisClassId keeps this controller's timer key apart from other
            // controllers' timers.
            TIMER_ID_UpdateActions = ThisClassId + "UpdateActions";
        }

        [Subscribe(MvcEventKeys.ViewDeactivate)]
        void DoView_Deactivate(object sender, EventArgs ea) {
            // A view that is no longer active gets no delayed enable-state refresh.
            TimerManager.ResetTimer(TIMER_ID_UpdateActions);
        }

        [Subscribe(MvcEventKeys.ViewProcessKey)]
        void DoView_ProcessKey(object sender, KeyEventArgs ea) {
            // When a move is disabled, its shortcut is still marked handled, so the keystroke is
            // consumed here instead of reaching the view's own key handling.
            if (!ActionMoveUp.Enabled.ResultValue && (ea.KeyData == ActionMoveUp.ShortCut)) {
                ea.Handled = true;
            }
            if (!ActionMoveDown.Enabled.ResultValue && (ea.KeyData == ActionMoveDown.ShortCut)) {
                ea.Handled = true;
            }
        }

        [Subscribe(MvcEventKeys.ViewSettingsSaving)]
        public void DoViewSettingsSaving(object sender, EventArgs ea) {
            // Only Enabled is written back; Lock is read on loading but never saved by this
            // controller.
            View.Context.FollowSorting().Enabled = FollowSorting;
        }

        [Subscribe(MvcEventKeys.ViewSettingsLoading)]
        public void DoViewSettingsLoading(object sender, EventArgs ea) {
            FollowSorting = View.Context.FollowSorting().Enabled;
            // Lock comes only from settings; while it is true, the follow-sorting toggle and the
            // column-click handler do nothing and the toggle action is hidden.
            Lock = View.Context.FollowSorting().Lock;
        }

        public Boolean Lock { get; private set; }

        [Subscribe(MvcEventKeys.ViewMouseClick)]
        void DoView_MouseClick(object sender, MouseEventArgs ea) {
            // Manual order is left only by a plain single left click on a column header, outside
            // the quick filter button, while follow sorting is on and unlocked.
            if (!FollowSorting || Lock) {
                return;
            }
            if (ea.Clicks != 1 || ea.Button != MouseButtons.Left || Control.ModifierKeys != Keys.None) {
                return;
            }
            if (!IsColumnClick(ea.X, ea.Y)) {
                return;
            }
            if (IsQuickFilterButtonClick(ea.X, ea.Y)) {
                return;
            }
            ViewUpdatingStrategy.Update(View, () => {
                                               FollowSorting = false;
                                           }, false);
        }

        public IMvcViewFocuseSupport FocusedSupport {
            // The cast throws if the view does not implement IMvcViewFocuseSupport.
            get { return (IMvcViewFocuseSupport)View; }
        }

        Boolean followSorting = false;

        public Boolean FollowSorting {
            get { return followSorting; }
            set {
                // The order of the steps matters: store the flag first, then hide the column sort
                // markers while manual order is on, tell a tree view to use follow-sorting drag
                // and drop, and finally schedule a refresh of the move actions. Turning the flag
                // off needs no refresh because CanMoveUp and CanMoveDown then return false anyway.
                followSorting = value;
                SetSortMarkerVisible(!followSorting);
                (View as IMvcTreeView).With(i => i.SupportDragDropFollowSorting = followSorting);
                if (followSorting) {
                    UpdateMoveActions();
                }
            }
        }

        void DoFollowSortingExecute(object sender, EventArgs e) {
            if (Lock) {
                return;
            }
            ViewUpdatingStrategy.Update(View, () => {
                                               FollowSorting = !FollowSorting;
                                           }, false);
        }

        /// <summary>
        /// Enabled and Visible both follow !Lock, and Checked mirrors the current flag.
        /// </summary>
        void DoFollowSortingUpdate(object sender, EventArgs e) {
            (sender as MvcSimpleAction).Enabled.SetItemValue(ThisClassId, !Lock);
            (sender as MvcSimpleAction).Visible.SetItemValue(ThisClassId, !Lock);
            (sender as MvcSimpleAction).Checked.SetItemValue(ThisClassId, FollowSorting);
        }

        protected enum MoveKind {
            Up,
            Down
        }

        /// <summary>
        /// Subclasses set these flags in DoUpdateActionUpDownEnableStateUpdate; they count only
        /// together with FollowSorting, so stale values from an earlier selection are ignored once
        /// manual order is off.
        /// </summary>
        protected bool _canMoveUp;
        protected bool _canMoveDown;
        protected abstract List<IBfcMovedGroupItem> PrepareGroupItems();
        protected abstract bool IsQuickFilterButtonClick(int x, int y);
        protected abstract void DoUpdateActionUpDownEnableStateUpdate();
        protected abstract bool IsColumnClick(int x, int y);
        protected abstract bool DoCanActionSortAlphabatically();
        protected abstract void SetSortMarkerVisible(bool visible);
        Boolean CanMoveUp() {
            return FollowSorting && _canMoveUp;
        }

        Boolean CanMoveDown() {
            return FollowSorting && _canMoveDown;
        }

        void DoMoveUpExecute(object sender, EventArgs e) {
            if (!CanMoveUp()) {
                return;
            }
            Move(MoveKind.Up);
        }

        void DoMoveUpUpdate(object sender, EventArgs e) {
            (sender as MvcSimpleAction).Enabled.SetItemValue(ThisClassId, CanMoveUp());
        }

        void DoMoveDownExecute(object sender, EventArgs e) {
            if (!CanMoveDown()) {
                return;
            }
            Move(MoveKind.Down);
        }

        void DoMoveDownUpdate(object sender, EventArgs e) {
            (sender as MvcSimpleAction).Enabled.SetItemValue(ThisClassId, CanMoveDown());
        }
        [Subscribe(MvcEventKeys.ViewSelectionChanged)]
        void DoView_SelectionChanged(object sender, EventArgs ea) {
            UpdateMoveActions();
        }

        /// <summary>
        /// Does nothing while manual order is off; otherwise the subclass recalculation runs after
        /// 300 ms through TimerManager rather than at once.
        /// </summary>
        void UpdateMoveActions() {
            if (!FollowSorting) {
                return;
            }
            TimerManager.SetTimer(TIMER_ID_UpdateActions, 300, r => DoUpdateActionUpDownEnableStateUpdate());
        }

        /// <summary>
        /// Returns false whenever manual order is off, and asks the subclass otherwise.
        /// </summary>
        public bool CanActionSortAlphabatically {
            get {
                if (!FollowSorting) {
                    return false;
                }
                return DoCanActionSortAlphabatically();
            }
        }

        void DoActionSortAlphabaticallyUpdate(object sender, EventArgs ea) {
            (sender as MvcBaseAction).Enabled.SetItemValue(ThisClassId, CanActionSortAlphabatically);
        }

        void DoActionSortAlphabaticallyExecute(object sender, EventArgs ea) {
            if (!CanActionSortAlphabatically) {
                return;
            }
            ViewUpdatingStrategy.Update(View, () => {
                                                  // The command takes the key of the focused row as a
                                                  // Guid, so the focused row's key must be a Guid.
                                                  var command = new BfCommandSortingEntityItemTreeLevelAlphabatically(
                                                          ((IMvcTableView)View).GetFocusedKeyValue<Guid>());
                                                  Connection.AddCommand(command);
                                              });
        }
        /// <summary>
        /// Builds the selected groups, checks that every group may move, then takes either the
        /// single-node fast path or the multi-group path that computes new follow values.
        /// </summary>
        protected void Move(MoveKind kind) {
            var items = PrepareGroupItems();
            // An empty selection does nothing, and if any one group refuses the move the whole
            // move is abandoned, so no group moves on its own.
            if (items.Count == 0 || !items.All(i => i.IsAllowMove(kind))) {
                return;
            }
            // Fast path: with exactly one group holding one node, a single command places that
            // entity over or next to the target, and no follow values are computed here.
            if ((items.Count == 1) && (items[0].ItemsCount == 1)) {
                ViewUpdatingStrategy.Update(View, () => {
                                                      var command = new BfCommandSetEntityItemParentValue(items[0]
                                                              .GetEntityId(0), items[0].GetTargetId(kind)
                                                                                      , GetDirection(kind));
                                                      Connection.AddCommand(command);
                                                  }
                                            , false);
            } else {
                // For several nodes, each group first fetches the follow value beyond its target
                // in the move direction. The callback turns the target's value, that neighbour
                // value, the direction and the group size into a start value and a step. For
                // example, four nodes get four values spread between the two, and SetupNewValues
                // stores them on the group.
                this.Connection.WrapSendCommand(Configuration.DatabaseId()
                                                , ctx => {
                                                      foreach (var _item in items) {
                                                          // The local copy gives each callback its own group
                                                          // rather than a shared loop variable.
                                                          var __item = _item;
                                                          ctx.AddCommand(new BfCommandGetNextFollowValue(
                                                                  _item.GetTargetId(kind), GetDirection(kind))
                                                                         , r => {
                                                                               // The result becomes null if it is not a double, and
                                                                               // that null is passed on to the calculation as it
                                                                               // is.
                                                                               var next = r as double?;
                                                                               Double val;
                                                                               Double delta;
                                                                               BfcEntityItemTreeViewDragDropController
                                                                                       .CalculteFollowValueAndDelta
                                                                                       (__item.GetTargetFollowValue(
                                                                                               kind)
                                                                                        , next
                                                                                        , GetDirection(kind)
                                                                                        , __item.ItemsCount, out val
                                                                                        , out delta);
                                                                               __item.SetupNewValues(val, delta);
                                                                           }
                                                                         , 0);
                                                      }
                                                  }, false);

                // This step depends on the SetupNewValues calls above, because ResultItems is
                // built from the values they stored. The flattened (entity, target, value) tuples
                // of all groups are then sent as parent-value commands, split into batches when
                // needed.
                ViewUpdatingStrategy.UpdateWithSplitIfNeed(null
                                                           , Configuration.DatabaseId()
                                                           , items.
                                                                     SelectMany(i => i.ResultItems)
                                                                     .ToArray()
                                                           , (ctx, _items) => {
                                                                 foreach (var set in _items) {
                                                                     ctx.AddCommand(
                                                                             new BfCommandSetEntityItemParentValue(
                                                                                     set.Item1
                                                                                     , set.Item2
                                                                                     , set.Item3));
                                                                 }
                                                             }
                                                           , 3, 3
                                                           , new[] { View }
                                                           , null);
            }
        }

        /// <summary>
        /// The same mapping is used both for fetching the neighbouring follow value and for the
        /// single-node command: Up inserts Over the target, and Down inserts Next to it.
        /// </summary>
        protected static BfdEntiyTreeInsertDirection GetDirection(MoveKind kind) {
            switch (kind) {
                case MoveKind.Up:
                    return BfdEntiyTreeInsertDirection.Over;
                case MoveKind.Down:
                    return BfdEntiyTreeInsertDirection.Next;
                default:
                    // This is reached only by an integer cast to MoveKind that is neither Up nor
                    // Down.
                    throw new InvalidOperationException("Invalid kind {0}".FormatEx(kind));
            }
        }

        /// <summary>
        /// One group of selected nodes that move together: it reports its size, its target and the
        /// target's follow value, and after SetupNewValues it yields the new values as ResultItems.
        /// </summary>
        protected interface IBfcMovedGroupItem {
            int ItemsCount { get; }
            void SetupNewValues(double val, double delta);
            IEnumerable<Tuple<Guid, Guid, double>> ResultItems { get; }
            Guid GetEntityId(int groupedNodeIndex);
            Boolean IsAllowMove(MoveKind kind);
            double GetTargetFollowValue(MoveKind kind);
            Guid GetTargetId(MoveKind kind);

        }
        /// <summary>
        /// True when no selected object is archived; objects that are not IDBfEntityArchSupport
        /// count as not archived through the default of true, and an empty selection also gives
        /// true.
        /// </summary>
        protected bool IsAllSelectedNotArch {
            get {
                var objects = ((IMvcTableView)View).GetSelectedDataObjects().Cast<Object>().ToArray();

                return objects.All(i => i.With<IDBfEntityArchSupport, bool>(j => !j.Archive, true));

            }

        }
    }
}
