using System;
using System.Linq;
using DevExpress.Data.Filtering;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NotificationView
{
    /// <summary>
    /// The actions of the notification list: the focused or selected notifications marked read or
    /// unread, all of them read, and the list narrowed to the unread ones while ShowUnreadOnly is on.
    /// </summary>
    [MvcController]
    public class BfcNotificationViewActionController : MvcBaseController
    {
        [Inject]
        public IBfcNotificationsService NotificationsService { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStratagy { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcRefreshingFilterParameters RefreshingFilterParameters { get; set; }

        [Inject][AllalioImage("Mark_all_notifications_read")][MvcAction("Notifications", "MarkAllRead")]
        public MvcSimpleAction MarkAllReadAction { get; set; }

        [Inject][AllalioImage("Mark_current_notification_read")][MvcAction("Notifications", "MarkRead")]
        public MvcSimpleAction MarkCurrentReadAction { get; set; }

        [Inject][MvcAction("Notifications", "MarkUnread")]
        public MvcSimpleAction MarkCurrentUnreadAction { get; set; }

        [Inject][MvcAction("Notifications", "ShowUnreadOnly")]
        public MvcSimpleAction ShowUnreadOnlyAction { get; set; }

        public new IMvcTableView View { get { return (IMvcTableView)base.View; } }

        public override void Initialize()
        {
            base.Initialize();

            // Mark All as Read is offered while the user has unread notifications, as the status
            // bar's item of the same name is.
            SetupSimpleAction(MarkAllReadAction,
                () => Change(new BfdCommandChangeNotifications(true)),
                () => NotificationsService.UnreadNotificationsCount > 0);
            SetupSimpleAction(MarkCurrentReadAction,
                () => Change(new BfdCommandMarkNotificationAsRead(CurrentIds(false))),
                () => CurrentIds(false).Any());
            SetupSimpleAction(MarkCurrentUnreadAction,
                () => Change(new BfdCommandChangeNotifications(false, CurrentIds(true))),
                () => CurrentIds(true).Any());
            SetupSimpleAction(ShowUnreadOnlyAction, (o, ea) =>
                {
                    UpdateActionCheck(o, !ShowUnreadOnlyAction.Checked);
                    ViewUpdatingStratagy.Update(View);
                });
        }

        /// <summary>
        /// The ids of the selected notifications (else of the focused one) whose read mark is
        /// isRead: the ones an action changes.
        /// </summary>
        private Guid[] CurrentIds(bool isRead)
        {
            var rows = View.GetSelectedDataObjects().OfType<IDBfNotificationRecord>().ToList();
            if (rows.Count == 0 && View.GetFocusedDataObject() is IDBfNotificationRecord)
                rows.Add((IDBfNotificationRecord)View.GetFocusedDataObject());
            return rows.Where(i => i.IsRead == isRead).Select(i => i.Id).ToArray();
        }

        /// <summary>
        /// Sends the command with the list's reading, so the list shows the new read marks; the
        /// unread count follows from the notifications service.
        /// </summary>
        private void Change(IDtlCommand command)
        {
            ViewUpdatingStratagy.Update(new[] { (IMvcBaseView)View }, () => Connection.AddCommand(command));
        }

        [Subscribe(MvcEventKeys.DoViewDataRefreshingController_PrepareUpdateDataSource)]
        private void DoViewDataRefreshingController_PrepareUpdateDataSource(object sender, EventArgs ea)
        {
            if (ShowUnreadOnlyAction.Checked)
                RefreshingFilterParameters.HardFilter &= new BinaryOperator(
                    ReflectOn<IDBfNotificationRecord>.GetPropertyName(i => i.IsRead), false);
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IDBfNotificationRecord>();
            }
        }
    }
}
