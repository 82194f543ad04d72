/*
 * Lets rows dragged from the main list of a template-capable entity be copied into entity
 * templates shown in a side grid of templates. Dropping on empty grid space asks for a name,
 * creates a new template and copies the rows into it. Dropping on a template row asks for
 * confirmation and copies the rows into that template. CanDrop claims such drags and refuses a
 * drop onto the template already being shown in template mode, and the Checker offers the
 * controller only to side grids of templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.MvcUtils;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Authorize;
using Allalio.Bf.Client.Mvc.Controllers.Common;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.ListView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Authorization;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Dtl.Backups;
using Allalio.Bf.Dtl.Commands.Views.Base;
using Allalio.Bf.Dtl.Commands.Views.Behaviors;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;

using Ninject.Core;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Client.Connection;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates
{
	[MvcController]
	public class BfcEntityTemplateDragDropController : MvcBaseDragDropController
	{
		/// <summary>
		/// Property names resolved once and reused as keys for the new template's initial values
		/// and for reading the focused template's caption.
		/// </summary>
		private static readonly string pName = ReflectOn<IDBfEntityTemplate>.GetPropertyName(i => i.Name);
		private static readonly string pEntityMetaName = ReflectOn<IDBfEntityTemplate>.GetPropertyName(i => i.EntityMetaName);

		[Inject]
		public IMvcMessagingService MessagingService { get; set; }

		[Inject]
		public IBfcConnection Connection { get; set; }

		private  IBfcEntityListTemplateModeController templateModeController;
		private  IBfcEntityListTemplateModeController TemplateModeController
		{
			// Resolved from the owner view on first use and cached afterwards.
			get { return templateModeController ?? ( templateModeController = View.OwnerView.GetService<IBfcEntityListTemplateModeController>()); }
		}

		protected  static IBfBaseEntityItem[] GetRows(MvcDragDropContext context)
		{
			// Takes the selected ids together with the focused id, drops nulls, looks each up in
			// the table view and keeps only entity items; a view that is not a table view yields
			// an empty array.
			return (context.View as IMvcTableView).With(i =>
							 (from j in context.SelectedIds.UnionOne(context.FocusedId).Where(j => j != null)
							  select i.GetDataObjectByKey(j)).OfType<IBfBaseEntityItem>().ToArray())
				?? new IBfBaseEntityItem[0];
		}

		protected  override void DoDragDrop(IMvcAdditionalView additionalView, MvcDragDropContext context, Int32 x, Int32 y)
		{
			// Only drags that start in a main view of a template-capable entity are handled here.
			if (!context.View.IsMainView() || !context.View.ViewInfo.IsViewOf<IDBfEntityTemplateSupport>()) return;
			if (IsDragToSelf(x, y)) return;

			IBfBaseEntityItem[] rows = GetRows(context);
			// With no rows there is nothing to copy, so no template is created.
			if (rows.With(i => i.Length) == 0) return;

			IBfcDuplicateEntityActionController templateDupController;
			if ((templateDupController = context.View.FindService<IBfcDuplicateEntityActionController>()) == null) return;

			Guid tid = Guid.Empty;
			String caption;
			// A drop on empty grid space means a new template rather than an existing one.
			if (((IMvcGridView)View).IsEmptySpace(x, y))
			{
				caption = GetString("STR_NewTemplate");
				// If the user cancels the name prompt, nothing is created or copied.
				if ( !AllalioAppKernel.Kernel.InputBox(Configuration, ref caption, "STR_NewTemplate", "STR_EnterNewTemplateName")) return;

				// trying to create new template
				String entityName = Configuration.GetEntityInfo<IDBfEntityTemplate>().Name;
				Dictionary<String, Object> initialValues = new Dictionary<string, object>();
				initialValues [pName] = caption;
				initialValues [pEntityMetaName] = context.View.ViewInfo.EntityItemInfo().EntityInfo().MetaName;

				// The id is generated here so the same value goes into the create command and
				// later into DuplicateEntities; create and end-edit are sent together.
				tid = Guid.NewGuid();
				Connection.WrapSendCommand(Configuration.DatabaseId(), (ctx) =>
				{
					ctx.AddCommand(new BfdCommandCreateEntity(entityName, initialValues, tid));
					ctx.AddCommand(new BfdCommandEndEditEntity(new[] {tid}));
				}, false);
			}
			else if (!((IMvcGridView)View).HasFocusedValue() || !MessagingService.ShowLocalizedQuery("STR_DoYouWantToAddACopyOfSelectedObjectsToTemplate",
				rows.Length, ((IMvcGridView)View).GetFocusedValue<String>(pName)))
			{
				return;
			}

			// An empty id means the drop landed on an existing row, so the focused template
			// becomes the target.
			if (tid == Guid.Empty)
				tid = ((IMvcGridView)View).GetFocusedKeyValue<Guid>();
			// The dragged rows' ids are duplicated into template tid using the CreateTemplate
			// context.
			templateDupController.DuplicateEntities(rows.Select(i => i.Id).ToArray(), null, tid, BfcDuplicateContextKind.CreateTemplate);
		}

		private Boolean IsDragToSelf(Int32 x, Int32 y)
		{
			if (TemplateModeController.TemplateMode)
			{
				// In template mode, compares the id of the template under the cursor with the
				// template being shown.
				return TemplateModeController.TemplateId.Value == (((IMvcGridView)View).GetDataObject(x, y) as IDBfEntityTemplate).With(i => i.Id);
			}
			return false;
		}

		protected override bool CanDrop(IMvcAdditionalView additionalView, MvcDragDropContext context, Int32 x, Int32 y, MvcDragOverEventArgs e)
		{
			if (context.View.IsMainView() && context.View.ViewInfo.IsViewOf<IDBfEntityTemplateSupport>())
			{
				e.Handled = true;

				if (this.IsDragToSelf(x, y))
				{
					// Records this controller's veto in the shared AllowDrop flags.
					e.AllowDrop.SetItemValue(ThisClassId, false);
					return false;
				}
				return true;
			}
			// Drags from other views fall back to the base rules.
			return base.CanDrop(additionalView, context, x, y, e);
		}

		private class Checker : IChecker
		{
			public Boolean IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				// Offered only to side views that show a grid of entity templates.
				return view.IsAdditionalView() && view.ViewInfo.IsViewGrid<IDBfEntityTemplate>();
			}
		}
	}
}
