/*
 * Opens and edits a single entity item in a detail view and drives its view state through server
 * commands queued on Connection. DoInitDetailView picks the start: entity infos handed in by an
 * input parameter controller, a new item created on the server, or an existing item opened through
 * BeginEditEntityCommands. DoBeginEditResult then turns the server's per-entity edit modes into
 * None, View, Readonly or Edit. The Save, Cancel, Delete and Lock actions, tracked-change
 * collection and result-value requests all read and write the shared EntityItemInfos and State.
 * Editing can also start on a property change through a 250 ms timer that buffers the typed values
 * and the caret and puts them back once editing has begun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Controls.RtfEditor;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Dtl;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
	using System.ComponentModel;

	using DevExpress.XtraEditors;

	using Allalio.Components.DataObjectTracker;

	using Binding = System.Windows.Forms.Binding;
	using Keys = System.Windows.Forms.Keys;

	/// <summary>Детализированное представление объекта сущности, работающего в пределе одной сущности</summary>
	[MvcController]
	public class BfcDetailViewGeneralEntityItemController : BfcBaseDetailViewGeneralEntityItemController, IBfcDetailViewGeneralEntityItemController
	{
		/// <summary>
		/// Property name resolved once from the lambda; CanActionEntityDelete uses it to read the
		/// lock flags from the data row by name.
		/// </summary>
		private static readonly string STR_SystemLock = ReflectOn<IBfSystemLock>.GetPropertyName(i => i.SystemLock);

		/// <summary>
		/// Query field for Id; RequestResultValues fills it locally from the row's EntityId instead
		/// of asking the server for it.
		/// </summary>
		private static readonly BfdQueryField fieldId = BfdQueryField.Create<IBfBaseEntityItem>(i => i.Id);

		/// <summary>
		/// Added to the refreshing fields so a refreshed row carries the current revision that
		/// GetRevision compares.
		/// </summary>
		private readonly BfdQueryField QF_EntityRevision = BfdQueryField.Create<IBfBaseEntityItem>(i => i.EntityRevision);

		/// <summary>
		/// Image index returned by AddImages; ActionSave_Update switches the shared Save/Edit
		/// action between image 0 in Edit and this index otherwise.
		/// </summary>
		private int saveActionEditImages;

		private string modeNewString;

		private string modeEditString;

		/// <summary>
		/// Set by the GetEntityInfo response callback queued in
		/// DoViewDataRefreshingController_PrepareUpdateDataSource; DoView_GetCaption reads its
		/// Title and EditingByUserTitle.
		/// </summary>
		private BfdEntityInfo entityInfo;

		private class Checker : IChecker
		{
			/// <summary>
			/// The controller attaches only when all three hold: the view is not in layout edit
			/// mode, it is a single-edit detail view, and an entity item is defined.
			/// </summary>
			bool IChecker.IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return
					view.IsNotInLayoutEditMode()
					&& view.ViewInfo.IsDetailViewSingleEdit()
					&& view.ViewInfo.IsEntityItemDefined();
			}
		}

		/// <summary>
		/// Сервис MvcRefreshingFilterParameters - инъекция "свойством".
		/// Устанавливается параметр скрытого фильтра (c комментариями) для возможного обновления текущей записи
		/// и помечается вполне определенное поле таблицы как возращаемое от сервера
		/// </summary>
		[Inject]
		public IMvcRefreshingFilterParameters RefreshingFilterParameters { get; set; }

		/// <summary>
		/// Сервис MvcRefreshingFieldsParameters - инъекция "свойством".
		/// Устанавливается необходимость помечать / имеются поля таблицы, которых нет в запросе к серверу на получение данных
		/// </summary>
		[Inject]
		public IMvcRefreshingFieldsParameters RefreshingFieldsParameters { get; set; }

		/// <summary>
		/// Сервис IMvcAdditionalDetailViewController - инъекция "свойством".
		/// Синхронизация курсоров в зависимых детализированных представлениях
		/// </summary>
		[Inject]
		[Optional]
		public IMvcAdditionalDetailViewController AdditionalDetailViewController { get; set; }

		/// <summary>
		/// Сервис IBfcEntityViewPermissionController - инъекция "свойством".
		/// Разрешения на работу с представлением (на вставку, добавление, удаление)
		/// </summary>
		[Inject]
		public IBfcEntityViewPermissionController EntityViewPermissionController { get; set; }

		/// <summary>
		/// Контейнер данных для представления (представляет собой метаданные для представления)
		/// </summary>
		private AllalioBaseDataObject DataObject
		{
			get
			{
				// Direct cast, so a DataRow of another type throws InvalidCastException here
				// instead of yielding null.
				return (AllalioBaseDataObject)View.DataRow;
			}
		}

		/// <summary>
		/// Ручное выполнение изминения данных объекта сущности.
		/// По умалчанию false - Изменения объекта сущности выполняются средствами MVC 
		/// </summary>
		public bool ManualEditEntityItemData { get; set; }

		#region ActionEntity

		/// <summary>Action - Save</summary>
		[Inject]
		[MvcAction("Editing", "Save")]
		[AllalioImage("Ok")]
		public MvcSimpleAction ActionEntitySave { get; set; }

		/// <summary>Action - Cancel</summary>
		[Inject]
		[MvcAction("Editing", "Cancel")]
		[AllalioImage("Cancel")]
		public MvcSimpleAction ActionEntityCancel { get; set; }

		/// <summary>Action - EntityCancelWithoutClose</summary>
		[Inject]
		[AllalioImage("Cancel")]
		[MvcAction("Editing", "Cancel")]
		public MvcSimpleAction ActionEntityCancelWithoutClose { get; set; }

		/// <summary>Action - EntityLock</summary>
		[Inject]
		[MvcAction("Editing", "Lock", Flags = MvcActionFlags.RootedByClass)]
		[AllalioImage("Lock_for_editing")]
		public MvcSimpleAction ActionEntityLock { get; set; }

		/// <summary>Action - EntityDelete</summary>
		[Inject]
		[MvcAction("Editing", "Delete", Flags = MvcActionFlags.RootedByClass)]
		[AllalioImage("DelAction")]
		public MvcSimpleAction ActionEntityDelete { get; set; }

		public override void Initialize()
		{
			base.Initialize();

			modeNewString = GetString("EditMode_New");
			modeEditString = GetString("EditMode_Edit");

			DetailViewCaption.With(i => i.Caption = GetString("TheEntityEditingByOtherUserTryLater"));
			DetailViewCaption.With(i => i.ButtonText = GetString("TryEdit"));

			buttonTextEdit = GetString("Edit");
			buttonTextSave = GetString("Save");

			// Each action gets an execute handler and an update handler; the update handlers
			// recompute enabled, visible and caption from State whenever the action refreshes.
			SetupSimpleAction(ActionEntitySave, ActionSave_Execute, ActionSave_Update);
			SetupSimpleAction(ActionEntityCancel, ActionCancel_Execute, ActionCancel_Update);
			SetupSimpleAction(ActionEntityCancelWithoutClose, DoActionEntityCancelWithoutCloseExecute, DoActionEntityCancelWithoutCloseUpdate);
			SetupSimpleAction(ActionEntityDelete, DoActionEntityDeleteExecute, DoActionEntityDeleteUpdate);
			SetupSimpleAction(ActionEntityLock, DoActionEntityLockExecute, DoActionEntityLockUpdate);

			saveActionEditImages = ActionEntitySave.AddImages("EditAction");

			// For non-root items, Lock and Refresh are hidden under a key separate from
			// ThisClassId, so the update handlers, which write under ThisClassId, do not overwrite
			// this value.
			if (!View.ViewInfo.EntityItemInfo().IsRoot())
			{
				ActionEntityLock.Visible.SetItemValue(ThisClassId + "Hard", false);
				ViewDataRefreshingActionController.ActionRefresh.Visible.SetItemValue(ThisClassId + "Hard", false);
			}
		}

		#region Lock

		/// <summary>Доступно ли действие ActionLock</summary>
		public bool CanActionEntityLock
		{
			get
			{
				// Locking applies only to an existing item that is shown in Edit or View.
				return
					(State == MvcDetailViewState.Edit
					 || State == MvcDetailViewState.View)
					&& !IsNew;
			}
		}

		/// <summary>
		/// Checked means locked: in Edit with EditPriority 50 the action is checked; with
		/// EditPriority 150, or in View, it is not.
		/// </summary>
		private void DoActionEntityLockUpdate(object sender, EventArgs ea)
		{
			((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, AllowEdit && CanActionEntityLock);
			((MvcBaseAction)sender).Visible.SetItemValue(
				ThisClassId,
				AllowEdit
				&& (State == MvcDetailViewState.Edit
					|| State == MvcDetailViewState.View)
				&& !IsNew);
			((MvcSimpleAction)sender).Checked.SetItemValue(
				ThisClassId,
				State == MvcDetailViewState.Edit && (DataRow as IBfBaseEntityItem).With(i => i.EditPriority <= 100));
		}

		/// <summary>
		/// From View the item is first put into Edit and lockEntity stays false, so the command is
		/// sent with true and locks it. From Edit lockEntity is the current lock, so a locked item
		/// (EditPriority &lt;= 100) is sent false and unlocked.
		/// </summary>
		private void DoActionEntityLockExecute(object sender, EventArgs ea)
		{
			if (!CanActionEntityLock)
			{
				return;
			}

			var lockEntity = false;
			if (State == MvcDetailViewState.View)
			{
				// Блокируем сущность.
				lockEntity = false;

				// Запускаем режим редактирования Edit (MvcDetailViewState.Edit).
				if (!BeginEdit(false))
				{
					// Перейти в режим редактирования не удалось.
					return;
				}
			}
			else if (State == MvcDetailViewState.Edit)
			{
				// Если сущность заблокирована, то разблокируем ее.
				lockEntity = (DataRow as IBfBaseEntityItem).With(i => i.EditPriority <= 100);
			}

			// BeginEdit can succeed yet leave the view outside Edit, for example in View or
			// Readonly after the server result; no lock command is sent then.
			if (State != MvcDetailViewState.Edit)
			{
				return;
			}

			// Single throws unless there is exactly one editable entity id.
			ViewUpdatingStrategy.Update(
				() => Connection.AddCommand(new BfdCommandLockEntity(EditableEntityIds.Single(), !lockEntity)));
		}

		#endregion

		/// <inheritdoc/>
		[Subscribe(MvcEventKeys.Activate)]
		private void DoView_Activate(object o, MvcFirstEventEventArgs e)
		{
			// Next/previous navigation is enabled only for an additional view whose owner is a
			// grid or tree view.
			InitializeOwnerView();
		}

		/// <inheritdoc/>
		[Subscribe(MvcEventKeys.Deactivate)]
		private void DoView_Deactivate(object sender, EventArgs ea)
		{
			// Cleared so a later CreateNewEntityItem does not stamp the create command with a
			// source from an earlier activation.
			SourceId = Guid.Empty;
		}

		[Subscribe(MvcEventKeys.PrepareUpdateDataSource)]
		private void DoViewDataRefreshingController_PrepareUpdateDataSource(object sender, EventArgs ea)
		{
			var entityId = EntityItemInfos.FirstOrDefault().EntityId;

			if (State == MvcDetailViewState.None || entityId == Guid.Empty)
			{
				return;
			}

			// The entity info request rides in the same packet as the refresh; entityInfo is
			// replaced only when its response arrives.
			Connection.AddCommand(new BfdCommandGetEntityInfo(entityId), r => { entityInfo = (BfdEntityInfo)r; });
		}

		[Subscribe(MvcEventKeys.GetCaption)]
		private void DoView_GetCaption(object sender, GetCaptionEventArgs ea)
		{
			// Example: a new item gets the suffix "[" + modeNewString + "]"; in View with
			// EditingByUserTitle set, the STR_EditBy text formatted with that title; in View
			// without a title, mode is empty and no suffix is added.
			var entityId = EntityItemInfos.FirstOrDefault().EntityId;

			if (State != MvcDetailViewState.None && entityId != Guid.Empty)
			{
				string mode;
				if (IsNew)
				{
					mode = modeNewString;
				}
				else if (State == MvcDetailViewState.Readonly || State == MvcDetailViewState.View)
				{
					mode = entityInfo.EditingByUserTitle.IsNullOrEmpty()
						? string.Empty
						: GetString("STR_EditBy").FormatEx(entityInfo.EditingByUserTitle);
				}
				else
				{
					mode = modeEditString;
				}

				if (mode.IsNotEmpty())
				{
					var suffix = "[{0}]".FormatEx(mode);
					if (View.IsMainView())
					{
						// The key fixes the suffix's slot among the caption suffixes. It goes on
						// the view caption in the main view and on the template caption elsewhere.
						ea.ViewCaptionSufixes[BfcViewSufixes.ENTITY_EDITMODE] = suffix;
					}
					else
					{
						ea.TemplateCaptionSufixes[BfcViewSufixes.ENTITY_EDITMODE] = suffix;
					}
				}
			}

			// Only the main view replaces its caption with the entity title, shortened by
			// CutCenter to 50.
			if (!View.IsMainView())
			{
				return;
			}

			if (State == MvcDetailViewState.None || entityInfo.Title.IsNullOrEmpty())
			{
				return;
			}

			ea.ViewCaption = entityInfo.Title.CutCenter(50);
			ea.HandledViewCaption = true;
		}

		private void InitializeOwnerView()
		{
			if (View.IsAdditionalView() && View.OwnerView != null)
			{
				if (View.OwnerView.IsGridView() || View.OwnerView.IsTreeView())
				{
					NextPrevEnabled = true;
				}
			}
		}

		private string buttonTextEdit;
		private string buttonTextSave;

		protected override IEnumerable<object> GetObjectsForEdit()
		{
			// The focused object is preferred; if there is none, the first selected object is
			// used. The sequence therefore yields at most one object and is empty when nothing is
			// focused or selected.
			object dataObject = InputFocusedSelectedObjectsParameter.FocusedObject;
			if (dataObject == null && InputFocusedSelectedObjectsParameter.SelectedObjects != null)
			{
				dataObject = InputFocusedSelectedObjectsParameter.SelectedObjects.FirstOrDefault();
			}

			if (dataObject != null)
			{
				yield return dataObject;
			}
		}

		protected override MvcDetailViewState GetInitialState()
		{
			// The view starts in None; DoInitDetailView sets the real state afterwards.
			return MvcDetailViewState.None;
		}

		#region override DoInitDetailView

		/// <summary>
		/// Sources are tried in this order: entity infos from the input parameter controller (state
		/// defaults to Edit), a new item (Edit), the focused or selected object opened on the
		/// server, and finally an empty info array with state None.
		/// </summary>
		protected override void DoInitDetailView()
		{
			// Cancels a pending timer-driven begin-edit and drops its buffered values so they
			// cannot be applied to the newly loaded item.
			TimerManager.ResetTimer("DetailViewBeginEdit");
			changes.Clear();

			var viewState = MvcDetailViewState.None;

			if (View.FindService<IBfcViewInputEntityItemInfoParameterController>()
					.With(i => i.EntityInfos)
					.With(i => i.Length > 0))
			{
				EntityItemInfos = View.GetService<IBfcViewInputEntityItemInfoParameterController>().EntityInfos;
				viewState = View.GetService<IBfcViewInputEntityItemInfoParameterController>().State
					?? MvcDetailViewState.Edit;
			}
			else if (IsNew)
			{
				CreateNewEntityItem();
				viewState = MvcDetailViewState.Edit;
			}
			else if (GetObjectsForEdit().Any())
			{
				// An initial state of View asks for ActiveOnly, which opens without taking the
				// edit; any other initial state asks for ActiveOrReadonly. The command is sent at
				// once rather than queued.
				Connection
					 .WrapSendCommand(
					 	 Configuration.DatabaseId(),
					 	 ctx => BeginEditEntityCommands(
					 	 	 ctx,
					 	 	 InputDetailInitialStateParameter.InitialState
									 == MvcDetailViewState.View
					 	 	 		 ? BfdEntityEditViewMode.ActiveOnly
					 	 	 		 : BfdEntityEditViewMode.ActiveOrReadonly,
					 	 	 true),
					 	 false);

				// Reads back the state that DoBeginEditResult assigned from the command result, so
				// the assignment below does not discard it.
				viewState = State;
			}
			else
			{
				EntityItemInfos = new BfdEntityInfo[0];
			}

			State = viewState;
		}

		#endregion

		private bool CanSaveEditCancelActions
		{
			// True only when the initial state parameter is View; DoBeginEditResult sets it to
			// View whenever the item ends in View or Readonly.
			get { return InputDetailInitialStateParameter.InitialState == MvcDetailViewState.View; }
		}

		private bool AllowEdit
		{
			get
			{
				// Both the permission controller and the first entity info must allow editing.
				return EntityViewPermissionController.AllowEdit
				       && EntityItemInfos.With(i => i.FirstOrDefault()).IsEntityEditable;
			}
		}

		private bool AllowDelete
		{
			get
			{
				return EntityViewPermissionController.AllowDelete
				       && EntityItemInfos.With(i => i.FirstOrDefault()).AllowDelete;
			}
		}

		private void ActionSave_Update(object sender, EventArgs e)
		{
			((MvcSimpleAction)sender).ShortCut = State == MvcDetailViewState.Edit
			                                                ? Keys.Control | Keys.S
			                                                : Keys.F4;

			// && binds tighter than ||, so in Edit the action is enabled by Modified alone, while
			// in View it needs AllowEdit and CanSaveEditCancelActions.
			UpdateActionEnable(
				sender,
				AllowEdit && CanSaveEditCancelActions && State == MvcDetailViewState.View
				|| State == MvcDetailViewState.Edit && Modified);
			UpdateActionVisible(
				sender,
				AllowEdit && CanSaveEditCancelActions && (!View.IsMainView() || State != MvcDetailViewState.None));
			UpdateActionCaption(
				sender,
				State == MvcDetailViewState.Edit ? buttonTextSave : buttonTextEdit);
			UpdateActionHint(
				sender,
				State == MvcDetailViewState.Edit ? buttonTextSave : buttonTextEdit);
			((MvcBaseAction)sender).ImageIndex = State == MvcDetailViewState.Edit ? 0 : saveActionEditImages;
		}

		private void ActionSave_Execute(object sender, EventArgs e)
		{
			// In View the click starts editing; in Edit it saves.
			if (State == MvcDetailViewState.View)
			{
				BeginEdit(true);
			}
			else if (State == MvcDetailViewState.Edit)
			{
				Save(false, true);
			}
		}

		private void ActionCancel_Update(object sender, EventArgs e)
		{
			UpdateActionEnable(
				sender,
				AllowEdit && CanSaveEditCancelActions && State == MvcDetailViewState.Edit);
			// Cancel is shown only in additional views; elsewhere CancelWithoutClose takes its
			// place.
			UpdateActionVisible(sender, AllowEdit && CanSaveEditCancelActions && View.IsAdditionalView());
		}

		private void ActionCancel_Execute(object sender, EventArgs e)
		{
			CancelEdit();
		}

		public bool CanActionEntityCancelWithoutClose
		{
			get
			{
				// Requires Edit and a view that is not additional; a new item qualifies only in
				// the main view.
				if (AllowEdit && CanSaveEditCancelActions && (!IsNew || View.IsMainView())
				    && State == MvcDetailViewState.Edit)
				{
					return !View.IsAdditionalView();
				}
				return false;
			}
		}

		private void DoActionEntityCancelWithoutCloseUpdate(object sender, EventArgs ea)
		{
			UpdateActionVisible(
				sender, AllowEdit && CanSaveEditCancelActions && !View.IsAdditionalView()
				        && State != MvcDetailViewState.None);
			UpdateActionEnable(sender, CanActionEntityCancelWithoutClose);
		}

		private void DoActionEntityCancelWithoutCloseExecute(object sender, EventArgs ea)
		{
			if (!CanActionEntityCancelWithoutClose)
			{
				return;
			}

			// Cancels without closing, then redraws the view and its sub views with the reverted
			// data.
			CancelEdit(false);
			ViewUpdatingStrategy.Update(View.WithSubViews());
		}

		public bool CanActionEntityDelete
		{
			get
			{
				// Deletion needs a saved root item in View or Edit and a view that is not
				// read-only. If the row supports a system lock, neither the System nor the
				// Administrative flag may be set.
				return AllowDelete
				       && !View.ReadOnly
				       && !IsNew
				       && View.ViewInfo.EntityItemInfo().IsRoot()
				       && (State == MvcDetailViewState.View || State == MvcDetailViewState.Edit)
				       && (!(View.DataRow is IBfSystemLock)
				           || !((AllalioBaseDataObject)View.DataRow).Get<AllalioEnumValue>(STR_SystemLock)
				                                                .ToValue<BfSytemLockFlags>()
				                                                .AnyOfFlags(
				                                                	BfSytemLockFlags.System,
				                                                	BfSytemLockFlags.Administrative));
			}
		}

		private void DoActionEntityDeleteUpdate(object sender, EventArgs ea)
		{
			var enabled = CanActionEntityDelete;
			UpdateActionVisible(sender, enabled);
			UpdateActionEnable(sender, enabled);
		}

		private void DoActionEntityDeleteExecute(object sender, EventArgs ea)
		{
			// Confirmation shows the item title cut to 100 characters; declining leaves everything
			// unchanged.
			if (
				!CanActionEntityDelete
				||
				!MessagingService.ShowLocalizedWarningQuery(
					"STR_DoYouWantToDeleteThisEntity",
					new object[]
					{ (View.DataRow as IBfBaseEntityItem).With(i => ((IDBfTitleSupport)i).EntityItemTitle).With(i => i.Cut(100, true)) }))
			{
				return;
			}

			if (!EditableEntityIds.AnySafe())
			{
				return;
			}

			// The edit session is cancelled before the delete command is sent, and only the first
			// editable entity id is deleted.
			CancelEdit(false);

			Connection.WrapSendCommand(
				Configuration.DatabaseId(),
				ctx => ctx.AddCommand(new BfdCommandDeleteEntity(EditableEntityIds.First())),
				false);

			// После удаления объекта переходим в режим None (или закрываем его, если он открыт не в основном и не в доп. представлении).
			if (!View.IsAdditionalView() && !View.IsMainView())
			{
				CloseBySelf();
			}
			else
			{
				State = MvcDetailViewState.None;
			}

			// With an owner view, that view is updated; otherwise the update runs without an
			// action.
			if (View.OwnerView != null)
			{
				ViewUpdatingStrategy.Update(View.OwnerView, null, true);
			}
			else
			{
				ViewUpdatingStrategy.Update((Action)null, null, true);
			}
		}

		#endregion

		#region override DoBeginEdit

		/// <summary>Инициализация редактирования (для текущего представления и его отображений) заданной сущности</summary>
		/// <param name="ctx">Контекст для накопления команд (для последующей отправки их на сервер)</param>
		/// <param name="editViewMode">Режим редактирования</param>
		/// <param name="initialDetailView">Инициализация, по умолчанию?</param>
		private void BeginEditEntityCommands(IBfcPacketContext ctx, BfdEntityEditViewMode editViewMode,
			bool initialDetailView)
		{
			// Queues the commands that start editing; State becomes BeginEdit until the result
			// arrives, except for ActiveOnly, which only views.
			if (editViewMode != BfdEntityEditViewMode.ActiveOnly)
			{
				State = MvcDetailViewState.BeginEdit; // Определяем признак, что мы находимся в режиме редактирования
			}

			if (EntityItemInfo.IsRoot())
			{
				// Получаем Ids сущностей, для выполнения редактирования (должны быть исключительно Ids корневых сущностей)
				var editableEntityIds = GetInputEntityIds();
				var entityItemIds = GetInputEntityItemIds();
				// Example: no input ids, as after editing a component object, so the data row's
				// own EntityId is used for both the entity and the entity item id.
				if (editableEntityIds.Length == 0)
				{
					// Формируем Ids при необходимости (возможно производилось редактирование компонентного объекта)
					editableEntityIds =
						new[]
					{
						(DataRow as IBfBaseEntityItem).With(i => i.EntityId),
					};
					entityItemIds = editableEntityIds;
				}

				// An Empty id cannot be opened, so the view drops to None and no command is
				// queued.
				if (editableEntityIds.Any(i => i == Guid.Empty))
				{
					State = MvcDetailViewState.None;
					return;
				}

				ctx.AddCommand(
					new BfdCommandSetupEditEntity(
						editableEntityIds,
						entityItemIds,
						EntityItemInfo.MetaName,
						editViewMode),
					r => DoBeginEditResult(r, editViewMode, initialDetailView));
				return;
			}

			// A non-root item marked as fully edited is opened on the server like a root entity.
			if (InitialEntityItemEditModeParameter.EntityItemEditComplete)
			{
				ctx.AddCommand(
					new BfdCommandSetupEditEntity(
						GetInputEntityIds(),
						GetInputEntityItemIds(),
						EntityItemInfo.MetaName,
						editViewMode),
					r => DoBeginEditResult(r, editViewMode, initialDetailView));
				return;
			}

			if (InputDetailInitialStateParameter.InitialState == MvcDetailViewState.Edit)
			{
				// No server call here: entity infos are built locally from the root row with edit
				// mode Self, so DoBeginEditResult yields Edit for ActiveOrReadonly and View for
				// ActiveOnly.
				var rootDataObject = View.GetRootDetailViewDataRow<object>(false);
				var code = (rootDataObject as IBfEntityCodeSupport).With(i => i.Code);
				EntityItemInfos =
					GetObjectsForEdit().Select(
						i =>
							{
								var isArchive = (rootDataObject as IDBfEntityArchSupport).With(k => k.Archive);
								var isArchiveManual = (rootDataObject as IDBfEntityArchSupport).With(k => k.ArchiveManual);
								return new BfdEntityInfo(GetEntityId(i),
								                         GetEntityItemId(i),
								                         Guid.Empty,
								                         BfdEntityEditMode.Self,
								                         Guid.Empty,
								                         code,
								                         null,
								                         null,
								                         false,
								                         null,
								                         true,
								                         true,
								                         isArchive,
								                         isArchiveManual,
								                         string.Empty);
							}).ToArray();
				DoBeginEditResult(EntityItemInfos, editViewMode, initialDetailView);
				return;
			}

			// The command always asks for ActiveOnly, but the result is still interpreted with the
			// caller's editViewMode.
			var inputEntityItemIds = GetInputEntityItemIds();
			var entityInfoName = EntityItemInfo.MetaName;
			var inputentityIds = GetInputEntityIds();
			ctx.AddCommand(
				new BfdCommandSetupEditEntity(
					inputentityIds,
					inputEntityItemIds,
					entityInfoName,
					BfdEntityEditViewMode.ActiveOnly),
				r => DoBeginEditResult(r, editViewMode, initialDetailView));
		}

		#region CanSwitchToEdit (internal)

		/// <summary>Can (state changed to Edit mode or only EditWithNoLocking)</summary>
		public bool CanSwitchToEdit { get; set; }

		#endregion

		private void DoBeginEditResult(object r, BfdEntityEditViewMode editViewMode, bool initalDetailView)
		{
			// The result replaces EntityItemInfos before the subscribed error handler and the
			// mapping below read it.
			EntityItemInfos = (BfdEntityInfo[])r; // Возвращается массив BfdEntityInfo[]

			CheckEntityIds(initalDetailView, EntityItemInfos);

			var viewState = MvcDetailViewState.Edit; // Режим редактирования объекта, блокировка объекта

			var ea = new BfcErrorEntityEditEventArgs(EntityItemInfos, viewState);
			
			if (this.ProcessErrorsOnEntityBeginEdit != null)
			{
				// Передача управления при обработке ошибки
				this.ProcessErrorsOnEntityBeginEdit(this.View, ea);
			}

			// A subscribed handler that sets Handle decides the state itself, and the mapping
			// below is skipped.
			if (ea.Handle)
			{
				// Состояние редактирования объекта
				viewState = ea.NewState;
			}
			else if (!EntityItemInfos.Any())
			{
				viewState = MvcDetailViewState.None;
			}
			else if (EntityItemInfos.All(i => i.EditMode == BfdEntityEditMode.NoEdit)
				&& View.IsAdditionalView())
			{
				viewState = MvcDetailViewState.None;
			}
			else
			{
				if (editViewMode == BfdEntityEditViewMode.ActiveOnly)
				{
					// ActiveOnly never yields Edit: it gives Readonly when every info is NoSelf,
					// otherwise View.
					if (EntityItemInfos.All(i => i.EditMode == BfdEntityEditMode.NoSelf))
					{
						// Режим просмотра объекта (readonly - для выбранного объета производится только просмотр объекта, что соотвествует записи blocked)
						viewState = MvcDetailViewState.Readonly;
					}
					else
					{
						// Режим просмотра объекта
						viewState = MvcDetailViewState.View;
					}
				}
				else if (EntityItemInfos.Any(i => i.EditMode != BfdEntityEditMode.Self)) // Блокировка не оформлена
				{
					// Предоставлен только режим просмотра объекта, но не оформлено редактирование
					viewState = MvcDetailViewState.View;

					// Example: modes [Self, NoNoSelf] give View with CanSwitchToEdit true and a
					// warning. Modes [Self, NoSelf] give Readonly, and the first NoSelf info's
					// exception is shown if it has one.
					CanSwitchToEdit = EntityItemInfos.All(i => i.EditMode != BfdEntityEditMode.NoSelf);
					if (!CanSwitchToEdit)
					{
						// Состояние - только просмотр объекта
						viewState = MvcDetailViewState.Readonly;

						var exception = EntityItemInfos.First(e => e.EditMode == BfdEntityEditMode.NoSelf).Exception;
						if (exception != null)
						{
							MessagingService.ShowError(exception);
						}
					}
					else if (EntityItemInfos.Any(i => i.EditMode == BfdEntityEditMode.NoNoSelf))
					{
						MessagingService.ShowLocalizedWarning("TheEntityEditingByOtherUserTryLater2");
					}
				}
			}

			// If the view was closed while the result was handled, for example by the error
			// handler, the closed state is kept.
			if (State == MvcDetailViewState.Closed)
			{
				return;
			}

			State = viewState;

			// Landing in View or Readonly sets the initial state to View, which makes
			// CanSaveEditCancelActions true so the Edit button becomes available.
			if (State == MvcDetailViewState.View
				|| State == MvcDetailViewState.Readonly)
			{
				InputDetailInitialStateParameter.InitialState = MvcDetailViewState.View;
			}
		}

		/// <summary>Предоставляет режим просмотра объекта сущности</summary>
		[Publish(MvcEventKeys.ShowEntityItemError)]
		public event EventHandler<BfcErrorEntityEditEventArgs> ProcessErrorsOnEntityBeginEdit;

		#endregion
		
		/// <summary>Расширение интерфейса для поля (по имени) - источника данных</summary>
		/// <param name="field">Название поля  источника данных</param>
		/// <returns>Имя поля типа источника данных(запроса)</returns>
		private static string GetFieldName(object field)
		{
			// Accepts a plain name or a BfdQueryField; null throws ArgumentNullException and any
			// other type throws InvalidOperationException.
			if (field == null)
			{
				throw new ArgumentNullException("field", "field is null.");
			}

			if (field is string)
			{
				return field as string;
			}
			if (field is BfdQueryField)
			{
				return ((BfdQueryField)field).Name;
			}

			throw new InvalidOperationException(string.Format("Undefined field type '{0}'", field));
		}

		/// <summary>Идентификатор источника запроса</summary>
		public Guid SourceId { get; set; }

		/// <summary>Создает запись типа Сущность</summary>
		/// <returns>Если да, то результат записан</returns>
		private bool CreateNewEntityItem()
		{
			// Returns true when the server's response filled EntityItemInfos; the create command
			// is sent at once, not queued.
			var entityItemInfo = View.ViewInfo.EntityItemInfo();

			if (entityItemInfo.IsRoot())
			{
				// Корневая сущность
				var initialFieldValues = InputFieldValuesParameter.InitialFieldValues.ToDictionary(
					i => GetFieldName(i.Key),
					i => i.Value);
				Connection.WrapSendCommand(
					Configuration.DatabaseId(),
					ctx =>
						{
							ctx.AddCommand(
								new BfdCommandCreateEntity(entityItemInfo.EntityInfo().Name, initialFieldValues)
									{
										SourceId = SourceId
									}, 
								r => EntityItemInfos = new[] { (BfdEntityInfo)r });
						},
					false);
			}
			else
			{
				// Терминальная сущность
				var parentEntityItem = View.GetRootDetailViewDataRow<IBfBaseEntityItem>(true);

				Connection.WrapSendCommand(
					Configuration.DatabaseId(),
					ctx => ctx.AddCommand(
							new BfdCommandCreateEntityItem(
								entityItemInfo.Name,
								parentEntityItem.Id),
							r => EntityItemInfos = new[] { (BfdEntityInfo)r }),
					false);
			}

			return EntityItemInfos.Any();
		}

		#region Collecting Entity Item changings

		/// <summary>
		/// Перед обновлением данных собираются изменения объекта сущности
		/// </summary>
		/// <param name="sender">Отправитель</param>
		/// <param name="e">EventArgs</param>
		[Subscribe(MvcEventKeys.PrepareDataUpdate)]
		private void View_PrepareDataUpdate(object sender, System.EventArgs e)
		{
			// No collection is done here while a save is in progress.
			if (IsInSaving)
			{
				return;
			}

			CollectEntityItemChangings();
		}

		/// <summary>
		/// Turns tracked changes into EditEntityItem commands queued on Connection, unless edits
		/// are handled manually or the view is not yet attached and created.
		/// </summary>
		private void CollectEntityItemChangings()
		{
			if (ManualEditEntityItemData || View.ViewState < MvcViewStateMask.AttachedCreated)
			{
				return;
			}

			if (State != MvcDetailViewState.Edit && State != MvcDetailViewState.EditWithNoLocking)
			{
				// Неккоторые редакторы меняют связные данные при переходе в состояние Edit
				return;
			}

			var tracker = TrackingService.Tracker;
			{
				// Root items are collected when the tracker reports modifications; non-root items
				// are collected only while IsInSaving is set.
				var isRootAndModified = tracker.IsModified && EntityItemInfo.IsRoot();
				if (!isRootAndModified && !IsInSaving)
				{
					return;
				}
			}

			// Plugins subscribed to this event can add their own data before the tracker's changes
			// are read.
			if (this.CollectEntityItemChangingsEvent != null)
			{
				// Выполняется подписанный обрабочик, для обработки дополнительных данных
				CollectEntityItemChangingsEvent(this, EventArgs.Empty);
			}

			foreach (var changedObjectItem in tracker.ChangedObjects.Where(i => i.IsModified))
			{
				// Objects with null or empty data changes queue no command.
				var onlyDataChanges = changedObjectItem.OnlyDataChangesSafe(View.ViewInfo);
				if (onlyDataChanges == null)
				{
					continue;
				}

				if (!onlyDataChanges.Any())
				{
					continue;
				}

				var command = new BfdCommandEditEntityItem(
					this.EntityItemInfo.MetaName,
					onlyDataChanges,
					false,
					new[] { this.DataObject.Get<Guid>(ReflectOn<IBfBaseEntityItem>.GetPropertyName(i => i.Id)) })
					{
						EntityRevision = GetRevision(this.DataObject)
					};
				Connection.AddCommand(
					command,
					r =>
					{
						// Only after the server answers is the row marked EntityModified and the
						// object's changes reset, so unacknowledged changes stay tracked.
						SetFieldValue(ReflectOn<IBfBaseEntityItem>.GetPropertyName(i => i.EntityModified), true);
						changedObjectItem.ResetChanges();
					});
			}
		}

		/// <summary>Collecting Entity Item changings of Controllers by plugins</summary>
		[Publish(MvcEventKeys.CollectEntityItemChangings)]
		public event EventHandler CollectEntityItemChangingsEvent;

		#endregion

		/// <summary>
		/// Acts only when leaving Edit and only while connected; otherwise nothing is sent to the
		/// server.
		/// </summary>
		protected override void DoCancel(MvcDetailViewState fromState)
		{
			if (fromState != MvcDetailViewState.Edit)
			{
				return;
			}

			if (!this.Connection.Connected)
			{
				return;
			}

			if (EntityItemInfo.IsRoot() || InitialEntityItemEditModeParameter.EntityItemEditComplete)
			{
				// In an additional view the cancel command is queued inside an update of the view
				// and its sub views; in any other view it is sent at once.
				if (View.IsAdditionalView() && !cancelingByErrorIds)
				{
					ViewUpdatingStrategy.Update(
						View.WithSubViews(),
						() => Connection.AddCommand(new BfdCommandCancelEditEntity(EditableEntityIds)));
				}
				else
				{
					Connection.WrapSendCommand(
						Configuration.DatabaseId(),
						ctx => ctx.AddCommand(new BfdCommandCancelEditEntity(EditableEntityIds)),
						false);
				}
			}
			else if (IsNew)
			{
				// A new non-root item already exists on the server through CreateNewEntityItem, so
				// cancelling deletes it.
				Connection.WrapSendCommand(
					Configuration.DatabaseId(),
					ctx => ctx.AddCommand(
						new BfdCommandDeleteEntityItem(
							EntityItemInfo.MetaName, 
							EditableEntityItemIds)),
					false);
			}
		}

		protected override void DoSave(bool continueEdit)
		{
			// Root or fully edited items end their edit with EndEditEntity; non-root items queue
			// no end command here.
			if (EntityItemInfo.IsRoot() || InitialEntityItemEditModeParameter.EntityItemEditComplete)
			{
				Connection.AddCommand(new BfdCommandEndEditEntity(EditableEntityIds));
				// Result values are requested only when exactly one entity is being edited.
				if (EditableEntityIds.Count() == 1) // пакет контроллера forClip / forMultiClip
				{
					// По умолчанию в качестве результата запроса передается псевдо-запрос,
					// который возвращает только текущую редактируемую/создаваемую запись
					RequestResultValues(
						Criteria.Build<IBfBaseEntityItem>(
							i => i.Property(p => p.Id).In(EditableEntityIds, false) & i.IsOriginal()));
				}
			}
			else
			{
				var entityItemIds = EditableEntityItemIds;
				if (entityItemIds.Length == 1) // пакет контроллера forClip / forMultiClip
				{
					// По умолчанию в качестве результата запроса передается псевдо-запрос,
					// который возвращает только текущую редактируемую/создаваемую запись
					RequestResultValues(
						new InOperator("Id", entityItemIds) & new BinaryOperator("IsOriginal", false));
				}
			}
		}

		/// <summary>
		/// Returns null when no result object was requested; keys that are not BfdQueryField make
		/// the Cast throw.
		/// </summary>
		private BfdQueryField[] GetRequestedResultsFields()
		{
			if (DetailViewResult == null)
			{
				return null;
			}

			return ((Dictionary<object, object>)DetailViewResult.RequestedResultsFieldValues).Keys.Cast<BfdQueryField>().ToArray();
		}

		private void DoFillResultFieldValues(object r, BfdQueryField[] fields)
		{
			// Processed prevents a second fill; an empty table returns early and leaves it
			// unprocessed.
			if (DetailViewResult == null || DetailViewResult.Processed)
			{
				return;
			}

			var table = (AllalioDataTable)r;
			var row = table.FirstOrDefault();

			if (row == null)
			{
				return;
			}

			foreach (var column in table.Columns)
			{
				// Columns are matched to requested fields by name; columns that were not requested
				// are ignored.
				var field = fields.FirstOrDefault(_field => _field.Name == column.Name);

				if (field != null)
				{
					((Dictionary<object, object>)DetailViewResult.RequestedResultsFieldValues)[field] = row[column.Name];
				}
			}
			DetailViewResult.Processed = true;
		}

		private void RequestResultValues(CriteriaOperator resultRecordCriteria)
		{
			var fields = GetRequestedResultsFields();
			if (fields == null || fields.Length <= 0)
			{
				return;
			}

			// Id is filled locally from the row's EntityId; if Id is the only requested field, the
			// result is complete and no query is sent.
			if (DetailViewResult != null && fields.Contains(fieldId))
			{
				// При сохранении корневого объекта выполняется жкспликация филда fieldId, как признака свойства EntityId объекта
				((Dictionary<object, object>)DetailViewResult.RequestedResultsFieldValues)[fieldId] = (View.DataRow as IBfBaseEntityItem).With(i => i.EntityId);
				if (fields.Length == 1)
				{
					DetailViewResult.Processed = true;
					return;
				}
			}

			// The select query is put into a new WrapPacket group after the commands already
			// queued.
			Connection.BeginNewGroup(AllalioCommandGroupMode.WrapPacket);

			Connection.AddCommand(
				new BfdCommandSelectQuery(View.ViewInfo.EntityItemInfo().TableInfo.MetaName, fields, resultRecordCriteria)
					{
						Tag = View.ViewName
					},
				delegate(object result)
					{
						DoFillResultFieldValues(((BfdSelectQueryResult)result).Table, fields);
					});
		}

		#region Управление данными объекта сущности

		/// <summary>
		/// Обновление. Фильтр доп. условия
		/// </summary>
		[Subscribe(MvcEventKeys.Refreshing)]
		private void DoRefreshingDataSource(object o, CancelEventArgs ea)
		{
			// Refreshing is cancelled in None because no item is loaded.
			ea.Cancel = State == MvcDetailViewState.None;
		}

		/// <summary>
		/// Параметры обновления
		/// </summary>
		[Subscribe(MvcEventKeys.PrepareUpdateDataSource)]
		private void DoRefreshingPrepareUpdateDataSource(object o, EventArgs ea)
		{
			// ANDs the existing hard filter with the editable item ids, so a refresh reloads only
			// the edited records.
			RefreshingFilterParameters.HardFilter &=
				new InOperator(ReflectOn<IBfBaseEntityItem>.GetPropertyName(i => i.Id), EditableEntityItemIds.ToList());

			RefreshingFieldsParameters.AddSafe(QF_EntityRevision);
		}

		protected override void DoStateChanged(MvcDetailViewState? prevState)
		{
			base.DoStateChanged(prevState);

			if (DetailViewCaption == null)
			{
				return;
			}

			// The try-edit button shows in Readonly when switching is possible, and stays visible
			// during the move from Readonly to BeginEdit.
			bool buttonVisible = State == MvcDetailViewState.Readonly
				&& CanSwitchToEdit
				|| prevState == MvcDetailViewState.Readonly
				&& prevState != null
				&& CanSwitchToEdit
				&& State == MvcDetailViewState.BeginEdit;

			// CaptionVisible keeps the computed value; a subscriber below can change only the
			// caption text and the button's visibility.
			DetailViewCaption.CaptionVisible = DetailViewCaption.ButtonVisible = buttonVisible;
			if (!buttonVisible)
			{
				return;
			}

			var caption = GetString("TheEntityEditingByOtherUserTryLater");
			var ea = new MvcDetailViewCaptionEventArgs(caption, true);
			if (DetailViewCaptionShowing != null)
			{
				DetailViewCaptionShowing(this, ea);
				caption = ea.Caption;
				buttonVisible = ea.ButtonVisible;
			}
			DetailViewCaption.Caption = caption;
			DetailViewCaption.ButtonVisible = buttonVisible;
		}

		[Publish(MvcEventKeys.DetailViewCaptionShowing)]
		public event EventHandler<MvcDetailViewCaptionEventArgs> DetailViewCaptionShowing;

		[Subscribe(MvcEventKeys.DetailViewCaptionButtonClick)]
		private void DoDetailView_CaptionButtonClick(object o, EventArgs ea)
		{
			// Clicks are ignored during a view update or when the server reported that the item
			// cannot be switched to Edit.
			if (ViewUpdatingStrategy.IsInUpdate || !CanSwitchToEdit)
			{
				return;
			}

			// The null handler still passes through the overload that turns a BfdServerException
			// into View plus an error message.
			BeginEdit(null);
		}

		protected override void DoDataObjectTrackingPropertyChanged(object o, AllalioObjectPropertyChangedEventArgs ea)
		{
			base.DoDataObjectTrackingPropertyChanged(o, ea);
			// While the timer-driven begin-edit runs, each changed property's newest value is kept
			// by name so it can be reapplied after the data reloads.
			if (this.processingBeginEditByTimer)
			{
				// сохранение данных объекта во время обработки исключения при регистрации начала редактирования
				this.changes[ea.PropertyName] = ea.NewValue;
			}
		}

		protected override void DoBeginEditByPropertyChanged()
		{
			if (AdditionalDetailViewController != null)
			{
				// приостановка синхронизации текущей детальной записи
				AdditionalDetailViewController.SuspendFocuseChange = true;
			}

			// Editing starts 250 ms later rather than at once; focus synchronisation with the
			// leading record stays suspended until DoBeginEditByTimer finishes.
			TimerManager.SetTimer("DetailViewBeginEdit", 250, DoBeginEditByTimer);
		}

		private readonly Dictionary<string, object> changes = new Dictionary<string, object>();

		private bool processingBeginEditByTimer;

		/// <summary>
		/// Does nothing while the view is not initialized; the finally block always clears the
		/// buffer and the flag and resumes focus synchronisation.
		/// </summary>
		private void DoBeginEditByTimer(object obj)
		{
			if (!View.IsInitialized)
			{
				return;
			}

			try
			{
				processingBeginEditByTimer = true;

				// Revision taken before editing starts; the after-begin-edit handler compares it
				// with the revision loaded afterwards.
				var prevRevision = GetRevision(DataRow);
				BeginEdit(() =>
					{
						if (State == MvcDetailViewState.Closed)
						{
							return;
						}

						// Cleared before the buffered values are reapplied, so those assignments
						// are not recorded into changes while it is being enumerated.
						processingBeginEditByTimer = false;

						// Версия редактируемого объекта
						var newRevision = GetRevision(DataRow);
						// Example: revision 5 before and 6 after means the item changed elsewhere.
						// The typed values are dropped, the controls reread the data,
						// ReinitByInvalidEntityRevision is raised and a warning is shown.
						if (prevRevision < newRevision || State == MvcDetailViewState.Readonly || State == MvcDetailViewState.View)
						{
							// версии редактируемого объекта не совпадают 
							changes.Clear();
							ReloadControlValues();

							if (State == MvcDetailViewState.Edit && prevRevision < newRevision && ReinitByInvalidEntityRevision != null)
							{
								ReinitByInvalidEntityRevision(View, EventArgs.Empty);
							}

							if (State == MvcDetailViewState.Edit)
							{
								MessagingService.ShowLocalizedWarning("OpenTheObjectHasBeenChangedByAnotherUser");
							}

							return;
						}

						// восстановление данных объекта в случаии обработки исключения при регистрации начала редактирования
						var accessor = this.DataRow as IAllalioPropertyAccessor;
						// Without a property accessor on the row the buffered values are
						// discarded.
						if (accessor != null)
						{
							foreach (var change in changes)
							{
								accessor[change.Key] = change.Value;
							}
						}

						RestoreCursorPosition();
					});
			}
			finally
			{
				changes.Clear();

				if (AdditionalDetailViewController != null)
				{
					// возобновляем слежение за курсором в ведущей записи
					AdditionalDetailViewController.SuspendFocuseChange = false;
				}
				processingBeginEditByTimer = false;

				// Dropped without Dispose when the revision branch returned early, so the saved
				// caret is not reapplied to the reloaded controls.
				cursorPositionKeeper = null;
			}
		}

		[Subscribe(MvcEventKeys.DataUpdateStart)]
		private void DoView_DataUpdateStart(object sender, EventArgs ea)
		{
			// Only data updates triggered by the timer-driven begin-edit save the caret; a later
			// update replaces the keeper without restoring it.
			if (this.processingBeginEditByTimer)
			{
				// сохранение позиции курсора до обновления данных объекта
				// смотреть RestoreCursorPosition
				SaveCursorPosition();
			}
		}

		#region SaveCursorPosition (private)

		private CursorPositionKeeper cursorPositionKeeper;

		/// <summary>
		/// Captures the focused editor and its caret in the constructor and puts the caret back
		/// when disposed; -1 means nothing was captured.
		/// </summary>
		private class CursorPositionKeeper : DisposableObject
		{
			private readonly int cursorPosition = -1;

			public CursorPositionKeeper(IMvcDetailView view)
			{
				// Only the first BaseEdit whose ContainsFocus is true is tracked; with no focused
				// editor nothing is restored.
				this.Control = view.Controls.OfType<BaseEdit>().FirstOrDefault(i => i.ContainsFocus);
				if (this.Control == null)
				{
					return;
				}

				if (this.Control is TextEdit)
				{
					this.cursorPosition = ((TextEdit)this.Control).SelectionStart;
				}
				if (this.Control is RtfEdit)
				{
					this.cursorPosition = ((RtfEdit)this.Control).InnerRichEditControl.Document.CaretPosition.ToInt();
				}
			}

			public BaseEdit Control { get; private set; }

			protected override void Dispose(bool disposing)
			{
				if (disposing && this.cursorPosition > -1 && this.Control != null)
				{
					if (this.Control is TextEdit)
					{
						((TextEdit)this.Control).Select(this.cursorPosition, 0);
					}

					// An RtfEdit caret is restored only if that editor still has focus; a TextEdit
					// selection is reset regardless.
					if (this.Control.ContainsFocus && this.Control is RtfEdit)
					{
						var document = ((RtfEdit)this.Control).InnerRichEditControl.Document;
						document.CaretPosition = document.CreatePosition(this.cursorPosition);
					}
				}

				base.Dispose(disposing);
			}
		}

		private void SaveCursorPosition()
		{
			this.cursorPositionKeeper = new CursorPositionKeeper(View);
		}

		#endregion

		#region RestoreCursorPosition (private)

		private void RestoreCursorPosition()
		{
			if (this.cursorPositionKeeper == null)
			{
				return;
			}

			// Disposing is what reapplies the caret.
			this.cursorPositionKeeper.Dispose();
			this.cursorPositionKeeper = null;
		}

		#endregion

		#region ReloadControlValues (private)

		private void ReloadControlValues()
		{
			// Each editor rereads only its own EditValue binding, so the controls show the
			// reloaded data and not the typed values.
			View.Controls.OfType<BaseEdit>().ForEach(
				i => i.DataBindings.Cast<Binding>()
						.Where(b => b.Control == i && b.PropertyName == "EditValue")
						.ForEach(b => b.ReadValue()));
		}

		#endregion

		[Publish(MvcEventKeys.ReinitByInvalidEntityRevision)]
		public event EventHandler ReinitByInvalidEntityRevision;

		/// <summary>
		/// The handler runs only if BeginEdit does not throw. On a BfdServerException the view
		/// falls back to View unless closed, and the error is shown.
		/// </summary>
		private void BeginEdit(Action afterBeginEditHandler)
		{
			try
			{
				this.BeginEdit(true);
				if (afterBeginEditHandler != null)
				{
					afterBeginEditHandler();
				}
			}
			catch (BfdServerException exception)
			{
				// не открыто детализированное представление
				if (State != MvcDetailViewState.Closed)
				{
					State = MvcDetailViewState.View;
				}
				MessagingService.ShowError(exception);
			}
		}

		protected override bool DoBeginEditByEditSubView(bool updateView)
		{
			// A disposed or inactive view never starts editing.
			if (View.IsDisposed || !View.IsActive())
			{
				return false;
			}

			// A begin-edit command is sent only from View, BeginEdit or Readonly; already in Edit,
			// the method just returns true.
			if (((MvcDetailViewState)State).AnyOf(
				 MvcDetailViewState.View, MvcDetailViewState.BeginEdit,
				 MvcDetailViewState.Readonly))
			{
				var prevState = State;
				try
				{
					Connection.WrapSendCommand(
						Configuration.DatabaseId(),
						ctx => BeginEditEntityCommands(ctx, BfdEntityEditViewMode.ActiveOrReadonly, false),
						false);
				}
				catch (BfdServerException)
				{
					// On a server error the previous state is restored unless the view was closed,
					// and the exception is rethrown to the caller.
					if (State != MvcDetailViewState.Closed)
					{
						// если эта форма не закрыта, то поемещаем ее в стартовое состояние
						State = prevState;
					}
					throw;
				}
				finally
				{
					// The view is updated whether or not the command failed.
					if (updateView)
					{
						ViewUpdatingStrategy.Update(View.WithSubViews());
					}
				}
			}
			return State == MvcDetailViewState.Edit;
		}

		#region Системные функции

		[Subscribe(MvcEventKeys.Updated)]
		private void DoViewUpdated(object o, EventArgs ea)
		{
			// If an update finishes while the view is still in BeginEdit, no result moved it on,
			// so it falls back to Readonly.
			if (State == MvcDetailViewState.BeginEdit)
			{
				State = MvcDetailViewState.Readonly;
			}
		}

		/// <summary>
		/// Пометка сущности как считанной с сервера
		/// </summary>
		[Subscribe(MvcEventKeys.DataRefreshed)]
		private void DoViewDataRefreshed(object o, EventArgs ea)
		{
			if (!RefreshingStrategy.RefreshingEnabled)
			{
				return;
			}

			// Nothing is marked when no item is loaded; otherwise the row's Modified flag is
			// copied from the server's EntityModified value.
			if (State == MvcDetailViewState.None || State == MvcDetailViewState.Closed
			    || View.DataRow == null)
			{
				return;
			}

			((IAllalioModifiedObject)View.DataRow).Modified = ((IBfBaseEntityItem)View.DataRow).EntityModified;
		}

		#endregion

		#endregion
	}
}
