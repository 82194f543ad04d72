/*
 * Names of server manager events for disconnecting a server and a database.
 */
namespace Allalio.Bf.ServerManager.Mvc.Controllers
{
    public enum BfServerManagerEvents
    {
        ServerDisconnecting,
        DatabaseDisconnecting
    }
}
