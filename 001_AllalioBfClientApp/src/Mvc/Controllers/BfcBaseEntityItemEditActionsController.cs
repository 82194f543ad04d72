/*
 * Drives the edit actions of views that show entity items: it names the add-sub-item action in
 * tree views, picks the state a detail view opens in, builds the delete confirmation text and
 * sends delete commands through the injected connection. Every deletion goes through
 * CreateDeleteCommnds, which lets GetDeleteCommands subscribers supply the commands before it
 * falls back to a default command factory. Root-level deletion first raises DeletingEntity, so a
 * subscriber can take the whole deletion over. A permissions-changed event rebuilds the add
 * actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.MessageBroker;
using Allalio.Dtl;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	public class BfcBaseEntityItemEditActionsController : MvcBaseViewEditActionsController
	{
		[Inject]
		public IBfcConnection Connection { get; set; }

		[Subscribe(BfcPermissionUpdateEventKind.PermissionsChanged)]
		private void DoPermissionsChanged(object sender, EventArgs ea)
		{
			// Rebuilds the add action items so they match the changed permissions.
			FillAddActionItems();
		}

		public override void Initialize()
		{
			base.Initialize();

			// Only tree views with a defined entity item get a caption that names that item's
			// display name.
			if (View is IMvcTreeView && View.ViewInfo.IsEntityItemDefined())
				ActionAddSubItem.Caption = GetString("AddSubItemCaption").FormatEx((View.ViewInfo.EntityItemInfo()).DisplayName);
		}

		protected override void InitializeDetailView(IMvcBaseView detailView)
		{
			base.InitializeDetailView(detailView);

			// Root entity items open the detail view ready to add a new item; every other item
			// opens it in view-record state.
			detailView.InputParameters().ProcessParameter<IMvcViewInputDetailInitialStateParameter>(i => i.InitialState = View.ViewInfo.EntityItemInfo().IsRoot() ? MvcDetailViewState.AddNewItem : MvcDetailViewState.ViewRecord);
		}

		protected override string GetMessageForDelteAction(object[] dataObjects)
		{
			// Uses the base message when nothing is selected, when no entity item is defined, or
			// when no selected object is an IBfBaseEntityItem.
			if (!dataObjects.AnySafe() || !View.ViewInfo.IsEntityItemDefined() ||
				!dataObjects.OfType<IBfBaseEntityItem>().Any())
				return base.GetMessageForDelteAction(dataObjects);

			// One object gives a message with its title cut to 200 characters; several give a
			// message with their count.
			return dataObjects.Length == 1
				? GetString("DoYouWantToDeleteEntity").FormatEx(((IBfBaseEntityItem) dataObjects[0]).EntityItemTitle.Cut(200))
				: GetString("DoYouWantToDeleteSelectedObjects").FormatEx(dataObjects.Length);
		}

		protected override void DoDeleteRecords(object[] selectedIds)
		{
			// Root entities are deleted by entity id; other items are deleted under the entity
			// item's meta name.
			if (View.ViewInfo.EntityItemInfo().IsRoot())
			{
				Guid[] entityIds = selectedIds.Cast<Guid>().ToArray();
				if (DeletingEntity != null)
				{
					var args = new BfcDeletingEntityEventArgs(entityIds);
					DeletingEntity(this, args);

					// A subscriber that marks the args as handled has done the deletion itself, so
					// no command is sent here.
					if (args.Handled)
						return;
				}

				// Fewer than 10 ids are queued on the shared connection. From 10 ids upward, for
				// example 25, they are processed in portions with progress, and each portion's
				// commands go out in their own wrapped send to the configuration's database.
				if (entityIds.Length < 10)
				{
					CreateDeleteCommnds(entityIds,
						() => new IDtlCommand[]
						      	{
						      		new BfdCommandDeleteEntity(entityIds)
						      	}).ForEach(i => Connection.AddCommand(i));
				}
				else
				{
					MessagingService.
						ProcessDataByPortionWithProgress("DeletingEntities", entityIds, _entityIds =>
						Connection.WrapSendCommand(Configuration.DatabaseId(),
							i => CreateDeleteCommnds(_entityIds, () => new IDtlCommand[] { new BfdCommandDeleteEntity(_entityIds) }).ForEach(k => i.AddCommand(k))
							));
				}

				return;
			}

			Guid[] ids = selectedIds.Cast<Guid>().ToArray();

			CreateDeleteCommnds(ids, () => new IDtlCommand[]
									 	{
									 		new BfdCommandDeleteEntityItem(View.ViewInfo.EntityItemInfo().MetaName,
									 		                               selectedIds.Cast<Guid>().ToArray())
									 	}).
				ForEach(i => Connection.AddCommand(i));
		}

		protected override ICfgDetailView GetDefaultDetailViewInfo(object actionKind, object focusedDataObject, object[] selectedDataObjects)
		{
			// The multiple-edit detail view is used only for an Edit action with more than one
			// selected object, and only when the view defines one.
			if (actionKind.EqAndNotDefault(MvcEditActionKind.Edit)
				&& selectedDataObjects.With(i => i.Length) > 1
				&& View.ViewInfo.HasEditDetailViews()
				&& View.ViewInfo.EditDetailViews().MultipleEditDetailView != null)
			{
				return View.ViewInfo.EditDetailViews().MultipleEditDetailView;
			}

			return base.GetDefaultDetailViewInfo(actionKind, focusedDataObject, selectedDataObjects);
		}

		protected IEnumerable<IDtlCommand> CreateDeleteCommnds(Guid[] ids, Func<IDtlCommand[]> defaultAction)
		{
			var args = new BfcGetDeleteCommandsEventArgs(ids);

			if (GetDeleteCommands != null)
			{
				GetDeleteCommands(this, args);

				// A handled subscriber's commands are returned as they stand, and the default
				// factory is not called.
				if (args.Handled)
					return args.Commands;
			}

			// A null factory yields an empty command array.
			return defaultAction == null ? new IDtlCommand[0] : defaultAction();
		}

		[Publish(MvcEventKeys.GetDeleteCommands)]
		public event EventHandler<BfcGetDeleteCommandsEventArgs> GetDeleteCommands;

		[Publish(MvcEventKeys.ControllerBfcBaseEntityItemEditController_DeletingEntity)]
		public event EventHandler<BfcDeletingEntityEventArgs> DeletingEntity;
	}
}
