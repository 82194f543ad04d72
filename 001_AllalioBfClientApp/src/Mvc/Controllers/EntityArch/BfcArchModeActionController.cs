/*
 * Adds an "Archive Mode" toggle command to the client application's main view and marks affected
 * view captions while the mode is on. Executing the action flips the ArchMode flag in the general
 * user options and then asks the view-updating strategy to refresh. The update handler keeps the
 * action enabled and its checked state equal to that flag. For tree, grid, calendar and dashboard
 * views, the caption gets an archive-mode suffix when the flag is set and the entity list is not
 * in template mode. Initialize must run before any handler because it caches the options object
 * they all read.
 */
using System;
using Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.ViewModels;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Ninject.Core;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityArch
{
	[MvcController]
	class BfcArchModeActionController : MvcBaseController
	{
		class Checker : IChecker
		{
			/// <summary>
			/// The controller attaches only when the view is the main view and the template belongs
			/// to the client application.
			/// </summary>
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.IsMainView() && 
					BfcApplication.IsClientApp(template);
			}
		}

		ICfgGeneralUserOptions userOptions;

		[Inject]
		public IMvcViewUpdatingStrategy ViewUpdatingStrategy {
			get;
			set;
		}

		[Optional, Inject]
		public IBfcEntityListTemplateModeController EntityListTemplateModeController
		{
			get;
			set;
		}

		public override void Initialize()
		{
			base.Initialize();
			// Execute writes this cached options object, and the update and caption handlers read
			// the same instance, so all of them see each toggle.
			this.userOptions = this.Configuration.UserOptions().GeneralUserOptions();
			SetupSimpleAction(ActionArchMode, DoActionArchModeExecute, DoActionArchModeUpdate);
		}

		[MvcAction("General view commands", "Archive Mode", Flags = MvcActionFlags.Indep)]
		[Inject, AllalioImage("Archive")]
		public MvcSimpleAction ActionArchMode
		{
			get;
			set;
		}

		public bool CanActionArchMode
		{
			get
			{
				return true;
			}
		}

		bool ArchMode
		{
			get
			{
				return userOptions.ArchMode;
			}
		}

		/// <summary>
		/// Each refresh sets Enabled to CanActionArchMode, which is always true, and sets Checked
		/// to mirror ArchMode; both values are stored under this controller's ThisClassId.
		/// </summary>
		void DoActionArchModeUpdate(object sender, EventArgs ea)
		{
			((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionArchMode);
			((MvcSimpleAction)sender).Checked.SetItemValue(ThisClassId, ArchMode);
		}

		void DoActionArchModeExecute(object sender, EventArgs ea)
		{
			if (!CanActionArchMode)
				return;
			userOptions.ArchMode = !userOptions.ArchMode;
			// The flag is flipped before Update so that views refreshed by the strategy already
			// see the new mode.
			ViewUpdatingStrategy.Update();
		}

		[Subscribe(MvcEventKeys.GetCaption)]
		void DoView_GetCaption(object sender, GetCaptionEventArgs ea)
		{
			// Tree and grid views must also have an entity item defined, while calendar and
			// dashboard views skip that check.
			if (!View.IsTreeView() && !View.IsGridView() && !View.IsCalendarView() && !View.IsDashboardSafe())
				return;
			if (!View.ViewInfo.IsEntityItemDefined() && !View.IsCalendarView() && !View.IsDashboardSafe())
				return;
			if (EntityListTemplateModeController.With(i => i.TemplateMode))
				return;
			if (!userOptions.ArchMode)
				return;
			ea.HandledViewCaption = true;
			// Setting HandledViewCaption marks the caption as handled; the localized suffix is
			// added under key 1000.
			ea.ViewCaptionSufixes.Add(1000, GetString("STR_ArchivationMode"));
		}
	}
}
