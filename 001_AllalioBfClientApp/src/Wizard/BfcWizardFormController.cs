/*
 * Drives a connection wizard by reacting to the form's Next, Back, Finish and search-mode events,
 * moving it through the welcome, server search mode, server choice, database choice and finish
 * pages. Next first probes localhost to pick a default search mode. It then connects to a local,
 * typed or auto-found server and lists the databases the user may open. The open Connection is
 * shared state: the server and database steps assume it, Back disconnects it, and failures while
 * listing databases drop it. Finish can write the chosen database and host into the client
 * configuration.
 */
using System;
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Configuration;
using Allalio.Dtl;

namespace Allalio.Bf.Client.App.Wizard
{
    public class BfcWizardFormController : IBfcWizardFormController
    {
        #region injected dependencies
        ///<summary>
        /// IOC container instance
        ///</summary>
        [Inject]
        public IKernel Kernel { get; set; }

        ///<summary>
        /// Connection to server
        ///</summary>
        [Inject]
        public IBfcConnection Connection { get; set; }

        /// <summary>
        /// Encapsulates logic of finding servers
        /// </summary>
        [Inject]
        public IBfcServerAutoSearchService ServerAutoSearchService { get; set; }

        ///<summary>
        /// Local configuration
        ///</summary>
        [Inject]
        public IBfcClientApplicationConfiguration Configuration { get; set; }

        /// <summary>
        /// UI messaging
        /// </summary>
        [Inject]
        public IMvcMessagingService MessagingService { get; set; }
        #endregion

        /// <summary>
        /// Read from the connection settings on every access, so a configuration change takes
        /// effect on the next connect.
        /// </summary>
        private int Port { get { return Configuration.ConnectionSettings().Port; } }
        private string ServerClassName { get { return Configuration.ConnectionSettings().ServerClassName; } }

        #region IBfcWizardFormController Members

        private IBfcWizardForm wizardForm;
        /// <summary>
        /// IBfcWizardForm property.
        /// </summary>
        public IBfcWizardForm WizardForm
        {
            get { return wizardForm; }
            set
            {
                // Reassigning the same form is ignored, so its handlers are not subscribed a
                // second time.
                if (wizardForm == value)
                    return;
                wizardForm = value;
                wizardForm.NextButtonClick += wizardForm_NextButtonClick;
                wizardForm.BackButtonClick += wizardForm_BackButtonClick;
                wizardForm.FinishButtonClick += wizardForm_FinishButtonClick;
                wizardForm.ServerSearchModeChanged += wizardForm_ServerSearchModeChanged;
                // A missing stored list becomes an empty array, so FirstOrDefault below works on
                // an empty sequence instead of a null one.
                wizardForm.InputServerAdressItems = Configuration.ClientApplicationSettings.ServerList ?? new string[0];
                // The most recently used server, which the Finish handler stores first, is put
                // into the address box.
                wizardForm.InputServerAdressItems.FirstOrDefault().With(i => wizardForm.InputServerAddressText=i);
                wizardForm.InputServerNameChanged += wizardForm_InputServerNameChanged;
            }
        }

        void wizardForm_InputServerNameChanged(object sender, EventArgs e)
        {
            CheckNavigationByText(WizardForm.InputServerAddressText);
        }

        void wizardForm_ServerSearchModeChanged(object sender, EventArgs e)
        {
            // In typed-address mode Next is enabled only while the address is non-empty; the other
            // modes need no text, so Next is always allowed.
            if (WizardForm.InputServerButtonChecked)
            {
                WizardForm.InputServerAddressTextEnabled = true;
                WizardForm.InputServerAddressTextFocused = true;
                CheckNavigationByText(WizardForm.InputServerAddressText);
            }
            else
            {
                WizardForm.NextPageNavigationEnabled = true;
                WizardForm.InputServerAddressTextEnabled = false;
            }
        }

        private void wizardForm_FinishButtonClick(object sender, EventArgs e)
        {
            if (WizardForm.SaveWizardDataOnFinish)
            {
                Configuration.ClientApplicationSettings.LastDatabaseId = WizardForm.SelectedDatabase.Id;
                Configuration.ConnectionSettings().Host = Connection.Host;
                // Moves the current host to the front and drops its older copies and empty
                // entries; for example, stored [b, a, ''] with host a gives [a, b].
                Configuration.ClientApplicationSettings.ServerList = new[] { Connection.Host }.Concat((Configuration.ClientApplicationSettings.ServerList ?? new string[0]).Where(i => i != Connection.Host)).Where(i => i.IsNotEmpty()).ToArray();
                Configuration.SaveDifference();
            }
            else
            {
                // Without saving, the database id is cleared in memory only, and SaveDifference is
                // not called on this branch.
                Configuration.ClientApplicationSettings.LastDatabaseId = Guid.Empty;
            }
            WizardForm.Close();
        }

        private void wizardForm_BackButtonClick(object sender, EventArgs e)
        {
            // Leaving a page that depends on an open connection disconnects it and clears the
            // server and database selections, so the next server step connects again from scratch.
            if (WizardForm.ActivePage == BfcWizardPage.DatabaseChoice || WizardForm.ActivePage == BfcWizardPage.ServerChoice)
            {
                try
                {
                    Connection.Disconnect();
                }
                catch (Exception ex)
                {
                    // Connection failures while disconnecting are only reported, so going back
                    // still happens; any other exception propagates and skips MovePreviousPage.
                    if (!BfcConnectionSingletone.IsConnectionException(ex))
                        throw;
                    MessagingService.ShowError(ex.Message);
                }
                WizardForm.SelectedServer = BfcServerInfo.Empty;
                WizardForm.SelectedDatabase = null;
                WizardForm.ServerDatabaseInfos = null;
            }
            WizardForm.MovePreviousPage();
        }

        private void wizardForm_NextButtonClick(object sender, EventArgs e)
        {
            switch (WizardForm.ActivePage)
            {
                case BfcWizardPage.Welcome:
                    BfcWizardServerSearchMode DefaultMode;
                    try
                    {
                        // This is a probe only: localhost is tried to choose the default mode, and
                        // the finally block disconnects whatever the outcome.
                        Connection.ConnectUINonBlocked("localhost", Port, ServerClassName);
                        DefaultMode = BfcWizardServerSearchMode.LocalServer;
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // These errors show that something answered on localhost even though the
                        // session failed, so the local option is still preferred; any other
                        // failure points to auto-search.
                        if (BfcConnectionSingletone.IsServerCriticalException(ex) || ex is BfdServerException || ex is AllalioServerGreaterVersionException)
                        {
                            DefaultMode = BfcWizardServerSearchMode.LocalServer;
                        }
                        else
                        {
                            DefaultMode = BfcWizardServerSearchMode.AutoSearchServer;
                        }
                    }
                    finally
                    {
                        Connection.DisconnectSafe();
                    }
                    SetServerSearchMode(DefaultMode);
                    SetWizardActivePage(BfcWizardPage.ServerSearchMode);
                    break;
                case BfcWizardPage.ServerSearchMode:
                    if (WizardForm.AutoSearchButtonChecked)
                    {
                        var Result = new BfcServerInfo[0] as System.Collections.Generic.IEnumerable<BfcServerInfo>;
                        Result = ServerAutoSearchService.FindServers();
                        // Several servers lead to the choice page with the first one preselected;
                        // exactly one is connected directly; none, or null, falls back to
                        // typed-address mode with an error.
                        if (Result != null && Result.Count() > 1)
                        {
                            SetWizardActivePage(BfcWizardPage.ServerChoice);
                            WizardForm.ServerInfos = Result;
                            WizardForm.SelectedServer = Result.First();
                        }
                        else if (Result != null && Result.Count() == 1)
                        {
                            ConnectServerGoDatabaseChoiceMode(Result.First().Host);
                        }
                        else
                        {
                            SetWizardActivePage(BfcWizardPage.ServerSearchMode);
                            SetServerSearchMode(BfcWizardServerSearchMode.CustomUserServer);
                            MessagingService.ShowLocalizedError("AutoSearchServersNotFound");
                        }
                    }
                    else if (WizardForm.InputServerButtonChecked)
                    {
                        var Host = WizardForm.InputServerAddressText;
                        // An empty address keeps the user on this page with focus in the address
                        // box.
                        if (string.IsNullOrEmpty(Host))
                        {
                            WizardForm.InputServerAddressTextFocused = true;
                            MessagingService.ShowLocalizedError("ServerAddressEmpty");
                            break;
                        }
                        ConnectServerGoDatabaseChoiceMode(Host);
                    }
                    else if (WizardForm.LocalServerButtonChecked)
                    {
                        try
                        {
                            ConnectServerGoDatabaseChoiceMode("localhost");
                        }
                        catch (Exception ex)
                        {
                            // Any failure except an authentication error switches the selection to
                            // auto-search for the next attempt; the exception is rethrown either
                            // way.
                            if (!(ex is BfdAuthenticationException))
                            {
                                WizardForm.AutoSearchButtonChecked = true;
                            }
                            throw;
                        }
                    }
                    break;
                case BfcWizardPage.ServerChoice:
                    // An empty host makes Next do nothing on this page.
                    if (!string.IsNullOrEmpty(WizardForm.SelectedServer.Host))
                        ConnectServerGoDatabaseChoiceMode(WizardForm.SelectedServer.Host);
                    break;
                case BfcWizardPage.DatabaseChoice:
                    // Database choice needs the connection opened by the server step; without it,
                    // an InvalidOperationException is raised.
                    if (!Connection.Connected)
                        throw new InvalidOperationException("Client not connected!");
                    try
                    {
                        SetupFinishModeAndConnectDatabase();
                    }
                    catch (Exception ex)
                    {
                        // Exceptions that the connection reports as handled are swallowed, which
                        // leaves the wizard on the database page.
                        if (!Connection.HandleException(ex))
                            throw;
                    }
                    break;
            }
        }

        private void SetWizardActivePage(BfcWizardPage page)
        {
            WizardForm.ActivePage = page;
        }

        private void SetupFinishModeAndConnectDatabase()
        {
            var Database = WizardForm.SelectedDatabase.With(i => i.Id);

            var DatabaseName = WizardForm.SelectedDatabase.With(i => i.DatabaseName);

            // Only a non-empty id, an accepted authentication dialog and a positive access check
            // reach the finish page; any other outcome silently stays on the database page.
            if (Database != Guid.Empty && Connection.UserAuthenticationDialog(Database, DatabaseName))
            {
                if (Connection.CheckAccessToDatabase(Database))
                {
                    WizardForm.FillPlaceholdersOnFinish();
                    // This is the same bookkeeping as the single-database shortcut in
                    // SetDatabaseChoiceMode.
                    this.DatabaseId = WizardForm.SelectedDatabase.Id;
                    this.DatabaseName = WizardForm.SelectedDatabase.DatabaseName;
                    SetWizardActivePage(BfcWizardPage.FinishPage);
                }
            }
        }

        ///<summary>
        ///Идентификатор выбранной БД
        ///</summary>
        public Guid DatabaseId { get; set; }

        ///<summary>
        ///Имя выбранной БД
        ///</summary>
        public string DatabaseName { get; set; }

        private void SetDatabaseChoiceMode()
        {
            WizardForm.DatabaseChoiceServerLabel = Connection.Host;

            Guid[] AccessibleDatabases = null;

            // The accessible-database command is sent in the same request, and the filter below
            // relies on its callback having filled AccessibleDatabases.
            BfdDatabases Databases = Connection.GetDatabases(ctx=>
                ctx.AddCommand(new BfdCommandGetAccessibleDatabases(), r => AccessibleDatabases = (Guid[])r));

            // Keeps only databases whose ids the server reports as accessible; an empty result
            // raises NoAvailableDatabases.
            BfDatabaseFilesMetaData[] BfDatabaseFilesMetaDatas = (Databases.Items

                 .Where(i => AccessibleDatabases.Contains(i.Id))

                 .ToArray());



            if (!BfDatabaseFilesMetaDatas.Any())

                throw new BfdPermissionException("NoAvailableDatabases");



            WizardForm.ServerDatabaseInfos = BfDatabaseFilesMetaDatas;
            // The selected server is rebuilt from the connected host, passing the host as both of
            // the first two arguments along with the count of accessible databases.
            WizardForm.SelectedServer = new BfcServerInfo(Connection.Host, Connection.Host, BfDatabaseFilesMetaDatas.Length);
            WizardForm.SelectedDatabase = BfDatabaseFilesMetaDatas.First();

            //Если на сервере только одна база - коннектимся к ней сразу и не спрашиваем у пользователя, к какой БД он хочет подключиться.
            if (BfDatabaseFilesMetaDatas.Length == 1)
            {
                WizardForm.FillPlaceholdersOnFinish();
                DatabaseId = WizardForm.SelectedDatabase.Id;
                DatabaseName = WizardForm.SelectedDatabase.DatabaseName;
                SetWizardActivePage(BfcWizardPage.FinishPage);
            }
            else
            {
                SetWizardActivePage(BfcWizardPage.DatabaseChoice);
            }
        }

        private void ConnectServerGoDatabaseChoiceMode(string host)
        {
            Connection.ConnectUINonBlocked(host, Port, ServerClassName);
            try
            {
                SetDatabaseChoiceMode();
            }
            catch (Exception ex)
            {
                // Connection, server and permission failures close the connection, so Back or a
                // retry starts without an open session; every exception is still rethrown.
                if (BfcConnectionSingletone.IsConnectionException(ex) || ex is BfdServerException || ex is BfdPermissionException)
                {
                    Connection.DisconnectSafe();
                }
                throw;
            }
        }

        private void CheckNavigationByText(string text)
        {
            WizardForm.NextPageNavigationEnabled = !string.IsNullOrEmpty(text);
        }

        private BfcWizardServerSearchMode serverSearchMode;
        public void SetServerSearchMode(BfcWizardServerSearchMode searchMode)
        {
            // All options are unchecked and the address box is disabled first, so only the option
            // matching searchMode ends up checked.
            WizardForm.LocalServerButtonChecked = false;
            WizardForm.InputServerButtonChecked = false;
            WizardForm.InputServerAddressTextEnabled = false;
            WizardForm.InputServerAddressTextFocused = false;
            WizardForm.AutoSearchButtonChecked = false;
            switch (searchMode)
            {
                // LocalServer and AutoSearchServer set LocalServerButtonEnabled, while
                // CustomUserServer leaves it as it was.
                case BfcWizardServerSearchMode.LocalServer:
                    WizardForm.LocalServerButtonChecked = true;
                    WizardForm.LocalServerButtonEnabled = true;
                    break;
                case BfcWizardServerSearchMode.AutoSearchServer:
                    WizardForm.AutoSearchButtonChecked = true;
                    WizardForm.LocalServerButtonEnabled = false;
                    break;
                case BfcWizardServerSearchMode.CustomUserServer:
                    WizardForm.InputServerButtonChecked = true;
                    WizardForm.InputServerAddressTextEnabled = true;
                    WizardForm.InputServerAddressTextFocused = true;
                    break;
            }
            serverSearchMode = searchMode;
        }


        #endregion
    }
}
