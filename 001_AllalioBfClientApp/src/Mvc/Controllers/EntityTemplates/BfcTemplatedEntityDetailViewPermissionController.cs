/*
 * Detail view controller for template-capable entities. After the first data load it records
 * whether the row is linked to a template and then asks the permission controller to set up its
 * flags. While that flag is set, it grants create, edit, delete and view during flag setup.
 */
using System;

using Ninject.Core;

using Allalio.Bf.Client.Mvc.Controllers.Authorize;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc;
using Allalio.Components;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates
{
	[MvcController]
	internal class BfcTemplatedEntityDetailViewPermissionController : MvcBaseDetailViewController
	{
		private static readonly string pTemplate = ReflectOn<IDBfEntityTemplateSupport>.GetPropertyName(i => i.Template);

		[Inject]
		public IBfcEntityViewPermissionController EntityViewPermissionController { get; set; }

		// when data have been loaded point if we are template edit or just current
		[Subscribe(MvcEventKeys.View_Updated)]
		private void DoView_Updated(Object sender, EventArgs ea)
		{
			// Template mode is decided once; later view updates keep the first result.
			if (initialized) return;

			// A non-empty Template lookup on the loaded row means a template is being edited.
			TemplateMode = !(View.DataRow as Components.DataObject.AllalioBaseDataObject).With(i => i.Get(pTemplate, false)).As<Components.Data.AllalioLookupValue>().IsEmpty;
			initialized = true;

			// Runs after TemplateMode is set, so the flag setup handler below already sees the
			// right mode.
			EntityViewPermissionController.InitPermissionsFlags();
		}

		private Boolean initialized = false;

		public Boolean TemplateMode { get; set; }

		[Subscribe(MvcEventKeys.Controller_SetupEntityViewPermissionFlags)]
		private void DoSetupEntityViewPermissionFlags(Object sender, BfcSetupEntityViewPermissionFlagsEventArgs ea)
		{
			// Outside template mode the flags stay as the other handlers set them.
			if (!TemplateMode) return;

			ea.AllowCreate = true;
			ea.AllowEdit = true;
			ea.AllowDelete = true;
			ea.AllowView = true;
		}

		private class Checker : IChecker
		{
			public Boolean IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				// Attached only to detail views with a defined entity item that supports
				// templates.
				return view.IsDetailView() && view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.IsViewOf<IDBfEntityTemplateSupport>();
			}
		}
	}
}
