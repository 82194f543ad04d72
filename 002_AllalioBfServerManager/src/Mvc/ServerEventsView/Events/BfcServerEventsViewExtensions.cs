namespace Allalio.Bf.ServerManager.Mvc.ServerEventsView.Events
{
}
