/*
 * Contracts for a Windows Forms wizard that picks a server by search mode and then a database,
 * across pages from Welcome to FinishPage. A form reports user actions through events and exposes
 * its state as properties. A controller holds that form along with the chosen database. The
 * wizard's Show returns a DialogResult, and the wizard also exposes the database name and id.
 */
using System;
using System.Windows.Forms;
using Allalio.Bf.Dtl;
using System.Collections.Generic;

namespace Allalio.Bf.Client.App.Wizard
{    
    public enum BfcWizardPage
    {
        Welcome,
        ServerSearchMode,
        ServerChoice,
        DatabaseChoice,
        FinishPage
    }

    /// <summary>
    /// Представляет режимы поиска сервера.
    /// </summary>
    public enum BfcWizardServerSearchMode
    {
        /// <summary>
        /// Локальный сервер
        /// </summary>
        LocalServer,

        /// <summary>
        /// Автоматический поиск сервера
        /// </summary>
        AutoSearchServer,
        
        /// <summary>
        /// Ручное указание пользователем сервера
        /// </summary>
        CustomUserServer
    }

    /// <summary>
    /// Yields BfcServerInfo entries describing the servers it finds.
    /// </summary>
    public interface IBfcServerAutoSearchService
    {
        IEnumerable<BfcServerInfo> FindServers();
    }

    public interface IBfcWizardForm
    {
        string[] InputServerAdressItems { get; set; }

        /// <summary>
        /// Five parameterless EventHandler events cover the Next, Back and Finish buttons, changes
        /// of search mode, and edits to the server name.
        /// </summary>
        event EventHandler NextButtonClick;
        event EventHandler BackButtonClick;
        event EventHandler ServerSearchModeChanged;        
        event EventHandler  FinishButtonClick;
        event EventHandler InputServerNameChanged;
        

        IEnumerable<BfcServerInfo> ServerInfos { get; set; }
        IEnumerable<BfDatabaseFilesMetaData> ServerDatabaseInfos { get; set; }

        /// <summary>
        /// These are the current selections among ServerInfos and ServerDatabaseInfos, and both are
        /// settable as well as readable.
        /// </summary>
        BfDatabaseFilesMetaData SelectedDatabase { get; set; }
        BfcServerInfo SelectedServer { get; set; }

        BfcWizardPage ActivePage { get; set; }        
        bool LocalServerButtonChecked { get; set; }
        bool LocalServerButtonEnabled { get; set; }
        bool AutoSearchButtonChecked { get; set; }        
        bool InputServerButtonChecked { get; set; }        
        bool InputServerAddressTextEnabled { get; set; }        
        bool InputServerAddressTextFocused { get; set; }        
        string InputServerAddressText { get; set; }        
        bool NextPageNavigationEnabled { get; set; }        

        /// <summary>
        /// Shows the form modally and returns how it was closed as a DialogResult.
        /// </summary>
        DialogResult ShowModal();
        BfcWizardServerSearchMode ServerSearchMode { get; set; }

        bool SaveWizardDataOnFinish { get; set; }

        void Close();

        string DatabaseChoiceServerLabel { get; set; }

        BfcWizardPage MovePreviousPage();

        void FillPlaceholdersOnFinish();
    }

    /// <summary>
    /// Outward face of the wizard: DatabaseName and DatabaseId are read-only here, whereas
    /// IBfcWizardFormController also lets them be set.
    /// </summary>
    public interface IBfcWizard
    {
        string DatabaseName { get; }
        Guid DatabaseId { get; }
        DialogResult Show();
    }

    public interface IBfcWizardFormController
    {
        Guid DatabaseId { get; set; }
        string DatabaseName { get; set; }

        IBfcWizardForm WizardForm { get; set; }
    }    
}
