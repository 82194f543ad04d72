/*
 * A read-only description of a wizard database: its identifier, name and engine type.
 */
using System;
using Allalio.Bf.ServerManager.DatabaseWizard.Enums;

namespace Allalio.Bf.ServerManager.DatabaseWizard.Form
{
    public interface IBfcWizardDatabaseInfo
    {
        Guid Id { get; }
        string DatabaseName { get; }
        BfDatabaseType DatabaseType { get; }        
    }
}
