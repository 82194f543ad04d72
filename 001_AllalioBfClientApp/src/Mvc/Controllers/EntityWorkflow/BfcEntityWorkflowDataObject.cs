/*
 * Holds the state and reason choices for moving one entity through its configured workflow,
 * exposed as two bindable lists plus string values. Setup must run first: it stores the entity
 * info, resolves the initial reason, and clears an initial state that the workflow lacks. It then
 * fills States with the initial state and its reachable targets, and fills Reasons. Each later
 * change of StateValue or InitialStateValue resolves the matching state object and rebuilds
 * Reasons, so the reason choices follow the current pair of states.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Allalio;
using Allalio.Bf.Configuration.EntityWorkflow;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.Helpers;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityWorkflow
{
    [Serializable]
    public class BfcEntityWorkflowDataObject : AllalioBaseDataObject
    {
        public BfcEntityWorkflowDataObject() { }

        protected BfcEntityWorkflowDataObject(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Null until Setup runs; the InitialStateValue and StateValue setters dereference it
        /// whenever their value changes.
        /// </summary>
        protected ICfgEntityInfo EntityInfo { get; private set; }

        BindingList<IAllalioImageComboBoxItem> reasons = new BindingList<IAllalioImageComboBoxItem>();
        BindingList<IAllalioImageComboBoxItem> states = new BindingList<IAllalioImageComboBoxItem>();

        public void Setup(ICfgEntityInfo entityInfo, string initialStateValue, string initialReasonValue, string stateValue, BfWorkflowCustomization customizationWorkflow)
        {
            if (entityInfo == null)
            {
                throw new ArgumentNullException("entityInfo", "entityInfo is null.");
            }

            // Must be assigned before the state setters below, because they call into the
            // workflow; InitialReason and CustomizationWorkflow are likewise set first because the
            // setters trigger UpdateReasons.
            EntityInfo = entityInfo;

            InitialReasonValue = initialReasonValue;
            // Searches the reasons of every transition and takes the first whose name matches, or
            // null when none does.
            InitialReason = EntityInfo.Workflow().Transitions().SelectMany(i => i.Reasons()).FirstOrDefault(i => i.Name == initialReasonValue);
            CustomizationWorkflow = customizationWorkflow;

            // An initial state name that the workflow does not contain empties both values, so the
            // setters below never look up that name.
            if (initialStateValue.IsNotEmpty() && EntityInfo.Workflow().FindState(initialStateValue, false) == null)
            {
                initialStateValue = string.Empty;
                stateValue = string.Empty;
            }

            InitialStateValue = initialStateValue;
            StateValue = stateValue;

            // UpdateReasons is called explicitly because the setters rebuild reasons only when a
            // value actually changes.
            UpdateStates();
            UpdateReasons();
        }

        protected ICfgEntityWorkflowState InitialState { get; private set; }
        protected ICfgEntityWorkflowReason InitialReason { get; private set; }
        protected ICfgEntityWorkflowState State { get; private set; }
        protected BfWorkflowCustomization CustomizationWorkflow { get; private set; }

        string initialStateValue;
        public string InitialStateValue
        {
            get { return initialStateValue; }
            set
            {
                if (SetPropertyValue(() => InitialStateValue, ref initialStateValue, value))
                {
                    InitialState = InitialStateValue.IsNullOrEmpty() ? null : EntityInfo.Workflow().GetState(InitialStateValue);
                    UpdateReasons();
                }
            }
        }

        string stateValue;
        public string StateValue
        {
            get { return stateValue; }
            set
            {
                if (SetPropertyValue(() => StateValue, ref stateValue, value))
                {
                    State = StateValue.IsNullOrEmpty() ? null : EntityInfo.Workflow().GetState(StateValue);
                    UpdateReasons();
                }
            }
        }

        string initialReasonValue;
        public string InitialReasonValue
        {
            get { return initialReasonValue; }
            set { SetPropertyValue(() => InitialReasonValue, ref initialReasonValue, value); }
        }

        string reason;
        public string Reason
        {
            get { return reason; }
            set { SetPropertyValue(() => Reason, ref reason, value); }
        }

        /// <summary>
        /// Lists the initial state first, then the target of each transition that leaves it.
        /// Transitions that loop back, are marked System, or end in a System state are skipped.
        /// With no initial state, only transitions whose StateFrom is null qualify.
        /// </summary>
        void UpdateStates()
        {
            States.Clear();
            if (InitialState != null)
            {
                States.Add(new BfcEntityWorkflowItem(InitialState));
            }
            EntityInfo.Workflow().Transitions().Where(i => i.StateFrom == InitialState).Where(i => i.StateTo != InitialState).Where((i => (i.StateTo.System == false && i.System == false))).ForEach(i =>
            {
                States.Add(new BfcEntityWorkflowItem(i.StateTo));
            });
        }

        /// <summary>
        /// Reasons are read-only while the chosen state equals the initial one. In that case a
        /// known initial reason, or else the raw initial reason text, becomes the single choice.
        /// For example, initial state "Open" with reason "Dup" missing from the configuration
        /// yields one "Dup" item and Reason "Dup". With no initial reason at all, it falls through
        /// to the transition lookup.
        /// </summary>
        void UpdateReasons()
        {
            ReasonReadonly = InitialStateValue == StateValue;
            Reasons.Clear();
            if (StateValue == InitialStateValue)
            {
                if (InitialReason != null || InitialReasonValue.IsNotEmpty())
                {
                    if (InitialReason != null)
                    {
                        Reasons.Add(new BfcEntityWorkflowItem(InitialReason));
                        Reason = InitialReason.Name;
                    }
                    else if (InitialReasonValue.IsNotEmpty())
                    {
                        Reasons.Add(new BfcEntityWorkflowItem(InitialReasonValue, InitialReasonValue, null));
                        Reason = InitialReasonValue;
                    }
                    return;
                }
            }
            var transition = EntityInfo.Workflow().FindTransition(InitialState, State);
            if (transition == null)
            {
                Reason = string.Empty;
                return;
            }
            transition.Reasons().ForEach(i => Reasons.Add(new BfcEntityWorkflowItem(i)));
            // Custom reasons for the transition's name are appended after the configured ones,
            // each built from its name alone.
            CustomizationWorkflow.With(c => c.GetCustomReasons(transition.Name).ForEach(i => Reasons.Add(new BfcEntityWorkflowItem(i, i, null))));
            var reason = Reasons.FirstOrDefault();
            // The transition's default reason wins. Otherwise the first item's lookup Id is used,
            // cast to a string, or empty when the list has no items.
            Reason = transition.DefaultReason == null ? (reason == null ? string.Empty : (string)((AllalioLookupValue)reason.Value).Id) : transition.DefaultReason.Name;
        }

        private bool reasonReadonly;
        public bool ReasonReadonly
        {
            get { return reasonReadonly; }
            set { SetPropertyValue(() => ReasonReadonly, ref reasonReadonly, value); }
        }

        private bool stateReadonly;
        public bool StateReadonly
        {
            get { return stateReadonly; }
            set { SetPropertyValue(() => StateReadonly, ref stateReadonly, value); }
        }

        /// <summary>
        /// Cleared and refilled in place rather than replaced, so bound editors keep the same list
        /// instance.
        /// </summary>
        public BindingList<IAllalioImageComboBoxItem> Reasons
        {
            get { return reasons; }
        }

        public BindingList<IAllalioImageComboBoxItem> States
        {
            get { return states; }
        }
    }
}
