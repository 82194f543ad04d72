/*
 * Adds a "Duplicate..." command to tree and grid views of root entities and runs the server-side
 * duplication for the selected rows. Executing it shows a modal options detail view, which
 * subscribers of GetDuplicateOptionsView may replace. The options view's controller is given the
 * source ids, template id and context kind. Once that view is attached, the checked fields and row
 * options are packed into BfcDuplicateParams, and the "DuplicateEntities" job is started through
 * TimerManager. The job record is then read back to get the new ids, AfterDuplicateEntities is
 * raised, and the new rows are selected and focused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using Ninject.Core;
using ProtoBuf;
using Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DuplicateEntity;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
	[MvcController]
	public class BfcDuplicateEntityActionController : MvcBaseController, IBfcDuplicateEntityActionController
	{
		[Inject]
		public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }

		[Inject]
		public IBfcConnection Connection { get; set; }

		[Inject]
		public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

		[Inject]
		public IMvcMessagingService MessagingService { get; set; }

		[Inject]
		public IMvcTimerManager TimerManager { get; set; }

		[Inject]
		public IBfcEntityViewPermissionController EntityViewPermissionController { get; set; }

		[Inject]
		[Optional]
		public IBfcEntityListTemplateModeController EntityListTemplateModeController { get; set; }

		[Inject]
		[MvcAction("General view commands", "Duplicate...", ShortCut = Keys.Control | Keys.D, Flags = MvcActionFlags.ModeSpecific)]
		[AllalioImage("duplicate_entity")]
		public MvcSimpleAction ActionDuplicateEntity { get; set; }

		public override void Initialize()
		{
			base.Initialize();
			this.SetupSimpleAction(ActionDuplicateEntity, DoActionDuplicateEntityExecute, DoActionDuplicateEntityUpdate);
			// The template-view hide is stored under its own "HardHide" key, so the update
			// handler, which writes Visible under ThisClassId, never overwrites it.
			ActionDuplicateEntity.Visible.SetItemValue(ThisClassId + "HardHide", !View.ViewInfo.IsViewOf<IDBfEntityTemplate>());
		}

		public bool CanActionDuplicateEntity
		{
			get
			{
				// Needs at least one selected row and create permission; execute checks this again
				// before doing anything.
				return ((IMvcTableView)View).HasSelectedValues() && EntityViewPermissionController.AllowCreate;
			}
		}

		/// <summary>
		/// Without create permission the action is hidden; with permission but no selection it
		/// stays visible but disabled.
		/// </summary>
		private void DoActionDuplicateEntityUpdate(object sender, EventArgs ea)
		{
			((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionDuplicateEntity);
			((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, EntityViewPermissionController.AllowCreate);
		}

		/// <summary>
		/// Attaches only to tree or grid views whose entity item is defined and is a root, and
		/// whose entity has at least one duplicate field.
		/// </summary>
		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.EntityItemInfo().IsRoot() && view.ViewInfo.EntityItemInfo().EntityInfo().DuplicateFields().Any() && (view.IsTreeView() || view.IsGridView());
			}
		}

		/// <summary>
		/// A handler may swap the options view by assigning a different DetailViewInfo on the event
		/// args, which is then shown instead of the configured one.
		/// </summary>
		[Publish("GetDuplicateOptionsView")]
		public event EventHandler<BfcGetDuplicateOptionsViewEventArgs> GetDuplicateOptionsView;

		private void DoActionDuplicateEntityExecute(object sender, EventArgs ea)
		{
			if (!CanActionDuplicateEntity)
			{
				return;
			}

			DuplicateEntities(((IMvcTableView)View).GetSelectedKeyValues<Guid>().ToArray());
		}

		/// <summary>
		/// A null or empty sourceIds returns before any dialog is shown; a null or empty message
		/// falls back to the "STR_Duplicatig" key.
		/// </summary>
		public void DuplicateEntities(Guid[] sourceIds, string message = null, Guid? templateId = null, BfcDuplicateContextKind contextKind = BfcDuplicateContextKind.General)
		{
			if (!sourceIds.AnySafe())
			{
				return;
			}

			if (message.IsNullOrEmpty())
			{
				message = "STR_Duplicatig";
			}

			var detailViewInfo = Configuration.GetDetailView<IDBfDuplicateEntityOptionsDetailView>();
			if (GetDuplicateOptionsView != null)
			{
				var e = new BfcGetDuplicateOptionsViewEventArgs(detailViewInfo);
				GetDuplicateOptionsView(this, e);
				detailViewInfo = e.DetailViewInfo;
			}

			// Automatic owner-scope and general-view updates are switched off for the options
			// view, and its controller is seeded with what to duplicate.
			Action<IMvcBaseView> beforeAttachClientComponents = delegate(IMvcBaseView v)
			{
				v.GetService<IMvcDetailViewGeneralController>().ManualUpdateOwnerViewScope = true;
				v.GetService<IMvcDetailViewGeneralController>().ManualUpdateGeneralViews = true;

				var controller = v.GetService<IBfcDuplicateEntityOptionsDetailViewController>();

				controller.SourceIds = sourceIds;
				controller.TargetTemplateId = templateId;
				controller.ContextKind = contextKind;
			};

			// Passed as afterAttach: the row's target parent, folder, link, comment and sub-item
			// flag, plus the checked fields, form the job parameters. Extra parameters from every
			// IBfcGetAdditionalDuplicateParamsService in the view's scope are merged, and
			// ToDictionary throws if two services give the same key.
			Action<IMvcBaseView> beforeAttachToparentSplashScreenManager = delegate(IMvcBaseView v)
			{
				 var args = default(BfcDuplicateParams);
				 var row = (BfcBaseDuplicateEntityDetailViewDataObject)((IMvcDetailView)v).DataRow;
				 
				 var selectedFields = GetSelectedFields(v).Select(i => (string)i.Id).ToArray();
				 var additionalParams
					 = v.Scope.Services.OfType<IBfcGetAdditionalDuplicateParamsService>().SelectMany(
						 i => i.AdditionalParams).ToDictionary(i => i.Key, i => i.Value);
				 args = new BfcDuplicateParams(sourceIds, selectedFields, row.DuplicateSubItems,
				                               row.TargetParent, row.Folder, row.LinkTo, row.Comment,
				                               additionalParams,
				                               contextKind);
				 TimerManager.Invoke(() => DuplicateEntities(args, message, templateId));
			};

			ViewCreatingStrategy.ShowModalView(View, (ICfgView)detailViewInfo, ActionDuplicateEntity, true,
			                   beforeAttachClientComponents: beforeAttachClientComponents,
			                   afterAttach: beforeAttachToparentSplashScreenManager);
		}

		/// <summary>
		/// Expects the options view's first subview to be a grid over
		/// IDBfDuplicateEntityOptionGridView rows; returns name and display name of checked rows,
		/// an empty array when none are checked.
		/// </summary>
		public static AllalioLookupValue[] GetSelectedFields(IMvcBaseView duplicateOptionsView)
		{
			return ((IEnumerable)((IMvcGridView)((IMvcDetailView)duplicateOptionsView).SubViews.First()).DataSource)
				.Cast<IDBfDuplicateEntityOptionGridView>().Where(i => i.Check)
				.Select(i => new AllalioLookupValue(i.Name, i.DisplayName)).ToArray();
		}

		/// <summary>
		/// Does nothing if the view is no longer active.
		/// </summary>
		public void DuplicateEntities(BfcDuplicateParams duplicateParams, string message, Guid? templateId)
		{
			if (!View.IsActive())
			{
				return;
			}

			if (message.IsNullOrEmpty())
			{
				message = "STR_Duplicatig";
			}

			// The job id is created here so the result of this very job can be queried afterwards.
			var jobId = Guid.NewGuid();

			// The template is the explicit templateId if given, otherwise the optional
			// template-mode controller's TemplateId, and Guid.Empty when neither yields a value.
			Connection.ExecuteJob(Configuration.DatabaseId(), "DuplicateEntities", message, jobId,
			                      new BfDuplicateEntitiesJobData(duplicateParams.DuplicatedFields, View.ViewInfo.EntityItemInfo().
			                                                                                 EntityInfo().MetaName,
			                                                     duplicateParams.SourceIds, duplicateParams.DuplicateSubItems,
			                                                     duplicateParams.TargetParent.Id.As<Guid>(),
			                                                     duplicateParams.Folder.Id.As<Guid>(),
			                                                     duplicateParams.LinkTo,
			                                                     templateId ??
			                                                     EntityListTemplateModeController.With(
				                                                     i => i.TemplateId).GetValueOrDefault(),
			                                                     duplicateParams.Comment));
			Guid[] newIds = { };
			BfDuplicateEntitiesJobData jobdata = null;

			// Filters job records by jobId and selects only the State column for at most one row;
			// the batch is committed in finally even if building the query throws.
			Connection.WrapSendCommand(Configuration.DatabaseId(), delegate(IBfcPacketContext context)
			{
				var commandId = context.SendInfoAboutJobResult(jobId);
				context.PacketBeginBatch();
				try
				{
					context.SendAddCriteriaFilter<IDBfJobRecord>(i => i.Property(j => j.Id).Eq(jobId));
					var dataQuery = new BfdSelectQuery(BfJobRecordTableViewRelations.TableName,
					                                   new[] { BfJobRecordTableViewRelations.State }) { ForBackward = true, KeepAlive = false, Range = 1 };
					dataQuery.Filters.AddRange(context.GetFilters());

					context.SendSelectData(commandId, dataQuery, delegate(BfdSelectQueryResult i)
					{
						i.Table.FirstOrDefault().With(j =>
						{
							// State holds the protobuf-serialized job data; a null or zero-length
							// value leaves jobdata null.
							var serializedData = j[0].As<byte[]>();
							if (serializedData.With(k => k.Length) == 0)
							{
								return;
							}

							using (var stream = new MemoryStream(serializedData))
							{
								jobdata = Serializer.Deserialize<BfDuplicateEntitiesJobData>(stream);
							}
						});
					});
				}
				finally
				{
					context.PacketCommitBatch();
				}
			});
			// If no job data was read, newIds stays the empty array, so the selection is just
			// cleared.
			newIds = jobdata.With(j => j.NewIds.ToArray(), newIds);

			// Listeners are told only when job data was actually read back.
			if (jobdata != null && AfterDuplicateEntities != null)
			{
				AfterDuplicateEntities(this, new BfcAfterDuplicateEntitiesEventArgs(duplicateParams, jobdata));
			}

			SelectNewObjects(newIds);
		}

		/// <summary>
		/// Selection changes run inside ViewUpdatingStrategy.Update: the old selection is cleared,
		/// every new id is selected, and the first becomes the next focus.
		/// </summary>
		private void SelectNewObjects(IEnumerable<Guid> newIds)
		{
			ViewUpdatingStrategy.Update(delegate
			{
				var valuesProvider = View.GetService<IMvcViewNextFocusAndSelectValueProvider>();
				valuesProvider.SelectionClear();
				newIds.ForEach(i => valuesProvider.SelectionAddValue(i));
				if (newIds.Any())
				{
					valuesProvider.NextFocusId = newIds.First();
				}
			});

			// Only for tree views of tree-configured entities: each new node's parent is fully
			// expanded so the copies are reachable; ids without a node are skipped.
			if (View.ViewInfo.EntityItemInfo().EntityInfo().FindTreeInfo() != null && View.IsTreeView())
			{
				newIds.ForEach(i => ((IMvcTreeView)View).GetNodeByKey(i).With(j => j.ParentNode).With(j => j.ExpandAll()));
			}

			((IMvcTableView)View).MakeFocusedVisible();
		}

		/// <summary>
		/// Carries both the parameters sent and the job data read back, including the new ids.
		/// </summary>
		[Publish("AfterDuplicateEntities")]
		public event EventHandler<BfcAfterDuplicateEntitiesEventArgs> AfterDuplicateEntities;
	}
}
