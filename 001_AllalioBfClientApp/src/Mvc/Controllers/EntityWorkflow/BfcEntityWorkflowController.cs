using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Configuration.EntityWorkflow;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration.Context;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.DataObjectTracker;
// ReSharper disable CheckNamespace
namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityWorkflow
{
    /// <summary>
    /// Marks this class for the MVC framework; the flag requests implicit access tracking, which is
    /// what routes State changes into DoTrackingPropertyChanged below.
    /// </summary>
    [MvcController(MvcControllerFlags.DoAccessTrackingImplicit)]
    public class BfcEntityWorkflowController : BfcBaseLookupComboDataSourceBindingController, IMvcControlBindingsProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the property <see cref="IDBfEntityWorkflow.State"/>.
        /// </summary>
        private static readonly string propertyName_State = ReflectOn<IDBfEntityWorkflow>.GetPropertyName( i => i.State );

        /// <summary>
        /// Name of the property <see cref="IDBfEntityWorkflow.Template"/>.
        /// </summary>
        private static readonly string pTemplate = ReflectOn<IDBfEntityTemplateSupport>.GetPropertyName( i => i.Template );

        /// <summary>
        /// Backing field for the PropertyChanged event; it is only ever replaced through
        /// Interlocked.CompareExchange so concurrent subscribers are not lost.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        #region Overriden from MvcBaseController

        /// <inheritdoc/>
        public override void Initialize()
        {
            base.Initialize();

            // Created after base initialization and before any row is bound, so DoSetupDataObject
            // and ControlBindings can assume DataObject is non-null.
            DataObject = new BfcEntityWorkflowDataObject();
        }

        #endregion;

        /// <summary>
        /// To be overriden. Custom class that determines where the controller can be attached to. Used "externally" 
        /// to identify which controller to attach to a view, however, NO other method should use it. If you need to
        /// check for something, use class <see cref="MvcBaseController.Checker"/> to implement IsAttachableToView.
        /// </summary>
        private class Checker : IChecker
        {
            /// <inheritdoc/>
            public bool IsAttachableToView( IMvcBaseView view, IMvcTemplate template )
            {
                // Multiple-edit detail views are excluded, since a single State/Reason pair cannot
                // be shown for several records at once.
                return view.ViewInfo.IsViewOf<IDBfEntityWorkflow>() && !view.ViewInfo.IsDetailViewMultipleEdit();
            }
        }

        /// <summary>
        /// A convenient property that returns the related <see cref="ICfgEntityInfo"/>.
        /// </summary>
        /// <value>The entity info that describes the current entity.</value>
        private ICfgEntityInfo EntityInfo { get { return View.ViewInfo.EntityItemInfo().EntityInfo(); } }

        /// <summary>
        /// Expose a data object that is to be used as the data binding for the workflow controls on the form.
        /// Use <see cref="BfcEntityWorkflowDataObject"/> class for binding to the controls on the screen.
        /// </summary>
        public BfcEntityWorkflowDataObject DataObject { get; private set; }


        /// <summary>
        /// Gets or sets a value indicating whether the State property is readonly since the used template specifies a state.
        /// </summary>
        public bool ReadOnlyStateByTemplateProperty { get; set; }

        #region Overriden from BfcBaseLookupCombo(Change Tracking)

        /// <inheritdoc />
        protected override void DoTrackingPropertyChanged( AllalioObjectPropertyChangedEventArgs e )
        {
            // Ignore any other properties except State.
            if ( e.PropertyName != propertyName_State )
                return;

            // The tracked row shares its State and Reason with DataObject, so a State edit on the
            // row must be pushed through DataObject to recompute the reason.
            IDBfEntityWorkflow dataObject = (IDBfEntityWorkflow)e.DataObject;

            // Assigning StateValue may change DataObject.Reason; the next line copies that result
            // back so the row and the bound combos stay consistent.
            DataObject.StateValue = dataObject.State;

            // Since the state value (they are sharing the same data object) has been modified, set
            // all of them (see BfcEntityWorkFlowDataObject.State property). Done to allow handle
            // correctly below in PropertyChanged.
            dataObject.Reason = DataObject.Reason;
        }

        #endregion
           
        #region Overriden from BfcBaseLookupCombo(Data Binding)

        /// <inheritdoc/>
        protected override void DoSetupDataObject( object dataRow )
        {
            var row = dataRow as IDBfEntityWorkflow;

            // Any row carrying a non-empty Template lookup locks the State; rows without template
            // support are never locked.
            ReadOnlyStateByTemplateProperty = (dataRow is IDBfEntityTemplateSupport) ? !( ((AllalioBaseDataObject)dataRow).Get<AllalioLookupValue>( pTemplate ).IsEmpty ) : false;

            // Notifies bindings that the lock flag may have changed; raised before Setup so the
            // read-only state applies to the new choices.
            if ( propertyChanged != null )
            {
                propertyChanged( this, new PropertyChangedEventArgs( ReflectOn<BfcEntityWorkflowController>.GetPropertyName( i => i.ReadOnlyStateByTemplateProperty ) ) );
            }

            // For a new record the current state is passed as empty, so the choices are built as
            // for a record that has no prior state yet.
            if ( DetailViewGeneralEntityItemController != null && DetailViewGeneralEntityItemController.IsNew )
            {
                // The row is used without a null check, so the bound dataRow must implement
                // IDBfEntityWorkflow.
                DataObject.Setup( EntityInfo, String.Empty, row.Reason, row.State, row.WorkflowCustomization);
            }
            else
            {
                DataObject.Setup( EntityInfo, row.State, row.Reason, row.State, row.WorkflowCustomization );
            }
        }

        #endregion

        #region IMvcControlBindingsProvider Members

        /// <inheritdoc/>
        public IEnumerable<MvcViewControlBinding> ControlBindings
        {
            get
            {
                // Single-edit detail views get editors; every other view gets read-only viewers.
                MvcViewControlBindingKind controlBindingKind = View.IsDetailViewSingleEdit() ? MvcViewControlBindingKind.CodeEditor : MvcViewControlBindingKind.CodeViewer;

                // bind the State and Reason properties to the ReadOnlyStateByTemplateProperty property
                yield return MvcViewControlBinding.CreateReadOnlyBinding<IDBfEntityWorkflow, BfcEntityWorkflowController>( i => i.State, this, i => i.ReadOnlyStateByTemplateProperty, controlBindingKind );
                // State and Reason share the template lock, so a template-set state also fixes the
                // reason.
                yield return MvcViewControlBinding.CreateReadOnlyBinding<IDBfEntityWorkflow, BfcEntityWorkflowController>( i => i.Reason, this, i => i.ReadOnlyStateByTemplateProperty, controlBindingKind );

                // These bindings come after the template lock bindings, so the data object's own
                // read-only flags and lookup lists are added on top.
                foreach ( MvcViewControlBinding i in GetEditModeControlBindings( DataObject, controlBindingKind ) )
                    yield return i;
            }
        }

        /// <summary>
        /// Internal and static so other controllers can bind the same Reason and State sources
        /// against any workflow data object.
        /// </summary>
        internal static IEnumerable<MvcViewControlBinding> GetEditModeControlBindings( BfcEntityWorkflowDataObject workflowDataObject, MvcViewControlBindingKind kind )
        {
            // Reason read-only flag and choices come from the data object and follow its current
            // state.
            yield return MvcViewControlBinding.CreateReadOnlyBinding<IDBfEntityWorkflow, BfcEntityWorkflowDataObject>( i => i.Reason, workflowDataObject, i => i.ReasonReadonly, kind );
            yield return MvcViewControlBinding.CreateLookupDataSourceBinding<IDBfEntityWorkflow, BfcEntityWorkflowDataObject>( i => i.Reason, workflowDataObject, i => i.Reasons, kind );

            // States list and read-only flag are bound separately from the template lock yielded
            // earlier.
            yield return MvcViewControlBinding.CreateLookupDataSourceBinding<IDBfEntityWorkflow, BfcEntityWorkflowDataObject>( i => i.State, workflowDataObject, i => i.States, kind );
            yield return MvcViewControlBinding.CreateReadOnlyBinding<IDBfEntityWorkflow, BfcEntityWorkflowDataObject>( i => i.State, workflowDataObject, i => i.StateReadonly, kind );
        }

        #endregion


        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
             {
              // Lock-free subscribe: combine from a snapshot and retry whenever another thread
              // changed the field in between.
              var handler = this.propertyChanged;
              PropertyChangedEventHandler snapshot;
              do
              {
               snapshot = handler;
               var handler3 = (PropertyChangedEventHandler)Delegate.Combine(snapshot, value);
               handler = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, handler3, snapshot);
              }
              while (handler != snapshot);
             }
            remove 
             {
              // Lock-free unsubscribe with the same retry loop; removing a handler that was never
              // added leaves the list unchanged.
              var handler = this.propertyChanged;
              PropertyChangedEventHandler snapshot;
              do
              {
               snapshot = handler;
               var handler3 = (PropertyChangedEventHandler)Delegate.Remove(snapshot, value);
               handler = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, handler3, snapshot);
              }
              while (handler != snapshot); 
             }
        }
        #endregion
    }
}
