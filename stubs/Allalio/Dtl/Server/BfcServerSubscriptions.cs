// Stand-in for the maker's application server: the subscriptions of the users (entity-changed and time-event).
using System.Xml.Linq;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>A new subscription belongs to the user who creates it.</summary>
		static void OwnSubscription(XElement record, BfcAuthUserInfo user)
		{
			if ((string)record.Attribute("Entity") == "Subscription" && user != null) SetValue(record, "User", user.UserId);
		}
	}
}
