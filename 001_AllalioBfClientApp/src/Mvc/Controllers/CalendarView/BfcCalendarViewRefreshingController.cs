/*
 * Loads calendar appointments piece by piece as the scheduler scrolls. Each storage fetch request
 * widens the range by a week on each side and arms a short named timer. The timer callback records
 * the range in a private container that keeps intervals already loaded apart from intervals still
 * queued. When a query is queued, the callback asks the view updating strategy to update the view.
 * The data source handlers then build either a full query over the loaded intervals plus the
 * focused and selected records, or a query for the queued intervals only, and always add two
 * 100-record queries around the visible range. Deactivation cancels the timer and forgets all
 * intervals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.PrivateExtensions;
using System.EnumExtensions;
using DevExpress.Data.Filtering;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraScheduler;
using Ninject.Core;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.CalendarView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using System.Collections;
using System.Collections.Generic;
using Allalio.Dtl;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using System.Data;
using Allalio.Bf.Dtl.Queries;
using Allalio.Components.Data;
using Allalio.Bf.Dtl.Data;
using Allalio.Functions;
using Allalio.Bf.Dtl.Processing;
using Allalio.Bf.Client.Mvc.Adapters;
using Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource;

namespace Allalio.Bf.Client.App.Mvc.Controllers.CalendarView
{
    /// <summary>
    /// Контроллер для обновления данных в CalendarView на основе DataSource.
    /// </summary>
    [MvcController]
    public class BfcCalendarViewRefreshingController : BfcBaseRecordLiteDataRefreshingController, IMvcCreatingStrategyUpdateKindProvider
    {
        /// <summary>
        /// Сервис-менеджер таймеров.
        /// </summary>
        [Inject]
        public IMvcTimerManager TimerManager { get; set; }

        /// <summary>
        /// Сервис дополнительных View.
        /// </summary>
        [Inject]
        [Optional]
        public IMvcAdditionalViewService AdditionalViewService { get; set; }

        /// <summary>
        /// Распорядитель обновления View.
        /// </summary>
        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        /// <summary>
        /// Синхронизируемый со View параметр "Позиционирование/выделение обрабатываемой записи".
        /// </summary>
        [Inject]
        public IMvcRefreshingFocuseSelectParameters FocuseSelectParameters { get; set; }

        /// <summary>
        /// Shared by the timer callback, both data source handlers and deactivation; each of its
        /// two lists is guarded by a lock on that list.
        /// </summary>
        private readonly BfcTimeIntervalContainer timeIntervalContainer = new BfcTimeIntervalContainer();

        /// <summary>
        /// Представление.
        /// </summary>
        public new IMvcCalendarView View { get { return (IMvcCalendarView)base.View; } }

        /// <summary>
        /// Инициализация.
        /// </summary>
        public override void Initialize()
        {
            // Fetch requests from the scheduler storage go through a timer instead of loading at
            // once, so fast scrolling produces one load rather than one per request.
            base.Initialize();

            // Синхронизация DataSource с менеджером интервалов.
            View.SchedulerControl.Storage.FetchAppointments +=
                new FetchAppointmentsEventHandler(Storage_FetchAppointments);
        }

        /// <summary>
        /// Deactivate.
        /// </summary>
        [SubscribeAttribute(MvcEventKeys.Deactivate)]
        void DoView_Deactivate(Object sender, EventArgs ea)
        {
            // Only the normal timer is cancelled here; the startable timer armed by
            // UpdateAfterCreate has its own name and can still fire, and DoFetchAppointments then
            // checks view state and visibility again.
            ResetFetchAppointmentsTimer(false);
            // With both lists empty and no query pending, DoRefreshingDataSource in full mode
            // refills the loaded set from what is shown now instead of keeping stale ranges.
            timeIntervalContainer.Clear();
        }

        private void Storage_FetchAppointments(Object sender, FetchAppointmentsEventArgs e)
        {
            // Requests raised while the view is not initialized, being created or having its
            // control closed are ignored.
            if (View.ViewState.AnyOf(MvcViewState.NotInitialized, MvcViewState.Creating, MvcViewState.ViewControlClosing)) return;
            if (!View.IsVisible()) return;

            // The requested range is padded by seven days each way, so a fetch for days 10–16
            // becomes days 3–23 and small scrolls stay inside a range already loaded.
            DateTime startInterval = e.Interval.Start;
            var currentInterval = new TimeInterval(startInterval.AddDays(-7), e.Interval.End.AddDays(7));
            SetFetchAppointmentsTimer(currentInterval);
        }

        /// <summary>
        /// The hash code makes the name unique per controller instance, and the prefix gives each
        /// instance two independent timers: the normal fetch timer and the startable one.
        /// </summary>
        private String TimerName(Boolean startable)
        {
            return String.Concat(startable ? "startable" : "", this.GetHashCode());
        }

        /// <summary>
        /// The normal timer cancels its pending run before being armed, so a burst of fetch
        /// requests ends in one call 50 ms after the last; the startable timer waits 500 ms and is
        /// not reset first. The interval reaches DoFetchAppointments as the timer's data argument.
        /// </summary>
        private void SetFetchAppointmentsTimer(TimeInterval currentInterval, Boolean startable = false)
        {
            if (!startable) ResetFetchAppointmentsTimer(false);
            TimerManager.SetTimer(TimerName(startable), startable ? 500 : 50, DoFetchAppointments, currentInterval);
        }

        private void ResetFetchAppointmentsTimer(Boolean startable = false)
        {
            TimerManager.ResetTimer(TimerName(startable));
        }

        private void DoFetchAppointments(Object data)
        {
            // The callback returns without loading when the controller is disposed or the view has
            // no data source, is not ready, is not visible or has refreshing disabled.
            if (IsDisposed || View.DataSource == null) return;
            if (View.ViewState != MvcViewState.ReadyForUse && View.ViewState != MvcViewState.ViewControlUsedForOtherView) return;
            if (!View.IsVisible()) return;
            if (DisableRefreshInternal) return;

            if (!View.IsVisible()) return;
            // The scheduler control is also checked for being disposed or in the middle of
            // disposing, the latter through its private isDisposing field.
            if (View.SchedulerControl.IsDisposed || View.SchedulerControl.GetPrivateField<Boolean>("isDisposing")) return;

            // Записываем интервал в менеджер интервалов.
            var timeInterval = (TimeInterval)data;
            // Null arrives when the callback rearms itself during a view update; then only the
            // already queued intervals are handled. ProcessFetchInterval throws for an empty
            // interval.
            if (timeInterval != null)
            {
                timeIntervalContainer.ProcessFetchInterval(timeInterval);
            }

            // Обработка запроса.
            if (timeIntervalContainer.QueryCount > 0)
            {
                // Если в данный момент идет обновление View, откладываем запрос через 50 мс.
                if (ViewUpdatingStrategy.IsInUpdate)
                {
                    // Rearming with null retries after 50 ms without adding a new interval, so the
                    // queued intervals wait for the running update to finish.
                    SetFetchAppointmentsTimer(null);
                    return;
                }

                try 
                {
                    // The view is updated with no extra arguments; the update is what leads to the
                    // loading queries.
                    ViewUpdatingStrategy.Update(View, null, false, null); 
                }
                catch (ArgumentException)
                {
                    // On ArgumentException both interval lists are emptied and the normal timer
                    // cancelled, so the same failing request is not retried in a loop.
                    timeIntervalContainer.Clear();
                    ResetFetchAppointmentsTimer();
                }
                
            }
        }

        /// <summary>
        /// Subject, start and finish field names come from the view configuration; an empty name
        /// skips that field in the query.
        /// </summary>
        private String SubjectFieldName { get { return View.ViewInfo.ItemSubject.FieldName; } }
        private String StartFieldName { get { return View.ViewInfo.ItemStart.FieldName; } }
        private String FinishFieldName { get { return View.ViewInfo.ItemFinish.FieldName; } }

        /// <summary>
        /// Обработка события "формирование DataSource".
        /// </summary>
        protected override void DoRefreshingDataSource(Object o, EventArgs ea)
        {
            // When refreshing is disabled, neither the base fields nor the calendar fields and
            // intervals are prepared.
            if (DisableRefreshInternal) return;

            base.DoRefreshingDataSource(o, ea);

            // Добавление обязательных полей в запрос.
            if (!SubjectFieldName.IsNullOrEmpty()) FieldsParameters.Add(new BfdQueryField(SubjectFieldName, typeof(string)));
            // Start and finish are requested as DateTimeOffset and subject as string, after the
            // fields the base handler adds.
            if (!StartFieldName.IsNullOrEmpty()) FieldsParameters.Add(new BfdQueryField(StartFieldName, typeof(DateTimeOffset)));
            if (!FinishFieldName.IsNullOrEmpty()) FieldsParameters.Add(new BfdQueryField(FinishFieldName, typeof(DateTimeOffset)));

            // Если ни один интервал не запрошен - интервалы берутся из текущего отображения.
            if (LiteRefreshingModeParameters.UseLiteRefreshingMode == false && timeIntervalContainer.QueryCount == 0)
            {
                // In full mode with nothing queued, the loaded set is replaced by the intervals
                // shown now, which DoUpdateDataSource then turns into its filter.
                timeIntervalContainer.ClearQuery();
                timeIntervalContainer.ClearIntervals();
                timeIntervalContainer.AddIntervals(GetCurrentViewIntervals());
            }
        }
        
        /// <summary>
        /// Returns the range to load: the scheduler's visible range and, if a date navigator is
        /// visible, its range, each padded by 17 days and merged when they touch. Visible days
        /// 10–16 give days −7 to 33. An empty collection comes back when the scheduler or its
        /// active view is missing, or the view is disposed or inactive.
        /// </summary>
        private TimeIntervalCollectionEx GetCurrentViewIntervals()
        {
            // Запрос представляет собой объединение периодов, отображаемых SchedulerControl и DateNavigator, + buffer (17 дней).
            // TimeIntervalCollectionEx делает объединения соседних периодов.
            var timeIntervals = new TimeIntervalCollectionEx();
            timeIntervals.Clear();

            // Если Календарь уже создан.
            if (View.With(i => i.SchedulerControl).With(i => i.ActiveView) == null
                || View.IsDisposed || !View.IsActive()) return timeIntervals;

            // Выделение интервала из текущего активного вида SchedulerControl.
            TimeIntervalCollection schedulerControlInterval = View.SchedulerControl.ActiveView.GetVisibleIntervals();

            // Отступ для запроса.
            timeIntervals.Add(new TimeInterval(schedulerControlInterval.Start.AddDays(-17), schedulerControlInterval.End.AddDays(17)));

            // Если активен DateNavigator, то также обновляем и его.
            if (AdditionalViewService != null)
            {
                // Only the first visible additional view that is a date navigator is taken into
                // account.
                var dateNavigators = AdditionalViewService.Views.Where(i => i.AdditionalViewVisible).Select(i => i.View)
                    .OfType<Allalio.Bf.Client.Mvc.Views.DateNavigatorView.IMvcDateNavigatorView>();
                var dateNavigator = dateNavigators.FirstOrDefault();
                if (dateNavigator != null)
                {
                    var interval = dateNavigator.ControlDateNavigator;
                    timeIntervals.Add(new TimeInterval(interval.StartDate.AddDays(-17), interval.EndDate.AddDays(17)));
                }
            }

            return timeIntervals;
        }

        /// <summary>
        /// For each interval it matches records that start inside it, finish inside it, or start
        /// before and finish after it, and ORs the intervals together. A record for days 1–30
        /// matches an interval of days 10–16 only through the third branch. An empty sequence
        /// returns null.
        /// </summary>
        private CriteriaOperator GetCriteriaForIntervalCollection(IEnumerable<TimeInterval> timeIntervalCollection)
        {
            CriteriaOperator criteria = null;
            foreach (TimeInterval timeIntervalItem in timeIntervalCollection)
            {
                criteria |= CriteriaOperator.Or(
                                 new BetweenOperator(StartFieldName, timeIntervalItem.Start, timeIntervalItem.End),
                                 new BetweenOperator(FinishFieldName, timeIntervalItem.Start, timeIntervalItem.End),
                                 CriteriaOperator.And(
                                    new BinaryOperator(StartFieldName, timeIntervalItem.Start, BinaryOperatorType.LessOrEqual),
                                    new BinaryOperator(FinishFieldName, timeIntervalItem.End, BinaryOperatorType.GreaterOrEqual)
                                 )
                );
            }

            return criteria;
        }

        /// <summary>
        /// Gathers the ids of the records to select and to focus, so these rows load even outside
        /// the interval filter it is ORed with; returns null when there are none.
        /// </summary>
        private CriteriaOperator GetFocusedAndSelectionCriteria()
        {
            var ids = new List<Object>();
            if (FocuseSelectParameters.NewSelectionIds != null) ids.AddRange((List<object>)FocuseSelectParameters.NewSelectionIds);
            if (FocuseSelectParameters.NewFocusId != null) ids.Add(FocuseSelectParameters.NewFocusId);
            if (ids.Count > 0) return new InOperator(QF_RecordId.Name, ids);
            return null;
        }
        
        /// <summary>
        /// Обработка события "обновление DataSource".
        /// </summary>
        protected override void DoUpdateDataSource(Object o, EventArgs ea)
        {
            if (DisableRefreshInternal) return;
            
            // Новый Criteria для запроса - устанавливаемый HardFilter.
            CriteriaOperator originalCriteria = FullFilterCriteria;

            // With nothing queued, the hard filter itself is narrowed to the loaded intervals or
            // the focused and selected records and the base handler issues the load; otherwise
            // only the queued intervals are loaded and the hard filter stays as it is.
            if (timeIntervalContainer.QueryCount == 0)
            {
                // Установка Criteria в запрос.
                FilterParameters.HardFilter = FilterParameters.HardFilter 
                    & (GetCriteriaForIntervalCollection(timeIntervalContainer.Intervals)
                    | GetFocusedAndSelectionCriteria())
                    ;

                // Добавление LoadingCommand.
                base.DoUpdateDataSource(o, ea);
            }
            else
            {
                // New queries in controlled intervals
                CriteriaOperator criteria = GetCriteriaForIntervalCollection(timeIntervalContainer.QueryForLoading);
                // Queued intervals move into the loaded set as soon as their command is built, so
                // a later fetch for the same range is not queued again.
                timeIntervalContainer.AddIntervals(timeIntervalContainer.QueryForLoading.ToArray());
                timeIntervalContainer.ClearQuery();

                // The interval condition is ANDed with the hard filter and the full filter, and
                // the load gets a row limit of 0, unlike the 100 used below.
                criteria &= FilterParameters.HardFilter;
                criteria &= FullFilterCriteria;
                AddLoadingCommand(DataSource, TableMetaNameParameters.TableMetaName, FieldsParameters.Fields, criteria, 0);
            }
            
            // The shown range, taken after the queries above, bounds the two extra queries that
            // follow.
            TimeIntervalCollectionEx viewInterval = GetCurrentViewIntervals();

            // Описываем запросы для работы с данными.
            CriteriaOperator criteriaStart = originalCriteria & new BinaryOperator(StartFieldName, viewInterval.End, BinaryOperatorType.Greater);
            // Up to 100 records starting after the end of the shown range are loaded, using the
            // filter read before the hard filter was changed.
            AddLoadingCommand(DataSource, TableMetaNameParameters.TableMetaName, FieldsParameters.Fields, criteriaStart, 100);

            CriteriaOperator criteriaEnd = originalCriteria & new BinaryOperator(FinishFieldName, viewInterval.Start, BinaryOperatorType.Less);
            // Likewise up to 100 records finishing before the shown range starts.
            AddLoadingCommand(DataSource, TableMetaNameParameters.TableMetaName, FieldsParameters.Fields, criteriaEnd, 100);
        }

        /// <summary>
        /// Queues a select command tagged with the view name on the connection; when its result
        /// comes back, the result table is passed to MergeFromDataTable on the given data source.
        /// </summary>
        private void AddLoadingCommand(IBindingList dataSource, String tableName, IEnumerable<BfdQueryField> fields, CriteriaOperator criteria, Int32 topRecords)
        {
            var command = new BfdCommandSelectQuery(tableName, fields, criteria) { Tag = View.ViewName };
            command.TopReturnedRecords = topRecords;
            Connection.AddCommand(command, r => dataSource.MergeFromDataTable(((BfdSelectQueryResult)r).Table, true, false));
        }

        /// <summary>
        /// Обновление View после создания задачи
        /// </summary>
        public bool UpdateAfterCreate()
        {
            // A visible view gets the startable timer for its visible interval and false is
            // returned; a hidden view schedules nothing and returns true.
            if (View.IsVisible())
            {
                SetFetchAppointmentsTimer(View.SchedulerControl.ActiveView.GetVisibleIntervals().Interval, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Проверка подключения контроллера к View и Template.
        /// </summary>
        private new class Checker : IChecker
        {
            /// <summary>
            /// Проверка.
            /// </summary>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches only to views configured as calendars.
                return view.ViewInfo.IsCalendarView();
            }
        }

        /// <summary>
        /// Keeps two lists: intervals already loaded and intervals queued for loading. Each list is
        /// locked on itself.
        /// </summary>
        private class BfcTimeIntervalContainer
        {
            private readonly TimeIntervalCollectionEx intervals = new TimeIntervalCollectionEx();

            /// <summary>
            /// Puts newInterval in a fresh collection, removes every loaded and every queued
            /// interval from it, and appends what remains to the queue. Returns false at once when
            /// the loaded set already contains the interval; otherwise returns whether any query is
            /// queued.
            /// </summary>
            public Boolean ProcessFetchInterval(TimeInterval newInterval)
            {
                if (newInterval == null)
                {
                    throw new ArgumentNullException("newInterval", "interval is null.");
                }
                if (newInterval == TimeInterval.Empty)
                {
                    throw new ArgumentException("interval is empty", "newInterval");
                }

                lock (intervals)
                {
                    if (intervals.Contains(newInterval))
                        return false;
                }

                var intervalsForLoading = new TimeIntervalCollectionEx();
                intervalsForLoading.Add(newInterval);

                lock (intervals)
                {
                    foreach (TimeInterval intervalItem in intervals)
                    {
                        intervalsForLoading.Remove(intervalItem);
                    }
                }

                // Removing the queued intervals and appending the remainder happen under one lock,
                // so two fetches cannot both queue the same remainder.
                lock (queryForLoading)
                {
                    foreach (TimeInterval intervalItem in queryForLoading)
                    {
                        intervalsForLoading.Remove(intervalItem);
                    }

                    queryForLoading.AddRange(intervalsForLoading);
                }

                return queryForLoading.Count > 0;
            }

            public void Clear()
            {
                ClearIntervals();
                ClearQuery();
            }

            public void ClearIntervals()
            {
                lock (intervals)
                {
                    intervals.Clear();
                }
            }

            public void AddIntervals(ICollection items)
            {
                lock (intervals)
                {
                    intervals.AddRange(items);
                }
            }

            public void AddToQuery(ICollection items)
            {
                lock (queryForLoading)
                {
                    queryForLoading.AddRange(items);
                }
            }

            /// <summary>
            /// Callers get arrays from ToArrayLock instead of the live lists, so they can iterate
            /// while other code changes the lists.
            /// </summary>
            public IEnumerable<TimeInterval> Intervals { get { return intervals.ToArrayLock(intervals); } }
            public IEnumerable<TimeInterval> QueryForLoading { get { return queryForLoading.ToArrayLock(queryForLoading); } }

            public Int32 QueryCount
            {
                get { lock (queryForLoading) { return queryForLoading.Count; } }
            }

            public void ClearQuery()
            {
                lock (queryForLoading)
                {
                    queryForLoading.Clear();
                }
            }

            private readonly TimeIntervalCollectionEx queryForLoading = new TimeIntervalCollectionEx();
        }
    }
}
