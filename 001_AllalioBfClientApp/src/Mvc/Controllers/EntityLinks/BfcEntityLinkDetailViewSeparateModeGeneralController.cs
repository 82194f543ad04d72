#region Using Directives

using System;
using System.Data;
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Dtl.Types;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Layout;
using Allalio.Bf.Client.App.Mvc.Controllers.Files;
using Allalio.Bf.Configuration.DataModel;

using Allalio.Components.MessageBroker;

#endregion

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityLinks
{
	/// <summary>
	/// Контроллер обеспечивает управление режимом детального просмотра (отдельное представление) при создании ссылки на объект.
	/// В качестве представления осуществляется просмотр <see cref="IDBfEntityLinkDetailView"/>
	/// </summary>
	[MvcController]
	public class BfcEntityLinkDetailViewSeparateModeGeneralController : MvcBaseDetailViewGeneralController, IBfcEntityLinkDetailViewSeparateModeGeneralController
	{
		/// <summary>
		/// Checker for <see cref="BfcEntityLinkDetailViewSeparateModeGeneralController"/>
		/// </summary>
		private class Checker : IChecker
        {
            /// <summary>
            /// Determines wheter this controller can be attached to <see cref="IMvcView"/>
            /// </summary>
            /// <param name="view"><see cref="IMvcView"/> to check.</param>
            /// <param name="template">шаблон</param>
            /// <returns>
            /// True - if this controller can be attached to <see cref="IMvcView"/> instance, otherwise false.
            /// </returns>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {              
                // Uses the same condition as the data source controller, so both controllers
                // attach to the same dialogs.
                return view.ViewInfo.IsViewOf<IDBfEntityLinkDetailView>() &&
                        !view.ViewInfo.IsEntityItemDefined();
            }
        }


        /// <summary>
        /// коннекшн
        /// </summary>
        [Inject]
        public IBfcConnection Connection { get; set; }
        
        /// <summary>
        /// идентификаторы объектов для которых необходимо будет создать ссылку
        /// </summary>
        public Guid[] EntityIds { get; set; }
        
        /// <summary>
        /// заголововки объектов, на которые будут создаться ссылки
        /// </summary>
        public string[] Titles { get; set; }

        /// <summary>
        /// Performs view initialization
        /// </summary>
        public override void Initialize()
		{
			base.Initialize();
            // Refreshing the other views is left to the caller, which updates them after a
            // successful save.
            this.ManualUpdateGeneralViews = true;
		}

        [Subscribe(MvcEventKeys.View_GetCaption)]
        private void DoView_GetCaption(object sender, GetCaptionEventArgs ea)
        {
            // Without any titles the default caption is kept.
            if (this.Titles.AnySafe(i => true) == false)
                return;

            // Each title is cut to 15 characters and quoted, and the joined list is capped at 300.
            // For example, three titles give "'A','B','C'" inside the AddLinkTo text.
            ea.TemplateCaption = this.GetString("AddLinkTo").FormatEx(
                this.Titles.Select(i => "'" + i.Cut(15, true) + "'")
                .JoinStrings(",")
                .Cut(300, true));
            ea.HandledTemplateCaption = true;
        }

        /// <summary>
        /// Hides the apply button in this dialog while still letting the base logic run first.
        /// </summary>
        protected override void DoDetailTemplate_ApplyUpdate(object sender, EventArgs e)
        {
            base.DoDetailTemplate_ApplyUpdate(sender, e);

            ((MvcBaseAction)sender).Enabled.SetItemValue(this.ThisClassId, false);
            ((MvcBaseAction)sender).Visible.SetItemValue(this.ThisClassId, false);
        }

        /// <summary>
        /// Override virtual <see cref="MvcBaseDetailViewGeneralController.DoSave(bool)"/> for save changes
        /// (перекрывает родительской сохранение)
        /// </summary>
        protected override void DoSave(bool continueEdit)
        {
            // Saves nothing when no target ids were passed in, for example when the dialog was
            // opened without the toolbar action.
            if (this.EntityIds.With(i=> i.Length) == 0)
                return;

            var dataObject = (BfEntityLinkDetailViewDataObject)this.View.DataRow;

            // The entity the links point to, which is the same for every source id.
            Guid linkedEntityId = dataObject.Entity.Id.As<Guid>();
            string linkValue = dataObject.HyperLink;
            string notes = (this.View.DataRow as IDBfEntityLinkDetailView).With(i => 
                i.Note);

            var id = this.syncUpdateViews;

            // Sends one create-link command per source id, split into batches by the strategy with
            // the given iteration and step settings. Every command carries the same target,
            // hyperlink and note.
            this.ViewUpdatingStrategy.UpdateWithSplitIfNeed("STR_CreatingLinks", this.Configuration.DatabaseId(), EntityIds,
                (ctx, ids) =>
                {
                    foreach (var i in ids)
                        ctx.AddCommand(new BfdCommandCreateEntityLink(i, linkedEntityId, linkValue, notes));
                },
                minNonPagingBlockSize: 10, blockSize: 5, views:id);
        }

        /// <summary>
        /// Left empty on purpose so cancel skips the base behavior.
        /// </summary>
        protected override void DoCancel(MvcDetailViewState fromState)
        {
        }
    }
}
