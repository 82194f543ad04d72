/*
 * Declares a read-only count of unread notifications, held as a long.
 */
namespace Allalio.Bf.Client.Mvc
{
    public interface IBfcNotificationsService
    {
        long UnreadNotificationsCount { get; }
    }
}
