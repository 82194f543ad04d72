/*
 * Drives the State and Reason fields when several entity workflow items are edited together in one
 * detail view. DoRefresh queries each item's id and current state, plus the reasons in use, and
 * stores them in the Initial properties. DoView_DataUpdateDirect turns that stored data into the
 * shared workflowDataObject's lists of reachable states and allowed reasons. Changing or reverting
 * the State field recomputes the reasons for the newly picked state. Items in a system state
 * cannot be edited, and the item filters hide system states. ControlBindings exposes
 * workflowDataObject to the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using Allalio.Bf.Client;
using Allalio.Bf.Client.App.Mvc.Controllers.EntityWorkflow;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.ListView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityWorkflow;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;
using Tuple = System.Tuple;
using Allalio.Bf.Dtl.Enum;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
	[MvcController]
	public class BfcDetailViewMultipleEditWorkflowController:
		BfcBaseDetailViewMultipleEditItemsProcessorController,
		IMvcControlBindingsProvider,
		IBfcDetailViewMultipleEditWorkflowService,
		IBfcMultipleEditItemFilters
	{
		/// <summary>
		/// Attaches this controller only to multiple-edit detail views over IDBfEntityWorkflow.
		/// </summary>
		private class Checker: IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewOf<IDBfEntityWorkflow>() && view.ViewInfo.IsDetailViewMultipleEdit();
			}
		}

		/// <summary>
		/// Two reasons count as equal when their names match, so a reason reachable through several
		/// transitions is listed once in UpdateReasons.
		/// </summary>
		private class ReasonEqualityComparer: EqualityComparer<ICfgEntityWorkflowReason>
		{
			public override bool Equals(ICfgEntityWorkflowReason x, ICfgEntityWorkflowReason y)
			{
				return x.Name == y.Name;
			}

			public override int GetHashCode(ICfgEntityWorkflowReason obj)
			{
				return obj.Name.GetHashCode();
			}
		}

		/// <summary>
		/// Set once by the static constructor from the IDBfEntityWorkflow property names.
		/// </summary>
		private static string fieldName_State, fieldName_Reason;
		private readonly BfcEntityWorkflowDataObject workflowDataObject = new BfcEntityWorkflowDataObject();
		/// <summary>
		/// One pair per loaded item: its id and the configured state matched to its stored State
		/// value. DoRefresh fills it; until then it is null.
		/// </summary>
		private Tuple<Guid, ICfgEntityWorkflowState>[] allStates;
		private static BfdQueryField queryField_Id;

		public override void Initialize()
		{
			base.Initialize();
		}

		private ICfgEntityInfo EntityInfo
		{
			get { return View.ViewInfo.EntityItemInfo().EntityInfo(); }
		}

		protected override string[] DoSetupItems()
		{
			return new[] { fieldName_State, fieldName_Reason };
		}

		public bool IsInSystemState(Guid id)
		{
			// Reads allStates, so this depends on DoRefresh's state query having already
			// completed.
			return allStates.FirstOrDefault(i => i.Item1 == id).With(i => i.Item2).With(i => i.System);
		}

		protected override bool OnAllowEditingProperty(Guid id, string name)
		{
			// A system-state item refuses edits to every property, before the base rules are
			// consulted.
			if (IsInSystemState(id)) return false;

			return base.OnAllowEditingProperty(id, name);
		}

		protected override void DoSave(IBfcCommandsSupport context, Guid originalEntityItemId)
		{
			// Only changed fields are sent. An item with no changes produces no edit command.
			var values = GetChangedValues();

			if (values.Any())
			{
				SendEntityEditCommand(context, originalEntityItemId, values);
			}
		}

		protected override void DoRefresh()
		{
			// The first query selects id and State. From the result it builds allStates, then the
			// distinct non-system state names. For example, items in Draft, Draft and a system
			// state Closed give InitialStateValues of just Draft.
			SimpleSelectData<IDBfEntityWorkflow>(i=>i.Field(queryField_Id).Field(p=>p.State), r =>
				{
					allStates = r.Table.Select(i => Tuple.Create((Guid)i.GetValue(0), EntityInfo.Workflow().FindState(i.GetValue(1),false))).ToArray();

					InitialStateValues = allStates.SelectNotNull(i => i.Item2).Distinct().Where(i => !i.System).SelectNotNull(i => i.Name).ToArray();
					DefaultSetupItem(fieldName_State, InitialStateValues);
				}, 0, false, fieldName_State);
			
			SimpleSelectData<IDBfEntityWorkflow>(i => i.Field(p => p.Reason), r =>
				{
					DefaultSetupItem(fieldName_Reason, r);
					InitialReasonValues = GetValues(r);

				}, 2, true, null);
		}

		private static string[] GetValues(BfdSelectQueryResult result)
		{
			return result.Table.SelectNotNull( i => (string)i.GetValue(0) ).ToArray();
		}

		[Subscribe(MvcEventKeys.DataUpdate_Direct)]
		private void DoView_DataUpdateDirect(object sender, EventArgs ea)
		{
			// In the Data and EditPlain states the workflow lists are left untouched.
			if (DetailViewGeneralController.State == MvcDetailViewState.Data || DetailViewGeneralController.State == MvcDetailViewState.EditPlain) return;
			
			// Both fields are reset so they start unchanged. UpdateReasons relies on this to know
			// whether State was edited.
			TrackingService.Tracker.ResetChanges(View.DataRow, fieldName_State);
			TrackingService.Tracker.ResetChanges(View.DataRow, fieldName_Reason);

			InitialStates = InitialStateValues.With(i=> i.SelectNotNull(v=>EntityInfo.Workflow().FindState(v,false)).ToArray(), () => new ICfgEntityWorkflowState[0]);

			UpdateStates();

			State = null;

			// Blank reasons are ignored and duplicates collapsed. Values A, A and an empty string
			// leave {A}, so InitialReason becomes the first configured reason named A. Two
			// distinct names leave InitialReason null.
			string[] reasonValues = InitialReasonValues.With(v => v.Distinct().Where(i => i.IsNotEmpty()).ToArray(), () => new string[0]);

			InitialReason = reasonValues.Length==1? EntityInfo.Workflow().Transitions().SelectMany(i => i.Reasons()).FirstOrDefault(i => i.Name == reasonValues[0]):null;

			UpdateReasons();
		}

		protected override void DoRevertClick(BaseEdit editor, ICfgRepositoryItem item)
		{
			base.DoRevertClick(editor, item);

			// Reverting State drops the picked state, so the reasons fall back to the initial
			// ones.
			if (item.Name == fieldName_State)
			{
				State = null;
				UpdateReasons();
			}
		}

		[Subscribe(MvcEventKeys.DataObjectTracking_PropertyChanged)]
		private void DoDataObjectTracking_PropertyChanged(object sender, AllalioObjectPropertyChangedEventArgs ea)
		{
			if (ea.PropertyName == fieldName_State)
			{

				// Picking a new state recomputes the reasons for transitions into it.
				State = EntityInfo.Workflow().FindState(ea.NewValue, false);
				UpdateReasons();
			}
		}


		
		private string[] InitialStateValues { get; set; }
		private string[] InitialReasonValues { get; set; }
		private ICfgEntityWorkflowState State { get; set; }
		private ICfgEntityWorkflowState[] InitialStates { get; set; }
		private ICfgEntityWorkflowReason InitialReason { get; set; }

		private void UpdateStates()
		{
			workflowDataObject.States.Clear();

			// The first NextStates argument is true when the items share at most one initial
			// state. Distinct keeps each offered state once.
			foreach (var state in EntityInfo.NextStates(InitialStates.Length <= 1, InitialStates).Distinct())
			{
				workflowDataObject.States.Add(new BfcEntityWorkflowItem(state));
			}
		}

		private void UpdateReasons()
		{
			workflowDataObject.Reasons.Clear();

			// Only the first changed object's State flag is checked.
			bool anyChanged = TrackingService.Tracker.ChangedObjects.FirstOrDefault().With(i => i.IsChanged(fieldName_State));

			// While State is unedited and the items carried reasons, the list offers only the
			// single shared InitialReason. If the items' reasons differed, it offers nothing.
			if (!anyChanged && InitialReasonValues.AnySafe())
			{
				if (InitialReason != null)
				{
					workflowDataObject.Reasons.Add(new BfcEntityWorkflowItem(InitialReason));
				}
			}
			else
			{
				// Otherwise reasons come from the transitions leading from each initial state to
				// State. Pairs with no configured transition are dropped.
				var transitions =
					InitialStates.Select(i => EntityInfo.Workflow().FindTransition(i, State)).Where(i=>i!=null).ToArray();

				var reasons = transitions.SelectMany(i => i.Reasons()).Distinct(new ReasonEqualityComparer()).ToArray();

				foreach (var reason in reasons)
				{
					workflowDataObject.Reasons.Add(new BfcEntityWorkflowItem(reason));
				}
			}
		}



		public IEnumerable<MvcViewControlBinding> ControlBindings
		{
			get { return BfcEntityWorkflowController.GetEditModeControlBindings(workflowDataObject, MvcViewControlBindingKind.Worlflow); }
		}

		public IEnumerable<Tuple<string, DevExpress.Data.Filtering.CriteriaOperator>> ItemFilters
		{
			get
			{
				// Both filters test the State property, so Reason is also restricted to rows
				// outside system states.
				yield return GetNonSystemStateItemFilter(fieldName_State, EntityInfo);
				yield return GetNonSystemStateItemFilter(fieldName_Reason, EntityInfo);
			}
		}

		public static Tuple<string, DevExpress.Data.Filtering.CriteriaOperator> GetNonSystemStateItemFilter(string itemName, ICfgEntityInfo entityInfo)
		{
			var systemStateNames = entityInfo.Workflow().States().Where(i => i.System).Select(i => i.Name).ToArray();

			return Tuple.Create(itemName, DevExpress.Data.Filtering.Criteria.Build<IDBfEntityWorkflow>(i => i.Property<string>(p => p.State).InValues(systemStateNames).Not()));
		}

		/// <summary>
		/// Resolves the field names and the id query field, ordered first, before any instance runs
		/// DoSetupItems or DoRefresh.
		/// </summary>
		static BfcDetailViewMultipleEditWorkflowController()
		{
			fieldName_State = ReflectOn<IDBfEntityWorkflow>.GetPropertyName(i => i.State);
			fieldName_Reason = ReflectOn<IDBfEntityWorkflow>.GetPropertyName(i => i.Reason);

			queryField_Id = BfdQueryField.Create<IBfBaseEntityItem>(i => i.Id, orderIndex: 0);
		}
	}
}
