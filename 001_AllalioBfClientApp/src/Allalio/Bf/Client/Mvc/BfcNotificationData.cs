/*
 * Holds one notification's id, event kind, tag, urgency and URL, each set by the constructor.
 */
using System;

namespace Allalio.Bf.Client.Mvc
{
	public class BfcNotificationData
	{
		public BfcNotificationData(Guid id, string eventKind, object tag, bool urgent, String url)
		{
			this.Url = url;
			this.Urgent = urgent;
			this.NotificationTag = tag;
			this.Id = id;
			this.EventKind = eventKind;
		}

		/// <summary>
		/// EventKind is the only property with a public setter; the others stay fixed after
		/// construction.
		/// </summary>
		public String EventKind
		{
			get;
			set;
		}

		public Guid Id
		{
			get;
			private set;
		}

		public object NotificationTag
		{
			get;
			private set;
		}

		public bool Urgent
		{
			get;
			private set;
		}

		public string Url
		{
			get;
			private set;
		}
	}
}
