/*
 * Drives a multi-page wizard for creating a database. The form raises events for button clicks and
 * input changes, and the handlers copy the form's current values into one shared
 * BfcWizardDatabaseInfo and recompute whether Next is enabled. The Next and Back handlers switch
 * on the active page and pick the neighbouring page from the chosen source kind (empty, backup or
 * existing database), the number of solutions and the database type. On the summary page, Next
 * builds a connection string from the collected info and sends a database-create command over the
 * injected connection. It then shows the finish page, or returns to the options page on failure.
 * The form must be assigned through WizardForm before any event can arrive.
 */
using System;
using Ninject.Core;
using System.Threading;
using System.Windows.Forms;

using Allalio;
using Allalio.Diagnostics;
using Allalio.Bf.Client;
using Allalio.Components;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.DataGridTransmitter;
using Allalio.Components.ModuleSupport;
using Allalio.TableManager.Configuration;
using Allalio.Bf.ServerManager.Mvc.DatabaseListView;
using Allalio.Bf.ServerManager.DatabaseWizard.Enums;
using Allalio.Bf.ServerManager.DatabaseWizard.ServersEnumerator;


namespace Allalio.Bf.ServerManager.DatabaseWizard.Form
{
    public class BfcDatabaseWizardFormController : IBfcDatabaseWizardFormController
	{
        /// <summary>
        /// Single state object for the whole wizard run: every handler writes into it, and the
        /// summary page and CreateDatabase read from it.
        /// </summary>
        private readonly BfcWizardDatabaseInfo databaseInfo = new BfcWizardDatabaseInfo();
        public BfcWizardDatabaseInfo DatabaseInfo
        {
            get { return databaseInfo; }
        }
        /// <summary>
        /// The explicit interface member hands out the same instance under the interface type.
        /// </summary>
        IBfcWizardDatabaseInfo IBfcDatabaseWizardFormController.DatabaseInfo
        {
            get { return DatabaseInfo; }
        }

        private IBfcDatabaseWizardForm wizardForm;
        public IBfcDatabaseWizardForm WizardForm
        {
            get { return wizardForm; }
            set
            {
                // Returning on the same instance keeps the handlers from being subscribed twice,
                // which would run each handler twice per event.
                if (wizardForm == value)
                    return;

                wizardForm = value;

                wizardForm.NextButtonClick += wizardForm_NextButtonClick;
                wizardForm.BackButtonClick += wizardForm_BackButtonClick;
                wizardForm.FinishButtonClick += wizardForm_FinishButtonClick;
                wizardForm.AuthetificationTypeChanged += wizardForm_AuthetificationTypeChanged;
                wizardForm.CredentialsChanged += wizardForm_CredentialsChanged;
                wizardForm.DatabaseNameChanged += wizardForm_DatabaseNameChanged;
                wizardForm.DatabaseTypeChanged += wizardForm_DatabaseTypeChanged;
                wizardForm.DatabaseSourceChanged += wizardForm_DatabaseSourceChanged;
                wizardForm.DatabaseServerInstanceChanged += wizardForm_DatabaseServerInstanceChanged;
                wizardForm.DatabaseServerInstanceNameChanged += wizardForm_DatabaseServerInstanceNameChanged;
                wizardForm.DatabaseVersionChanged += wizardForm_DatabaseVersionChanged;
                wizardForm.RefreshButtonClick += wizardForm_RefreshButtonClick;
                wizardForm.SelectedBackupChanged += wizardForm_SelectedBackupChanged;
                wizardForm.SolutionsChanged += wizardForm_SolutionsChanged;
                wizardForm.SelectedDatabaseChanged += wizardForm_SelectedDatabaseChanged;
                // Seeds the source kind and the solution mask from the form's initial selection,
                // because the change events only fire on later edits and Next on the source-kind
                // page reads DbSourceKind.
                DatabaseInfo.DbSourceKind = wizardForm.GetDbSourceKind();
                DatabaseInfo.SolutionKind = wizardForm.GetSolutionMask();
            }
        }

        private void wizardForm_SelectedDatabaseChanged(object sender, EventArgs e)
        {
            DatabaseInfo.SourceDatabase = wizardForm.GetSelectedDatabase();
            // Next is allowed only while a database row is selected.
            WizardForm.NextButtonEnabled = DatabaseInfo.SourceDatabase != null;
        }

        private void wizardForm_SolutionsChanged(object sender, EventArgs e)
        {
            DatabaseInfo.SolutionKind = wizardForm.GetSolutionMask();
            // Same test as IsInvalidSolutionKind: any mask except Invalid and None enables Next.
            WizardForm.NextButtonEnabled = !(DatabaseInfo.SolutionKind == BfSolutionKind.Invalid || DatabaseInfo.SolutionKind == BfSolutionKind.None);
        }

        private void wizardForm_SelectedBackupChanged(object sender, EventArgs e)
        {
            DatabaseInfo.BackupInfo = wizardForm.GetSelectedBackup();
            WizardForm.NextButtonEnabled = DatabaseInfo.BackupInfo != null;
        }

        private void wizardForm_DatabaseSourceChanged(object sender, EventArgs e)
        {
            DatabaseInfo.DbSourceKind = WizardForm.GetDbSourceKind();
            // CopyStructOnly is stored whatever the source kind is, and CreateDatabase passes it
            // to the create command in every case.
            DatabaseInfo.CopyStructOnly = WizardForm.IsCopyStructOnly;
        }

        private void wizardForm_RefreshButtonClick(object sender, EventArgs e)
        {
            // Refresh re-enumerates servers only while the MS SQL options page is showing; on any
            // other page it does nothing.
            if (WizardForm.ActivePage == BfDatabaseWizardPage.DatabaseOptions)
                UpdateDatabaseServersList();
        }

        private void wizardForm_DatabaseVersionChanged(object sender, EventArgs e)
        {
            DatabaseInfo.DatabaseVersion = WizardForm.GetUserSpecifiedDatabaseVersion();
        }

        private void wizardForm_DatabaseServerInstanceNameChanged(object sender, EventArgs e)
        {
            UpdateDatabaseInfo();
        }

        private void wizardForm_DatabaseServerInstanceChanged(object sender, EventArgs e)
        {
            UpdateDatabaseInfo();
            // Manual instance name and version inputs are enabled exactly when the selected
            // instance reported no version.
            WizardForm.DatabaseVersionSelectEnabled = DatabaseInfo.ManualInstanceNameAndVersionInput;
            WizardForm.DatabaseInstanceNameEnabled = DatabaseInfo.ManualInstanceNameAndVersionInput;
        }

        private void UpdateDatabaseInfo()
        {
            DatabaseInfo.DatabaseServerInstanceName = WizardForm.GetSelectedDatabaseInstance();
            DatabaseInfo.DatabaseVersion = WizardForm.GetSelectedDatabaseVersion();

            // A selection with a null or empty version switches to manual mode, and the version is
            // then taken from the user-specified input instead.
            DatabaseInfo.ManualInstanceNameAndVersionInput = DatabaseInfo.DatabaseVersion.IsNullOrEmpty();
            if (DatabaseInfo.ManualInstanceNameAndVersionInput)
                DatabaseInfo.DatabaseVersion = WizardForm.GetUserSpecifiedDatabaseVersion();
        }

        private void wizardForm_DatabaseTypeChanged(object sender, EventArgs e)
        {
            DatabaseInfo.DatabaseType = WizardForm.GetSelectedDatabaseType();
        }

        private void wizardForm_DatabaseNameChanged(object sender, EventArgs e)
        {
            DatabaseInfo.DatabaseName = WizardForm.GetSelectedDatabaseName();
            WizardForm.NextButtonEnabled = CheckNextNavigationEnabled();
        }

        private void wizardForm_CredentialsChanged(object sender, EventArgs e)
        {
            // CheckNextNavigationEnabled reads the form directly, so its result does not depend on
            // the two stored values below.
            WizardForm.NextButtonEnabled = CheckNextNavigationEnabled();
            DatabaseInfo.DatabaseUser = WizardForm.GetSelectedUserName();
            DatabaseInfo.DatabasePassword = WizardForm.GetSelectedUserPassword();
        }

        private void wizardForm_AuthetificationTypeChanged(object sender, EventArgs e)
        {
            var authType = wizardForm.GetSelectedAuthType();

            // Windows authentication takes no user name or password, so both inputs are disabled;
            // every other auth type enables them.
            if (authType == BfDatabaseAuthType.WindowsAuthentification)
            {
                WizardForm.DatabaseUserInputEnabled = false;
                WizardForm.DatabasePasswordInputEnabled = false;
            }
            else
            {
                WizardForm.DatabaseUserInputEnabled = true;
                WizardForm.DatabasePasswordInputEnabled = true;
            }

            WizardForm.NextButtonEnabled = CheckNextNavigationEnabled();
        }

        private void wizardForm_FinishButtonClick(object sender, EventArgs e)
        {
            WizardForm.CloseWizard(true);
        }

        /// <summary>
        /// Decides whether the options page may go forward by reading the type, auth type, name and
        /// credentials straight from the form, not from DatabaseInfo.
        /// </summary>
        private bool CheckNextNavigationEnabled()
        {
            var databaseType = WizardForm.GetSelectedDatabaseType();
            var authType = WizardForm.GetSelectedAuthType();
            var databaseName = WizardForm.GetSelectedDatabaseName();

            // MS SQL with SQL Server authentication needs a user name, a password and a database
            // name, none of them empty.
            if (databaseType == BfDatabaseType.MsSqlServer &&
                authType == BfDatabaseAuthType.SqlServerAuthentification)
            {
                return !string.IsNullOrEmpty(WizardForm.GetSelectedUserName()) &&
                        !string.IsNullOrEmpty(WizardForm.GetSelectedUserPassword()) &&
                        !string.IsNullOrEmpty(databaseName);
            }
            // && binds tighter than ||. Firebird embedded gives false on the left, so it needs a
            // non-empty name. MS SQL with Windows authentication also gives false on the left and
            // needs a name. Any other type and auth pair gives true whatever the name is.
            return (databaseType != BfDatabaseType.FirebirdEmbedd) &&
                   (databaseType != BfDatabaseType.MsSqlServer || authType != BfDatabaseAuthType.WindowsAuthentification) ||
                   !string.IsNullOrEmpty(databaseName);
        }

        private void NavigateBackwardFromDbOptions()
        {
            // The backup path goes from Backups straight to the options page and skips the type
            // page, so Back returns there. The Empty and FromDatabase paths come through the
            // DatabaseType page.
            if (DatabaseInfo.DbSourceKind == NewDbSourceKind.Empty ||
                DatabaseInfo.DbSourceKind == NewDbSourceKind.FromDatabase)
                WizardForm.ActivePage = BfDatabaseWizardPage.DatabaseType;
            else
                WizardForm.ActivePage = BfDatabaseWizardPage.Backups;
        }

        private void NavigateToSolutions()
        {
            WizardForm.ActivePage = BfDatabaseWizardPage.Solutions;
            // Next is enabled on arrival; SolutionsChanged later disables it for an Invalid or
            // None mask.
            WizardForm.NextButtonEnabled = true;
        }

        private void wizardForm_BackButtonClick(object sender, EventArgs e)
        {
            // On Welcome and Finish, Back does nothing.
            switch (WizardForm.ActivePage)
            {
                case BfDatabaseWizardPage.Welcome:
                    break;
                case BfDatabaseWizardPage.DatabaseSourceKind:
                    WizardForm.ActivePage = BfDatabaseWizardPage.Welcome;
                    break;
                case BfDatabaseWizardPage.Backups:
                    NavigateToDbSource();
                    break;
                case BfDatabaseWizardPage.Databases:
                    NavigateToDbSource();
                    break;
                case BfDatabaseWizardPage.Solutions:
                    NavigateToDbSource();
                    break;
                case BfDatabaseWizardPage.DatabaseType:
                    // Mirrors the forward path: FromDatabase reaches the type page from Databases.
                    if (DatabaseInfo.DbSourceKind == NewDbSourceKind.FromDatabase)
                        NavigateToDatabases();
                    else
                    {
                        // With only one solution, the forward path skipped the Solutions page, so
                        // Back skips it too.
                        if (wizardForm.IsExistOnlyOneSolution)
                            NavigateToDbSource();
                        else 
                            NavigateToSolutions();
                    }
                    break;
                case BfDatabaseWizardPage.DatabaseOptions:
                    NavigateBackwardFromDbOptions();
                    break;
                case BfDatabaseWizardPage.FirebirdOptions:
                    NavigateBackwardFromDbOptions();
                    break;
                case BfDatabaseWizardPage.DatabaseSummary:
                    NavigateBackwardFromSummary();
                    break;
                case BfDatabaseWizardPage.Finish:
                    break;
            }
        }

        private void NavigateToDbOptions(BfDatabaseType databaseType)
        {
            // For MS SQL, servers are enumerated before the page is shown, blocking behind a wait
            // display; every other type gets the Firebird options page.
            if (databaseType == BfDatabaseType.MsSqlServer)
            {
                UpdateDatabaseServersList();
                WizardForm.ActivePage = BfDatabaseWizardPage.DatabaseOptions;
            }
            else
            {
                WizardForm.ActivePage = BfDatabaseWizardPage.FirebirdOptions;
            }
            // Puts the stored name into the name input, for example the name taken from a backup,
            // then re-checks Next for the page's current inputs.
            WizardForm.SetSelectedDatabaseName(DatabaseInfo.DatabaseName);
            WizardForm.NextButtonEnabled = CheckNextNavigationEnabled();
            WizardForm.FocusDatabaseNameInput();
        }

        private bool IsInvalidSolutionKind
        {
            get
            {
                return ((DatabaseInfo.SolutionKind == BfSolutionKind.Invalid) || (DatabaseInfo.SolutionKind == BfSolutionKind.None));
            }
        }

        private void NavigateToDatabases()
        {
            WizardForm.CheckDatabaseViewExist();
            WizardForm.ActivePage = BfDatabaseWizardPage.Databases;
            // Runs the selection handler with a null sender so that SourceDatabase and the Next
            // state match the row already selected on arrival, since showing the page raises no
            // change event.
            wizardForm_SelectedDatabaseChanged(null, EventArgs.Empty);
        }

        private void NavigateToDbSource()
        {
            WizardForm.ActivePage = BfDatabaseWizardPage.DatabaseSourceKind;
            WizardForm.NextButtonEnabled = true;
        }

        private void NavigateToDatabaseType()
        {
            // With an Invalid or None mask, the active page is left unchanged and the user stays
            // where they are.
            if (!IsInvalidSolutionKind)
                WizardForm.ActivePage = BfDatabaseWizardPage.DatabaseType;
        }

        private void NavigateToSummary()
        {
            // The summary is filled before the page is shown, so it reflects every value collected
            // up to this point.
            WizardForm.FillDatabaseSummary(DatabaseInfo);
            WizardForm.ActivePage = BfDatabaseWizardPage.DatabaseSummary;
        }

        private void wizardForm_NextButtonClick(object sender, EventArgs e)
        {
            switch (WizardForm.ActivePage)
            {
                case BfDatabaseWizardPage.Welcome:
                    NavigateToDbSource();
                    break;

                case BfDatabaseWizardPage.DatabaseSourceKind:
                    // An empty database with a single solution takes the mask from the form and
                    // skips the Solutions page.
                    if (DatabaseInfo.DbSourceKind == NewDbSourceKind.Empty)
                    {
                        if (wizardForm.IsExistOnlyOneSolution)
                        {
                            DatabaseInfo.SolutionKind = WizardForm.GetSolutionMask();
                            NavigateToDatabaseType();
                        }
                        else
                        {
                            NavigateToSolutions();
                        }
                    }
                    else if (DatabaseInfo.DbSourceKind == NewDbSourceKind.FromBackup)
                    {
                        WizardForm.CheckBackupViewExist();
                        WizardForm.ActivePage = BfDatabaseWizardPage.Backups;
                        // Syncs BackupInfo and the Next state with the backup already selected, as
                        // with the Databases page.
                        wizardForm_SelectedBackupChanged(null, EventArgs.Empty);
                    }
                    else if (DatabaseInfo.DbSourceKind == NewDbSourceKind.FromDatabase)
                        NavigateToDatabases();
                    else
                        throw new InvalidOperationException("Invalid source kind {0}".FormatEx(DatabaseInfo.DbSourceKind));
                    break;

                case BfDatabaseWizardPage.Backups:
                    {
                        // Without a selected backup, Next does nothing.
                        if (DatabaseInfo.BackupInfo == null)
                            break;

                        // Case-insensitive substring test: a backup type string containing
                        // "firebird" in any case selects embedded Firebird, and every other string
                        // selects MS SQL.
                        if (DatabaseInfo.BackupInfo.DatabaseType.ToUpperInvariant().Contains("Firebird".ToUpperInvariant()))
                            DatabaseInfo.DatabaseType = BfDatabaseType.FirebirdEmbedd;
                        else
                            DatabaseInfo.DatabaseType = BfDatabaseType.MsSqlServer;

                        DatabaseInfo.DatabaseName = DatabaseInfo.BackupInfo.DatabaseName;
                        // The backup's solution flags are converted to the mask stored in the
                        // info, and the same flags are pushed into the form's solution selection.
                        DatabaseInfo.SolutionKind = BfdAdditionalDatabaseInfo.ToSolutionMask(DatabaseInfo.BackupInfo.Solutions.ToValue<BfDatabaseSolutionFlags>());

                        WizardForm.SetSelectedDatabaseType(DatabaseInfo.DatabaseType);
                        WizardForm.SetSolutions(DatabaseInfo.BackupInfo.Solutions.ToValue<BfDatabaseSolutionFlags>());
                                                
                        // An Invalid or None mask shows a warning and keeps the user on the
                        // Backups page.
                        if (IsInvalidSolutionKind)
                            MessagingService.ShowLocalizedWarning("STR_InvalidBackupSolutionValue");
                        else
                            NavigateToDbOptions(DatabaseInfo.DatabaseType);
                        break;
                    }

                case BfDatabaseWizardPage.Databases:
                    {
                        if (DatabaseInfo.SourceDatabase == null)
                            break;

                        // The solution mask comes from the selected source database, as on the
                        // backup path, and the form's selection is updated to match.
                        DatabaseInfo.SolutionKind = BfdAdditionalDatabaseInfo.ToSolutionMask(DatabaseInfo.SourceDatabase.Solutions.ToValue<BfDatabaseSolutionFlags>());
                        WizardForm.SetSolutions(DatabaseInfo.SourceDatabase.Solutions.ToValue<BfDatabaseSolutionFlags>());

                        if (IsInvalidSolutionKind)                        
                            MessagingService.ShowLocalizedWarning("STR_InvalidSolutionValue");
                        else
                            NavigateToDatabaseType();
                        break;
                    }

                case BfDatabaseWizardPage.Solutions:
                    NavigateToDatabaseType();
                    break;

                case BfDatabaseWizardPage.DatabaseType:
                    NavigateToDbOptions(DatabaseInfo.DatabaseType);
                    break;

                case BfDatabaseWizardPage.FirebirdOptions:
                    DatabaseInfo.DatabaseName = WizardForm.GetSelectedDatabaseName();
                    NavigateToSummary();
                    break;

                case BfDatabaseWizardPage.DatabaseOptions:
                    // Name, instance and auth type are read from this page only for MS SQL;
                    // otherwise the info keeps the values already stored.
                    if (DatabaseInfo.DatabaseType == BfDatabaseType.MsSqlServer)
                    {
                        DatabaseInfo.DatabaseName = WizardForm.GetSelectedDatabaseName();
                        DatabaseInfo.DatabaseServerInstanceName = WizardForm.GetSelectedDatabaseInstance();
                        DatabaseInfo.AuthentificationType = WizardForm.GetSelectedAuthType();
                    }

                    NavigateToSummary();
                    break;

                case BfDatabaseWizardPage.DatabaseSummary:
                    // On failure the user goes back to the options page for the current type to
                    // correct the input.
                    if (CreateDatabase())
                        NavigateToFinishPage();
                    else
                        NavigateBackwardFromSummary();
                    break;

                case BfDatabaseWizardPage.Finish:
                    break;

                default:
                    // Any page not listed above is treated as an error.
                    throw new InvalidOperationException("Unknown wizard page");
            }
        }

        /// <summary>
        /// Returns true once the create command has been sent without an exception. Errors about
        /// the connection string or from the server are shown and give false.
        /// </summary>
        private bool CreateDatabase()
        {
            try
            {
                // For Firebird the connection string is empty. Exceptions from
                // GenerateConnectionString other than AllalioInvalidConnectionStringException,
                // such as its unsupported-version InvalidOperationException, are not caught here.
                string connectionString = DatabaseInfo.GenerateConnectionString();
                BfdDatabaseProviderKind? providerKind = null;
                switch (DatabaseInfo.DatabaseType)
                {
                    case BfDatabaseType.MsSqlServer:
                        providerKind = BfdDatabaseProviderKind.MsSqlServer;
                        break;
                    case BfDatabaseType.FirebirdEmbedd:
                        providerKind = BfdDatabaseProviderKind.Firebird;
                        break;
                    default:
                        throw new InvalidOperationException("Unknown database type '{0}'".FormatEx(DatabaseInfo.DatabaseType));
                }

                // The command goes out with Guid.Empty, and the result callback casts the returned
                // object to Guid and stores it as the new database's Id.
                Connection.WrapSendCommand(Guid.Empty, ctx =>
                {
                    // The backup id is passed only for FromBackup and the source database id only
                    // for FromDatabase; otherwise each is null.
                    ctx.AddCommand(new BfdCommandDatabaseCreate(
                        connectionString,
                        DatabaseInfo.DatabaseName,
                        DatabaseInfo.SolutionKind,
                        DatabaseInfo.DbSourceKind == NewDbSourceKind.FromBackup ? (Guid?)DatabaseInfo.BackupInfo.Id : null,
                        DatabaseInfo.DbSourceKind == NewDbSourceKind.FromDatabase ? (Guid?)DatabaseInfo.SourceDatabase.Id : null,
                        providerKind, DatabaseInfo.CopyStructOnly
                    ),
                    r => DatabaseInfo.Id = (Guid)r);
                });

                return true;
            }
            catch (AllalioInvalidConnectionStringException ex)
            {
                // The error is shown to the user, and false makes the Next handler return to the
                // options page.
                MessagingService.ShowError(ex);
                return false;
            }
            catch (Bf.Dtl.Exceptions.BfdServerException ex)
            {
                MessagingService.ShowError(ex);
                return false;
            }
        }


        private void NavigateBackwardFromSummary()
        {
            if (DatabaseInfo.DatabaseType == BfDatabaseType.MsSqlServer)
                WizardForm.ActivePage = BfDatabaseWizardPage.DatabaseOptions;
            else
                WizardForm.ActivePage = BfDatabaseWizardPage.FirebirdOptions;
        }

        private void NavigateToFinishPage()
        {
            WizardForm.ActivePage = BfDatabaseWizardPage.Finish;
            // With Back and Cancel disabled on the finish page, only Finish remains, and it closes
            // the wizard with true.
            WizardForm.BackButtonEnabled = false;
            WizardForm.CancelButtonEnabled = false;
        }

        private void UpdateDatabaseServersList()
        {
            // The wait form starts after 50 ms. Both disposables end the wait display when
            // enumeration finishes, successfully or not.
            using (MvcWaitFormRx.Instance.SetStartInterval(TimeSpan.FromMilliseconds(50)))
            {
                using (MessagingService.BeginWait("PleaseWaitWhileSearchingDbServers"))
                {
                    BfcDatabaseServerItem[] databaseServers = null;
                    Exception enumerationError = null;

                    WaitCallback waitCallback = null;
                    using (var resetEvent = new ManualResetEvent(false))
                    {
                        if (waitCallback == null)
                        {
                            // The worker writes the captured locals. Any exception is stored
                            // rather than thrown, and the event is set in finally so the wait loop
                            // below always ends.
                            waitCallback = state =>
                            {
                                try
                                {
                                    databaseServers = DatabaseServersEnumerator.EnumerateDatabaseServers();
                                }
                                catch (Exception ex)
                                {
                                    enumerationError = ex;
                                }
                                finally
                                {
                                    resetEvent.Set();
                                }
                            };
                        }
                        ThreadPool.QueueUserWorkItem(waitCallback);
                        // The UI thread polls every 50 ms and pumps messages with
                        // Application.DoEvents, so the form keeps repainting while enumeration
                        // runs on a pool thread.
                        while (!resetEvent.WaitOne(50))
                            Application.DoEvents();
                    }

                    // An exception of the enumeration is caught on the pool thread, which still
                    // sets the event, and is shown here; the list then stays null.
                    if (enumerationError != null)
                        MessagingService.ShowError(enumerationError);
                    // The list is filled only when enumeration returned a result.
                    if (databaseServers != null)
                        WizardForm.FillDatabaseServersList(databaseServers);
                }
            }
        }

        /// <summary>
        /// These services are set by Ninject injection. Connection, MessagingService and
        /// DatabaseServersEnumerator are used only once navigation reaches enumeration, creation or
        /// a warning.
        /// </summary>
        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject]
        public IBfcDatabaseServersEnumerator DatabaseServersEnumerator { get; set; }        
    }
}
