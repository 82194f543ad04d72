/*
 * Supplies lookup data for the Reason and State fields of entity workflow views. Each entity info
 * gets one binding source of workflow states and one of transition reasons, and these are held in
 * two dictionaries for the controller's lifetime. ControlBindings passes these sources to workflow
 * views that are not detail views, through GetBindings. The nested checker decides which views the
 * controller attaches to. When the refresh event fires, the reason sources already created are
 * reloaded through the shared connection.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using DevExpress.Data.Filtering;
using Ninject.Core;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Components.XtraGrid.Columns;
using Allalio.Components.XtraEditors;
using Allalio.Configuration;
using Allalio.Configuration.Customization;
using Allalio.Dtl;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controls;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DataView;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.ListView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityWorkflow;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Components.XtraScheduler;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityWorkflow {
	public interface IBFcEntityWorkflowCommonBindingsController: IBfcEntityFilterControlBindingsProvider, IMvcControlBindingsProvider {
		MvcBindingSource<BfcEntityWorkflowItem> GetStates( ICfgEntityInfo entityInfo);
		MvcBindingSource<BfcEntityWorkflowItem> GetReasons( ICfgEntityInfo entityInfo);
	}

	[MvcController(MvcControllerFlags.ClientOnly)]
	public partial class BFcEntityWorkflowCommonBindingsController: MvcBaseController, IBFcEntityWorkflowCommonBindingsController {
      /// <summary>
      /// Injected connection, used for the refresh context and for sending commands while reason
      /// sources are built.
      /// </summary>
      [Inject]
      public IBfcConnection Connection {
         get;
         set;
      }
		
		/// <summary>
		/// Caches keyed by entity info, read and filled through GetCacheValue; the reasons cache is
		/// also walked on every refresh.
		/// </summary>
		readonly Dictionary<ICfgEntityInfo, MvcBindingSource<BfcEntityWorkflowItem>>
			states = new Dictionary<ICfgEntityInfo, MvcBindingSource<BfcEntityWorkflowItem>>(),
			reasons = new Dictionary<ICfgEntityInfo, MvcBindingSource<BfcEntityWorkflowItem>>();
		/// <summary>
		/// Only reason sources are reloaded here, each in the connection's top packet context;
		/// state sources keep the list they were built with.
		/// </summary>
		[Subscribe( MvcEventKeys.OnRefreshData)]
		void DoUpdateDataSource( object sender, EventArgs ea) { 
         foreach( var p in reasons)
            DoUpdateReasonsDataSource( Connection.TopPacketContext, p.Key, p.Value);
		}
		public MvcBindingSource<BfcEntityWorkflowItem> GetStates( ICfgEntityInfo entityInfo) {
         // The factory lists the entity workflow's states, wraps each one as an item and drops
         // duplicates according to the item type's equality.
         return states.GetCacheValue( entityInfo, i => {
                var r = new MvcBindingSource<BfcEntityWorkflowItem>();
            r.SetupDataSource(
               i.Workflow().States().Select( k => new BfcEntityWorkflowItem(k)).Distinct());
            return r;
         });
		}
		public MvcBindingSource<BfcEntityWorkflowItem> GetReasons( ICfgEntityInfo entityInfo) {
         return reasons.GetCacheValue( entityInfo, i => {
            var result = new MvcBindingSource<BfcEntityWorkflowItem>();
            // Reasons are gathered from every transition, so a reason shared by several
            // transitions appears only once after Distinct.
            result.SetupDataSource(
               i.Workflow().Transitions()
                  .SelectMany( k => k.Reasons())
                    .Select( k => new BfcEntityWorkflowItem( k)).Distinct());
            // In the subscription entity-changed detail view, the static list is also reloaded at
            // once by a command sent for the current database, and its callback fills the same
            // source that is returned.
            if ( View.ViewInfo.IsViewDetail<IDBfSubscriptionEntityChangedDetailView>())
            {
               Connection.WrapSendCommand( 
                  Configuration.DatabaseId(),  
                  ctx => {
                     DoUpdateReasonsDataSource( ctx, i, result);
                  });
            }
           
            return result;
         });
		}

      public IEnumerable<MvcViewControlBinding> GetBindings( ICfgEntityInfo entityInfo) {
         // Entities without a defined workflow yield no bindings at all.
         if ( entityInfo.IsWorkflowDefined()) {
            yield return MvcViewControlBinding.CreateLookupDataSourceBinding<IDBfEntityWorkflow>(
               i => i.Reason,
               GetReasons( entityInfo),
               MvcViewControlBindingKind.Expanded);
            yield return MvcViewControlBinding.CreateLookupDataSourceBinding<IDBfEntityWorkflow>(
               i => i.State,
               GetStates( entityInfo),
               MvcViewControlBindingKind.Expanded);
         } 
      }
      public IEnumerable<MvcViewControlBinding> ControlBindings {
         get {
            // Detail views are excluded here even when they show workflow data.
            if ( View.ViewInfo.IsViewOf<IDBfEntityWorkflow>()
               && !( View is IMvcDetailView)) {
               foreach( var binding in GetBindings( View.ViewInfo.EntityItemInfo().EntityInfo()))
                  yield return binding;
            }
         }
      }
      
		/// <summary>
		/// Attaches the controller to workflow views and to four detail-view kinds: subscription
		/// entity-changed, subscription time-event, archivation rule and permission entity.
		/// </summary>
		class Checker : IChecker {
			public bool IsAttachableToView( IMvcBaseView view, IMvcTemplate template) {
				return view.ViewInfo.IsViewOf<IDBfEntityWorkflow>()
					|| view.ViewInfo.IsViewDetail<IDBfSubscriptionEntityChangedDetailView>()
					|| view.ViewInfo.IsViewDetail<IDBfSubscriptionEntityTimeEventDetailView>()
					|| view.ViewInfo.IsViewDetail<IDBfArchivationRule>()
					|| view.ViewInfo.IsViewDetail<IDBfPermissionEntityDetailView>();
			}
		}
      /// <summary>
      /// Builds a criteria operator that refers to the workflow's Reason property.
      /// </summary>
      static CriteriaOperator GetReasonsCriteria( IAllalioCriteriaProvider<IDBfEntityWorkflow> i) {
          return i.Property( j => j.Reason);
      }
	}
}
