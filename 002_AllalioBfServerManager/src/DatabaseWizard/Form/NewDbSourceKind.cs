/*
 * Numbering starts at 1, so a zero value matches no source kind.
 */
namespace Allalio.Bf.ServerManager.DatabaseWizard.Form
{
    public enum NewDbSourceKind
    {
        Empty = 1,

        FromBackup,

        FromDatabase
    }
}
