using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Mvc.Services;

namespace Allalio.Bf.Client.Mvc
{
	/// <summary>
	/// Pop-up alerts of the user's notifications. Each notification is shown as an alert whose tag
	/// is its BfcNotificationData, and marking it as read closes that alert, so the alerts still
	/// open are the unread notifications.
	/// </summary>
	[Singleton]
	public class BfcNotificationsAlertService : IBfcNotificationsService
	{
		[Inject]
		public IMvcMessagingService MessagingService { get; set; }

		public long UnreadNotificationsCount
		{
			get { return MessagingService.AlertControl.AlertFormList.Count(i => i.AlertInfo.Tag is BfcNotificationData); }
		}
	}
}
