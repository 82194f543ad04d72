using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views.CalendarView;
using Allalio.Bf.Configuration.OptionsViews;
using DevExpress.XtraScheduler;
using Allalio.Bf.Configuration;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.CalendarView {
    /// <summary>
    /// Представляет контроллер для обеспечения функционирования опций представления
    /// таймлайна с рабочим временем
    /// </summary>
    [MvcController]
    class BfcCalendarViewWorkTimeOptionsController : MvcBaseController {
        /// <summary>
        /// Выполняет инициализацию.
        /// </summary>
        public override void Initialize() {
            base.Initialize();
            // The work-time settings are kept on the DayView, so they are applied again whenever
            // the user switches views.
            SchedulerControl.ActiveViewChanged += SchedulerControl_ActiveViewChanged;
        }

        /// <summary>Обработчик события при обновлении данных.
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="ea">Параметры события</param>
        [Subscribe(MvcEventKeys.DoView_DataUpdated)]
        private void DoView_DataUpdated(object sender, System.EventArgs ea) {
            SetWorkTime();
        }

        private void SchedulerControl_ActiveViewChanged(object sender, System.EventArgs e) {
            SetWorkTime();
        }

        private void SetWorkTime() {
            // Only day views show working hours, and other views are left as they are.
            if (!(SchedulerControl.ActiveView is DayView)) {
                return;
            }
            var dayView = (DayView)SchedulerControl.ActiveView;
            // The user options are read again on every call, so changes made in settings appear on
            // the next data update or view switch.
            var workTimeOptions = Configuration.UserOptions().WorkTimeUserOptions();
            dayView.ShowWorkTimeOnly = workTimeOptions.ShowOnlyWorkTime;
            // For example, a begin of 09:00 and an end of 18:00 mark that span as working time
            // and, with ShowOnlyWorkTime set, hide the hours outside it.
            dayView.WorkTime = new TimeOfDayInterval(
                workTimeOptions.WorkTimeBegin,
                workTimeOptions.WorkTimeEnd
            );
        }

        private SchedulerControl SchedulerControl {
            get {
                return ((IMvcCalendarView)View).SchedulerControl;
            }
        }

        /// <summary>Освобождает ресурсы объекта
        /// </summary>
        /// <param name="disposing">Указывает на необходимость освобождения управляемых ресурсов</param>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Detached here because the scheduler control can outlive the controller and would
                // otherwise keep calling into a disposed controller.
                SchedulerControl.ActiveViewChanged -= SchedulerControl_ActiveViewChanged;
            }
            base.Dispose(disposing);
        }

        class Checker : IChecker {
            /// <summary>Проверяет возможность подключения контроллера к представлению
            /// </summary>
            /// <param name="view">Представление, к которому проверяется подключение</param>
            /// <param name="template">Шаблон с которым проверяется совместимость</param>
            /// <returns>True - контроллер можно подключить к представлению,
            /// False - контроллер не подходит для связи с представлением</returns>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                return view.IsCalendarView();
            }
        }
    }
}
