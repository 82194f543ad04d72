/*
 * Provides notification actions in the client app. A status-bar choice action offers items to
 * close all alerts, mark every notification read and open the notification view. Alert-menu
 * actions mark the current alert's notification read, find its entity, or open its entity.
 * Initialize resolves the name of the default notification record view, which is later used to
 * bold that view's caption and append the unread count. The alert actions read the notification
 * attached to the current alert form: find and open take a code from its Url and pass a newly
 * built url to the kernel's url handler. Marking as read sends a command to the server, refreshes
 * the views, and then closes the alerts showing the marked notifications.
 */
using System; 
using System.Linq;
using DevExpress.Data.Filtering; 
using DevExpress.Utils; 
using DevExpress.XtraBars.Alerter; 
using DevExpress.XtraEditors; 
using Ninject;
using Ninject.Core;
using Allalio;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Components.Data;
using Allalio.Configuration;
using Allalio.Bf.Client.Mvc.Services;

#pragma warning disable 169

namespace Allalio.Bf.Client.App.Mvc.Controllers.NotificationView
{
    /// <summary>
    /// Класс контroллера на рассылкой уведомлений
    /// </summary>
    [MvcController]
    public class BfcNotificationsActionController : MvcBaseController
    {
        /// <summary>
        /// Name of the default view for notification records, resolved in Initialize and compared
        /// with view names when captions are built.
        /// </summary>
        string notificationViewName;

    
        // свойства с инициализацией из kernel

        /// <summary>
        /// Получает или устанавливает сервис уведомлений
        /// </summary>
        [Inject]
        public IBfcNotificationsService NotificationsService { get; set; }
        
        /// <summary>
        /// Получает или устанавливает стратегию обновления данных
        /// </summary>
        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStratagy { get; set; }
        
        /// <summary>
        /// Получает или устанавливает соединение с сервером
        /// </summary>
        [Inject]
        public IBfcConnection Connection { get; set; }

        /// <summary>
        /// Получает или устанавливает сервис сообщений
        /// </summary>
        [Inject]
        public IMvcMessagingService MessagingService { get; set; }


        // действия

        /// <summary>
        /// Получает или устанавливает действие главной страницы добавления уведомлений
        /// </summary>
        [Inject][AllalioImage("Notification")][MvcAction("General", Flags = MvcActionFlags.VisibleInMainViewStatusBar)]
        public MvcChoiceAction ActionStatusBarNotifications { get; set; }

        /// <summary>
        /// Получает или устанавливает действие уведомлений alert сообщение - пометить как прочитанное
        /// </summary>
        [AllalioImage("Mark_current_notification_read")]
        [MvcAction("Alert", "Mark as Read")]
        [Inject]
        public MvcSimpleAction ActionAlertMenuMarkAsRead { get; set; }

        /// <summary>
        /// Получает или устанавливает действие уведомлений alert сообщение - найти сущность
        /// </summary>
        [AllalioImage("entity_find")]
        [Inject][MvcAction("Alert", "Find Entity")]
        public MvcSimpleAction ActionAlertFindEntity { get; set; }

        /// <summary>
        /// Получает или устанавливает действие уведомлений alert сообщение - открыть сущность
        /// </summary>
        [AllalioImage("entity_view")]
        [MvcAction("Alert", "Open Entity")]
        [Inject]
        public MvcSimpleAction ActionAlertViewEntity { get; set; }
        
        public override void Initialize()
        {
            base.Initialize();

            // имя вида нотификаций

            notificationViewName = ((IAllalioConfigurationNode)View.ViewInfo).Configuration.FindView<IDBfNotificationRecord>(BfViewKind.Default)
                .With(i => i.ViewName);

            // The three items are added in this order on purpose. ActionNotifications_Update reads
            // index 0 as Close All Alerts and index 1 as Mark All as Read, and it finds the third
            // item by its null value.
            SetupChoiceAction(ActionStatusBarNotifications, ActionNotifications_Execute, ActionNotifications_Update);
            ActionStatusBarNotifications.ButtonMode = true;
            ActionStatusBarNotifications.AddItem(new Action(DoCloseAllAlerts), "Close All Alerts", null);
            ActionStatusBarNotifications.AddItemWithImage(new Action(DoMarkAllAsRead), "Mark All as Read", "Mark_all_notifications_read", null);
            // This item has a null value, so ActionNotifications_Execute treats choosing it as a
            // request to switch to the notification grid; its caption mirrors the action's
            // caption.
            ActionStatusBarNotifications.AddItemWithImage(null, ActionStatusBarNotifications.Caption, "Notification", null);

            SetupSimpleAction(ActionAlertMenuMarkAsRead, DoActionAlertMenuMarkAsReadExecute, DoActionAlertMenuMarkAsReadUpdate);
            SetupSimpleAction(ActionAlertFindEntity, DoActionAlertFindEntityExecute, DoActionAlertFindEntityUpdate);
            SetupSimpleAction(ActionAlertViewEntity, DoActionAlertViewEntityExecute, DoActionAlertViewEntityUpdate);
        }


        // открыть указанный документ в указанной нотификации - по шифру 

        /// <summary>
        /// Получает возможность выполнения действия ActionAlertViewEntity
        /// </summary>
        public bool CanActionAlertViewEntity { get { return NotificationData.With(i => i.Url.IsNotEmpty()); } }

        /// <summary>
        /// Stores this controller's enabled value on the action under its class id key.
        /// </summary>
        private void DoActionAlertViewEntityUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionAlertViewEntity);
        }
        private void DoActionAlertViewEntityExecute(object sender, EventArgs ea)
        {
            // Execute checks the condition again and does nothing when the current alert has no
            // notification or its Url is empty.
            if (!CanActionAlertViewEntity) return;

            var url = NotificationData.With(i => i.Url);

            MvcAlertForm.PinAlertForm();
            TryViewEntityByNotificationsUrl(url);
        }

        /// <summary>
        /// Обработчик нотификаций - с текущей нотификацией, если она есть, связаны действия по поиску сущности и просмотру сущности
        /// </summary>
        public static void TryViewEntityByNotificationsUrl(string url)
        {
            // Only the code is taken from the Url; a null or empty code ends without navigating.
            // Otherwise a view-entity url is built from the code and handed to the kernel's url
            // handler with false.
            var code = BfdUrlBuilder.TryGetCode(url);
            if (code.IsNullOrEmpty()) return;

            AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.ViewEntity(code), false);
        }

        /// <summary>
        /// Обработчик нотификаций - с текущей нотификацией, если она есть, связаны действия по поиску сущности и просмотру сущности
        /// </summary>
        public static void TryFindEntityByNotificationsUrl(string url)
        {
            // Same flow as the view-entity case, except that a find-entity url is built from the
            // code.
            var code = BfdUrlBuilder.TryGetCode(url);
            if (code.IsNullOrEmpty()) return;

            AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.FindEntity(code), false);
        }


        // действие поиска сущности по шифру в указанной нотификации 

        /// <summary>
        /// Получает возможность выполнения действия ActionAlertFindEntity
        /// </summary>
        public bool CanActionAlertFindEntity { get { return NotificationData.With(i => i.Url.IsNotEmpty()); } }

        private void DoActionAlertFindEntityUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionAlertFindEntity);
        }
        private void DoActionAlertFindEntityExecute(object sender, EventArgs ea)
        {
            if (!CanActionAlertFindEntity) return;

            MvcAlertForm.PinAlertForm();
            TryFindEntityByNotificationsUrl(NotificationData.With(i => i.Url));
        }


        // действие пометки текущей нотификации как прочитанной

        private static BfcNotificationData NotificationData
        {
            // Returns the data attached to the current alert form as BfcNotificationData; all
            // three alert actions base their availability on this value.
            get { return MvcAlertForm.Data<BfcNotificationData>(); }
        }
        /// <summary>
        /// Получает возможность выполнения действия ActionAlertMenuMarkAsRead
        /// </summary>
        public bool CanActionAlertMenuMarkAsRead
        {
            get { return (NotificationData != null); }
        }

        /// <summary>
        /// Обработчик отметки сообщения нотификации как прочитанное - общий код для контекстного меню и действия
        /// </summary>
        private void DoActionAlertMenuMarkAsReadUpdate(object sender, EventArgs ea)
        {
            // Unlike the find and open actions, mark-as-read is hidden as well as disabled when no
            // notification is attached.
            var canExecute = CanActionAlertMenuMarkAsRead;
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, canExecute);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, canExecute);
        }
        private void DoActionAlertMenuMarkAsReadExecute(object sender, EventArgs ea)
        {
            if (!CanActionAlertMenuMarkAsRead) return;

            // Only the current alert's notification id is marked.
            var ids = new[] { NotificationData.Id };

            // The mark command is sent for this configuration's database before the views are
            // refreshed, so the refresh can show the change.
            Connection.WrapSendCommand(Configuration.DatabaseId(), (ctx) =>
                {
                    ctx.AddCommand(new BfdCommandMarkNotificationAsRead(ids));
                });

            // вид обновить

            var o = ViewUpdatingStratagy;
            o.Update((Action)null, (IMvcViewSpace)null, true, null);

            // Closes every open alert whose notification has one of the marked ids, not only the
            // current alert.
            CheckAlertsForClosing(ids);
        }

        public static void CheckAlertsForClosing(Guid[] notificationIds)
        {
            // Because the method is static, the messaging service is fetched from the kernel
            // rather than from the injected property. Alerts whose tag is not BfcNotificationData
            // are skipped by the filter.
            var app = AllalioAppKernel.Kernel.Get<IMvcMessagingService>();
            app.AlertControl.AlertFormList.Where(i => (i.AlertInfo.Tag as BfcNotificationData).With(j => notificationIds.Contains(j.Id)))
                .ForEach(i => i.Close());
        }


        /// <summary>
        /// Обработчик вызова GetViewActionCaptionVisible - выделение заголовка вида уведомлений при наличии непрочитанных
        /// </summary>
        [Subscribe(MvcEventKeys.MainViewChoiceController_GetViewActionCaptionVisible)]
        void DoMainViewChoiceController_GetViewActionCaptionVisible(
            object sender, MvcGetViewActionCaptionEventArgs ea)
        {
            // The caption is bolded only for the notification view and only when the unread count
            // is non-zero, and the count is appended only when it is positive. For example, 3
            // unread turns a caption X into X(3).
            if (notificationViewName == ea.View.ViewName && NotificationsService.UnreadNotificationsCount != 0)
            {
                ea.BoldCaption = true;
                if (NotificationsService.UnreadNotificationsCount > 0)
                    ea.Caption += "({0})".FormatEx(NotificationsService.UnreadNotificationsCount);
            }
        }


        // действие показа главной страницы уведомлений с отметками о прочитанных, как о прочитанных

        private void ActionNotifications_Execute(object sender, MvcChoiceActionItemEventArgs ea)
        {
            // A null item or an item without a value switches to the notification grid unless the
            // grid is already shown; every other item holds an Action, which is invoked.
            if (ea.Item == null || ea.Item.Value == null)
            {
                if (!View.ViewInfo.IsViewGrid<IDBfNotificationRecord>())
                    View.SwitchToView<IDBfNotificationRecord>();
            }
            else
                ((Action)ea.Item.Value).Invoke();
        }
        private void ActionNotifications_Update(object sender, EventArgs ea)
        {
            // With unread notifications, the count is formatted into the
            // YouHaveUnreadNotifications string and the caption is bolded; otherwise the
            // YouNotHaveUnreadNotifications string is used without bold.
            UpdateActionCaption((MvcBaseAction)sender, NotificationsService.UnreadNotificationsCount > 0 ?
                GetString("YouHaveUnreadNotifications").FormatEx(NotificationsService.UnreadNotificationsCount) :
                GetString("YouNotHaveUnreadNotifications"));
            UpdateActionBoldCaption((MvcBaseAction)sender, NotificationsService.UnreadNotificationsCount > 0);

            // Items are found by position: Close All Alerts is enabled only while alert forms are
            // open, and Mark All as Read only while unread notifications exist.
            ActionStatusBarNotifications.Items.ElementAt(0).Enabled = MessagingService.AlertControl.AlertFormList.Any();
            ActionStatusBarNotifications.Items.ElementAt(1).Enabled = NotificationsService.UnreadNotificationsCount > 0;

            // The null-value item copies the caption and bold state set just above, so this step
            // has to run after them.
            ActionStatusBarNotifications.Items.
                FirstOrDefault(i => i.Value == null).With(i =>
                {
                    i.Caption = ActionStatusBarNotifications.Caption;
                    i.BoldCaption = ActionStatusBarNotifications.BoldCaption;
                });
        }

        private void DoMarkAllAsRead()
        {
            // When the notification grid is the current view, the command is added through the
            // view updating strategy for that view. Otherwise it is sent on its own for the
            // configuration's database.
            if (View.ViewInfo.IsViewGrid<IDBfNotificationRecord>())
            {
                ViewUpdatingStratagy.Update(View,
                    () =>
                        {
                            Connection.AddCommand(new BfdCommandChangeNotifications(true));
                        });
            }
            else
            {
                Connection.WrapSendCommand(Configuration.DatabaseId(), (i) =>
                {
                    i.AddCommand(new BfdCommandChangeNotifications(true));
                });
            }
            // All alerts are closed afterwards, whether or not they show notifications.
            DoCloseAllAlerts();
        }

        private void DoCloseAllAlerts()
        {
            MessagingService.AlertControl.AlertFormList.ForEach(delegate(AlertForm i) { i.Close(); });
        }


        // checker

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches to any view, but only when the template belongs to the client app.
                return BfcApplication.IsClientApp(template);
            }
        }
    }
}
