/*
 * Entry point for the database wizard: Show runs it modally and DatabaseInfo exposes the database
 * info.
 */
using System.Windows.Forms;
using Allalio.Bf.ServerManager.DatabaseWizard.Form;

namespace Allalio.Bf.ServerManager.DatabaseWizard
{
    public interface IBfcDatabaseWizard
    {
        IBfcWizardDatabaseInfo DatabaseInfo { get; }
        DialogResult Show();
    }
}
