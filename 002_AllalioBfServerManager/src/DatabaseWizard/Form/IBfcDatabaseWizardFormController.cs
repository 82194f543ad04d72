/*
 * Pairs a wizard controller with the form it drives and exposes the controller's database info.
 */
using Allalio.Bf.ServerManager.DatabaseWizard.ServersEnumerator;

namespace Allalio.Bf.ServerManager.DatabaseWizard.Form
{
    public interface IBfcDatabaseWizardFormController
    {
        IBfcWizardDatabaseInfo DatabaseInfo { get; }
        IBfcDatabaseWizardForm WizardForm { get; set; }
        
    }   
}
