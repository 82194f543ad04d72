/*
 * Builds and drives a modal DevExpress wizard that collects what is needed to create a database:
 * the source (blank, backup, existing database or only its structure), solutions, engine type,
 * server, instance, version, credentials and name. The form does not decide navigation. It stops
 * the wizard control's own Next and Back moves and turns each button click and editor change into
 * one of its public events. Subscribers answer by setting ActivePage, the Enabled properties and
 * the Fill methods, and read the choices back through the Get methods. Initialize must run after
 * injection to fill the solutions list, the Check methods create the database and backup grids
 * lazily, and CloseWizard releases them. A suspend flag keeps values the form sets itself from
 * raising instance-name and version events, and a busy flag keeps navigation clicks from nesting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Ninject.Core;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.ServerManager.DatabaseWizard.Enums;
using Allalio.Bf.ServerManager.DatabaseWizard.ServersEnumerator;
using Allalio.Bf.ServerManager.Mvc.DatabaseListView;
using Allalio.Components;
using Allalio.Components.ModuleSupport;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.ServerManager.DatabaseWizard.Form
{
    /// <summary>
    /// Интерфейс окна мастера создания баз данных.
    /// </summary>
    public class BfcDatabaseWizardForm : DevExpress.XtraEditors.XtraForm, IBfcDatabaseWizardForm, IInitializable
    {
        #region Свойства инъецируются.
        /// <summary>
        /// Сервис уведомлений.
        /// </summary>
        [Ninject.Core.Inject]
        public IMvcMessagingService MessagingService { get; set; }

        /// <summary>
        /// Гет/Сет интерфейса конфигурации конфигурации вьюх клиентской части.
        /// </summary>
        /// <value>The system database client views configuration.</value>
        [Ninject.Core.Inject]
        public IBfcSystemDatabaseClientViewsConfiguration SystemDatabaseClientViewsConfiguration { get; set; }

        /// <summary>
        /// The module manager
        /// </summary>
        [Ninject.Core.Inject]
        public IMvcModuleManager ModuleManager { get; set; }
        #endregion

        /// <summary>
        /// Признак подавления событий при программном изменении значений.
        /// </summary>
        private bool suspend;

        /// <summary>
        /// Список найденных серверов баз данных.
        /// </summary>
        private BfcDatabaseServerItem[] dataTableDatabaseServers;

        /// <summary>
        /// Every editor and wizard button is wired to its event-raising handler before the defaults
        /// are applied. No outside handler can be attached while the constructor runs, so the
        /// default values set below reach no subscriber.
        /// </summary>
        public BfcDatabaseWizardForm()
        {
            InitializeComponent();
            // Icon and caption come from the application kernel and replace the designer's
            // "Wizard" caption.
            Icon = AllalioAppKernel.MainIcon;
            Text = AllalioAppKernel.BaseCaption;
            ShowInTaskbar = false;

            // Next, Finish and Back go through guarded handlers. Next and Back mark the click as
            // handled, so the wizard control does not change page itself; pages change only
            // through ActivePage.
            wizardControl.NextClick += wizardControl_NextClick;
            wizardControl.FinishClick += wizardControl_FinishClick;
            wizardControl.PrevClick += wizardControl_PrevClick;
            wizardControl.SelectedPageChanged += wizardControl_SelectedPageChanged;
            buttonRefresh.Click += buttonRefresh_Click;
            textPassword.EditValueChanged += OnCredentialsChanged;
            textUser.EditValueChanged += OnCredentialsChanged;
            modeDatabaseType.EditValueChanged += OnDatabaseTypeChanged;
            radioAuthetificationType.EditValueChanged += OnAuthetificationTypeChanged;
            textDatabasename.EditValueChanged += OnDatabaseNameChanged;
            textFirebirdDatabaseName.EditValueChanged += OnDatabaseNameChanged;
            // A server change also fills the instance and version fields. The instance-name
            // handler below is muted while that happens.
            comboServerName.EditValueChanged += OnDatabaseServerInstanceChanged;
            editInstanceName.EditValueChanged += OnDatabaseServerInstanceNameChanged;

            // Defaults are the Firebird embedded type, the same value the designer sets, and
            // Windows authentication. User and password start disabled to match the preselected
            // Windows authentication.
            modeDatabaseType.EditValue = "FirebirdEmbedDatabase";
            DatabaseUserInputEnabled = false;
            DatabasePasswordInputEnabled = false;
            radioAuthetificationType.EditValue = "WindowsAuthentification";
            DatabaseVersionSelectEnabled = false;

            comboDatabaseVersion.EditValueChanged += OnDatabaseVersionChanged;
            comboDatabaseVersion.EditValue = "10.0.0.0";

            radioGroupSourceKind.EditValueChanged += radioGroupSourceKind_EditValueChanged;
            // The value is converted to int so that it has the same boxed type as the radio items
            // 1 to 3, which are int literals; item 4 is a long.
            radioGroupSourceKind.EditValue = Convert.ToInt32(NewDbSourceKind.Empty);

            // User name and password are each capped at 128 characters.
            textUser.Properties.MaxLength = 128;
            textPassword.Properties.MaxLength = 128;
        }

        /// <summary>
        /// Заполняет список решений после инъекции зависимостей.
        /// </summary>
        public void Initialize()
        {
            // The solutions list comes from the configured display enum, not from the designer. If
            // that enum is not configured, the list stays empty and GetDbSolutionFlags returns 0.
            var cfgEnum = SystemDatabaseClientViewsConfiguration.FindEnum(typeof(BfDatabaseSolutionFlags));
            if (cfgEnum != null)
            {
                foreach (var enumValue in cfgEnum.Values())
                {
                    // A zero entry carries no flag bit, so it is not offered as a selectable
                    // solution.
                    if (enumValue.IntValue == 0)
                    {
                        continue;
                    }

                    // The Cm entry is offered only when some available module's assembly name
                    // contains ".Cm.". All returns true on an empty module list, so with no
                    // modules the entry is skipped.
                    if (enumValue.IntValue == Convert.ToInt64(BfDatabaseSolutionFlags.Cm)
                        && ModuleManager.AvailableModules.All(i => !i.AssemblyName.Contains(".Cm.")))
                    {
                        continue;
                    }

                    // Each item's value is its flag value, and every item starts checked, so by
                    // default every offered solution is selected.
                    checkedListBoxSolutions.Items.Add(enumValue.IntValue, enumValue.DisplayName, CheckState.Checked, true);
                }
            }

            // ItemCheck is attached only after the list is filled, so SolutionsChanged concerns
            // later changes to the checks.
            checkedListBoxSolutions.ItemCheck += checkedListBoxSolutions_ItemCheck;
        }

        #region События интерфейса окна.
        /// <summary>
        /// Событие, вызываемое при изменении варианта выбора источника нового БД.
        /// </summary>
        public event EventHandler DatabaseSourceChanged;

        /// <summary>
        /// Событие, вызываемое при изменении фокуса в списке баз данных.
        /// </summary>
        public event EventHandler SelectedDatabaseChanged;

        /// <summary>
        /// Событие, вызываемое при изменении фокуса в списке файлов бэкапов БД.
        /// </summary>
        public event EventHandler SelectedBackupChanged;

        /// <summary>
        /// Событие, вызываемое при изменении состава выбранных решений.
        /// </summary>
        public event EventHandler SolutionsChanged;
        #endregion

        #region Поля и методы для работы со списком для выбора источника нового БД.
        private void radioGroupSourceKind_EditValueChanged(object sender, EventArgs e)
        {
            var handler = DatabaseSourceChanged;
            if (handler != null)
            {
                // The radio group is passed as the sender, so subscribers can read the new choice
                // from it or call GetDbSourceKind.
                handler(sender, e);
            }
        }

        /// <summary>
        /// Получить значение варианта выбора источника нового БД.
        /// </summary>
        /// <returns></returns>
        public NewDbSourceKind GetDbSourceKind()
        {
            // Item 4 (copy the structure) is stored as a long, while items 1 to 3 are ints. It is
            // caught here and reported as FromDatabase, so callers treat it like a database copy
            // and use IsCopyStructOnly to tell the two apart. Only the int items reach the cast
            // below.
            int editedValue = Convert.ToInt32(radioGroupSourceKind.EditValue);

            if (editedValue == 4)
            {
                return NewDbSourceKind.FromDatabase;
            }

            // This is an unboxing cast of the edit value, so it relies on the boxed value having
            // the enum's underlying type.
            return (NewDbSourceKind)radioGroupSourceKind.EditValue;
        }

        /// <summary>
        /// Признак, что выбран вариант "Копировать структуру существующей базы данных".
        /// </summary>
        public bool IsCopyStructOnly
        {
            get
            {
                // Convert.ToInt32 accepts both the int and the long item values, so the comparison
                // works whichever item is selected.
                return Convert.ToInt32(radioGroupSourceKind.EditValue) == 4;
            }
        }
        #endregion

        #region Поля и методы для работы со списком для выбора источника нового БД.
        /// <summary>
        ///  Получить выбранную базу данных.
        /// </summary>
        /// <returns></returns>
        public IDBfDatabaseGridView GetSelectedDatabase()
        {
            // Reads the focused row of the grid created by CheckDatabaseViewExist. Before that
            // call, or after CloseWizard, the field is null and With receives null.
            return (IDBfDatabaseGridView)databaseView.With(i => i.GetFocusedDataObject());
        }

        /// <summary>
        /// The database view
        /// </summary>
        IMvcGridView databaseView;

        /// <summary>
        /// Проверка, что загружена вьюшка со списком баз данных.
        /// </summary>
        public void CheckDatabaseViewExist()
        {
            // The view is created once and reused on later visits to the page. CloseWizard resets
            // the field, so the next call creates a new view.
            if (databaseView != null)
            {
                return;
            }

            var cfgView = SystemDatabaseClientViewsConfiguration.GetViewOf<IDBfDatabaseGridView>();
            // The view-creating strategy builds the grid from configuration, with no update kind,
            // no flags and the "DbWizard" tag, and the main view of the result is kept.
            databaseView = (IMvcGridView)AllalioAppKernel.Kernel.Get<IMvcViewCreatingStrategy>().CreateView(cfgView, MvcGeneralTemplateComponents.MainView, null, null, MvcCreatingStrategyUpdateKind.None, null, BfViewFlags.None, "DbWizard").MainView;

            // The view's template is placed inside the page's panel, which is anchored on all
            // sides so the grid resizes with the page.
            databaseView.Template.AttachTo(panelControlDatabases);

            databaseView.FocusChanged += databaseView_FocusChanged;
            // The handler is called once by hand so that subscribers learn the initial focus
            // without waiting for the user to move it.
            databaseView_FocusChanged(databaseView, EventArgs.Empty);

        }

        void databaseView_FocusChanged(object sender, EventArgs e)
        {
            var handler = SelectedDatabaseChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion

        #region Поля и методы для работы со списком бэкапов для выбора источника нового БД.
        /// <summary>
        /// Получить выбранный бэкап.
        /// </summary>
        /// <returns></returns>
        public IBfcBackupListView GetSelectedBackup()
        {
            // Reads the focused row of the grid created by CheckBackupViewExist; its Name is what
            // the summary page shows as the source backup.
            return (IBfcBackupListView)backupView.With(i => i.GetFocusedDataObject());
        }

        /// <summary>
        /// The backup view
        /// </summary>
        IMvcGridView backupView;
        /// <summary>
        /// Проверка, что загружена вьюшка со списком бэкапов БД.
        /// </summary>
        public void CheckBackupViewExist()
        {
            // The backup grid follows the same lazy, create-once pattern as the database grid and
            // is reset by CloseWizard.
            if (backupView != null)
            {
                return;
            }

            var cfgView = SystemDatabaseClientViewsConfiguration.GetViewOf<IBfcBackupListView>();
            // The backup grid is built the same way from its own configured view, with the same
            // "DbWizard" tag.
            backupView = (IMvcGridView)AllalioAppKernel.Kernel.Get<IMvcViewCreatingStrategy>().CreateView(cfgView, MvcGeneralTemplateComponents.MainView, null, null, MvcCreatingStrategyUpdateKind.None, null, BfViewFlags.None, "DbWizard").MainView;

            backupView.Template.AttachTo(panelControlBackups);

            backupView.FocusChanged += backupView_FocusChanged;
            // Raised once by hand so that subscribers see the initially focused backup right away.
            backupView_FocusChanged(backupView, EventArgs.Empty);

        }

        void backupView_FocusChanged(object sender, EventArgs e)
        {
            var handler = SelectedBackupChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion

        #region Поля и методы для работы со списком для выбора решений БД.

        /// <summary>
        /// Получает значение битовой маски выбранных решений.
        /// </summary>
        /// <returns></returns>
        private BfDatabaseSolutionFlags GetDbSolutionFlags()
        {
            // Starts at 0, which is also the result when nothing is checked.
            BfDatabaseSolutionFlags solutionFlags = 0;

            // Only items in the Checked state count; an Indeterminate item is not Checked and is
            // left out.
            var checkedSolutions = checkedListBoxSolutions.Items
                .Cast<CheckedListBoxItem>()
                .Where(i => (i.CheckState == CheckState.Checked));

            if (checkedSolutions.Any())
            {
                // The checked values are added together: checking 1 and 4 gives 5. The sum equals
                // a bitwise OR only while the checked values are distinct single bits, which is
                // the form SetSolutions reads back through its masking.
                solutionFlags = (BfDatabaseSolutionFlags)checkedSolutions.Sum(i => Convert.ToInt32(i.Value));
            }

            return solutionFlags;
        }

        /// <summary>
        /// Получает значение битовой маски выбранных решений.
        /// </summary>
        /// <returns></returns>
        public BfSolutionKind GetSolutionMask()
        {
            // BfdAdditionalDatabaseInfo.ToSolutionMask turns the checked flag set into a solution
            // kind.
            var solFlags = GetDbSolutionFlags();
            var solutionMask = BfdAdditionalDatabaseInfo.ToSolutionMask(solFlags);
            return solutionMask;
        }

        #endregion

        #region Поля и методы для работы с событиями.
        /// <summary>
        /// Обработчик изменения состава выбранных решений.
        /// </summary>
        private void checkedListBoxSolutions_ItemCheck(object sender, DevExpress.XtraEditors.Controls.ItemCheckEventArgs e)
        {
            var handler = SolutionsChanged;
            if (handler != null)
            {
                // The list is passed as the sender and the DevExpress ItemCheckEventArgs as the
                // event arguments.
                handler(sender, e);
            }
        }

        #endregion

        public bool IsExistOnlyOneSolution
        {
            get
            {
                // True only when the list holds exactly one solution and it is checked. An empty
                // list, or a single unchecked item, gives false.
                return checkedListBoxSolutions.Items.Count == 1 &&
                       checkedListBoxSolutions.Items[0].CheckState == CheckState.Checked;
            }
        }

        public void SetSolutions(BfDatabaseSolutionFlags val)
        {
            foreach (CheckedListBoxItem item in checkedListBoxSolutions.Items)
            {
                // An item is checked when it shares any bit with val: with val 5, an item of value
                // 4 is checked and an item of value 2 is unchecked. Both sides go through
                // Convert.ToInt64 so that enum and boxed values of different integral widths
                // compare alike.
                item.CheckState = ((Convert.ToInt64(val) & Convert.ToInt64(item.Value)) == 0) ? CheckState.Unchecked : CheckState.Checked;
            }
        }

        /// <summary>
        /// Отображает окно.
        /// Возращает DialogResult, который может быть OK при закрытии окна кнопкой «Finish»
        /// </summary>
        /// <returns></returns>
        public DialogResult ShowModal()
        {
            // Blocks until the form closes. CloseWizard ends the modal loop by setting
            // DialogResult, and the OK or Cancel it sets is what this returns.
            return ShowDialog();
        }

        /// <summary>
        /// Закрывает окно.
        /// </summary>
        public void CloseWizard(bool complette = false)
        {
            // Setting DialogResult on a modal form closes it, so choosing OK or Cancel here also
            // ends ShowModal.
            if (complette)
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }

            // Отцепляем списки БД и бэкапов.
            if (databaseView != null)
            {
                // Each grid is unhooked before it is closed and the field is cleared afterwards.
                // No focus event reaches subscribers once the wizard ends, and the Check methods
                // create fresh views the next time.
                databaseView.FocusChanged -= databaseView_FocusChanged;
                databaseView.Close();
                databaseView = null;
            }

            if (backupView != null)
            {
                backupView.FocusChanged -= backupView_FocusChanged;
                backupView.Close();
                backupView = null;
            }
        }
        

        #region реализация событий.

        /// <summary>
        /// Событие нажатия кнопки перехода на следующую страницу.
        /// </summary>
        public event EventHandler NextButtonClick;

        /// <summary>
        /// Событие нажатия кнопки перехода на предыдущую страницу.
        /// </summary>
        public event EventHandler BackButtonClick;

        /// <summary>
        /// Событие нажатия кнопки перехода на завершения работы мастера.
        /// </summary>
        public event EventHandler FinishButtonClick;

        /// <summary>
        /// Событие изменения параметра способа идентификации.
        /// </summary>
        public event EventHandler AuthetificationTypeChanged;

        /// <summary>
        /// Событие изменения имени пользователя и пароля.
        /// </summary>
        public event EventHandler CredentialsChanged;

        /// <summary>
        /// событие изменения имени создаваемой базы данных.
        /// </summary>
        public event EventHandler DatabaseNameChanged;

        /// <summary>
        /// событие изменения параметра типа создаваемой базы данных.
        /// </summary>
        public event EventHandler DatabaseTypeChanged;

        /// <summary>
        /// событие изменения параметра выбора сервера созданиия базы данных.
        /// </summary>
        public event EventHandler DatabaseServerInstanceChanged;

        /// <summary>
        /// событие изменения параметра выбора имени экземпляра сервера .
        /// </summary>
        public event EventHandler DatabaseServerInstanceNameChanged;

        /// <summary>
        /// событие изменения параметра выбора версии создаиваемой базы данных.
        /// </summary>
        public event EventHandler DatabaseVersionChanged;

        /// <summary>
        /// Событие нажатия кнопки Обновить списокон страницы выбора параметров создаиваемой базы данных.
        /// </summary>
        public event EventHandler RefreshButtonClick;

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            var handler = RefreshButtonClick;
            if (handler != null)
            {
                // The Refresh button only raises the event; the new server list arrives back
                // through FillDatabaseServersList.
                handler(sender, e);
            }
        }

        #endregion

        private void wizardControl_SelectedPageChanged(object sender, DevExpress.XtraWizard.WizardPageChangedEventArgs e)
        {
        }
        #region навигация
        /// <summary>
        /// Set while a Next, Back or Finish handler runs. A navigation click that arrives while it
        /// is set is dropped instead of running nested.
        /// </summary>
        private bool IsProcessedButtonClick;

        private void wizardControl_PrevClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            // Handled is set before the busy check, so the wizard control never moves back by
            // itself, even for a dropped click. The page changes only when a handler sets
            // ActivePage.
            e.Handled = true;
            if (IsProcessedButtonClick)
            {
                return;
            }

            IsProcessedButtonClick = true;
            try
            {
                var handler = BackButtonClick;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            finally
            {
                // Cleared in finally, so an exception from a handler does not leave navigation
                // blocked.
                IsProcessedButtonClick = false;
            }
        }

        private void wizardControl_FinishClick(object sender, CancelEventArgs e)
        {
            if (IsProcessedButtonClick)
            {
                // Finish uses Cancel instead of Handled. A nested click is cancelled, while a
                // normal click goes on with the wizard control's own finish handling after the
                // handler has run.
                e.Cancel = true;
                return;
            }

            IsProcessedButtonClick = true;
            try
            {
                var handler = FinishButtonClick;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            finally
            {
                IsProcessedButtonClick = false;
            }
        }

        private void wizardControl_NextClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            // As with Back, the click is always marked handled, so moving forward depends on a
            // subscriber setting ActivePage.
            e.Handled = true;
            if (IsProcessedButtonClick)
            {
                return;
            }

            IsProcessedButtonClick = true;
            try
            {
                var handler = NextButtonClick;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            finally
            {
                IsProcessedButtonClick = false;
            }
        }

        void OnCredentialsChanged(object sender, EventArgs e)
        {
            var handler = CredentialsChanged;
            if (handler != null)
            {
                // User and password changes share this one event; the sender tells which field
                // changed.
                handler(sender, e);
            }
        }

        private void OnAuthetificationTypeChanged(object sender, EventArgs e)
        {
            var handler = AuthetificationTypeChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void OnDatabaseTypeChanged(object sender, EventArgs e)
        {
            var handler = DatabaseTypeChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void OnDatabaseNameChanged(object sender, EventArgs e)
        {
            var handler = DatabaseNameChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void OnDatabaseServerInstanceChanged(object sender, EventArgs e)
        {
            // Null when nothing is selected or when the user typed a server name, because typed
            // text is a string and not a BfcDatabaseServerItem.
            var selectedDatabase = comboServerName.EditValue as BfcDatabaseServerItem;

            // suspend hides the instance-name and version changes made here from their events, so
            // subscribers get a single DatabaseServerInstanceChanged instead of several events.
            suspend = true;
            try
            {
                if (selectedDatabase != null && selectedDatabase.IsVersionExist)
                {
                    editInstanceName.EditValue = selectedDatabase.InstanceName;

                    var version = new Version(selectedDatabase.Version);
                    comboDatabaseVersion.EditValue = new Version(version.Major, 0, 0, 0).ToString();

                }
                else
                {
                    // A server with no known version gets an empty instance field for the user to
                    // fill in.
                    editInstanceName.EditValue = "";
                }
            }
            finally
            {
                // Cleared in finally, so a failure while filling the fields does not leave the two
                // events muted.
                suspend = false;
            }

            // Raised after suspend is cleared, with the original sender, which is null when
            // FillDatabaseServersList calls this method.
            var handler = DatabaseServerInstanceChanged;
            if (handler != null)
            {
                handler(sender, e);
            }

        }

        private void OnDatabaseServerInstanceNameChanged(object sender, EventArgs e)
        {
            // Skipped while OnDatabaseServerInstanceChanged fills the field itself; only user
            // edits reach subscribers.
            if (suspend)
            {
                return;
            }

            var handler = DatabaseServerInstanceNameChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void OnDatabaseVersionChanged(object sender, EventArgs e)
        {
            // Skipped for the same reason: only a version the user picks is reported, not one
            // derived from the chosen server.
            if (suspend)
            {
                return;
            }

            var handler = DatabaseVersionChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Устанавливает активной переданную страницу.
        /// </summary>
        /// <param name="page"></param>
        private void SetActivePage(BfDatabaseWizardPage page)
        {
            // Each wizard page value maps to one designer page. An unmapped value throws and
            // leaves the current page unchanged.
            switch (page)
            {
                case BfDatabaseWizardPage.Welcome:
                    wizardControl.SelectedPage = wizardPageWelcome;
                    break;
                case BfDatabaseWizardPage.DatabaseSourceKind:
                    wizardControl.SelectedPage = wizardPageSourceKind;
                    break;
                case BfDatabaseWizardPage.Backups:
                    wizardControl.SelectedPage = wizardPageBackups;
                    break;
                case BfDatabaseWizardPage.Databases:
                    wizardControl.SelectedPage = wizardPageDatabaseSelect;
                    break;
                case BfDatabaseWizardPage.Solutions:
                    wizardControl.SelectedPage = wizardPageSolutions;
                    break;
                case BfDatabaseWizardPage.DatabaseType:
                    wizardControl.SelectedPage = wizardPageDatabaseType;
                    break;
                case BfDatabaseWizardPage.DatabaseOptions:
                    wizardControl.SelectedPage = wizardPageDatabaseOptions;
                    break;
                case BfDatabaseWizardPage.FirebirdOptions:
                    wizardControl.SelectedPage = wizardPageFirebirdOptions;
                    break;
                case BfDatabaseWizardPage.DatabaseSummary:
                    wizardControl.SelectedPage = wizardPageDatabaseSummary;
                    break;
                case BfDatabaseWizardPage.Finish:
                    wizardControl.SelectedPage = wizardPageFinish;
                    break;
                default:
                    throw new InvalidOperationException("Unknown wizard page");
            }
        }

        /// <summary>
        /// Текущая страница.
        /// </summary>
        private BfDatabaseWizardPage activePage;

        /// <summary>
        /// Текущая страница.
        /// </summary>
        public BfDatabaseWizardPage ActivePage
        {
            get
            {
                return activePage;
            }
            set
            {
                // Assigning the current value does nothing. The field starts at the enum's default
                // value, so assigning that same value first does not move the wizard.
                if (activePage == value)
                {
                    return;
                }

                // The page is switched before the field is stored, so if SetActivePage throws,
                // ActivePage still reports the old page.
                SetActivePage(value);
                activePage = value;
            }
        }
        #endregion


        #region методы управлениями.

        /// <summary>
        /// Получить текст с описанием выбранных решений.
        /// </summary>
        /// <returns></returns>
        private string GetSolutionText()
        {
            var cfgEnum = this.SystemDatabaseClientViewsConfiguration.FindEnum(typeof(BfDatabaseSolutionFlags));
            // The display name comes from the configured enum for the combined checked flags, for
            // example the name it gives to 5 when items 1 and 4 are checked. With receives null
            // when the enum is not configured.
            var val = cfgEnum.With(i => i.GetEnumDisplayName(Convert.ToInt64(GetDbSolutionFlags())));
            return val;
        }

        /// <summary>
        /// Получить текст с описанием источника новой БД.
        /// </summary>
        private string GetDbSourceText()
        {
            // GetDbSourceKind reports copy-structure as FromDatabase, so it is shown here as a
            // source database as well.
            NewDbSourceKind sourceKind = GetDbSourceKind();

            switch (sourceKind)
            {
                case NewDbSourceKind.Empty:
                    return "New database";
                case NewDbSourceKind.FromBackup:
                    // Uses the Name of the focused backup row.
                    return string.Format("Source backup: '{0}'", GetSelectedBackup().With(i => i.Name));
                case NewDbSourceKind.FromDatabase:
                    return string.Format("Source database: '{0}'", GetSelectedDatabase().With(i => i.Name));
                default:
                    return "";
            }
        }

        /// <summary>
        /// Заполняет страницу с итоговой информацией.
        /// </summary>
        /// <param name="databaseInfo">Параметры базы данных.</param>
        public void FillDatabaseSummary(BfcWizardDatabaseInfo databaseInfo)
        {
            // The database type is formatted as its enum name.
            labelSummaryDatabaseType.Text = string.Format("Database type: {0}", databaseInfo.DatabaseType);
            // The name line combines the shortened database name, the text of the checked
            // solutions and the source description.
            labelSummaryDatabaseName.Text = string.Format("Database name: {0} ({1}) ({2})", databaseInfo.DatabaseName.Cut(13, true), GetSolutionText(), GetDbSourceText());
            // For Firebird embedded, the server, authentication, version and connection-string
            // lines are blanked, so only the type and name lines remain.
            labelSummaryDatabaseServer.Text = databaseInfo.DatabaseType == BfDatabaseType.FirebirdEmbedd ? "" : string.Format("Server name: {0}", databaseInfo.DatabaseServerInstanceName);
            labelSummaryAuthType.Text = databaseInfo.DatabaseType == BfDatabaseType.FirebirdEmbedd ? "" : string.Format("Authentication: {0}", databaseInfo.AuthentificationType);
            labelSummaryVersion.Text = databaseInfo.DatabaseType == BfDatabaseType.FirebirdEmbedd ? "" : string.Format("Server version: {0}", databaseInfo.DatabaseVersion);
            // The label accepts HTML, so the connection string appears on its own line in small
            // italics; FormatEx fills the placeholder with the generated string.
            labelConnectionString.Text = databaseInfo.DatabaseType == BfDatabaseType.FirebirdEmbedd ? "" : "Connection string: \n<i><size=7>{0}</size></i>".FormatEx(databaseInfo.GenerateConnectionString());

            // The user line appears only for SQL Server with SQL Server authentication; Windows
            // authentication or Firebird leaves it empty.
            if (databaseInfo.AuthentificationType != BfDatabaseAuthType.WindowsAuthentification && databaseInfo.DatabaseType == BfDatabaseType.MsSqlServer)
            {
                labelSummaryUser.Text = string.Format("User: {0}", databaseInfo.DatabaseUser);
            }
            else
            {
                labelSummaryUser.Text = string.Empty;
            }
        }

        /// <summary>
        /// Заполняет списко возможных сервров для создания баз данных
        /// </summary>
        /// <param name="dataTable">Таблица с возможными серверами.</param>
        public void FillDatabaseServersList(BfcDatabaseServerItem[] dataTable)
        {
            // The array is kept in a field and the combo list is rebuilt from it; Clear also
            // removes the two placeholder items set in the designer.
            dataTableDatabaseServers = dataTable;
            // The first local server is preferred, otherwise the first item is selected; an empty
            // array leaves nothing selected here.
            var localSqlServer = dataTable.FirstOrDefault(row => row.IsLocal);
            comboServerName.Properties.Items.Clear();
            foreach (var row in dataTable)
            {
                // Each item shows the server name and holds the whole server item as its value,
                // which the Get methods read back.
                comboServerName.Properties.Items.Add(new ImageComboBoxItem(row.ServerName, row));
            }

            if (localSqlServer != null)
            {
                comboServerName.EditValue = localSqlServer; 
            }
            else if (comboServerName.Properties.Items.Count > 0)
            {
                comboServerName.SelectedIndex = 0;
            }
            // Called directly because the selection above may leave EditValue unchanged, for
            // example the same item again or an empty list. Subscribers still need the instance,
            // the version and DatabaseServerInstanceChanged brought up to date.
            OnDatabaseServerInstanceChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Устанавливает фокус на строку ввода имени базы данных для выбранного типа базы.
        /// </summary>
        public void FocusDatabaseNameInput()
        {
            // For SQL Server, the instance field gets focus when it is editable and the name field
            // otherwise; Firebird uses its own name field on a separate page.
            if (GetSelectedDatabaseType() == BfDatabaseType.MsSqlServer)
            {
                if (editInstanceName.Enabled)
                {
                    editInstanceName.Focus();
                }
                else
                {
                    textDatabasename.Focus();
                }
               
            }
            else
            {
                textFirebirdDatabaseName.Focus();
            }
        }

        /// <summary>
        /// Атрибут изменения доступности поля ввода имени пользователя.
        /// </summary>
        public bool UserNameAndPasswordInputEnabled
        {
            // The getter reads true only when both fields are enabled; the setter enables or
            // disables both alike.
            get { return textPassword.Enabled && textUser.Enabled; }
            set { textUser.Enabled = textPassword.Enabled = value; }
        }

        /// <summary>
        /// Атрибут изменения доступности поля выобра версии сервера.
        /// </summary>
        public bool DatabaseVersionSelectEnabled
        {
            get { return comboDatabaseVersion.Enabled; }
            set { comboDatabaseVersion.Enabled = value; }
        }

        /// <summary>
        /// Атрибут изменения доступности поля выбора имени инстанса сервера.
        /// </summary>
        public bool DatabaseInstanceNameEnabled
        {
            get { return editInstanceName.Enabled; }
            set { editInstanceName.Enabled = value; }
        }

        /// <summary>
        /// Атрибут изменения доступности поля ввода имени пользователя.
        /// </summary>
        public bool DatabaseUserInputEnabled { get { return textUser.Enabled; } set { textUser.Enabled = value; } }

        /// <summary>
        /// Атрибут изменения доступности поля ввода пароля пользователя.
        /// </summary>
        public bool DatabasePasswordInputEnabled { get { return textPassword.Enabled; } set { textPassword.Enabled = value; } }

        /// <summary>
        /// Атрибут изменения доступности кнопки Назад.
        /// </summary>
        public bool BackButtonEnabled { get { return wizardControl.SelectedPage.AllowBack; } set { wizardControl.SelectedPage.AllowBack = value; } }

        /// <summary>
        /// Атрибут изменения доступности кнопки Вперед.
        /// </summary>
        public bool NextButtonEnabled { get { return wizardControl.SelectedPage.AllowNext; } set { wizardControl.SelectedPage.AllowNext = value; } }

        /// <summary>
        /// Атрибут изменения доступности кнопки Отмена.
        /// </summary>
        public bool CancelButtonEnabled { get { return wizardControl.SelectedPage.AllowCancel; } set { wizardControl.SelectedPage.AllowCancel = value; } }
        #endregion

        #region методы обработки информации о выборе варианта идентификации при создании базы данных.
        /// <summary>
        /// Возращает выбранный вариант идентификации.
        /// </summary>
        public BfDatabaseAuthType GetSelectedAuthType()
        {
            // The radio values are strings. Any value other than "WindowsAuthentification",
            // including the "SQLAuthetification" item and null, means SQL Server authentication.
            var editedValue = radioAuthetificationType.EditValue as string;
            switch (editedValue)
            {
                case "WindowsAuthentification":
                    return BfDatabaseAuthType.WindowsAuthentification;
                default:
                    return BfDatabaseAuthType.SqlServerAuthentification;
            }
        }
        #endregion

        #region методы обработки информации о выборе варианта идентификации при создании базы данных.
        /// <summary>
        /// Возвращает выбранную версию сервера.
        /// </summary>
        public string GetSelectedDatabaseVersion()
        {   
            var bdSever = comboServerName.EditValue as BfcDatabaseServerItem;
            // The version comes from the selected server item, not from the version combo. A typed
            // server name is a string, so With receives null.
            return  bdSever.With(v => v.Version);
        }

        /// <summary>
        /// Возвращает выбранный пользователем вариант версии сервера.
        /// </summary>
        public string GetUserSpecifiedDatabaseVersion()
        {   
            return comboDatabaseVersion.EditValue as string;
        }

        /// <summary>
        /// Возвращает выбранный пользователем вариант инстанса сервера.
        /// </summary>
        public string GetSelectedDatabaseInstance()
        {
            // Builds the server part of a connection. For example, server "HOST" with instance
            // "SQLEXPRESS" gives "HOST\SQLEXPRESS". With no instance, only "HOST" is returned. A
            // server name typed counts as a server without a known version. It returns an empty
            // string when no server item is selected or typed.
            var editValue = comboServerName.EditValue as BfcDatabaseServerItem ?? (comboServerName.EditValue as string).WithStr(i => new BfcDatabaseServerItem(i, null, null));
            if (editValue == null)
            {
                return string.Empty;
            }

            // Servers with no known version, typed names included, take the instance from the
            // editable field, which OnDatabaseServerInstanceChanged leaves blank for them.
            if(!editValue.IsVersionExist)
            {
                if ((editInstanceName.EditValue as string).IsNullOrEmpty())
                {
                    return  editValue.ServerName;
                }

                return string.Format("{0}\\{1}", editValue.ServerName, editInstanceName.EditValue);
            }

            // Discovered servers use their own instance name. The field was set to it when the
            // server was chosen, and any later edit of the field is ignored here.
            if(editValue.InstanceName.IsNullOrEmpty())
            {
                return editValue.ServerName;
            }
            return string.Format("{0}\\{1}", editValue.ServerName, editValue.InstanceName);
        }

        /// <summary>
        /// Возвращает выбранное имя пользователя.
        /// </summary>
        public string GetSelectedUserName()
        {
            return textUser.EditValue as string;
        }

        /// <summary>
        /// Возвращает имя выбранной базы данных.
        /// </summary>
        public string GetSelectedDatabaseName()
        {
            // The name is read from the field that belongs to the selected type, because SQL
            // Server and Firebird use different pages.
            if (GetSelectedDatabaseType() == BfDatabaseType.MsSqlServer)
            {
                return textDatabasename.EditValue as string;
            }
            return textFirebirdDatabaseName.EditValue as string;
        }


        /// <summary>
        /// Устанавливает имя базы данных.
        /// </summary>
        public void SetSelectedDatabaseName(string val)
        {
            // Both fields get the value so the name survives a change of database type. Each field
            // raises DatabaseNameChanged through the shared handler when its value changes.
            textDatabasename.EditValue = val;
            textFirebirdDatabaseName.EditValue = val;
        }
         
        /// <summary>
        /// Возвращает выбранный пароль пользователя.
        /// </summary>
        public string GetSelectedUserPassword()
        {
            return textPassword.EditValue as string;
        }

        /// <summary>
        /// Возвращает выбранный тип создаваемой базы данных.
        /// </summary>
        public BfDatabaseType GetSelectedDatabaseType()
        {
            // Any value other than "MSSQLServerDatabase", including null, counts as Firebird
            // embedded.
            var editedValue = modeDatabaseType.EditValue as string;

            switch (editedValue)
            {
                case "MSSQLServerDatabase":
                    return BfDatabaseType.MsSqlServer;
                default:
                    return BfDatabaseType.FirebirdEmbedd;
            }
        }

        /// <summary>
        /// Устанавливает выбранный тип создаваемой базы данных.
        /// </summary>
        public void SetSelectedDatabaseType(BfDatabaseType val)
        {
            // Values other than the two known types leave the radio group unchanged.
            switch (val)
            {
                case BfDatabaseType.MsSqlServer:
                    modeDatabaseType.EditValue = "MSSQLServerDatabase";
                    break;
                case BfDatabaseType.FirebirdEmbedd:
                    modeDatabaseType.EditValue = "FirebirdEmbedDatabase";
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Код, созданный конструктором форм.

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Disposes the designer's component container before the base form cleans up its
                // own controls.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout. The Pages order sets the wizard's page sequence, although
        /// Next and Back are handled through ActivePage. The radio and combo items created here
        /// hold the string and number values that the Get methods interpret.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BfcDatabaseWizardForm));
            this.wizardControl = new DevExpress.XtraWizard.WizardControl();
            this.wizardPageWelcome = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.pictureEdit1 = new DevExpress.XtraEditors.PictureEdit();
            this.labelWelcomeText = new DevExpress.XtraEditors.LabelControl();
            this.wizardPageDatabaseOptions = new DevExpress.XtraWizard.WizardPage();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.editInstanceName = new DevExpress.XtraEditors.TextEdit();
            this.radioAuthetificationType = new DevExpress.XtraEditors.RadioGroup();
            this.buttonRefresh = new DevExpress.XtraEditors.SimpleButton();
            this.comboServerName = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this.labelDatabaseName = new DevExpress.XtraEditors.LabelControl();
            this.textDatabasename = new DevExpress.XtraEditors.TextEdit();
            this.comboDatabaseVersion = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this.labelDatabaseVersion = new DevExpress.XtraEditors.LabelControl();
            this.labelPassword = new DevExpress.XtraEditors.LabelControl();
            this.labelUser = new DevExpress.XtraEditors.LabelControl();
            this.textPassword = new DevExpress.XtraEditors.TextEdit();
            this.textUser = new DevExpress.XtraEditors.TextEdit();
            this.labelSelectAuthentificationType = new DevExpress.XtraEditors.LabelControl();
            this.pictureEdit3 = new DevExpress.XtraEditors.PictureEdit();
            this.labelSelectDatabaseServer = new DevExpress.XtraEditors.LabelControl();
            this.wizardPageFinish = new DevExpress.XtraWizard.CompletionWizardPage();
            this.pictureEdit5 = new DevExpress.XtraEditors.PictureEdit();
            this.labelControlFinish = new DevExpress.XtraEditors.LabelControl();
            this.wizardPageDatabaseType = new DevExpress.XtraWizard.WizardPage();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.modeDatabaseType = new DevExpress.XtraEditors.RadioGroup();
            this.pictureEdit2 = new DevExpress.XtraEditors.PictureEdit();
            this.wizardPageDatabaseSummary = new DevExpress.XtraWizard.WizardPage();
            this.labelConnectionString = new DevExpress.XtraEditors.LabelControl();
            this.labelSummaryAuthType = new DevExpress.XtraEditors.LabelControl();
            this.labelSummaryVersion = new DevExpress.XtraEditors.LabelControl();
            this.labelSummaryUser = new DevExpress.XtraEditors.LabelControl();
            this.labelSummaryDatabaseServer = new DevExpress.XtraEditors.LabelControl();
            this.labelSummaryDatabaseName = new DevExpress.XtraEditors.LabelControl();
            this.labelSummaryDatabaseType = new DevExpress.XtraEditors.LabelControl();
            this.labelSelectedServerLabel = new DevExpress.XtraEditors.LabelControl();
            this.pictureEdit4 = new DevExpress.XtraEditors.PictureEdit();
            this.wizardPageFirebirdOptions = new DevExpress.XtraWizard.WizardPage();
            this.textFirebirdDatabaseName = new DevExpress.XtraEditors.TextEdit();
            this.labelEnterFirebirdDatabaseName = new DevExpress.XtraEditors.LabelControl();
            this.pictureEdit6 = new DevExpress.XtraEditors.PictureEdit();
            this.wizardPageSourceKind = new DevExpress.XtraWizard.WizardPage();
            this.labelControl10 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.radioGroupSourceKind = new DevExpress.XtraEditors.RadioGroup();
            this.pictureEdit7 = new DevExpress.XtraEditors.PictureEdit();
            this.wizardPageBackups = new DevExpress.XtraWizard.WizardPage();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            this.panelControlBackups = new DevExpress.XtraEditors.PanelControl();
            this.wizardPageSolutions = new DevExpress.XtraWizard.WizardPage();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.checkedListBoxSolutions = new DevExpress.XtraEditors.CheckedListBoxControl();
            this.pictureEdit8 = new DevExpress.XtraEditors.PictureEdit();
            this.wizardPageDatabaseSelect = new DevExpress.XtraWizard.WizardPage();
            this.panelControlDatabases = new DevExpress.XtraEditors.PanelControl();
            this.labelControl9 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).BeginInit();
            this.wizardControl.SuspendLayout();
            this.wizardPageWelcome.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit1.Properties)).BeginInit();
            this.wizardPageDatabaseOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.editInstanceName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioAuthetificationType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboServerName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textDatabasename.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboDatabaseVersion.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textPassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit3.Properties)).BeginInit();
            this.wizardPageFinish.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit5.Properties)).BeginInit();
            this.wizardPageDatabaseType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.modeDatabaseType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit2.Properties)).BeginInit();
            this.wizardPageDatabaseSummary.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit4.Properties)).BeginInit();
            this.wizardPageFirebirdOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textFirebirdDatabaseName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit6.Properties)).BeginInit();
            this.wizardPageSourceKind.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupSourceKind.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit7.Properties)).BeginInit();
            this.wizardPageBackups.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControlBackups)).BeginInit();
            this.wizardPageSolutions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkedListBoxSolutions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit8.Properties)).BeginInit();
            this.wizardPageDatabaseSelect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControlDatabases)).BeginInit();
            this.SuspendLayout();
            // 
            // wizardControl
            // 
            this.wizardControl.Controls.Add(this.wizardPageWelcome);
            this.wizardControl.Controls.Add(this.wizardPageDatabaseOptions);
            this.wizardControl.Controls.Add(this.wizardPageFinish);
            this.wizardControl.Controls.Add(this.wizardPageDatabaseType);
            this.wizardControl.Controls.Add(this.wizardPageDatabaseSummary);
            this.wizardControl.Controls.Add(this.wizardPageFirebirdOptions);
            this.wizardControl.Controls.Add(this.wizardPageSourceKind);
            this.wizardControl.Controls.Add(this.wizardPageBackups);
            this.wizardControl.Controls.Add(this.wizardPageSolutions);
            this.wizardControl.Controls.Add(this.wizardPageDatabaseSelect);
            this.wizardControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl.ImageLayout = System.Windows.Forms.ImageLayout.Tile;
            this.wizardControl.Location = new System.Drawing.Point(0, 0);
            this.wizardControl.Name = "wizardControl";
            this.wizardControl.NavigationMode = DevExpress.XtraWizard.NavigationMode.Stacked;
            this.wizardControl.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.wizardPageWelcome,
            this.wizardPageSourceKind,
            this.wizardPageBackups,
            this.wizardPageDatabaseSelect,
            this.wizardPageSolutions,
            this.wizardPageDatabaseType,
            this.wizardPageDatabaseOptions,
            this.wizardPageFirebirdOptions,
            this.wizardPageDatabaseSummary,
            this.wizardPageFinish});
            this.wizardControl.Size = new System.Drawing.Size(649, 433);
            this.wizardControl.Text = "Database Creation Wizard";
            this.wizardControl.WizardStyle = DevExpress.XtraWizard.WizardStyle.WizardAero;
            // 
            // wizardPageWelcome
            // 
            this.wizardPageWelcome.Controls.Add(this.pictureEdit1);
            this.wizardPageWelcome.Controls.Add(this.labelWelcomeText);
            this.wizardPageWelcome.Name = "wizardPageWelcome";
            this.wizardPageWelcome.Size = new System.Drawing.Size(589, 271);
            this.wizardPageWelcome.Text = "Welcome to Database Creation Wizard!";
            // 
            // pictureEdit1
            // 
            this.pictureEdit1.EditValue = Properties.Resources.CQS_ServerWizard35;
            this.pictureEdit1.Location = new System.Drawing.Point(8, 9);
            this.pictureEdit1.Name = "pictureEdit1";
            this.pictureEdit1.Size = new System.Drawing.Size(138, 250);
            this.pictureEdit1.TabIndex = 2;
            // 
            // labelWelcomeText
            // 
            this.labelWelcomeText.AllowHtmlString = true;
            this.labelWelcomeText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelWelcomeText.Location = new System.Drawing.Point(160, 18);
            this.labelWelcomeText.Name = "labelWelcomeText";
            this.labelWelcomeText.Size = new System.Drawing.Size(339, 84);
            this.labelWelcomeText.TabIndex = 3;
            this.labelWelcomeText.Text = "This wizard will help you create a database of required type in three different ways: \r\n\r\n1. Create a brand new database\r\n2. Create a database from backup\r\n3. Create a copy of the database\r\n";
            // 
            // wizardPageDatabaseOptions
            // 
            this.wizardPageDatabaseOptions.Controls.Add(this.labelControl1);
            this.wizardPageDatabaseOptions.Controls.Add(this.editInstanceName);
            this.wizardPageDatabaseOptions.Controls.Add(this.radioAuthetificationType);
            this.wizardPageDatabaseOptions.Controls.Add(this.buttonRefresh);
            this.wizardPageDatabaseOptions.Controls.Add(this.comboServerName);
            this.wizardPageDatabaseOptions.Controls.Add(this.labelDatabaseName);
            this.wizardPageDatabaseOptions.Controls.Add(this.textDatabasename);
            this.wizardPageDatabaseOptions.Controls.Add(this.comboDatabaseVersion);
            this.wizardPageDatabaseOptions.Controls.Add(this.labelDatabaseVersion);
            this.wizardPageDatabaseOptions.Controls.Add(this.labelPassword);
            this.wizardPageDatabaseOptions.Controls.Add(this.labelUser);
            this.wizardPageDatabaseOptions.Controls.Add(this.textPassword);
            this.wizardPageDatabaseOptions.Controls.Add(this.textUser);
            this.wizardPageDatabaseOptions.Controls.Add(this.labelSelectAuthentificationType);
            this.wizardPageDatabaseOptions.Controls.Add(this.pictureEdit3);
            this.wizardPageDatabaseOptions.Controls.Add(this.labelSelectDatabaseServer);
            this.wizardPageDatabaseOptions.Name = "wizardPageDatabaseOptions";
            this.wizardPageDatabaseOptions.Size = new System.Drawing.Size(589, 271);
            this.wizardPageDatabaseOptions.Text = "Choose server settings";
            // 
            // labelControl1
            // 
            this.labelControl1.AllowHtmlString = true;
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl1.Location = new System.Drawing.Point(172, 52);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(96, 14);
            this.labelControl1.TabIndex = 19;
            this.labelControl1.Text = "Instance name:";
            // 
            // editInstanceName
            // 
            this.editInstanceName.EditValue = "";
            this.editInstanceName.Location = new System.Drawing.Point(172, 72);
            this.editInstanceName.Name = "editInstanceName";
            this.editInstanceName.Size = new System.Drawing.Size(216, 20);
            this.editInstanceName.TabIndex = 2;
            // 
            // radioAuthetificationType
            // 
            this.radioAuthetificationType.Location = new System.Drawing.Point(174, 166);
            this.radioAuthetificationType.Name = "radioAuthetificationType";
            this.radioAuthetificationType.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioAuthetificationType.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("WindowsAuthentification", "Windows Authentication"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("SQLAuthetification", "SQL Server Authentication")});
            this.radioAuthetificationType.Size = new System.Drawing.Size(226, 47);
            this.radioAuthetificationType.TabIndex = 5;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(486, 19);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(75, 23);
            this.buttonRefresh.TabIndex = 1;
            this.buttonRefresh.Text = "Refresh";
            // 
            // comboServerName
            // 
            this.comboServerName.Location = new System.Drawing.Point(173, 22);
            this.comboServerName.Name = "comboServerName";
            this.comboServerName.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            this.comboServerName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboServerName.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Windows", 0, -1),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Sql Server", 1, -1)});
            this.comboServerName.Size = new System.Drawing.Size(307, 20);
            this.comboServerName.TabIndex = 0;
            // 
            // labelDatabaseName
            // 
            this.labelDatabaseName.AllowHtmlString = true;
            this.labelDatabaseName.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelDatabaseName.Location = new System.Drawing.Point(172, 101);
            this.labelDatabaseName.Name = "labelDatabaseName";
            this.labelDatabaseName.Size = new System.Drawing.Size(144, 14);
            this.labelDatabaseName.TabIndex = 17;
            this.labelDatabaseName.Text = "Database name:";
            // 
            // textDatabasename
            // 
            this.textDatabasename.EditValue = "";
            this.textDatabasename.Location = new System.Drawing.Point(172, 121);
            this.textDatabasename.Name = "textDatabasename";
            this.textDatabasename.Properties.Mask.EditMask = "[a-zA-Z][0-9a-zA-Z_]*";
            this.textDatabasename.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.textDatabasename.Properties.MaxLength = 30;
            this.textDatabasename.Size = new System.Drawing.Size(389, 20);
            this.textDatabasename.TabIndex = 4;
            // 
            // comboDatabaseVersion
            // 
            this.comboDatabaseVersion.Location = new System.Drawing.Point(394, 72);
            this.comboDatabaseVersion.Name = "comboDatabaseVersion";
            this.comboDatabaseVersion.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboDatabaseVersion.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("SQL Server 2005", "9.0.0.0", -1),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("SQL Server 2008", "10.0.0.0", -1),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("SQL Server 2012", "11.0.0.0", -1)});
            this.comboDatabaseVersion.Size = new System.Drawing.Size(167, 20);
            this.comboDatabaseVersion.TabIndex = 3;
            // 
            // labelDatabaseVersion
            // 
            this.labelDatabaseVersion.AllowHtmlString = true;
            this.labelDatabaseVersion.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelDatabaseVersion.Location = new System.Drawing.Point(394, 52);
            this.labelDatabaseVersion.Name = "labelDatabaseVersion";
            this.labelDatabaseVersion.Size = new System.Drawing.Size(62, 14);
            this.labelDatabaseVersion.TabIndex = 14;
            this.labelDatabaseVersion.Text = "Version:";
            // 
            // labelPassword
            // 
            this.labelPassword.AllowHtmlString = true;
            this.labelPassword.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelPassword.Location = new System.Drawing.Point(217, 248);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(62, 14);
            this.labelPassword.TabIndex = 12;
            this.labelPassword.Text = "Password:";
            // 
            // labelUser
            // 
            this.labelUser.AllowHtmlString = true;
            this.labelUser.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelUser.Location = new System.Drawing.Point(217, 222);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(62, 14);
            this.labelUser.TabIndex = 11;
            this.labelUser.Text = "User name:";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(285, 245);
            this.textPassword.Name = "textPassword";
            this.textPassword.Properties.PasswordChar = '●';
            this.textPassword.Size = new System.Drawing.Size(225, 20);
            this.textPassword.TabIndex = 7;
            // 
            // textUser
            // 
            this.textUser.Location = new System.Drawing.Point(285, 219);
            this.textUser.Name = "textUser";
            this.textUser.Size = new System.Drawing.Size(225, 20);
            this.textUser.TabIndex = 6;
            // 
            // labelSelectAuthentificationType
            // 
            this.labelSelectAuthentificationType.AllowHtmlString = true;
            this.labelSelectAuthentificationType.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelSelectAuthentificationType.Location = new System.Drawing.Point(174, 146);
            this.labelSelectAuthentificationType.Name = "labelSelectAuthentificationType";
            this.labelSelectAuthentificationType.Size = new System.Drawing.Size(339, 14);
            this.labelSelectAuthentificationType.TabIndex = 8;
            this.labelSelectAuthentificationType.Text = "Authentication:  ";
            // 
            // pictureEdit3
            // 
            this.pictureEdit3.EditValue = Properties.Resources.CQS_ServerWizard35;
            this.pictureEdit3.Location = new System.Drawing.Point(8, 9);
            this.pictureEdit3.Name = "pictureEdit3";
            this.pictureEdit3.Size = new System.Drawing.Size(138, 250);
            this.pictureEdit3.TabIndex = 4;
            // 
            // labelSelectDatabaseServer
            // 
            this.labelSelectDatabaseServer.AllowHtmlString = true;
            this.labelSelectDatabaseServer.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelSelectDatabaseServer.Location = new System.Drawing.Point(173, 2);
            this.labelSelectDatabaseServer.Name = "labelSelectDatabaseServer";
            this.labelSelectDatabaseServer.Size = new System.Drawing.Size(339, 14);
            this.labelSelectDatabaseServer.TabIndex = 6;
            this.labelSelectDatabaseServer.Text = "Server name:";
            // 
            // wizardPageFinish
            // 
            this.wizardPageFinish.Controls.Add(this.pictureEdit5);
            this.wizardPageFinish.Controls.Add(this.labelControlFinish);
            this.wizardPageFinish.Name = "wizardPageFinish";
            this.wizardPageFinish.Size = new System.Drawing.Size(589, 271);
            this.wizardPageFinish.Text = "Congratulations!";
            // 
            // pictureEdit5
            // 
            this.pictureEdit5.EditValue = Properties.Resources.CQS_ServerWizard35;
            this.pictureEdit5.Location = new System.Drawing.Point(8, 9);
            this.pictureEdit5.Name = "pictureEdit5";
            this.pictureEdit5.Size = new System.Drawing.Size(138, 250);
            this.pictureEdit5.TabIndex = 4;
            // 
            // labelControlFinish
            // 
            this.labelControlFinish.AllowHtmlString = true;
            this.labelControlFinish.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControlFinish.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.labelControlFinish.Location = new System.Drawing.Point(162, 18);
            this.labelControlFinish.Name = "labelControlFinish";
            this.labelControlFinish.Size = new System.Drawing.Size(339, 14);
            this.labelControlFinish.TabIndex = 6;
            this.labelControlFinish.Text = "Database has been successfully created. ";
            // 
            // wizardPageDatabaseType
            // 
            this.wizardPageDatabaseType.Controls.Add(this.labelControl4);
            this.wizardPageDatabaseType.Controls.Add(this.labelControl3);
            this.wizardPageDatabaseType.Controls.Add(this.modeDatabaseType);
            this.wizardPageDatabaseType.Controls.Add(this.pictureEdit2);
            this.wizardPageDatabaseType.DescriptionText = "Database type page";
            this.wizardPageDatabaseType.Name = "wizardPageDatabaseType";
            this.wizardPageDatabaseType.Size = new System.Drawing.Size(589, 271);
            this.wizardPageDatabaseType.Text = "Choose the database type";
            // 
            // labelControl4
            // 
            this.labelControl4.AllowHtmlString = true;
            this.labelControl4.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl4.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.labelControl4.Location = new System.Drawing.Point(166, 175);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(349, 28);
            this.labelControl4.TabIndex = 15;
            this.labelControl4.Text = "Requires installation of MS SQL Server or free MS SQL Server Express edition (recommended for better performance).\r\n";
            // 
            // labelControl3
            // 
            this.labelControl3.AllowHtmlString = true;
            this.labelControl3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl3.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.labelControl3.Location = new System.Drawing.Point(166, 55);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(349, 84);
            this.labelControl3.TabIndex = 16;
            this.labelControl3.Text = resources.GetString("labelControl3.Text");
            // 
            // modeDatabaseType
            // 
            this.modeDatabaseType.EditValue = "FirebirdEmbedDatabase";
            this.modeDatabaseType.Location = new System.Drawing.Point(151, -24);
            this.modeDatabaseType.Name = "modeDatabaseType";
            this.modeDatabaseType.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.modeDatabaseType.Properties.Appearance.Options.UseFont = true;
            this.modeDatabaseType.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.modeDatabaseType.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("FirebirdEmbedDatabase", "Firebird Embedded Server"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("MSSQLServerDatabase", "Microsoft SQL Server")});
            this.modeDatabaseType.Size = new System.Drawing.Size(364, 256);
            this.modeDatabaseType.TabIndex = 4;
            // 
            // pictureEdit2
            // 
            this.pictureEdit2.EditValue = Properties.Resources.CQS_ServerWizard35;
            this.pictureEdit2.Location = new System.Drawing.Point(8, 9);
            this.pictureEdit2.Name = "pictureEdit2";
            this.pictureEdit2.Size = new System.Drawing.Size(138, 250);
            this.pictureEdit2.TabIndex = 3;
            // 
            // wizardPageDatabaseSummary
            // 
            this.wizardPageDatabaseSummary.Controls.Add(this.labelConnectionString);
            this.wizardPageDatabaseSummary.Controls.Add(this.labelSummaryAuthType);
            this.wizardPageDatabaseSummary.Controls.Add(this.labelSummaryVersion);
            this.wizardPageDatabaseSummary.Controls.Add(this.labelSummaryUser);
            this.wizardPageDatabaseSummary.Controls.Add(this.labelSummaryDatabaseServer);
            this.wizardPageDatabaseSummary.Controls.Add(this.labelSummaryDatabaseName);
            this.wizardPageDatabaseSummary.Controls.Add(this.labelSummaryDatabaseType);
            this.wizardPageDatabaseSummary.Controls.Add(this.labelSelectedServerLabel);
            this.wizardPageDatabaseSummary.Controls.Add(this.pictureEdit4);
            this.wizardPageDatabaseSummary.Name = "wizardPageDatabaseSummary";
            this.wizardPageDatabaseSummary.Size = new System.Drawing.Size(589, 271);
            this.wizardPageDatabaseSummary.Text = "Check the settings";
            // 
            // labelConnectionString
            // 
            this.labelConnectionString.AllowHtmlString = true;
            this.labelConnectionString.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.labelConnectionString.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelConnectionString.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelConnectionString.Location = new System.Drawing.Point(151, 213);
            this.labelConnectionString.Name = "labelConnectionString";
            this.labelConnectionString.Size = new System.Drawing.Size(360, 55);
            this.labelConnectionString.TabIndex = 11;
            this.labelConnectionString.Text = "[ConnectionString]";
            // 
            // labelSummaryAuthType
            // 
            this.labelSummaryAuthType.AllowHtmlString = true;
            this.labelSummaryAuthType.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelSummaryAuthType.Location = new System.Drawing.Point(151, 133);
            this.labelSummaryAuthType.Name = "labelSummaryAuthType";
            this.labelSummaryAuthType.Size = new System.Drawing.Size(361, 21);
            this.labelSummaryAuthType.TabIndex = 10;
            this.labelSummaryAuthType.Text = "[DatabaseAuth]";
            // 
            // labelSummaryVersion
            // 
            this.labelSummaryVersion.AllowHtmlString = true;
            this.labelSummaryVersion.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelSummaryVersion.Location = new System.Drawing.Point(151, 160);
            this.labelSummaryVersion.Name = "labelSummaryVersion";
            this.labelSummaryVersion.Size = new System.Drawing.Size(361, 21);
            this.labelSummaryVersion.TabIndex = 9;
            this.labelSummaryVersion.Text = "[DatabaseVesion]";
            // 
            // labelSummaryUser
            // 
            this.labelSummaryUser.AllowHtmlString = true;
            this.labelSummaryUser.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelSummaryUser.Location = new System.Drawing.Point(151, 187);
            this.labelSummaryUser.Name = "labelSummaryUser";
            this.labelSummaryUser.Size = new System.Drawing.Size(361, 21);
            this.labelSummaryUser.TabIndex = 9;
            this.labelSummaryUser.Text = "[DatabaseUser]";
            // 
            // labelSummaryDatabaseServer
            // 
            this.labelSummaryDatabaseServer.AllowHtmlString = true;
            this.labelSummaryDatabaseServer.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelSummaryDatabaseServer.Location = new System.Drawing.Point(151, 106);
            this.labelSummaryDatabaseServer.Name = "labelSummaryDatabaseServer";
            this.labelSummaryDatabaseServer.Size = new System.Drawing.Size(361, 21);
            this.labelSummaryDatabaseServer.TabIndex = 9;
            this.labelSummaryDatabaseServer.Text = "[DatabaseServer]";
            // 
            // labelSummaryDatabaseName
            // 
            this.labelSummaryDatabaseName.AllowHtmlString = true;
            this.labelSummaryDatabaseName.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelSummaryDatabaseName.Location = new System.Drawing.Point(151, 71);
            this.labelSummaryDatabaseName.Name = "labelSummaryDatabaseName";
            this.labelSummaryDatabaseName.Size = new System.Drawing.Size(361, 30);
            this.labelSummaryDatabaseName.TabIndex = 9;
            this.labelSummaryDatabaseName.Text = "[DatabaseName]";
            // 
            // labelSummaryDatabaseType
            // 
            this.labelSummaryDatabaseType.AllowHtmlString = true;
            this.labelSummaryDatabaseType.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelSummaryDatabaseType.Location = new System.Drawing.Point(151, 44);
            this.labelSummaryDatabaseType.Name = "labelSummaryDatabaseType";
            this.labelSummaryDatabaseType.Size = new System.Drawing.Size(361, 21);
            this.labelSummaryDatabaseType.TabIndex = 9;
            this.labelSummaryDatabaseType.Text = "[DatabaseType]";
            // 
            // labelSelectedServerLabel
            // 
            this.labelSelectedServerLabel.AllowHtmlString = true;
            this.labelSelectedServerLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelSelectedServerLabel.Location = new System.Drawing.Point(151, 3);
            this.labelSelectedServerLabel.Name = "labelSelectedServerLabel";
            this.labelSelectedServerLabel.Size = new System.Drawing.Size(361, 36);
            this.labelSelectedServerLabel.TabIndex = 7;
            this.labelSelectedServerLabel.Text = "Wizard will connect and register specified database. Please check that database options are correct:";
            // 
            // pictureEdit4
            // 
            this.pictureEdit4.EditValue = Properties.Resources.CQS_ServerWizard35;
            this.pictureEdit4.Location = new System.Drawing.Point(8, 9);
            this.pictureEdit4.Name = "pictureEdit4";
            this.pictureEdit4.Size = new System.Drawing.Size(138, 250);
            this.pictureEdit4.TabIndex = 6;
            // 
            // wizardPageFirebirdOptions
            // 
            this.wizardPageFirebirdOptions.Controls.Add(this.textFirebirdDatabaseName);
            this.wizardPageFirebirdOptions.Controls.Add(this.labelEnterFirebirdDatabaseName);
            this.wizardPageFirebirdOptions.Controls.Add(this.pictureEdit6);
            this.wizardPageFirebirdOptions.Name = "wizardPageFirebirdOptions";
            this.wizardPageFirebirdOptions.Size = new System.Drawing.Size(589, 271);
            this.wizardPageFirebirdOptions.Text = "Enter database name";
            // 
            // textFirebirdDatabaseName
            // 
            this.textFirebirdDatabaseName.Location = new System.Drawing.Point(158, 29);
            this.textFirebirdDatabaseName.Name = "textFirebirdDatabaseName";
            this.textFirebirdDatabaseName.Properties.Mask.EditMask = "[a-zA-Z][0-9a-zA-Z_]*";
            this.textFirebirdDatabaseName.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.textFirebirdDatabaseName.Properties.MaxLength = 30;
            this.textFirebirdDatabaseName.Size = new System.Drawing.Size(403, 20);
            this.textFirebirdDatabaseName.TabIndex = 9;
            // 
            // labelEnterFirebirdDatabaseName
            // 
            this.labelEnterFirebirdDatabaseName.AllowHtmlString = true;
            this.labelEnterFirebirdDatabaseName.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelEnterFirebirdDatabaseName.Location = new System.Drawing.Point(158, 9);
            this.labelEnterFirebirdDatabaseName.Name = "labelEnterFirebirdDatabaseName";
            this.labelEnterFirebirdDatabaseName.Size = new System.Drawing.Size(339, 14);
            this.labelEnterFirebirdDatabaseName.TabIndex = 7;
            this.labelEnterFirebirdDatabaseName.Text = "Database name:";
            // 
            // pictureEdit6
            // 
            this.pictureEdit6.EditValue = Properties.Resources.CQS_ServerWizard35;
            this.pictureEdit6.Location = new System.Drawing.Point(8, 9);
            this.pictureEdit6.Name = "pictureEdit6";
            this.pictureEdit6.Size = new System.Drawing.Size(138, 250);
            this.pictureEdit6.TabIndex = 5;
            // 
            // wizardPageSourceKind
            // 
            this.wizardPageSourceKind.Controls.Add(this.labelControl10);
            this.wizardPageSourceKind.Controls.Add(this.labelControl7);
            this.wizardPageSourceKind.Controls.Add(this.labelControl2);
            this.wizardPageSourceKind.Controls.Add(this.labelControl5);
            this.wizardPageSourceKind.Controls.Add(this.radioGroupSourceKind);
            this.wizardPageSourceKind.Controls.Add(this.pictureEdit7);
            this.wizardPageSourceKind.Name = "wizardPageSourceKind";
            this.wizardPageSourceKind.Size = new System.Drawing.Size(589, 271);
            this.wizardPageSourceKind.Text = "Choose the way to create a database";
            // 
            // labelControl10
            // 
            this.labelControl10.AllowHtmlString = true;
            this.labelControl10.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl10.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.labelControl10.Location = new System.Drawing.Point(176, 245);
            this.labelControl10.Name = "labelControl10";
            this.labelControl10.Size = new System.Drawing.Size(370, 14);
            this.labelControl10.TabIndex = 22;
            this.labelControl10.Text = "You will create a database with the same structure as in original database";
            // 
            // labelControl7
            // 
            this.labelControl7.AllowHtmlString = true;
            this.labelControl7.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl7.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.labelControl7.Location = new System.Drawing.Point(176, 179);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(349, 14);
            this.labelControl7.TabIndex = 21;
            this.labelControl7.Text = "You will create a database with the same data as in original database\r\n";
            // 
            // labelControl2
            // 
            this.labelControl2.AllowHtmlString = true;
            this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.labelControl2.Location = new System.Drawing.Point(176, 114);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(349, 14);
            this.labelControl2.TabIndex = 19;
            this.labelControl2.Text = "You will create a database with data saved in the backup file\r\n";
            // 
            // labelControl5
            // 
            this.labelControl5.AllowHtmlString = true;
            this.labelControl5.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl5.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.labelControl5.Location = new System.Drawing.Point(176, 46);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(349, 14);
            this.labelControl5.TabIndex = 20;
            this.labelControl5.Text = "You will create a database with no data\r\n";
            // 
            // radioGroupSourceKind
            // 
            this.radioGroupSourceKind.Location = new System.Drawing.Point(152, 0);
            this.radioGroupSourceKind.Name = "radioGroupSourceKind";
            this.radioGroupSourceKind.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.radioGroupSourceKind.Properties.Appearance.Options.UseFont = true;
            this.radioGroupSourceKind.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioGroupSourceKind.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(1, "Create a new blank database"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(2, "Create a new database by restoring a backup file "),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(3, "Create a new database by copying an existing database"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(4L, "Create a new database by copying the structure of an existing database")});
            this.radioGroupSourceKind.Size = new System.Drawing.Size(434, 268);
            this.radioGroupSourceKind.TabIndex = 18;
            // 
            // pictureEdit7
            // 
            this.pictureEdit7.EditValue = Properties.Resources.CQS_ServerWizard35;
            this.pictureEdit7.Location = new System.Drawing.Point(8, 9);
            this.pictureEdit7.Name = "pictureEdit7";
            this.pictureEdit7.Size = new System.Drawing.Size(138, 250);
            this.pictureEdit7.TabIndex = 17;
            // 
            // wizardPageBackups
            // 
            this.wizardPageBackups.Controls.Add(this.labelControl8);
            this.wizardPageBackups.Controls.Add(this.panelControlBackups);
            this.wizardPageBackups.Name = "wizardPageBackups";
            this.wizardPageBackups.Size = new System.Drawing.Size(589, 271);
            this.wizardPageBackups.Text = "Choose the backup to restore";
            // 
            // labelControl8
            // 
            this.labelControl8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl8.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl8.Location = new System.Drawing.Point(4, 4);
            this.labelControl8.Name = "labelControl8";
            this.labelControl8.Size = new System.Drawing.Size(582, 27);
            this.labelControl8.TabIndex = 1;
            this.labelControl8.Text = "Select a backup file from the list below:\r\n(If there is no required backup file in the list, you can upload it to the server) \r\n";
            // 
            // panelControlBackups
            // 
            this.panelControlBackups.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelControlBackups.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControlBackups.Location = new System.Drawing.Point(0, 37);
            this.panelControlBackups.Name = "panelControlBackups";
            this.panelControlBackups.Size = new System.Drawing.Size(589, 234);
            this.panelControlBackups.TabIndex = 0;
            // 
            // wizardPageSolutions
            // 
            this.wizardPageSolutions.Controls.Add(this.labelControl6);
            this.wizardPageSolutions.Controls.Add(this.checkedListBoxSolutions);
            this.wizardPageSolutions.Controls.Add(this.pictureEdit8);
            this.wizardPageSolutions.Name = "wizardPageSolutions";
            this.wizardPageSolutions.Size = new System.Drawing.Size(589, 271);
            this.wizardPageSolutions.Text = "Choose database solutions";
            // 
            // labelControl6
            // 
            this.labelControl6.Location = new System.Drawing.Point(157, 9);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(346, 13);
            this.labelControl6.TabIndex = 20;
            this.labelControl6.Text = "Check solutions you want to include to the database from the list below:";
            // 
            // checkedListBoxSolutions
            // 
            this.checkedListBoxSolutions.CheckOnClick = true;
            this.checkedListBoxSolutions.Location = new System.Drawing.Point(157, 28);
            this.checkedListBoxSolutions.Name = "checkedListBoxSolutions";
            this.checkedListBoxSolutions.Size = new System.Drawing.Size(404, 231);
            this.checkedListBoxSolutions.TabIndex = 19;
            // 
            // pictureEdit8
            // 
            this.pictureEdit8.EditValue = Properties.Resources.CQS_ServerWizard35;
            this.pictureEdit8.Location = new System.Drawing.Point(8, 9);
            this.pictureEdit8.Name = "pictureEdit8";
            this.pictureEdit8.Size = new System.Drawing.Size(138, 250);
            this.pictureEdit8.TabIndex = 18;
            // 
            // wizardPageDatabaseSelect
            // 
            this.wizardPageDatabaseSelect.Controls.Add(this.panelControlDatabases);
            this.wizardPageDatabaseSelect.Controls.Add(this.labelControl9);
            this.wizardPageDatabaseSelect.Name = "wizardPageDatabaseSelect";
            this.wizardPageDatabaseSelect.Size = new System.Drawing.Size(589, 271);
            this.wizardPageDatabaseSelect.Text = "Choose the database to copy";
            // 
            // panelControlDatabases
            // 
            this.panelControlDatabases.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelControlDatabases.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControlDatabases.Location = new System.Drawing.Point(0, 23);
            this.panelControlDatabases.Name = "panelControlDatabases";
            this.panelControlDatabases.Size = new System.Drawing.Size(589, 248);
            this.panelControlDatabases.TabIndex = 1;
            // 
            // labelControl9
            // 
            this.labelControl9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl9.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl9.Location = new System.Drawing.Point(4, 4);
            this.labelControl9.Name = "labelControl9";
            this.labelControl9.Size = new System.Drawing.Size(582, 13);
            this.labelControl9.TabIndex = 0;
            this.labelControl9.Text = "Select a database from the list below:";
            // 
            // BfcDatabaseWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(649, 433);
            this.Controls.Add(this.wizardControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BfcDatabaseWizardForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Wizard";
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).EndInit();
            this.wizardControl.ResumeLayout(false);
            this.wizardPageWelcome.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit1.Properties)).EndInit();
            this.wizardPageDatabaseOptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.editInstanceName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioAuthetificationType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboServerName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textDatabasename.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboDatabaseVersion.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textPassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit3.Properties)).EndInit();
            this.wizardPageFinish.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit5.Properties)).EndInit();
            this.wizardPageDatabaseType.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.modeDatabaseType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit2.Properties)).EndInit();
            this.wizardPageDatabaseSummary.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit4.Properties)).EndInit();
            this.wizardPageFirebirdOptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.textFirebirdDatabaseName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit6.Properties)).EndInit();
            this.wizardPageSourceKind.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupSourceKind.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit7.Properties)).EndInit();
            this.wizardPageBackups.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControlBackups)).EndInit();
            this.wizardPageSolutions.ResumeLayout(false);
            this.wizardPageSolutions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkedListBoxSolutions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit8.Properties)).EndInit();
            this.wizardPageDatabaseSelect.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControlDatabases)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Controls created by InitializeComponent. The page fields are the targets that
        /// SetActivePage maps the BfDatabaseWizardPage values onto.
        /// </summary>
        private DevExpress.XtraWizard.WizardControl wizardControl;
        private DevExpress.XtraWizard.WelcomeWizardPage wizardPageWelcome;
        private DevExpress.XtraWizard.WizardPage wizardPageDatabaseOptions;
        private DevExpress.XtraWizard.CompletionWizardPage wizardPageFinish;
        private DevExpress.XtraWizard.WizardPage wizardPageDatabaseType;
        private DevExpress.XtraEditors.LabelControl labelWelcomeText;
        private DevExpress.XtraEditors.PictureEdit pictureEdit1;
        private DevExpress.XtraEditors.PictureEdit pictureEdit2;
        private DevExpress.XtraEditors.RadioGroup modeDatabaseType;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.PictureEdit pictureEdit3;
        private DevExpress.XtraEditors.LabelControl labelSelectDatabaseServer;
        private DevExpress.XtraWizard.WizardPage wizardPageDatabaseSummary;
        private DevExpress.XtraEditors.LabelControl labelSelectedServerLabel;
        private DevExpress.XtraEditors.PictureEdit pictureEdit4;
        private DevExpress.XtraEditors.PictureEdit pictureEdit5;
        private DevExpress.XtraEditors.LabelControl labelControlFinish;
        private DevExpress.XtraEditors.LabelControl labelSelectAuthentificationType;
        private DevExpress.XtraEditors.LabelControl labelPassword;
        private DevExpress.XtraEditors.LabelControl labelUser;
        private DevExpress.XtraEditors.TextEdit textPassword;
        private DevExpress.XtraEditors.TextEdit textUser;
        private DevExpress.XtraEditors.ImageComboBoxEdit comboDatabaseVersion;
        private DevExpress.XtraEditors.LabelControl labelDatabaseVersion;
        private DevExpress.XtraEditors.LabelControl labelDatabaseName;
        private DevExpress.XtraEditors.TextEdit textDatabasename;
        private DevExpress.XtraWizard.WizardPage wizardPageFirebirdOptions;
        private DevExpress.XtraEditors.LabelControl labelEnterFirebirdDatabaseName;
        private DevExpress.XtraEditors.PictureEdit pictureEdit6;
        private DevExpress.XtraEditors.SimpleButton buttonRefresh;
        /// <summary>
        /// Holds BfcDatabaseServerItem values from FillDatabaseServersList, or a plain string when
        /// the user types a server name.
        /// </summary>
        private DevExpress.XtraEditors.ImageComboBoxEdit comboServerName;
        private DevExpress.XtraEditors.RadioGroup radioAuthetificationType;
        private DevExpress.XtraEditors.TextEdit textFirebirdDatabaseName;
        private DevExpress.XtraEditors.LabelControl labelSummaryVersion;
        private DevExpress.XtraEditors.LabelControl labelSummaryUser;
        private DevExpress.XtraEditors.LabelControl labelSummaryDatabaseServer;
        private DevExpress.XtraEditors.LabelControl labelSummaryDatabaseName;
        private DevExpress.XtraEditors.LabelControl labelSummaryDatabaseType;
        private DevExpress.XtraEditors.LabelControl labelSummaryAuthType;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.TextEdit editInstanceName;
        private DevExpress.XtraEditors.LabelControl labelConnectionString;
        private DevExpress.XtraWizard.WizardPage wizardPageSourceKind;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        /// <summary>
        /// Items 1, 2 and 3 hold int values and item 4 holds a long; GetDbSourceKind and
        /// IsCopyStructOnly rely on this.
        /// </summary>
        private DevExpress.XtraEditors.RadioGroup radioGroupSourceKind;
        private DevExpress.XtraEditors.PictureEdit pictureEdit7;
        private DevExpress.XtraWizard.WizardPage wizardPageBackups;
        private DevExpress.XtraWizard.WizardPage wizardPageSolutions;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        /// <summary>
        /// Filled by Initialize with flag values; its check states are what GetDbSolutionFlags adds
        /// up.
        /// </summary>
        private DevExpress.XtraEditors.CheckedListBoxControl checkedListBoxSolutions;
        private DevExpress.XtraEditors.PictureEdit pictureEdit8;
        private DevExpress.XtraWizard.WizardPage wizardPageDatabaseSelect;
        private DevExpress.XtraEditors.LabelControl labelControl7;
        private DevExpress.XtraEditors.LabelControl labelControl8;
        private DevExpress.XtraEditors.PanelControl panelControlBackups;
        private DevExpress.XtraEditors.PanelControl panelControlDatabases;
        private DevExpress.XtraEditors.LabelControl labelControl9;
        private DevExpress.XtraEditors.LabelControl labelControl10;

        #endregion
    }
}
