/*
 * Controllers for the user options dialog. The general controller copies options between
 * configuration and the options row, converting the refresh timeout between milliseconds and
 * minutes. It also swaps the skin editor's text box for a button that opens the skin gallery. It
 * marks the row modified when the live skin differs from the one captured at load, and restores
 * that skin on cancel. Saving also adds or removes a registry Run value for autostart. Other
 * controllers copy sound options, add an action that opens the options view, and fill a spell
 * checker language grid whose checked rows are saved.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Helpers;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using Ninject.Core;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.OptionsView;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Dtl.Data.DataObjects;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.Data.Binding;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Components.Storage;
using Allalio.Components.Storage.Files;
using Microsoft.Win32;
using Allalio.Components.Utils;
using System.Collections.Generic;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Components.Logging;
using Allalio.Bf.Client.Mvc.Services;
using IDataObject = Allalio.Components.Data.IDataObject;


namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
	[MvcController]
	public class BfcGeneralUserOptionsSaveLoadController: MvcBaseOptionsViewController<IBfcGeneralUserOptions>
	{
		/// <summary>
		/// Attaches this controller only to the user options detail view.
		/// </summary>
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsUserOptionsDetailView();
			}
		}

		[Inject]
		public IMvcMessagingService Messaging { get; set; }
		[Inject]
		public IBfcLocalApplicationSettingsProvider LocalApplicationSettingsProvider { get; set; }

		[Subscribe(MvcEventKeys.DetailView_ControlsCreated)]
		void DoDetailView_ControlsCreated(object sender, EventArgs ea)
		{
			// Finds the ButtonEdit whose Name equals the SkinName property name and reconfigures
			// it into a skin picker button.
			View.Controls.OfType<ButtonEdit>().FirstOrDefault(i => i.Name == ReflectOn<IBfcGeneralUserOptions>.GetPropertyName(p => p.SkinName)).With(i =>
			{
				// Removes all existing buttons, adds a single default glyph button and disables
				// text editing, so the skin can only be chosen through the gallery.
				i.Properties.Buttons.Clear();
				skinEditorButton = new EditorButton();
				skinEditorButton.IsDefaultButton = true;
				skinEditorButton.Kind = ButtonPredefines.Glyph;
				i.Properties.Buttons.Add(skinEditorButton);
				i.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
				i.Properties.BorderStyle = BorderStyles.NoBorder;
				i.ButtonClick += (o, e) =>
				{
					// Point (0, Height) is the editor's bottom-left corner, so the gallery opens
					// just under the editor.
					MvcSkinChoiceController.SkinsGalery.ShowPopup(i.PointToScreen(new Point(0, i.Height)));
				};
			});
		}

		[Subscribe(MvcEventKeys.View_Idle)]
		void DoView_Idle(object sender, EventArgs ea)
		{
			// Refreshes the button caption from the globally applied skin on every idle, so a
			// gallery pick shows up at once.
			skinEditorButton.With(i => i.Caption = SkinHelper.GetSkinCaptionBySkinName(UserLookAndFeel.Default.SkinName));
			DataRow.With(i =>
			{
				// The skin is not a field of the row, so the row is flagged modified when the
				// applied skin differs from the skin captured at load, which lets Save become
				// available.
				if (skinNameAtLoading.IsNotEmpty() && skinNameAtLoading != UserLookAndFeel.Default.SkinName)
				{
					i.Modified = true;
				}
			});
		}


		EditorButton skinEditorButton;
		/// <summary>
		/// Re-reads the configuration chain on each access, so the methods copy it into a local
		/// once.
		/// </summary>
		ICfgGeneralUserOptions GeneralUserOptions => Configuration.UserOptions().GeneralUserOptions();
		string skinNameAtLoading;

		protected override void DoLoad(IBfcGeneralUserOptions optionsDataRow)
		{
			var generalUserOptions = GeneralUserOptions;
			optionsDataRow.MimimizeToTray = generalUserOptions.MinimizeToTray;
			optionsDataRow.EnabledTrayIcon = generalUserOptions.EnabledTrayIcon;
			optionsDataRow.StartMinimized = generalUserOptions.StartMinimized;
			optionsDataRow.RunAtStartWindows = generalUserOptions.RunAtStartWindows;
			optionsDataRow.RefreshMainViewEnabled = generalUserOptions.RefreshMainViewEnabled;
			// Configuration holds milliseconds and the row holds minutes, so 300000 becomes 5.
			optionsDataRow.RefreshMainViewTimeout = generalUserOptions.RefreshMainViewTimeout / 60000;
			optionsDataRow.AlwaysStartWithDashboard = generalUserOptions.AlwaysStartWithDashboard;
			// Captured for the idle comparison and for the restore on cancel.
			skinNameAtLoading = UserLookAndFeel.Default.SkinName;
		}

		protected override void DoSave(IBfcGeneralUserOptions optionsDataRow)
		{
			var generalUserOptions = GeneralUserOptions;
			generalUserOptions.MinimizeToTray = optionsDataRow.MimimizeToTray;
			generalUserOptions.EnabledTrayIcon = optionsDataRow.EnabledTrayIcon;
			generalUserOptions.StartMinimized = optionsDataRow.StartMinimized;
			generalUserOptions.RunAtStartWindows = optionsDataRow.RunAtStartWindows;
			generalUserOptions.AlwaysStartWithDashboard = optionsDataRow.AlwaysStartWithDashboard;
			generalUserOptions.RefreshMainViewEnabled = optionsDataRow.RefreshMainViewEnabled;
			// The reverse of the load conversion, so 5 minutes becomes 300000.
			generalUserOptions.RefreshMainViewTimeout = optionsDataRow.RefreshMainViewTimeout * 60 * 1000;

			// The skin goes to local application settings, not to the user options configuration.
			LocalApplicationSettingsProvider.LocalApplicationSettings.SkinName = UserLookAndFeel.Default.SkinName;

			// Runs after all configuration values are assigned; registry failures are caught
			// inside and do not abort the save.
			ToogleAutostart(optionsDataRow.RunAtStartWindows);

		}

		protected override void DoCancel(IBfcGeneralUserOptions optionsDataRow)
		{
			base.DoCancel(optionsDataRow);

			// Reverts any skin previewed from the gallery, but only if a skin was captured at
			// load.
			if (skinNameAtLoading.IsNotEmpty())
			{
				UserLookAndFeel.Default.SkinName = skinNameAtLoading;
			}
		}

		protected override void DoValidate(IBfcGeneralUserOptions dataRow, AllalioErrorInfoContainer errorInfo)
		{
		}

		private void ToogleAutostart(bool shouldAutostart)
		{
			try
			{
				// CreateSubKey opens the current user's Run key, creating it if absent; the value
				// name is the executable's file name without extension and the data is its full
				// path.
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(
					@"Software\Microsoft\Windows\CurrentVersion\Run"))
				{
					if (shouldAutostart)
					{
						key.SetValue(Path.GetFileNameWithoutExtension(Application.ExecutablePath), Application.ExecutablePath);
					}
					else
					{
						var fileName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);

						// Deletes only an existing value, because DeleteValue with a name alone
						// throws when the value is missing.
						if (key.GetValue(fileName) != null)
						{
							key.DeleteValue(fileName);
						}
					}
				}
			}
			catch (SecurityException e)
			{
				// Every handled exception type is logged and shows the same localized warning; any
				// other exception propagates to the caller.
				Logger.Error(e, "{0}", "ErrorSetAutoStart");
				Messaging.ShowLocalizedWarning("ErrorSetAutoStart");
			}
			catch (IOException e)
			{
				Logger.Error(e, "{0}", "ErrorSetAutoStart");
				Messaging.ShowLocalizedWarning("ErrorSetAutoStart");
			}
			catch (UnauthorizedAccessException e)
			{
				Logger.Error(e, "{0}", "ErrorSetAutoStart");
				Messaging.ShowLocalizedWarning("ErrorSetAutoStart");
			}
			catch (ObjectDisposedException e)
			{
				Logger.Error(e, "{0}", "ErrorSetAutoStart");
				Messaging.ShowLocalizedWarning("ErrorSetAutoStart");
			}
		}
	}

	[MvcController]
	public class BfcNotificationSoundUserOptionsController : MvcBaseOptionsViewController<IBfcNotificationSoundOptions>
	{
		class Checker : IChecker
		{
			/// <summary>
			/// Attaches to the same user options detail view as the general controller.
			/// </summary>
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsUserOptionsDetailView();
			}
		}

		protected override void DoLoad(IBfcNotificationSoundOptions optionsDataRow)
		{
			// Copies both sound settings straight across, with no conversion or validation.
			optionsDataRow.IsNotificationSoundEnabled = Configuration.UserOptions().NotificationSoundOptions().IsSoundEnabled;
			optionsDataRow.NotificationSoundFilePath = Configuration.UserOptions().NotificationSoundOptions().SoundFilePath;
		}

		protected override void DoSave(IBfcNotificationSoundOptions optionsDataRow)
		{
			Configuration.UserOptions().NotificationSoundOptions().IsSoundEnabled = optionsDataRow.IsNotificationSoundEnabled;
			Configuration.UserOptions().NotificationSoundOptions().SoundFilePath = optionsDataRow.NotificationSoundFilePath;
		}

		protected override void DoValidate(IBfcNotificationSoundOptions dataRow, AllalioErrorInfoContainer errorInfo)
		{
		}
	}

	[MvcController]
	public class BfcUserOptionsOpenViewController : MvcBaseController
	{
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				// Attaches to any view when the template is the client app, so the Options action
				// is offered throughout it.
				return template.IsClientApp();
			}
		}

		[AllalioImage("settings")]
		[MvcAction("General view commands", "Options", Flags = MvcActionFlags.DashboardAction)]
		[Inject]
		public MvcSimpleAction ActionOpenUserOptions { get; set; }

		[Inject]
		public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }

		[Inject]
		public IMvcViewSpaceManager ViewSpaceManager { get; set; }

		[Inject]
		public IMvcTimerManager TimerManager { get; set; }

		public override void Initialize()
		{
			base.Initialize();

			SetupSimpleAction(ActionOpenUserOptions, actionSelect_Execute);
		}

		void actionSelect_Execute(object sender, EventArgs e)
		{
			// Opens a new view space and shows the options detail view modally inside it, with an
			// empty dictionary as the final argument.
			ViewSpaceManager.ShowInNewViewSpace(() =>
			{
				MvcViewExtensions.ShowModalView(ViewCreatingStrategy, View, Configuration.GetDetailView<IBfUserOptionsView>(), null, false, null, null, null, new Dictionary<object, object>());
			});
		}
	}

	[MvcController(MvcControllerFlags.DoNotAutoInit)]
	public class BfcSpellCheckerUserOptionsLangsController : MvcBaseDataSourceController, IMvcOptionsSubViewSaveLoadSupport
	{
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				// Attaches only to grids of spell checker language rows.
				return view.ViewInfo.IsViewGrid<IBfcSpellCheckerLangDataObject>();
			}
		}

		IMvcGridView GridView => (IMvcGridView)View;

		[Subscribe(MvcEventKeys.View_MouseClick)]
		void DoView_MouseClick(object sender, MouseEventArgs ea)
		{
			// A click on the Use check box toggles rows through DoItemCheck; double clicks go
			// through the same path.
			GridView.ProcessCheckBox_MouseClick<IBfcSpellCheckerLangDataObject>(ea, i => i.Use, DoItemCheck);
		}

		[Subscribe(MvcEventKeys.View_MouseDoubleClick)]
		void DoView_MouseDoubleClick(object sender, MouseEventArgs ea)
		{
			DoView_MouseClick(sender, ea);
		}

		[Subscribe(MvcEventKeys.View_ProcessKey)]
		void DoView_ProcessKey(object sender, KeyEventArgs ea)
		{
			GridView.ProcessCheckBox_ProcessKey<IBfcSpellCheckerLangDataObject>(ea, DoItemCheck);
		} 

		private static void DoItemCheck(IBfcSpellCheckerLangDataObject row, IBfcSpellCheckerLangDataObject[] sel)
		{
			// Joins the selection with the clicked row and sets every row to the inverse of the
			// first row's Use, so all end up equal; if the first is checked, all become unchecked.
			var allSelected = sel.UnionOneSafe(row);
			var use = allSelected.Select(i => i.Use).FirstOrDefault();
			allSelected.ForEach(i => i.Use = !use);
		}

		public bool SavingOptions()
		{
			// Always reports that this sub-view takes part in saving.
			return true;
		}

		public void SaveOptions()
		{
			// Rebuilds a CultureInfo from each checked row's Lang; Lang holds the culture's Name
			// as set in LoadOptions.
			AllalioSpellChecker.SelectLangs(DataSource.OfType<IBfcSpellCheckerLangDataObject>().Where(i => i.Use).Select(i => new CultureInfo(i.Lang)).ToArray());
		}

		public void LoadOptions()
		{
			// Clears the grid first so repeated loads do not duplicate languages.
			DataSource.Clear();
			AllalioSpellChecker.AvailableLangs.ForEach(i =>
			{
				var item = CreateNewDataObject<IBfcSpellCheckerLangDataObject>();
				item.Use = AllalioSpellChecker.SelectedLangs.Contains(i);
				item.Lang = i.Name;
				item.DisplayName = i.NativeName;
				((AllalioBaseDataObject)(object)item).ResetModified();
				DataSource.Add(item);
			});
		}

		public void ValidateOptions(AllalioErrorInfoContainer errorInfo)
		{
		}

		public void CancelOptions()
		{
		}
	}
}
