/*
 * Serves the mail settings detail view through four controllers that share the data row of one
 * data source controller. The data source fetches settings with a get command, replaces its single
 * row with the result and clears that row's modified state. The store controller validates the row
 * and saves it with an update command. The binding controller ties editor display properties to
 * row properties. The test-mail controller validates the row, sends a test message, offers to
 * ignore an invalid Exchange certificate, schedules a sub-view refresh, and adds an autodiscover
 * button to the Exchange URL editor.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Ninject.Core;
using Allalio.Bf.Client.AdminView.Controllers.DetailView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data.AdminMailSettings;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;


namespace Allalio.Bf.ServerManager.Mvc.MailSettingsView
{
    [MvcController]
    public class BfcAdminMailSettingsViewActionController : MvcBaseController, IBfcAdminDetailViewStoreService, IAllalioModifiedObject
    {
        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public BfcAdminMailSettingsViewDataSourceController MailSettingsDataSource { get; set; }

        /// <summary>
        /// Returns true without any check, so nothing blocks a save at this point.
        /// </summary>
        public bool Saving()
        {
            return true;
        }

        public void Save()
        {
            // The row is read once so that the same instance is sent in the command and then
            // marked clean.
            var row = MailSettingsDataSource.DataRow;

            // The modified flag is cleared only after WrapSendCommand returns. If the send throws,
            // the row stays modified.
            Connection.WrapSendCommand(Guid.Empty,
                ctx => ctx.AddCommand(new BfdCommandMailSettingsUpdate(row)));
            row.Modified = false;
        }

        public bool Validate()
        {
            // Fills the row's error container, with message keys localized through GetString. The
            // result is true only when the container reports no error.
            MailSettingsDataSource.DataRow.Validate(str => GetString(str));

            return !MailSettingsDataSource.DataRow.ErrorInfoContainer.IsHasAnyError;
        }

        /// <summary>
        /// Does nothing, so the row keeps its values and its Modified state.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Reads and writes go straight to the shared row. Reading can therefore add an empty row
        /// through DataRow.
        /// </summary>
        public bool Modified
        {
            get { return MailSettingsDataSource.DataRow.Modified; }
            set { MailSettingsDataSource.DataRow.Modified = value; }
        }

        /// <summary>
        /// Attaches the controller only to detail views whose configuration targets
        /// IBfdAdminMailSettingsViewDataRow.
        /// </summary>
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return Allalio.Bf.Configuration.CfgCustomObjectViewConfigurationExtensions.IsViewDetail<IBfdAdminMailSettingsViewDataRow>(view.ViewInfo);
            }
        }
    }

    [MvcController]
    public class BfcAdminMailSettingsViewDataBindingController : Allalio.Bf.Client.Mvc.MvcBaseBindingsController
    {
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Yields nothing while the view has no data source. Otherwise it yields six two-way
        /// bindings.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBinding> ControlBindings
        {
            get
            {
                if (this.View.DataSource != null)
                {
                    // The SMTP and Exchange server-type editors are both bound to the same row
                    // properties for group index and check style.
                    yield return Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBinding.CreateBinding<BfdAdminMailSettingsViewDataRow>(p => p.EmailServerTypeSmtp, Allalio.Bf.Client.Mvc.Controllers.MvcControlBindingsConst.STR_RadioButtonEditGroupIndex, View.DataSource, p => p.ServerTypeChecks_RadioGroupIndex, Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBindingKind.TwoWay);
                    yield return Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBinding.CreateBinding<BfdAdminMailSettingsViewDataRow>(p => p.EmailServerTypeSmtp, Allalio.Bf.Client.Mvc.Controllers.MvcControlBindingsConst.STR_CheckEditCheckStyle, View.DataSource, p => p.ServerTypeChecks_CheckStyle, Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBindingKind.TwoWay);

                    yield return Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBinding.CreateBinding<BfdAdminMailSettingsViewDataRow>(p => p.EmailServerTypeExchange, Allalio.Bf.Client.Mvc.Controllers.MvcControlBindingsConst.STR_RadioButtonEditGroupIndex, View.DataSource, p => p.ServerTypeChecks_RadioGroupIndex, Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBindingKind.TwoWay);
                    yield return Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBinding.CreateBinding<BfdAdminMailSettingsViewDataRow>(p => p.EmailServerTypeExchange, Allalio.Bf.Client.Mvc.Controllers.MvcControlBindingsConst.STR_CheckEditCheckStyle, View.DataSource, p => p.ServerTypeChecks_CheckStyle, Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBindingKind.TwoWay);

                    // Both password editors take their mask character from the row's PasswordChar.
                    yield return Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBinding.CreateBinding<BfdAdminMailSettingsViewDataRow>(p => p.SmtpPassword, Allalio.Bf.Client.Mvc.Controllers.MvcControlBindingsConst.STR_ButtonEditPasswordChar, View.DataSource, p => p.PasswordChar, Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBindingKind.TwoWay);
                    yield return Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBinding.CreateBinding<BfdAdminMailSettingsViewDataRow>(p => p.ExchangePassword, Allalio.Bf.Client.Mvc.Controllers.MvcControlBindingsConst.STR_ButtonEditPasswordChar, View.DataSource, p => p.PasswordChar, Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBindingKind.TwoWay);
                }
            }
        }

        protected class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return Allalio.Bf.Configuration.CfgCustomObjectViewConfigurationExtensions.IsViewDetail<IBfdAdminMailSettingsViewDataRow>(view.ViewInfo);
            }
        }
    }

    [MvcController]
    public class BfcAdminMailSettingsViewDataSourceController : MvcBaseCustomObjectDataSourceController<BfdAdminMailSettingsViewDataRow>
    {
        [Inject]
        public IBfcConnection Connection { get; set; }

        /// <summary>
        /// Adds a new object when the source is empty, so callers get a row rather than an index
        /// error. Only the object at index 0 is ever used.
        /// </summary>
        public BfdAdminMailSettingsViewDataRow DataRow
        {
            get
            {
                if (DataSource.Count == 0)
                    DataSource.AddNew();

                return DataSource[0] as BfdAdminMailSettingsViewDataRow;
            }
        }

        /// <summary>
        /// Overridden with an empty body, so it adds no work at the start of a data update.
        /// </summary>
        protected override void DataUpdateStart()
        {
        }

        protected override void RefreshData()
        {
            // The callback rebuilds the source from the command result r, leaving exactly one row.
            Connection.AddCommand(new BfdCommandMailSettingsGet(), r =>
            {
                DataSource.Clear();
                DataSource.Add(CreateNewDataObject<BfdAdminMailSettingsViewDataRow>(r));

                ((ISupportInitialize)DataRow).BeginInit();
                ((ISupportInitialize)DataRow).EndInit();
                // Runs after the BeginInit/EndInit pass so that a freshly loaded row reads as
                // unmodified.
                DataRow.ResetModified();
            });
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return Allalio.Bf.Configuration.CfgCustomObjectViewConfigurationExtensions.IsViewDetail<IBfdAdminMailSettingsViewDataRow>(view.ViewInfo);
            }
        }
    }

    [MvcController]
    public class BfcAdminMailSettingsViewTestMailActionController : MvcBaseController
    {
        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject]
        public IMvcTimerManager TimerManager { get; set; }

        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject]
        public BfcAdminMailSettingsViewDataSourceController MailSettingsDataSource { get; set; }

        [Inject,
         MvcAction("Admin view", "Send test message", Flags = MvcActionFlags.Fake),
         AllalioImage("Send_test_email")]
        public MvcSimpleAction TestMailAction { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            SetupSimpleAction(TestMailAction, testMailAction_Execute, testMailAction_Update);
        }

        [Subscribe(MvcEventKeys.Deactivate)]
        private void DoView_Deactivate(object sender, EventArgs ea)
        {
            // Cancels any pending refresh keyed by this class id when the view deactivates, so the
            // scheduled update does not fire afterward.
            TimerManager.ResetTimer(ThisClassId);
        }

        /// <summary>
        /// Empty, so the handler never changes the action's enabled state.
        /// </summary>
        void testMailAction_Update(object o, EventArgs ea)
        {
        }

        void testMailAction_Execute(object o, EventArgs ea)
        {
            try
            {
                // Errors are cleared first so that the container holds only what this validation
                // finds.
                MailSettingsDataSource.DataRow.ErrorInfoContainer.ResetAllErrors();
                MailSettingsDataSource.DataRow.Validate(str => GetString(str));

                var sendTestMailResult = true;
                // The flag starts true, so the notification shows unless the callback sets it to
                // false. The callback casts the result to bool.
                Connection.WrapSendCommand(Guid.Empty, ctx => ctx.AddCommand(new BfdCommandMailSettingsSendTestMail(MailSettingsDataSource.DataRow), result => sendTestMailResult = (bool)result));

                if (sendTestMailResult)
                    Scope.Get<IMvcMessagingService>().ShowLocalizedNotification("TestMailSentChekMailBox");
            }
            catch (BfdExchangeServerCertificateInvlaidException)
            {
                // Confirming only sets ExchangeIgnoreCertificate on the row; no test message is
                // resent here.
                if (Scope.Get<IMvcMessagingService>().ShowConfirmation("ExchangeServerInvalidCertificate"))
                    MailSettingsDataSource.DataRow.ExchangeIgnoreCertificate = true;
                else
                    Scope.Get<IMvcMessagingService>().ShowLocalizedNotification("TestMailNotSentCert");

            }
            catch (Exception e)
            {
                // Gives the detail view's validation processing a chance to handle the exception.
                // If it declines, throw rethrows the exception with its original stack.
                if (!MvcBaseDetailViewGeneralController.ProcessingValidationException((IMvcDetailView)View, e))
                    throw;
            }
            finally
            {
                // Runs on every path, including a rethrow. It schedules a refresh of the sub views
                // after 200, under the same key that Deactivate resets.
                TimerManager.SetTimer(ThisClassId, 200, r => ViewUpdatingStrategy.Update(((IMvcDetailView)View).SubViews));
            }
        }


        [Subscribe(MvcEventKeys.BfcCustomObjectViewModelSettingsLoaded)]
        void DoView_SettingsLoaded(object sender, EventArgs ea)
        {
            // Once the model settings have loaded, adds a glyph button to the ExchangeServiceUri
            // editor, with caption and tooltip localized through GetString, that runs
            // DoAutodiscover.
            var v = (IMvcDetailView)View;

            var urlProperty = v.ViewInfo.Item<IBfdAdminMailSettingsViewDataRow>(i => i.ExchangeServiceUri);
            v.DefineEditorButton(urlProperty, "STR_Autodiscover", ButtonPredefines.Glyph, 
                i =>
                {
                    i.Caption = GetString("STR_Autodiscover");
                    i.ToolTip = GetString("STR_AutodiscoverExchangeWebServiceUrl");
                }, DoAutodiscover);
        }

        void DoAutodiscover(BaseEdit editor, ICfgRepositoryItem itemInfo)
        {
            try
            {
                using (MessagingService.BeginWait("STR_AutodiscoverExchangeWebServiceUrl"))
                {
                    // Autodiscovery runs on a worker task while this loop pumps window messages
                    // every 50 ms until the task completes, keeping the UI responsive under the
                    // wait indicator.
                    var toDo = Task.Factory.StartNew(() => ((BfdAdminMailSettingsViewDataRow)((IMvcDetailView)View).DataRow).AutoDiscoverExchangeUrl());

                    while (!toDo.Wait(50))
                        Application.DoEvents();

                    // If the task faulted, Wait has already thrown an AggregateException, which
                    // the catch below handles.
                    MvcEditorProvider.SetEditValue(editor, toDo.Result);
                }
            }
            catch (Exception e)
            {
                // OutOfMemoryException is rethrown; every other error is shown to the user and the
                // editor value is left unchanged.
                if (e is OutOfMemoryException)
                    throw;

                MessagingService.ShowError(e);
            }
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Uses the same detail-view check as the other mail settings controllers, so all
                // four attach to the same views.
                return Allalio.Bf.Configuration.CfgCustomObjectViewConfigurationExtensions.IsViewDetail<IBfdAdminMailSettingsViewDataRow>(view.ViewInfo);
            }
        }
    }
}
