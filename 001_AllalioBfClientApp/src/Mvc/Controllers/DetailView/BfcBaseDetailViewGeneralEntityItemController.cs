/*
 * Checks, for a detail view that edits entity items, whether the edited entity still exists, is
 * still readable and is unchanged on the server, and reacts when it is not. Whenever the data
 * source is about to refresh, a validation command for the first editable entity id is sent over
 * the connection. The returned BfdEntityInfo array goes to CheckEntityIds, which picks the
 * reaction: cancel editing, close or empty the form, switch it to view mode, refresh the owner or
 * permissions. Each reaction ends with a BfdServerException carrying the message key. Timers named
 * "UpdateByInvalidRevision" and "RefreshPermissionsAndOwner" defer the view changes, and
 * activation and deactivation attach and detach the connection error handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Components.UsageMonitor;
using Allalio.Dtl.Messages.Commands;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    public abstract partial class BfcBaseDetailViewGeneralEntityItemController : MvcBaseDetailViewGeneralController, IBfcBaseDetailViewGeneralEntityItemController
    {
        /// <summary>
        /// Property name of EntityId, read from the form's field values in
        /// DetermineFocusedIdForOwnerView.
        /// </summary>
        private static readonly string pEntityId = ReflectOn<IBfBaseEntityItem>.GetPropertyName(i => i.EntityId);

        /// <summary>
        /// Starts as an empty array, and the EntityItemInfos setter turns null into one, so the id
        /// getters never see null.
        /// </summary>
        BfdEntityInfo[] entityItemInfos = new BfdEntityInfo[0];

        /// <summary>
        /// Id of the validation command now waiting for a reply, or Guid.Empty when none is
        /// pending; activation and the command callback both clear it.
        /// </summary>
        private Guid commandId = Guid.Empty;

        /// <summary>
        /// True only while DoProcessErrors runs CancelEdit, so code run by that cancel can tell it
        /// was forced by an error.
        /// </summary>
        protected bool cancelingByErrorIds;

        protected BfcBaseDetailViewGeneralEntityItemController()
        {
        }


        protected abstract IEnumerable<object> GetObjectsForEdit();


        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcDataRefreshingStrategy RefreshingStrategy { get; set; }

        [Inject]
        public IMvcTimerManager TimerManager { get; set; }

        [Inject]
        public IBfcInitialEntityItemEditModeParameter InitialEntityItemEditModeParameter { get; set; }

        protected ICfgEntityItemInfo EntityItemInfo
        {
            get { return this.View.ViewInfo.EntityItemInfo(); }
        }


        /// <summary>
        /// Casts each element to TObj, so an element of another type throws InvalidCastException;
        /// an empty sequence gives an empty array.
        /// </summary>
        protected static TResult[] GetValues<TObj, TResult>(IEnumerable dataObjects, Func<TObj, TResult> getter)
        {
            return dataObjects.Cast<TObj>()
                .Select(i => getter(i))
                .ToArray();
        }


        protected static Guid[] GetIds<TObj>(IEnumerable dataObjects, Func<TObj, Guid> getter)
        {
            var r = GetValues(dataObjects, getter);
            return r;
        }


        /// <summary>
        /// Tries three sources in order: a raw Guid is returned as is; otherwise, if the owner view
        /// offers an IBfcEntityItemInputParametersExtractor, action1 reads the id from it;
        /// otherwise the object is cast to TDataObject and action2 reads it.
        /// </summary>
        protected Guid GetIdCore<TDataObject>(object dataObject, Func<IBfcEntityItemInputParametersExtractor, Guid> action1, Func<TDataObject, Guid> action2)
        {
            if (dataObject is Guid)
            {
                return (Guid)dataObject;
            }
            var extractor = View.OwnerView.With(i => i
                    .FindService<IBfcEntityItemInputParametersExtractor>());
            if (extractor != null)
            {
                return action1(extractor);
            }
            var intity = (TDataObject)dataObject;
            return action2(intity);
        }


        protected Guid GetEntityId(object dataObject)
        {
            // A BfdEntityInfo from the validation reply already holds the id; any other object is
            // resolved by the view, through the first item of the extractor's result or else the
            // item's own EntityId.
            if (dataObject is BfdEntityInfo)
            {
                return ((BfdEntityInfo)(dataObject)).EntityId;
            }
            else
            {
                return View.GetEntityInputId<IBfBaseEntityItem, Guid>(dataObject, i => i.GetEntityIdEx(dataObject).Item1, i => i.EntityId);
            }
        }


        protected Guid GetEntityItemId(object dataObject)
        {
            // Gives the original item id, not the editable copy, so results stay comparable with
            // OriginalEntityItemId in EditableEntityItemIds.
            if (dataObject is BfdEntityInfo)
            {
                return ((BfdEntityInfo)(dataObject)).OriginalEntityItemId;
            }
            else
            {
                return View.GetEntityInputId<IBfBaseEntityItem, Guid>(dataObject, i => i.GetEntityItemIdEx(dataObject).Item1, i => i.Id);
            }
        }


        protected string[] GetInputEntityCodes()
        {
            // Codes come from both code-supporting objects and BfdEntityInfo objects; Union drops
            // duplicates, so a code seen in both appears once.
            return GetObjectsForEdit()
                .OfType<IBfEntityCodeSupport>()
                .Select(i => i.Code)
                .Union(
                        GetObjectsForEdit()
                        .OfType<BfdEntityInfo>()
                        .Select(i => i.Code)
                    )
                .ToArray();
        }


        protected Guid[] GetInputEntityIds()
        {
            return GetObjectsForEdit()
                .Select(i => GetEntityId(i))
                .ToArray();
        }


        protected Guid[] GetInputEntityItemIds()
        {
            return GetObjectsForEdit()
                .Select(i => GetEntityItemId(i))
                .ToArray();
        }


        public virtual bool RefreshByEditableData
        {
            get
            {
                // Copy-new states count as editable only if the form was first opened in
                // SingleEdit; GotoViewStateAsync resets that initial state to View, which turns
                // this off.
                return State == MvcDetailViewState.SingleEdit
                      || State == MvcDetailViewState.MultiEdit
                      || (((State == MvcDetailViewState.SingleCopyNew) || (State == MvcDetailViewState.MultiCopyNew))
                          && InputDetailInitialStateParameter.InitialState == MvcDetailViewState.SingleEdit);
            }
        }


        public BfdEntityInfo[] EntityItemInfos
        {
            get { return entityItemInfos; }
            set { entityItemInfos = value ?? new BfdEntityInfo[0]; }
        }


        public Guid[] EditableEntityIds
        {
            get { return GetIds<BfdEntityInfo>(EntityItemInfos, i => i.EntityId); }
        }


        public Guid[] EditableEntityItemIds
        {
            get
            {
                // Picks EditableEntityItemId while editing per RefreshByEditableData, else
                // OriginalEntityItemId, one id per entry of EntityItemInfos in the same order.
                return RefreshByEditableData
                       ? GetIds<BfdEntityInfo>(EntityItemInfos, i => i.EditableEntityItemId)
                       : GetIds<BfdEntityInfo>(EntityItemInfos, i => i.OriginalEntityItemId);
            }
        }


        protected override SaveExceptionResult DoSaveError(Exception ex)
        {
            // Server-critical and connection errors are reported as handled, so the base save
            // error handling does not run for them.
            if (ex.IsServerCriticalException() || ex.IsConnectionException())
            {
                return SaveExceptionResult.Handled;
            }
            else
            {
                return base.DoSaveError(ex);
            }
        }
        #region Проверка существования объекта
        #region Подписка на события основной формы
        /// <summary>
        /// Обработчик сообщения об активации представления таблицы
        /// </summary>
        [Subscribe(MvcEventKeys.DoViewState_Activated)]
        void DoView_Activate(object sender, EventArgs ea)
        {
            // Clears any command id left from an earlier activation before the error handler is
            // attached again.
            commandId = Guid.Empty;
            this.Connection.ErrorProcessing += Connection_ErrorProcessing;
        }


        /// <summary>
        /// Обработчик сообщения о деактивации представления таблицы
        /// </summary>
        [Subscribe(MvcEventKeys.DoViewState_Deactivated)]
        void DoView_Deactivate(object sender, EventArgs ea)
        {
            // Detaching here keeps the handler from being attached twice by the next activation;
            // resetting the timer stops a pending switch to view mode from firing on an inactive
            // view.
            this.Connection.ErrorProcessing -= Connection_ErrorProcessing;
            this.TimerManager.ResetTimer("UpdateByInvalidRevision");
        }
        #endregion // Подписка на события основной формы

        /// <summary>
        /// Обработчик сообщения об активации представлениия и отображения подготовки к обновлению источника данных
        /// </summary>
        [Subscribe(MvcEventKeys.DoViewDataRefreshingController_PrepareUpdateDataSource)]
        void DoViewDataRefreshingController_PrepareUpdateDataSource(object sender, EventArgs ea)
        {
            // New records and views with no editable entity ids have nothing on the server to
            // check.
            if (this.IsNew) return;
            if (this.EditableEntityIds.Length == 0) return;
            //
            long revision = -1;
            // The revision is sent only for a single-edit detail view; otherwise -1 is passed, the
            // same value GetRevision gives for a non-entity row.
            if (State == MvcDetailViewState.SingleEdit && View.IsDetailViewSingleEdit())
            {
                revision = GetRevision(DataRow);
            }
            
            // Only the first editable id is validated, even in multi-edit.
            var command = new BfdCommandValidateEntitiesId(new[] { this.EditableEntityIds.First() }, revision);
            commandId = command.CommandId;
            this.Connection.InsertCommand(0, command, r =>
            {
                // The reply is cast to BfdEntityInfo[]; the pending id is cleared before checking,
                // because the check can throw.
                commandId = Guid.Empty;
                this.CheckEntityIds(false, (BfdEntityInfo[])r);
            });
        }


        protected void CheckEntityIds(bool initalDetailView, BfdEntityInfo[] entityItemInfos)
        {
            // While the form is already closing through DoProcessErrors, later replies are
            // ignored.
            if (State == MvcDetailViewState.AdditionalDataLoading) return;
            // Checks run in order: removed, then missing read permission, then changed. No match
            // leaves an empty EntityId, which makes DoProcessErrors return at once. A removed
            // entity carries its id as the message argument, and a permission loss carries its
            // title.
            var item1 = entityItemInfos.FirstOrDefault(i => i.EditMode == BfdEntityEditMode.Removed);
            DoProcessErrors(item1.EntityId, initalDetailView, false, false, "EntityHasBeenDeleted", item1.EntityId);
            var item2 = entityItemInfos.FirstOrDefault(i => i.EditMode == BfdEntityEditMode.ViewPermission);
            DoProcessErrors(item2.EntityId, initalDetailView, true, true, "NotEnoughthPermissionsForReadEntity", item2.Title);
            var item3 = entityItemInfos.FirstOrDefault(i => i.EditMode == BfdEntityEditMode.Change);
            // A changed entity is reported last: the form is switched to view mode later by timer,
            // while the exception is thrown now.
            if (item3.EntityId == Guid.Empty) return;
            // Переводим форму в режим просмотра
            GotoViewStateAsync();
            // Сообщаем пользователю об изменении формы другим пользователем
            throw new BfdServerException("OpenTheObjectHasBeenChangedByAnotherUser");
        }
        #region Обработка ошибок - сообщение, переход на форму в режим просмотра
        private void GotoViewStateAsync()
        {
            // Deferred through the timer so the state change does not run inside the current
            // handler; deactivation resets this same timer name.
            TimerManager.SetTimer("UpdateByInvalidRevision", 10, i =>
            {
                // Переводим форму в режим просмотра
                InputDetailInitialStateParameter.InitialState = MvcDetailViewState.View;
                // InitialState is set to View as well, so RefreshByEditableData no longer treats
                // copy-new states as editable.
                this.State = MvcDetailViewState.View;
                // Рекурсивно обновляем активированные представления
                this.ViewUpdatingStrategy.Update(View.WithSubViews(), null, false, null);
                // Рекурсивно обновляем активированные представления-владельцы
                if (this.View.OwnerView != null)
                {
                    // Updates every view in the owner's view space with its sub-views, except this
                    // view's own tree, which was updated just above; Distinct keeps a shared view
                    // from being updated twice.
                    ViewUpdatingStrategy.Update(
                        this.View.OwnerView.ViewSpace.Views
                        .SelectMany(k => k.WithSubViews())
                        .Except(this.View.WithSubViews())
                        .Distinct(),
                        null, true, null);
                }
            }, null);
        }
        #endregion // Обработка ошибок - сообщение, переход на форму в режим просмотра
        
        #region Обработка ошибок - Закрытие формы, обновление формы владельца
        private void DoProcessErrors(Guid entityId, bool initalDetailView, bool cancelEdit, bool updatePermissions, string message, params object[] @params)
        {
            #region Закрываем форму - если это необходимо
            // Проверка
            if (entityId == Guid.Empty) return;
            // Multi-edit and multi-copy states are never cancelled here, and cancelling also needs
            // cancelEdit and a view that is not being opened for the first time.
            if (State != MvcDetailViewState.MultiEdit && State != MvcDetailViewState.MultiCopyNew)
            {
                // Закрываем форму сразу - если отмена редактирования
                if (cancelEdit && !initalDetailView)
                {
                    cancelingByErrorIds  = true;
                    try
                    {
                        // The finally block clears the flag even if CancelEdit throws.
                        this.CancelEdit();
                    }
                    finally
                    {
                        cancelingByErrorIds = false;
                    }
                }
            }
            #endregion // Закрываем форму - если это необходимо

            #region Если открыты в форме владельце или на обычной форме - то просто уведоляем владельца
            // Additional and main views, or a view being opened for the first time, stay open: a
            // single-edit detail view is emptied, then the owner is updated and UpdateOwner
            // throws.
            if (View.IsAdditionalView() || initalDetailView || View.IsMainView())
            {
                if (View.IsDetailViewSingleEdit())
                {
                    State = MvcDetailViewState.Empty;
                }
                // The owner is updated here, refreshing permissions when required, and the
                // message is thrown.
                UpdateOwner(updatePermissions, message, @params);
                return;
            }
            #endregion // Если открыты в форме владельце или на обычной форме - то просто уведоляем владельца

            #region Если открыты в центральной области основной формы - то закрываем и отображаем форму владельца после закрытия
            // Any other view is closed. AdditionalDataLoading also makes CheckEntityIds skip later
            // replies, and the modified-record prompt is turned off because the record no longer
            // exists.
            State = MvcDetailViewState.AdditionalDataLoading;
            this.NeedCheckModifiedBeforeClose = false; // Не показываем сообщение - запись была удалила другим пользователем
            // UpdateOwner runs only after the wait delegate turns false, that is once the view is
            // Closed or Empty, so its exception is raised after the form is gone.
            MvcCheckTopViewIsMainView.BeginInvoke(
                // Обновляем и показываем сообщение (т.к. уже закрыли последнюю форму)
                () => UpdateOwner(updatePermissions, message, @params),
                // Ожидаем закрытия текущей формы
                () => View.ViewState != MvcViewState.Closed && View.ViewState != MvcViewState.Empty
                );
            #endregion // Если открыты в центральной области основной формы - то закрываем и отображаем форму владельца после закрытия
        }
        private void UpdateOwner(bool updatePermissions, string message, params object[] @params)
        {
            // The timer is set before the throw, so the owner refresh still runs after the
            // exception leaves this method. With updatePermissions, the main form's permissions
            // refresh action runs instead of the general view update.
            TimerManager.SetTimer("RefreshPermissionsAndOwner", 10, i =>
            {
                // Обновляем права на основной форме
                if (updatePermissions)
                {
                    MvcFormService.MainForm.TemplateControl
                        .With(k => k
                            .Template.View.FindService<IBfcPermissionsUpdateRequestActionConttroller>()
                           .ActionRefreshPermissions.DoExecute(AllalioActionExecuteSource.Automatic));
                    return;
                }
                ViewUpdatingStrategy.Update((Action)null, null, false, null);
            }, null);
            #region Выводим сообщение
            // Always throws; callers never continue past UpdateOwner.
            throw new BfdServerException(message, @params);
            #endregion // Выводим сообщение
        }
        #endregion // Обработка ошибок - Закрытие формы, обновление формы владельца
        #endregion // Проверка существования объекта

        /// <summary>
        /// Получение значения Revision dataObject
        /// </summary>
        /// <param name="dataObject">Объект</param>
        protected static long GetRevision(object dataObject)
        {
            // Rows that are not IBfBaseEntityItem, including null, give -1.
            var item = dataObject as IBfBaseEntityItem;
            if (item == null) return -1;
            return item.EntityRevision;
        }
        protected override object DetermineFocusedIdForOwnerView()
        {
            object intity;
            // A root entity shown in a single-edit detail view passes its own EntityId field to
            // the owner for focusing; any other case, or a field that cannot be read, uses the
            // base choice.
            if (EntityItemInfo.With(i => i.IsRoot())
                && View.IsDetailViewSingleEdit()
                && TryGetFieldValue<object>(pEntityId, out intity))
            {
                return intity;
            }
            else
            {
                return base.DetermineFocusedIdForOwnerView();   
            }
        }
    }
}
