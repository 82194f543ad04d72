/*
 * Edits several selected entities at once in one detail view. On initialisation it asks the server
 * which of the input entities can be edited and keeps only those in Edit, PartialArchive or ReEdit
 * mode. Modified and saving both read the shared DataProcessService item processors and the
 * multiple-edit processors found on sub-views. Saving sends one command batch per kept entity
 * through ProcessItemsPerOne, which lets the user retry, skip or cancel on each failure. On
 * application idle, a throttled check sets captions to bold for properties that were changed or
 * cleaned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using Ninject.Core;
using Ninject.Core.Infrastructure;

using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;
using Allalio.Components.MessageDialog;
using Allalio.Components.Utils;
using Allalio.Dtl;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    [MvcController]
    public class BfcDetailViewGeneralEntityItemMultipleEditController : BfcBaseDetailViewGeneralEntityItemController
    {
        public BfcDetailViewGeneralEntityItemMultipleEditController()
        {
        }

        //-----------------------------------------------------------------------------------
        private class Checker : IChecker
        {
            /// <summary>
            /// Attaches only when the view is outside layout edit mode, is a multiple-edit detail
            /// view and has an entity item defined.
            /// </summary>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsNotInLayoutEditMode() && view.ViewInfo.IsDetailViewMultipleEdit() && 
                    view.ViewInfo.IsEntityItemDefined();
            }
        }

        //-----------------------------------------------------------------------------------
        [Inject]
        public IMvcRefreshingFilterParameters RefreshingFilterParameters { get; set; }
        [Inject]
        public IMvcRefreshingFieldsParameters RefreshingFieldsParameters { get; set; }

        [Inject]
        public IBfcMultipleEditDataProcessService DataProcessService { get; set; }

        /// <summary>
        /// Throttles the idle-time caption check so that it does not run on every idle event.
        /// </summary>
        readonly AllalioFrequencyLimitCalling updateButtonsCaller = new AllalioFrequencyLimitCalling(200);

        [AllalioImage("Ok")]
        [MvcAction("Editing", "Save", ShortCut = Keys.Control | Keys.S)]
        [Inject]
        public MvcSimpleAction ActionEntitySave { get; set; }

        //-----------------------------------------------------------------------------------
        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionEntitySave, ActionSave_Execute, ActionSave_Update);
        }

        void ActionSave_Update(object sender, EventArgs e)
        {
            // Save is visible only for an additional view, and enabled only when that holds and
            // something is modified.
            bool enable = View.IsAdditionalView();
            UpdateActionEnable(sender, enable && Modified);
            UpdateActionVisible(sender, enable);
        }

        void ActionSave_Execute(object sender, EventArgs e)
        {
            // A save with no changes does nothing, for example when Ctrl+S is pressed on an
            // unchanged view.
            if (Modified)
                Save();
        }

        //-----------------------------------------------------------------------------------
        protected override MvcDetailViewState DoSaved(bool bContinueEdit)
        {
            // Whatever the base class returns, the view stays in Edit after a save so the same
            // selection can be edited further.
            base.DoSaved(bContinueEdit);
            return MvcDetailViewState.Edit;
        }

        //-----------------------------------------------------------------------------------
        protected override IEnumerable<object> GetObjectsForEdit()
        {
            // A null selection becomes an empty array, so callers can enumerate the result without
            // a null check.
            var items = InputFocusedSelectedObjectsParameter.SelectedObjects ?? new object[0];
            return items;
        }

        //-----------------------------------------------------------------------------------

        protected override void DoInitDetailView()
        {
            // Only the root entity item loads entity infos; for nested items this method changes
            // nothing.
            if (View.ViewInfo.EntityItemInfo().IsRoot())
            {
                var entityIds = GetInputEntityIds();
                var entityItemIds = GetInputEntityItemIds();

                // With no input ids the server call is skipped and an empty array is used instead.
                // Otherwise the callback stores the reply, cast to BfdEntityInfo[].
                if (entityIds.Any())
                    Connection.WrapSendCommand(Connection.DatabaseId(Configuration), ctx =>
                        ctx.AddCommand(
                            new BfdCommandSetupEditEntity(entityIds, entityItemIds, View.ViewInfo.EntityItemInfo().MetaName,
                                BfdEntityEditViewMode.NewOnly), r => EntityItemInfos = (BfdEntityInfo[])r));
                else
                    EntityItemInfos = new BfdEntityInfo[0];

                // The check runs on the full server list, before entities in other edit modes are
                // filtered out.
                CheckEntityIds(true, EntityItemInfos);
                EntityItemInfos = EntityItemInfos.Where(i => i.EditMode == BfdEntityEditMode.Edit || i.EditMode == BfdEntityEditMode.PartialArchive ||
                    i.EditMode == BfdEntityEditMode.ReEdit).ToArray();
                // If no editable entity remains, State becomes None, and DoRefreshingDataSource
                // then cancels refreshes.
                State = EntityItemInfos.Any() ? MvcDetailViewState.Edit : MvcDetailViewState.None;
            }
        }

        //-----------------------------------------------------------------------------------
        private bool CompleteEditMode
        {
            get
            {
                // In complete edit mode, each entity's saved changes are wrapped in setup-edit and
                // end-edit commands (see AddSaveCommands).
                return View.ViewInfo.EntityItemInfo().IsRoot() || InitialEntityItemEditModeParameter.EntityItemEditComplete;
            }
        }

        //-----------------------------------------------------------------------------------
        public override bool RefreshByEditableData
        {
            // Refreshing by editable data is used only when this controller does not run the whole
            // edit cycle itself.
            get { return !CompleteEditMode; }
        }

        public override bool Modified
        {
            get
            {
                // True if any shared item processor or any sub-view processor reports a change.
                // This value also enables the Save action.
                if (DataProcessService.ItemProcessors.Any(i => i.IsModified))
                    return true;
                return SubViewMultipleEditProcessors.Any(i => i.IsModified);
            }
        }

        public IEnumerable<IBfcSubViewMultipleEditProcessor> SubViewMultipleEditProcessors
        {
            get
            {
                // Sub-views without the service are skipped. The sequence is built again on each
                // enumeration, so it follows the current sub-views.
                return View.SubViews.SelectNotNull(i => i.FindService<IBfcSubViewMultipleEditProcessor>());
            }
        }

        //-----------------------------------------------------------------------------------
        protected override void DoSave(bool continueEdit)
        {
            // continueEdit is ignored here; DoSaved returns Edit in every case.
            DoSaveChanges();
        }

        //-----------------------------------------------------------------------------------
        protected override void DoBeginEditByPropertyChanged()
        {
        }

        //-----------------------------------------------------------------------------------
        [Subscribe(MvcEventKeys.OnRefreshingDataSource)]
        void DoRefreshingDataSource(object o, CancelEventArgs ea)
        {
            // Refreshes are cancelled while no entity is being edited or while the view is
            // searching for an object.
            ea.Cancel = State == MvcDetailViewState.None || State == MvcDetailViewState.SearchObject;
        }

        void DoSaveChanges()
        {
            // Each entity gets its own WrapSendCommand call, so a failure touches only that entity
            // and can be retried or skipped. The entity title labels the error prompt.
            ProcessItemsPerOne("ApplyChanges", "ErrorApplyEntity", EntityItemInfos,
                j => j.Title, j => Connection.WrapSendCommand(Connection.DatabaseId(Configuration), ctx => AddSaveCommands(ctx, j)));
        }

        //-----------------------------------------------------------------------------------
        public static void ProcessItemsPerOne<T>(string waitMessage, string errorMessage, T[] dataArray,
            Func<T, string> getItemTitle, Action<T> itemAction)
        {
            // index moves forward only on success or skip, so Retry leaves it unchanged and runs
            // the same item again.
            int index = 0;
            bool skipAll = false;
            var messagingService = AllalioAppKernel.Kernel.Get<IMvcMessagingService>();
            
            using (messagingService.BeginWait(waitMessage))
            {
                while (index < dataArray.Length)
                {
                    T item = dataArray[index];

                    try 
                    {
                        // Progress is the percentage of items finished before the current one:
                        // with 4 items, the item at index 2 reports 50.
                        messagingService.UpdateWait(((double)index) * 100 / dataArray.Length);
                        itemAction(item);
                        index++;
                    }
                    catch (Exception ex)
                    {
                        // These two exception types are rethrown without a prompt; any other
                        // exception asks the user what to do.
                        if (ex is OutOfMemoryException || ex is NullReferenceException)
                            throw;

                        // Once SkipAll has been chosen, later failures are skipped without showing
                        // the dialog again.
                        ActionOnError actionOnError = skipAll ? ActionOnError.SkipAll : GetActionOnError(messagingService, ex, getItemTitle(item), errorMessage);
                        skipAll |= actionOnError == ActionOnError.SkipAll;
                        if (skipAll || actionOnError == ActionOnError.Skip)
                        {
                            index++;
                        }
                        else if (actionOnError == ActionOnError.Retry)
                        {
                        }
                        else
                        {
                            // Cancel, or any other dialog result, stops the loop. Items already
                            // processed stay sent.
                            throw new OperationCanceledException();
                        }
                    }
                }
            }
        }

        private static ActionOnError GetActionOnError(IMvcMessagingService messagingService, Exception ex, string title, string errorMessage)
        {
            // The button order matches the ActionOnError values 0 to 3, so the index returned by
            // the dialog is cast directly. The message receives the item title and the exception
            // text.
            return (ActionOnError)messagingService.ShowLocalizedMessageEx(errorMessage, new[] { title, ex.GetErrorMessage() }, AllalioMessageBoxSymbol.Question, null, null, null, null, 0, 3, new[] { "Retry", "Skip", "SkipAll", messagingService.ButtonCancel });
        }

        enum ActionOnError
        {
            Retry,
            Skip,
            SkipAll,
            Cancel
        }

        private void AddSaveCommands(IBfcCommandsSupport context, BfdEntityInfo info)
        {
            // Each flag is true when no processor of its kind has a change for this entity's
            // original item id. When both are true, no commands are added for the entity.
            bool allSubViewModified = SubViewMultipleEditProcessors.All(i => !i.IsModifiedForId(info.OriginalEntityItemId));
            bool allModified = DataProcessService.ItemProcessors.All(i => !i.IsModifiedForId(info.OriginalEntityItemId));
            if (allModified && allSubViewModified) return;
            // Complete edit mode brackets the changes with an EditOnly setup and an end-edit for
            // the entity id.
            if (CompleteEditMode)
                context.AddCommand(new BfdCommandSetupEditEntity(info.EntityId, BfdEntityEditViewMode.EditOnly));

            // If any shared processor is modified for the id, every shared processor is asked to
            // add its save commands.
            if (!allModified)
                DataProcessService.ItemProcessors.ForEach(i => i.Save(context, info.OriginalEntityItemId));

            if (!allSubViewModified)
                SubViewMultipleEditProcessors.ForEach(i => i.Save(context, info.OriginalEntityItemId));
            
            if (CompleteEditMode)
                context.AddCommand(new BfdCommandEndEditEntity(new[] { info.EntityId }));
        }

        //-----------------------------------------------------------------------------------
        protected override void DoCancel(MvcDetailViewState fromState)
        {
        }

        //-----------------------------------------------------------------------------------
        readonly AllalioFontDictionary fontCache = new AllalioFontDictionary();
        /// <summary>
        /// Holds the last font style applied to each control, so fonts and the layout change only
        /// when a style flips.
        /// </summary>
        readonly Dictionary<Control, FontStyle> prevFontStyles = new Dictionary<Control, FontStyle>();
        //-----------------------------------------------------------------------------------

        [Subscribe(MvcEventKeys.OnApplicationIdle)]
        void Application_Idle(object sender, EventArgs e)
        {
            // Sends the check through the frequency limiter instead of calling it directly.
            updateButtonsCaller.Raise(CheckControlVisualization);
        }

        void CheckControlVisualization()
        {
            Ensure.NotDisposed(this);

            // SingleOrDefault returns null when nothing is tracked as changed.
            IAllalioChangedObjectItem changedObject = TrackingService.Tracker.ChangedObjects.SingleOrDefault();

            bool changesWasDone = false;

            foreach (Control control in View.Controls)
            {
                IBfcMultipleEditPropertyOptions opts = 
                    DataProcessService.PropertyOptionsList.FirstOrDefault(i => i.PropertyName == control.Name);

                // Controls whose name matches no property option, or that have no layout item, are
                // left alone.
                if (opts == null)
                    continue;

                var item = View.LayoutControl.GetItemByControl(control);
                if (item == null)
                    continue;

                // Bold marks a property that is changed in the tracked object or cleaned in its
                // options; all others are regular.
                var fontStyle = changedObject.With(i => i.IsChanged(control.Name)) || opts.IsCleaned ? FontStyle.Bold : FontStyle.Regular;
                bool needChange = prevFontStyles.GetCacheValueOrDefaultInstance(control) != fontStyle;
                if (needChange)
                {
                    prevFontStyles[control] = fontStyle;
                    // A CheckEdit shows its caption in its own font, so its font is switched too.
                    // Other controls change only the layout item caption.
                    var checkEdit = control as CheckEdit;
                    if (checkEdit != null)
                            checkEdit.Font = fontCache.GetFont(checkEdit.Font, fontStyle);
                    item.PaintAppearanceItemCaption.Font = fontCache.GetFont(View.LayoutControl.Font, fontStyle);
                }
                changesWasDone |= needChange;
            }

            // The layout is refreshed once after the loop, and only if some style changed.
            if (changesWasDone)
                View.LayoutControl.Refresh();
        }
    }
}
