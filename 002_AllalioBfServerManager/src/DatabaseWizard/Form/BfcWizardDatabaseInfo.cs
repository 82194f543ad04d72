/*
 * Holds every value the wizard collects for a new database and turns the MS SQL settings into a
 * connection string tagged with a provider name. The properties are plain state written by the
 * wizard controller. GenerateConnectionString reads the type, version, auth type, instance, name
 * and credentials.
 */
using System;

using Allalio;
using Allalio.Components;
using Allalio.Components.ModuleSupport;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.ServerManager.Mvc.DatabaseListView;
using Allalio.Bf.ServerManager.DatabaseWizard.Enums;

namespace Allalio.Bf.ServerManager.DatabaseWizard.Form
{
    public class BfcWizardDatabaseInfo : IBfcWizardDatabaseInfo
    {
        public Guid Id { get; set; }

        public NewDbSourceKind DbSourceKind { get; set; }

        public bool CopyStructOnly { get; set; }

        public IBfcBackupListView BackupInfo { get; set; }

        public IDBfDatabaseGridView SourceDatabase { get; set; }

        public BfSolutionKind SolutionKind { get; set; }

        public string DatabaseName { get; set; }

        public string DatabaseServerInstanceName { get; set; }

        public string DatabaseUser { get; set; }

        public string DatabasePassword { get; set; }

        public string DatabaseVersion { get; set; }

        public bool ManualInstanceNameAndVersionInput { get; set; }

        public BfDatabaseAuthType AuthentificationType { get; set; }

        public BfDatabaseType DatabaseType { get; set; }

        /// <summary>
        /// The version string is parsed with System.Version, which needs at least a major.minor
        /// form. For example, "10.50.1600" gives Major 10, which maps to "MSSQL2008". Any major
        /// outside 8 to 11 throws.
        /// </summary>
        public string GenerateConnectionString()
        {
            Version msSqlServerVersion = null;
            if (!string.IsNullOrEmpty(DatabaseVersion))
                msSqlServerVersion = new Version(DatabaseVersion);

            var connectionString = string.Empty;

            if (DatabaseType == BfDatabaseType.MsSqlServer)
            {
                string databaseProvider = "MSSQL2005";

                switch (msSqlServerVersion.Major)
                {
                    case 11: //2012
                        databaseProvider = "MSSQL2012";
                        break;
                    case 10: //2008, 2008r2
                        databaseProvider = "MSSQL2008";
                        break;
                    case 9: //2005
                        databaseProvider = "MSSQL2005";
                        break;
                    case 8: //2000
                        databaseProvider = "MSSQL2000";
                        break;
                    default:
                        throw new InvalidOperationException("Unsupported MS SQL RDBMS version. Earlier to 2000 and later than 2008");
                }

                // The Windows authentication format uses only the first three arguments, so the
                // user name and password are ignored. The database name is passed through
                // SanitizeFileName with '_' as the replacement character.
                connectionString = string.Format(
                    AuthentificationType == BfDatabaseAuthType.WindowsAuthentification ?
                    "databaseProvider={0};data source={1};integrated security=SSPI;initial catalog={2}" :
                    "databaseProvider={0};data source={1};initial catalog={2};User Id={3};Password={4}",
                    databaseProvider,
                    DatabaseServerInstanceName,
                    AllalioPaths.SanitizeFileName(DatabaseName, '_'),
                    DatabaseUser,
                    DatabasePassword
                );
            }
            else
            {
                connectionString = string.Empty; // Firebird's connection string param is just a DB name
            }

            return connectionString;
        }
    }
}
