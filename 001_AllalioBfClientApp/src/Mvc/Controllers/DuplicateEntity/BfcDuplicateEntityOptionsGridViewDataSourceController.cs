/*
 * Builds the rows of a grid that lists an entity's fields which may be copied when it is
 * duplicated, each row with a check mark and a display name. A direct data-update event triggers
 * the rebuild only once, guarded by a flag that view deactivation resets, and ForceUpdate can also
 * be called to rebuild at once. The rebuild finds the entity through the owner of the parent view,
 * reads any saved duplicate options for that entity, and filters its duplicable fields. Each
 * remaining field is published through an event, whose handlers may drop the field or preset its
 * check state before a row is added.
 */
using System;
using System.Linq;

using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.DuplicateEntity;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Commands;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Services.Storage;
using Allalio.Bf.Client.Mvc.Views.DetailView;

using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;

using Allalio.Bf.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
    [MvcControllerAttribute]
    public class BfcDuplicateEntityOptionsGridViewDataSourceController : MvcBaseDataSourceController, IBfcDuplicateEntityOptionsGridViewDataSourceController
    {
        /// <summary>
        /// True once the grid has been filled; it blocks rebuilds on repeated update events until
        /// the view deactivates.
        /// </summary>
        bool updated;
        /// <summary>
        /// Name of the Folder property, compared against field names so that the folder field can
        /// be hidden.
        /// </summary>
        private static readonly string pFolder = ReflectOn<IDBfAreaFieldSupport>.GetPropertyName(k => k.Folder);

        [PublishAttribute("CheckForDuplicateFieldIsAllow")]
        public event EventHandler<BfcCheckForDuplicateFieldIsAllowEventArgs> CheckForDuplicateFieldIsAllow;

        ICfgEntityInfo FindEntityInfo()
        {
            var entityView = View.ParentView.With(i => i.OwnerView);
            if (entityView == null || !entityView.ViewInfo.IsEntityItemDefined())
            {
                return null;
            }
            return entityView.ViewInfo.EntityItemInfo().EntityInfo();
        }

        [SubscribeAttribute(MvcEventKeys.DoView_Deactivate)]
        private void DoView_Deactivate(object sender, EventArgs ea)
        {

            ResetUpdateFlag();
        }

        public void ResetUpdateFlag()
        {
            updated = false;
        }

        public void ForceUpdate()
        {
            // Clearing comes first, so when no entity is found the grid is left empty rather than
            // stale.
            DataSource.Clear();

            var entityInfo = FindEntityInfo();
            if (entityInfo == null)
            {
                return;
            }

            var optionsViewInfo = ((IAllalioConfigurationNode)View.ParentView.ViewInfo).Find<ICfgDuplicateOptionsViewData>(entityInfo.MetaName);

            bool showFolders = false;
            if (View.ParentView.ViewInfo.IsViewOf<IDBfDuplicateEntityOptionsDetailView>())
            {
                // The folder field is offered only when the detail row has no folder set yet.
                showFolders = ((IDBfDuplicateEntityOptionsDetailView)((IMvcDetailView)View.ParentView).DataRow).Folder.IsNull;
            }

            var fields = from i in entityInfo.DuplicateFields()
                         where showFolders || (i.Name != pFolder)
                         where !i.AlwaysDuplicate
                         select i;

            foreach (var field in fields)
            {
                // Allow starts true, so with no subscribers every filtered field gets a row.
                var item = new BfcCheckForDuplicateFieldIsAllowEventArgs(field.Name, true);
                if (CheckForDuplicateFieldIsAllow != null)
                {
                    CheckForDuplicateFieldIsAllow(this, item);
                }

                if (!item.Allow)
                {
                    continue;
                }

                var newItem = (IDBfDuplicateEntityOptionGridView)DataSource.AddNew();

                // A check set by a handler wins. Otherwise a field is checked when no saved field
                // list exists or when the list names it. For example, a saved list {A} checks A
                // but not B.
                newItem.Check = item.Check ?? (optionsViewInfo.With(i => i.SelectedFields) == null || optionsViewInfo.SelectedFields.Contains(field.Name));
                newItem.Name = field.Name;
                newItem.DisplayName = field.DisplayName;
            }
        }

        [SubscribeAttribute(MvcEventKeys.DoView_DataUpdateDirect)]
        private void DoView_DataUpdateDirect(object sender, EventArgs ea)
        {
            if (updated)
            {
                return;
            }
            updated = true;
            ForceUpdate();
        }

        #region IChecker
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IDBfDuplicateEntityOptionGridView>();
            }
        }
        #endregion
    }
}
