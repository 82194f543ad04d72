/*
 * A passive view of the connection wizard. It builds its five DevExpress wizard pages in code and
 * turns the wizard's Next, Back and Finish buttons into plain events. The wizard control is never
 * allowed to move or close by itself. The controller reads and writes the page state through the
 * IBfcWizardForm properties. Setting ActivePage records the page being left on a stack, and
 * MovePreviousPage walks back along it. The dialog ends with OK only through Close, and with
 * Cancel through the wizard's Cancel button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Dtl;
using Allalio.Components;

namespace Allalio.Bf.Client.App.Wizard
{
	/// <summary>
	/// The connection wizard window: the pages Welcome, ServerSearchMode, ServerChoice,
	/// DatabaseChoice and Finish. It only shows and reports; BfcWizardFormController decides
	/// which page comes next.
	/// </summary>
	public class BfcWizardForm : DevExpress.XtraEditors.XtraForm, IBfcWizardForm
	{
		/// <summary>
		/// Set by Ninject property injection; ProcessButtonClick uses it to show errors from button
		/// handlers.
		/// </summary>
		[Inject]
		public IMvcMessagingService MessagingService { get; set; }

		/// <summary>
		/// Filled once in InitializeComponent; ShowPage looks pages up here, so a BfcWizardPage
		/// value that was never added throws KeyNotFoundException when shown.
		/// </summary>
		private readonly Dictionary<BfcWizardPage, DevExpress.XtraWizard.BaseWizardPage> pages = new Dictionary<BfcWizardPage, DevExpress.XtraWizard.BaseWizardPage>();
		/// <summary>
		/// Pages shown before the active one, so Back returns along the path actually taken.
		/// </summary>
		private readonly Stack<BfcWizardPage> visitedPages = new Stack<BfcWizardPage>();
		/// <summary>
		/// Only ShowPage writes this field, so it always names the page the wizard control shows.
		/// </summary>
		private BfcWizardPage activePage;
		/// <summary>
		/// True while a button handler runs; a click that arrives meanwhile is ignored.
		/// </summary>
		private bool isProcessedButtonClick;

		private DevExpress.XtraWizard.WizardControl wizardControl;
		private RadioButton radioLocalServer;
		private RadioButton radioAutoSearch;
		private RadioButton radioInputServer;
		private DevExpress.XtraEditors.ComboBoxEdit comboServerAddress;
		private ListBox listServers;
		private ListBox listDatabases;
		private DevExpress.XtraEditors.LabelControl labelDatabaseServer;
		private DevExpress.XtraEditors.LabelControl labelFinish;
		private CheckBox checkSaveSettings;

		public BfcWizardForm()
		{
			// Must run first: the handlers below subscribe to controls it creates.
			InitializeComponent();
			Icon = AllalioAppKernel.MainIcon;
			Text = AllalioAppKernel.BaseCaption;
			wizardControl.NextClick += wizardControl_NextClick;
			wizardControl.PrevClick += wizardControl_PrevClick;
			wizardControl.FinishClick += wizardControl_FinishClick;
			wizardControl.CancelClick += wizardControl_CancelClick;
			radioLocalServer.CheckedChanged += OnServerSearchModeChanged;
			radioAutoSearch.CheckedChanged += OnServerSearchModeChanged;
			radioInputServer.CheckedChanged += OnServerSearchModeChanged;
			// Every edit of the address box raises InputServerNameChanged, not only on leaving the
			// box.
			comboServerAddress.EditValueChanged += (s, e) => Raise(InputServerNameChanged);
			ActivePage = BfcWizardPage.Welcome;
		}

		private void InitializeComponent()
		{
			wizardControl = new DevExpress.XtraWizard.WizardControl();
			var pageWelcome = new DevExpress.XtraWizard.WelcomeWizardPage { Text = "Welcome" };
			pageWelcome.Controls.Add(new DevExpress.XtraEditors.LabelControl { Left = 20, Top = 20, Width = 400, Text = "This wizard connects the application to a server and one of its databases." });
			var pageSearchMode = new DevExpress.XtraWizard.WizardPage { Text = "Server", DescriptionText = "How should the server be found?" };
			var pageServerChoice = new DevExpress.XtraWizard.WizardPage { Text = "Server choice", DescriptionText = "Choose one of the servers found." };
			var pageDatabaseChoice = new DevExpress.XtraWizard.WizardPage { Text = "Database", DescriptionText = "Choose the database to work with." };
			var pageFinish = new DevExpress.XtraWizard.CompletionWizardPage { Text = "Finish" };

			radioLocalServer = new RadioButton { Text = "Local server (this computer)", Left = 20, Top = 20, Width = 400 };
			radioAutoSearch = new RadioButton { Text = "Search the network for servers", Left = 20, Top = 50, Width = 400 };
			radioInputServer = new RadioButton { Text = "Server address:", Left = 20, Top = 80, Width = 400 };
			comboServerAddress = new DevExpress.XtraEditors.ComboBoxEdit { Left = 40, Top = 110, Width = 360 };
			pageSearchMode.Controls.AddRange(new Control[] { radioLocalServer, radioAutoSearch, radioInputServer, comboServerAddress });

			listServers = new ListBox { Left = 20, Top = 20, Width = 400, Height = 200, DisplayMember = "HostDisplayName" };
			pageServerChoice.Controls.Add(listServers);

			labelDatabaseServer = new DevExpress.XtraEditors.LabelControl { Left = 20, Top = 20, Width = 400 };
			listDatabases = new ListBox { Left = 20, Top = 45, Width = 400, Height = 180, DisplayMember = "DatabaseName" };
			pageDatabaseChoice.Controls.AddRange(new Control[] { labelDatabaseServer, listDatabases });

			labelFinish = new DevExpress.XtraEditors.LabelControl { Left = 20, Top = 20, Width = 400, Height = 60 };
			checkSaveSettings = new CheckBox { Text = "Save the connection settings", Left = 20, Top = 90, Width = 400, Checked = true };
			pageFinish.Controls.AddRange(new Control[] { labelFinish, checkSaveSettings });

			pages.Add(BfcWizardPage.Welcome, pageWelcome);
			pages.Add(BfcWizardPage.ServerSearchMode, pageSearchMode);
			pages.Add(BfcWizardPage.ServerChoice, pageServerChoice);
			pages.Add(BfcWizardPage.DatabaseChoice, pageDatabaseChoice);
			pages.Add(BfcWizardPage.FinishPage, pageFinish);
			wizardControl.Pages.AddRange(pages.Values.ToArray());
			wizardControl.Dock = DockStyle.Fill;
			wizardControl.Text = "Connection Wizard";

			Controls.Add(wizardControl);
			ClientSize = new System.Drawing.Size(560, 400);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
		}

		#region Events

		public event EventHandler NextButtonClick;
		public event EventHandler BackButtonClick;
		public event EventHandler ServerSearchModeChanged;
		public event EventHandler FinishButtonClick;
		public event EventHandler InputServerNameChanged;

		private void Raise(EventHandler handler)
		{
			// An event with no subscribers is null, so nothing is raised.
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Runs a button's handler once at a time; an error it raises is shown and the wizard stays
		/// on its page.
		/// </summary>
		private void ProcessButtonClick(Func<EventHandler> handler)
		{
			if (isProcessedButtonClick)
				return;
			isProcessedButtonClick = true;
			try
			{
				Raise(handler());
			}
			catch (Exception ex)
			{
				// OutOfMemoryException still escapes; any other error is shown and swallowed, so
				// the page does not change.
				if (ex is OutOfMemoryException)
					throw;
				MessagingService.ShowError(ex);
			}
			finally
			{
				// Cleared in finally so the next click works even after a handler threw.
				isProcessedButtonClick = false;
			}
		}

		private void wizardControl_NextClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
		{
			// The controller chooses the next page through ActivePage.
			e.Handled = true;
			ProcessButtonClick(() => NextButtonClick);
		}

		private void wizardControl_PrevClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
		{
			// Back is handled by the form's own history through MovePreviousPage, not by the
			// control's page order.
			e.Handled = true;
			ProcessButtonClick(() => BackButtonClick);
		}

		private void wizardControl_FinishClick(object sender, CancelEventArgs e)
		{
			// Cancelling keeps the wizard open on Finish; only the controller's call to Close ends
			// it.
			e.Cancel = true;
			ProcessButtonClick(() => FinishButtonClick);
		}

		private void wizardControl_CancelClick(object sender, CancelEventArgs e)
		{
			// Setting DialogResult on the modal form closes it at once; the controller gets no
			// event for Cancel.
			DialogResult = DialogResult.Cancel;
		}

		private void OnServerSearchModeChanged(object sender, EventArgs e)
		{
			// Each radio button raises CheckedChanged twice per switch; only the checked one reports.
			if (((RadioButton)sender).Checked)
				Raise(ServerSearchModeChanged);
		}

		#endregion

		#region IBfcWizardForm

		public string[] InputServerAdressItems
		{
			get { return comboServerAddress.Properties.Items.Cast<object>().Select(i => i.ToString()).ToArray(); }
			set
			{
				comboServerAddress.Properties.Items.Clear();
				// Null only empties the list.
				if (value != null)
					comboServerAddress.Properties.Items.AddRange(value);
			}
		}

		public IEnumerable<BfcServerInfo> ServerInfos
		{
			get { return listServers.Items.Cast<BfcServerInfo>().ToArray(); }
			set
			{
				listServers.Items.Clear();
				if (value != null)
					listServers.Items.AddRange(value.ToArray());
			}
		}

		public IEnumerable<BfDatabaseFilesMetaData> ServerDatabaseInfos
		{
			get { return listDatabases.Items.Cast<BfDatabaseFilesMetaData>().ToArray(); }
			set
			{
				listDatabases.Items.Clear();
				if (value != null)
					listDatabases.Items.AddRange(value.ToArray());
			}
		}

		public BfDatabaseFilesMetaData SelectedDatabase
		{
			get { return listDatabases.SelectedItem as BfDatabaseFilesMetaData; }
			set { listDatabases.SelectedItem = value; }
		}

		private BfcServerInfo selectedServer = BfcServerInfo.Empty;
		public BfcServerInfo SelectedServer
		{
			// Falls back to the last assigned server when nothing is selected in the list, and to
			// BfcServerInfo.Empty if none was assigned.
			get { return listServers.SelectedItem as BfcServerInfo ?? selectedServer; }
			set
			{
				selectedServer = value ?? BfcServerInfo.Empty;
				// A server not in the list clears the selection but is kept, e.g. a typed address
				// not among search results is still returned by the getter.
				listServers.SelectedItem = listServers.Items.Contains(selectedServer) ? selectedServer : null;
			}
		}

		public BfcWizardPage ActivePage
		{
			get { return activePage; }
			set
			{
				// Pushes only on a real change with a page shown, e.g. Welcome, ServerSearchMode,
				// ServerChoice leaves the stack as ServerSearchMode over Welcome, and Back pops
				// ServerSearchMode.
				if (value != activePage && wizardControl.SelectedPage != null)
					visitedPages.Push(activePage);
				ShowPage(value);
			}
		}

		private void ShowPage(BfcWizardPage page)
		{
			activePage = page;
			wizardControl.SelectedPage = pages[page];
			pages[page].AllowBack = page != BfcWizardPage.Welcome;
			// AllowNext is reset on every show, so NextPageNavigationEnabled must be set again
			// after each page change.
			pages[page].AllowNext = true;
		}

		public BfcWizardPage MovePreviousPage()
		{
			// Popping does not push the page being left; an empty history falls back to Welcome.
			ShowPage(visitedPages.Count > 0 ? visitedPages.Pop() : BfcWizardPage.Welcome);
			return activePage;
		}

		public bool LocalServerButtonChecked { get { return radioLocalServer.Checked; } set { radioLocalServer.Checked = value; } }
		public bool LocalServerButtonEnabled { get { return radioLocalServer.Enabled; } set { radioLocalServer.Enabled = value; } }
		public bool AutoSearchButtonChecked { get { return radioAutoSearch.Checked; } set { radioAutoSearch.Checked = value; } }
		public bool InputServerButtonChecked { get { return radioInputServer.Checked; } set { radioInputServer.Checked = value; } }
		public bool InputServerAddressTextEnabled { get { return comboServerAddress.Enabled; } set { comboServerAddress.Enabled = value; } }

		public bool InputServerAddressTextFocused
		{
			get { return comboServerAddress.Focused; }
			set
			{
				// False is ignored: focus can only be requested, not removed.
				if (value)
					comboServerAddress.Focus();
			}
		}

		public string InputServerAddressText
		{
			get { return comboServerAddress.Text; }
			set { comboServerAddress.Text = value; }
		}

		public bool NextPageNavigationEnabled
		{
			get { return wizardControl.SelectedPage.AllowNext; }
			set { wizardControl.SelectedPage.AllowNext = value; }
		}

		public DialogResult ShowModal()
		{
			// History is cleared and Welcome shown through ShowPage directly, so nothing is pushed
			// for the previous run.
			visitedPages.Clear();
			ShowPage(BfcWizardPage.Welcome);
			return ShowDialog();
		}

		public BfcWizardServerSearchMode ServerSearchMode
		{
			get
			{
				// When no button is checked this reports CustomUserServer.
				return radioLocalServer.Checked ? BfcWizardServerSearchMode.LocalServer
					: radioAutoSearch.Checked ? BfcWizardServerSearchMode.AutoSearchServer
					: BfcWizardServerSearchMode.CustomUserServer;
			}
			set
			{
				// Each radio button that becomes checked raises ServerSearchModeChanged through
				// OnServerSearchModeChanged, so setting this property notifies the controller too.
				radioLocalServer.Checked = value == BfcWizardServerSearchMode.LocalServer;
				radioAutoSearch.Checked = value == BfcWizardServerSearchMode.AutoSearchServer;
				radioInputServer.Checked = value == BfcWizardServerSearchMode.CustomUserServer;
			}
		}

		public bool SaveWizardDataOnFinish
		{
			get { return checkSaveSettings.Checked; }
			set { checkSaveSettings.Checked = value; }
		}

		/// <summary>
		/// Ends the wizard with OK: the controller calls it once the choice is complete.
		/// </summary>
		void IBfcWizardForm.Close()
		{
			// Setting DialogResult closes the modal form, and ShowModal returns OK.
			DialogResult = DialogResult.OK;
		}

		public string DatabaseChoiceServerLabel
		{
			get { return labelDatabaseServer.Text; }
			set { labelDatabaseServer.Text = value; }
		}

		public void FillPlaceholdersOnFinish()
		{
			labelFinish.Text = string.Format("Server: {0}\r\nDatabase: {1}",
				SelectedServer.HostDisplayName, SelectedDatabase.With(i => i.DatabaseName));
		}

		#endregion
	}
}
