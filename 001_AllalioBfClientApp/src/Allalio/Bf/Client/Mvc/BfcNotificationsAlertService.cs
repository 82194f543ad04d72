using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Alerter;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration.DataModel;

namespace Allalio.Bf.Client.Mvc
{
	/// <summary>
	/// Pop-up alerts of the user's notifications. The server is asked every second for the notifications of the
	/// logged-on user; each new unread one is shown as an alert whose tag is its BfcNotificationData, and an alert
	/// closes when its notification has been marked as read.
	/// </summary>
	[Singleton]
	public class BfcNotificationsAlertService : IBfcNotificationsService, IInitializable
	{
		private readonly HashSet<Guid> shownNotifications = new HashSet<Guid>();
		private readonly Timer timer = new Timer { Interval = 1000 };
		private long unreadNotificationsCount;

		[Inject]
		public IMvcMessagingService MessagingService { get; set; }

		[Inject]
		public IBfcConnection Connection { get; set; }

		[Inject]
		public IBfcDatabaseClientViewsConfiguration ClientViewsConfiguration { get; set; }

		public long UnreadNotificationsCount
		{
			get { return unreadNotificationsCount; }
		}

		public void Initialize()
		{
			timer.Tick += (sender, ea) => CheckNotifications();
			timer.Start();
		}

		/// <summary>
		/// Reads the user's notifications: shows an alert for each unread one not shown before and closes the alerts of
		/// those read since.
		/// </summary>
		private void CheckNotifications()
		{
			var databaseId = ClientViewsConfiguration.CurrentDatabaseId;
			if (databaseId == Guid.Empty || !Connection.Connected || Connection.IsPacketExist || !Connection.IsAuthenticated(databaseId))
			{
				return;
			}

			var unread = new List<BfcNotificationData>();
			var read = new List<Guid>();
			Connection.WrapSendCommand(databaseId, ctx => ctx.CreateSelectQuery<IDBfNotificationRecord>()
				.Property(i => i.Id).Property(i => i.EventKind).Property(i => i.Text).Property(i => i.Url).Property(i => i.IsRead)
				.Select()
				.Execute(r =>
					{
						foreach (var row in r.Table)
						{
							if (true.Equals(row[4]))
							{
								read.Add((Guid)row[0]);
							}
							else
							{
								unread.Add(new BfcNotificationData((Guid)row[0], row[1] as string, row[2], false, row[3] as string));
							}
						}
					}));

			unreadNotificationsCount = unread.Count;
			MessagingService.AlertControl.AlertFormList.Where(i => (i.AlertInfo.Tag as BfcNotificationData) != null && read.Contains(((BfcNotificationData)i.AlertInfo.Tag).Id))
				.ToList().ForEach(i => i.Close());
			foreach (var notification in unread.Where(i => shownNotifications.Add(i.Id)))
			{
				MessagingService.AlertControl.Show(null, new AlertInfo(notification.EventKind, Convert.ToString(notification.NotificationTag)) { Tag = notification });
			}
		}
	}
}
