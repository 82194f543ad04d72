/*
 * Loads the records shown by a date navigator, for navigators that have navigator info and whose
 * owner view defines an entity item, but not calendar date navigators. When the visible interval
 * changes, a timer with value 10 schedules RefreshDateNavigator. That method keeps rescheduling
 * itself while the view updating strategy is busy, and otherwise updates the view. During a data
 * source refresh the controller ANDs a date filter onto the hard filter, widening the visible
 * range by 14 days on each side, and narrows it further by the owner view's original state. It
 * then points the query at the owner view's table and asks only for the id and date fields.
 */
using System;
using DevExpress.Data.Filtering;
using Allalio;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DateNavigatorView;
using Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Data; 
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;
using Ninject.Core;

#pragma warning disable 169

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcController]
    public class BfcDateNavigatorRefreshController : BfcBaseRecordLiteDataRefreshingController
    {
        [Inject]
        public IMvcTimerManager TimerManager { get; set; }
        
        /// <summary>
        /// Получает или устанавливает стратегию обновления данных
        /// </summary>
        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        public IMvcDateNavigatorView View { get { return (IMvcDateNavigatorView)base.View; } }


        public override void Initialize()
        {
            base.Initialize();

            // Turns off the lite refreshing mode the base class supports; it is set after
            // base.Initialize so this value is the one left in place.
            SupportLiteRefreshingMode = false;
        }


        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // All conditions must hold; a calendar date navigator is rejected even when every
                // other check passes.
                return view.IsNavigatorView() && view.IsNavigatorInfoDefined() && view.IsDateNavigatorView() && 
                    view.OwnerView.ViewInfo.IsEntityItemDefined()  && 
                    !view.IsCalendarDateNavigatorView();
            }
        }


        string tableNameOwnerView;
        
        [Subscribe(MvcEventKeys.View_Activate)]
        void DoView_Activate(object o, MvcFirstEventEventArgs e)
        {
            // Cleared on each activation so that the next read of TableNameOwnerView takes the
            // table name afresh from the owner view.
            tableNameOwnerView = null;
        }

        ICfgNavigatorInfo NavigatorEntityInfo { get { return View.NavigatorInfo(); } }

        /// <summary>
        /// Получает стартовый элемент конфигурации навигатора
        /// </summary>
        ICfgTableViewItem NavigatorItemStart { get { return NavigatorEntityInfo.NavigatorItemStart; } }
        
        /// <summary>
        /// Получает конечный элемент конфигурации навигатора
        /// </summary>
        ICfgTableViewItem NavigatorItemFinish { get { return NavigatorEntityInfo.NavigatorItemFinish; } }


        string TableNameOwnerView
        {
            get
            {
                // Lazy cache: a null or empty field is filled from the owner view's entity item
                // table meta name, and the result of the assignment is returned; a non-empty value
                // is reused until View_Activate clears it.
                return tableNameOwnerView = tableNameOwnerView.IsNotEmpty() ? tableNameOwnerView :
                    View.OwnerView.ViewInfo.EntityItemInfo().TableInfo.MetaName;
            }            
        }


        // обновление при изменении видимого интервала

        [Subscribe(MvcEventKeys.DateNavigatorView_VisibleIntervalChanged)]
        void DateNavigatorView_VisibleIntervalChanged(object sender, EventArgs e)
        {
            // The refresh is deferred through a timer keyed by this class id instead of running
            // inside the change event.
            TimerManager.SetTimer(ThisClassId, 10, (i) => RefreshDateNavigator());
        }

        public void RefreshDateNavigator()
        {
            if (ViewUpdatingStrategy.IsInUpdate)
            {
                // While another update is in progress the refresh is rescheduled on the same
                // timer, and this repeats until IsInUpdate is false.
                TimerManager.SetTimer(ThisClassId, 10, (i) => RefreshDateNavigator());
                return;
            }
            ViewUpdatingStrategy.Update(View);
        }

        protected override void DoRefreshingDataSource(object o, EventArgs ea)
        {
            base.DoRefreshingDataSource(o, ea);

            CriteriaOperator criteria;
            if (NavigatorItemFinish != null)
            {
                // With a finish field, records whose interval overlaps the widened range are kept:
                // start <= VisibleEnd + 14 days and finish >= VisibleStart - 14 days. For example,
                // if VisibleStart = D and VisibleEnd = D + 6, then start <= D + 20 and finish >= D
                // - 14.
                criteria = CriteriaOperator.And(
                        new BinaryOperator(NavigatorItemStart.Name, View.VisibleEnd.AddDays(14), BinaryOperatorType.LessOrEqual),  
                        new BinaryOperator(NavigatorItemFinish.Name, View.VisibleStart.AddDays(-14), BinaryOperatorType.GreaterOrEqual));
            }
            else
            {
                // Without a finish field, only the start date has to fall inside the visible range
                // widened by 14 days on each side.
                criteria = new BetweenOperator(NavigatorItemStart.Name, View.VisibleStart.AddDays(-14), View.VisibleEnd.AddDays(14));
            }

            var entityItemState = ((IMvcBaseView)View).OwnerView.EntityItemState();

            // The Original state is limited to originals; in any other known state originals are
            // excluded. With no state the filter is not narrowed.
            if (entityItemState != null)
            {
                if (entityItemState == BfdEntityItemState.Original)
                    criteria &= Criteria.Build<IBfBaseEntityItem>(i => i.IsOriginal());
                else
                    criteria &= new BinaryOperator("IsOriginal", false);
            }

            // The date criteria are ANDed onto the hard filter as it stands after
            // base.DoRefreshingDataSource has run.
            FilterParameters.HardFilter &= criteria;

            DataRefreshingStrategy.ProcessParameter<IMvcRefreshingTableMetaNameParameters>(i =>
            {
                // Directs the query at the owner view's table, using the value cached in
                // TableNameOwnerView.
                i.TableMetaName = TableNameOwnerView;
            });

            if (NavigatorItemFinish != null)
            {
                // Only the id and the navigator date fields are requested, and the finish field is
                // included only when one is configured, matching the filter above.
                FieldsParameters.Add(BfdQueryField.Create<IBfBaseEntityItem>(i => i.Id));
                FieldsParameters.Add(new BfdQueryField(NavigatorItemStart.Name, typeof(DateTime)));
                FieldsParameters.Add(new BfdQueryField(NavigatorItemFinish.Name, typeof(DateTime)));
            }
            else
            {
                FieldsParameters.Add(BfdQueryField.Create<IBfBaseEntityItem>(i => i.Id));
                FieldsParameters.Add(new BfdQueryField(NavigatorItemStart.Name, typeof(DateTime)));                
            }
        }
    }
}
