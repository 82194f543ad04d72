#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Client.App.Mvc.Controllers.Files;
using Allalio.Bf.Client.Connection;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

#endregion

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityLinks
{
	/// <summary>
	/// Link to operation controller.
	/// </summary>
	[MvcController]
	public class BfAddEntityLinkActionController : MvcBaseController
	{
		/// <summary>
		/// Checker for <see cref="BfAddEntityLinkActionController"/>
		/// </summary>
		private class Checker : IChecker
		{
            /// <summary>
            /// Возвращает признак того, что экземпляр контроллера (<see cref="MvcBaseController"/>)
            /// должен быть подключен к MVC-представлению: плоская таблица корневого объекта,
            /// для которого разрешены ссылки, либо календарное представление.
            /// </summary>
            /// <param name="view">MVC-представление, проверяемое на возможность примененения к нему.</param>
            /// <param name="template">шаблон</param>
            /// <returns>
            /// Истина - если данный контроллер может быть применен к предоставленному MVC-представлению.
            /// </returns>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
                // Attaches to a flat table of a root entity whose links are not disabled, or to
                // any calendar view; the calendar branch skips the entity and link checks
                // entirely.
                return (view.IsTableView() &&
                        view.ViewInfo.IsEntityItemDefined() &&
                        view.ViewInfo.EntityItemInfo().IsRoot() &&
                        !view.ViewInfo.EntityItemInfo().EntityInfo().DisableLinks) ||
                        view.IsCalendarView();
			}
		}

        /// <summary>
        /// Служит для доступа к сервис фабрике представлений (<see cref="IMvcViewCreatingStrategy"/>).
        /// </summary>
        [Inject]
        public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }

        /// <summary>
        /// Optional, so it may stay null; the update handler then treats editing as allowed.
        /// </summary>
        [Inject, Optional]
        public IBfcEntityViewPermissionController EntityViewPermissionController { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy
        {
            get; set; 
        }

        /// <summary>
        /// идентификатор БД из которой ведется просмотрт 
        /// </summary>
        /// <remarks>
        /// данный идентификатор является константой и поэтому используется для кэширования
        /// поэтому все обращения к данной переменной осуществляются через данное свойство (это позволяет избежать
        /// циклических запросов к клиентской конфигурации)
        /// </remarks>
        private Guid? dbId;

        /// <summary>
        /// идентификатор БД из которой ведется просмотрт 
        /// </summary>
        private Guid DatabaseId { get { return (this.dbId ?? (this.dbId = this.Configuration.DatabaseId())).Value; } }


        /// <summary>
        /// Get or sets access to "Link to operation"
        /// </summary>
		[AllalioImage("link_to")]
		[MvcAction("General view commands", "Link to...", Flags = MvcActionFlags.IsRowActivityDependent)]
		[Inject]
		public MvcSimpleAction ActionAddEntityLink { get; set; }


		/// <summary>
        /// Performs view initialization
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
            // Binds the action to its execute and update handlers; base.Initialize runs first so
            // the injected action is ready before it is wired up.
            this.SetupSimpleAction(this.ActionAddEntityLink, this.DoActionAddEntityLinkExecute, this.DoActionAddEntityLinkUpdate);
        }

        /// <summary>
        /// Builds one item per selected row from three parallel arrays. A subscriber to
        /// GetSelectedEntityIds may replace all three, and they must keep equal lengths, because
        /// the loop indexes titles and archs by the length of ids.
        /// </summary>
        private EntityItem[] GetEntities()
        {
            var view = (IMvcTableView)this.View;
           
            var datObjs = view.GetSelectedDataObjects().OfType<IBfBaseEntityItem>().ToArray();

            Guid[] ids = datObjs.Select(i => i.EntityId).ToArray();

            // Rows that expose a code use it as the title; all other rows fall back to
            // EntityItemTitle.
            string[] titles = datObjs.Select(i => (i as IBfEntityCodeSupport).With(j => j.Code, i.EntityItemTitle)).ToArray();

            // Rows without archive support count as not archived.
            bool[] archs = datObjs.Select(i => (i as IDBfEntityArchSupport).With(j => j.Archive)).ToArray();

            //дополнительная обработка ссылок
            if (this.GetSelectedEntityIds != null)
            {
                // The handler receives the arrays built from the selection and can swap them, so
                // linking can target entities other than the selected rows.
                var e = new BfcGetSelectedEntityInfoEventArgs(ids, titles, archs);
                this.GetSelectedEntityIds(this, e);
                ids = e.EntityIds;
                titles = e.Titles;
                archs = e.Archived;
            }

            var lst = new List<EntityItem>();
            for (int i = 0; i < ids.Length; i++)
                lst.Add(new EntityItem(ids[i], titles[i], archs[i]));
            return lst.ToArray();
        }

        private class EntityItem
        {
            public EntityItem(Guid id, string title, bool archived)
            {
                this.Archived = archived;
                this.Title = title;
                this.Id = id;
            }

            public Guid Id { get; private set; }

            public string Title { get; private set; }

            public bool Archived { get; private set; }
        }

        /// <summary>
        /// Runs on every action update and again before execute, and each call rebuilds the
        /// selection list and raises GetSelectedEntityIds. Link creation is refused in the system
        /// database and when every selected item is archived.
        /// </summary>
        public bool CanActionAddEntityLink
        {
            get
            {
                var entities = this.GetEntities();

                if (entities.With(i => i.Length) == 0)
                    return false;

                bool allArchived = entities.All(i => i.Archived);

                if (allArchived) return false;

                return this.DatabaseId != BfdDatabases.SystemDatabaseId;
            }
        }


        [Publish("BfAddEntityLinkActionController.GetSelectedEntityIds")]
        public event EventHandler<BfcGetSelectedEntityInfoEventArgs> GetSelectedEntityIds;

                
        /// <summary>
		/// DoActionAddEntityLinkUpdate
		/// </summary>
		private void DoActionAddEntityLinkUpdate(object sender, EventArgs ea)
        {
            // The action is hidden, not only disabled, whenever linking is not possible or editing
            // is not allowed.
            bool enabled = this.CanActionAddEntityLink && this.EntityViewPermissionController.With(i => i.AllowEdit, true);

            ((MvcBaseAction)sender).Enabled.SetItemValue(this.ThisClassId, enabled);
            ((MvcBaseAction)sender).Visible.SetItemValue(this.ThisClassId, enabled);
        }

		/// <summary>
		/// DoActionAddEntityLinkExecute
		/// </summary>
		private void DoActionAddEntityLinkExecute(object sender, EventArgs ea)
		{
            // Rechecked because the state may have changed since the last update pass.
            if (!this.CanActionAddEntityLink) return;

            var entities = this.GetEntities();
            if (entities.With(i => i.Length) == 0)
                return;

            //создаем экземпляр представления для создания ссылки (непонятно, вместо этого можно напрямую стартовать 
            //диалог создания ссылки по текущему представлению, как реально делается сейчас), однако в такой реализации
            //появляется возможность создания ссылки в уже откртом представлении для родового объекта

            ICfgDetailView v = this.View.ViewInfo.Configuration.FindDetailView<IDBfEntityLinkDetailView>();

            if (v == null) return;

            bool saved = false;

            // Passes only the non-archived ids and titles. Both lists go through the same filter,
            // so they stay aligned by index.
            Action<IMvcBaseView> prepare = view =>
            {
                view.GetService<IBfcEntityLinkDetailViewSeparateModeGeneralController>().EntityIds = entities.Where(i => !i.Archived).Select(i => i.Id).ToArray();
                view.GetService<IBfcEntityLinkDetailViewSeparateModeGeneralController>().Titles = entities.Where(i => !i.Archived).Select(i => i.Title).ToArray();
            };

            // Set only when the dialog reports a save. Cancelling leaves it false, and the other
            // views are then not refreshed.
            Action<IMvcBaseView> saving = i =>
            {
                saved = true;
            };

            this.ViewCreatingStrategy.ShowModalView(this.View, v, prepareSource:null as object,
                prepareView:prepare,
                savedEvent: saving,
                template:MvcGeneralTemplateComponents.General_AllStandard_Buttons);

            // Refreshes every other view in the view space. The current view is excluded.
            if (saved)
                this.ViewUpdatingStrategy.Update(this.View.ViewSpace.Views.Where(i => i != View), byUserCommand:true, refreshUserFilter:null);
		}
	}
}
