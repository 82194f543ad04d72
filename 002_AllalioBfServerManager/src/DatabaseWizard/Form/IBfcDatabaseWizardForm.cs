/*
 * The view side of a page-based database wizard. A controller reads the user's choices through the
 * Get methods and read-only properties. It enables or disables buttons and inputs through the bool
 * properties and moves between pages by setting ActivePage. The form raises events when the user
 * changes a choice or clicks a navigation button, so the controller can recheck its state. Data
 * goes into the form through the Fill and Set methods.
 */
using System;
using System.Windows.Forms;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.ServerManager.DatabaseWizard.Enums;
using Allalio.Bf.ServerManager.DatabaseWizard.ServersEnumerator;
using Allalio.Bf.ServerManager.Mvc.Controllers;
using Allalio.Bf.ServerManager.Mvc.DatabaseListView;
using Allalio.Components.ModuleSupport;
namespace Allalio.Bf.ServerManager.DatabaseWizard.Form
{
    public interface IBfcDatabaseWizardForm
    {
        bool IsCopyStructOnly { get; }
        IDBfDatabaseGridView GetSelectedDatabase();
        void CheckDatabaseViewExist();
        event EventHandler SelectedDatabaseChanged;
        void SetSelectedDatabaseType(BfDatabaseType val);
        void SetSelectedDatabaseName(string val);
        bool IsExistOnlyOneSolution { get; }
        event EventHandler SolutionsChanged;
        BfSolutionKind GetSolutionMask();
        event EventHandler SelectedBackupChanged;
        bool CancelButtonEnabled { get; set; }
        event EventHandler DatabaseServerInstanceNameChanged;
        bool DatabaseInstanceNameEnabled { get; set; }
        string GetUserSpecifiedDatabaseVersion();
        event EventHandler DatabaseVersionChanged;
        string GetSelectedDatabaseVersion();
        /// <summary>
        /// Takes BfDatabaseWizardPage values, so the set of pages the controller can switch to is
        /// fixed by that enum.
        /// </summary>
        BfDatabaseWizardPage ActivePage { get; set; }
        event EventHandler NextButtonClick;
        event EventHandler BackButtonClick;
        event EventHandler FinishButtonClick;
        event EventHandler CredentialsChanged;
        event EventHandler DatabaseTypeChanged;
        event EventHandler DatabaseSourceChanged;
        event EventHandler DatabaseNameChanged;
        event EventHandler AuthetificationTypeChanged;
        event EventHandler DatabaseServerInstanceChanged;
        bool UserNameAndPasswordInputEnabled { get; set; }
        bool DatabaseVersionSelectEnabled { get; set; }

        /// <summary>
        /// The array type matches what IBfcDatabaseServersEnumerator.EnumerateDatabaseServers
        /// returns, so its result can be passed straight in.
        /// </summary>
        void FillDatabaseServersList(BfcDatabaseServerItem[] dataTable);
        void FillDatabaseSummary(BfcWizardDatabaseInfo databaseInfo);
        void FocusDatabaseNameInput();
        /// <summary>
        /// Returns the standard WinForms DialogResult, which callers can compare with OK or Cancel.
        /// </summary>
        DialogResult ShowModal();
        /// <summary>
        /// The parameter is optional and defaults to false, so a plain call closes the wizard
        /// without marking it complete.
        /// </summary>
        void CloseWizard(bool complette = false);

        bool BackButtonEnabled { get; set; }
        bool NextButtonEnabled { get; set; }
        bool DatabaseUserInputEnabled { get; set; }
        bool DatabasePasswordInputEnabled { get; set; }

        string GetSelectedUserName();
        string GetSelectedDatabaseName();
        string GetSelectedUserPassword();
        string GetSelectedDatabaseInstance();
        BfDatabaseAuthType GetSelectedAuthType();
        BfDatabaseType GetSelectedDatabaseType();
        /// <summary>
        /// The returned NewDbSourceKind tells whether the new database starts empty, from a backup
        /// or from an existing database.
        /// </summary>
        NewDbSourceKind GetDbSourceKind();
        IBfcBackupListView GetSelectedBackup();
        void CheckBackupViewExist();
        void SetSolutions(BfDatabaseSolutionFlags val);
        event EventHandler RefreshButtonClick;
    }
}
