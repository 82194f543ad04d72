namespace Allalio.Bf.ServerManager.Mvc.MailSettingsView.Events
{
}
