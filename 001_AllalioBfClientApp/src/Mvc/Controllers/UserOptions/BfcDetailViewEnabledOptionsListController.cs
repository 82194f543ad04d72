/*
 * Shows a checkbox grid with one row for each main-form view that has detail-type additional
 * views, and pushes each row's on/off state onto those additional views on save. LoadOptions
 * builds the rows from the views configuration. Clicks, double clicks and key presses toggle
 * Enabled on the clicked row together with the selection. SaveOptions compares each row with the
 * configuration, updates the additional view infos and removes view-creation cache items. If the
 * main form's current view was affected, it is recreated later through a timer instead of inline.
 * ViewList supplies captions and images for the ViewName column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.OptionsView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Components;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Allalio.Bf.Client.Mvc.Registrators;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [MvcController(MvcControllerFlags.AllowWithoutConfiguration)]
    public class BfcDetailViewEnabledOptionsListController : MvcBaseDataSourceController, IMvcOptionsSubViewSaveLoadSupport, IMvcControlBindingsProvider
    {
        #region Private members

        #region Properties

        /// <summary>
        /// Created lazily by ViewList and reused afterwards, and it lists only views available for
        /// the main form.
        /// </summary>
        private MvcBindingSource<AllalioImageComboBoxItem> viewList;

        #endregion Properties

        #region Services and stuff

        [Inject]
        public IMvcTimerManager TimerManager { get; set; }
        [Inject]
        public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }
        [Inject]
        public IBfcDatabaseClientViewsConfiguration ClientViewsConfiguration { get; set; }
        [Inject]
        public IBfcConnection Connection { get; set; }

        #endregion Services and stuff

        #region Internale classes

        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                // Attaches only to grids of IBfcDetailViewEnabledDataObject, which the cast in
                // GridView and the typed checkbox handlers depend on.
                return view.ViewInfo.IsViewGrid<IBfcDetailViewEnabledDataObject>();
            }
        }

        #endregion Internale classes

        private IMvcGridView GridView
        {
            get { return (IMvcGridView)View; }
        }

        #region Events

        [Subscribe(MvcEventKeys.OnViewMouseClick)]
        private void DoView_MouseClick(object sender, MouseEventArgs ea)
        {
            GridView.ProcessCheckBox_MouseClick<IBfcDetailViewEnabledDataObject>(ea, i => i.Enabled, DoItemCheck);
        }

        [Subscribe(MvcEventKeys.OnViewMouseDoubleClick)]
        private void DoView_MouseDoubleClick(object sender, MouseEventArgs ea)
        {
            // Double clicks go through the same checkbox handling as single clicks.
            DoView_MouseClick(sender, ea);
        }

        [Subscribe(MvcEventKeys.OnViewProcessKey)]
        private void DoView_ProcessKey(object sender, KeyEventArgs ea)
        {
            GridView.ProcessCheckBox_ProcessKey<IBfcDetailViewEnabledDataObject>(ea, DoItemCheck);
        }

        private static void DoItemCheck(IBfcDetailViewEnabledDataObject row, IBfcDetailViewEnabledDataObject[] sel)
        {
            // The clicked row is merged into the selection, and every affected row gets the
            // negation of the first affected row's Enabled, so a mixed selection becomes uniform:
            // if the first row is enabled, all rows become disabled.
            var affectedRows = sel.UnionOneSafe(row);

            var enabled = affectedRows.Select(i => i.Enabled).FirstOrDefault();

            affectedRows.ForEach(i => { i.Enabled = !enabled; });
        }
        #endregion Events

        #endregion Private members

        #region IMvcOptionsSubViewSaveLoadSupport Members

        public bool SavingOptions()
        {
            return true;
        }

        public void SaveOptions()
        {
            var viewsChanged = false;

            // The view is read once before the loop, so every row is compared with the same main
            // view and that same instance is handed to the recreate timer.
            var view = GetMainView();

            foreach (var row in DataSource.OfType<IBfcDetailViewEnabledDataObject>())
            {
                // The row's lookup value is converted back to a view id to fetch the configured
                // view.
                var i = ClientViewsConfiguration.GetView(row.ViewName.ToId<string>());

                var addInfos = AdditionalDetailViewInfos(i);

                // A view counts as enabled only when all of its detail additional views are. A row
                // is applied only when it differs, so an untouched row over a mixed state (shown
                // as unchecked) leaves the stored flags unchanged.
                var enabled = addInfos.All(i_ => i_.Enabled);

                if (row.Enabled != enabled)
                {
                    addInfos.ForEach(i_ => { i_.Enabled = row.Enabled; });

                    // The main form's current view has its cache items removed with false and is
                    // recreated after the loop; any other view has them removed with true.
                    if (view.With(i_ => i_.ViewName) == i.ViewName)
                    {
                        ViewCreatingStrategy.RemoveCacheItems(i, false);
                        viewsChanged = true;
                    }
                    else
                    {
                        ViewCreatingStrategy.RemoveCacheItems(i, true);
                    }
                }
            }

            if (viewsChanged)
            {
                RaiseRecreateMainView(view);
            }
        }

        private void RaiseRecreateMainView(IMvcBaseView mainView)
        {
            // The timer id is ThisClassId plus a fixed suffix, and mainView is passed as the state
            // that the callback receives as i.
            TimerManager.SetTimer(ThisClassId + "RecreateMainView", 10, i =>
            {
                var view = (IMvcBaseView)i;

                // If the main form shows a different view by the time the timer fires, the
                // recreation is dropped.
                if (view != GetMainView())
                {
                    return;
                }

                // While actions are suspended, the timer is set again with the same view, so the
                // recreation retries until they resume.
                if (MvcBaseAction.SuspendExecutingActions)
                {
                    RaiseRecreateMainView(view);
                    return;
                }

                // Switches the view to its own ViewInfo using the Cache update kind, after
                // SaveOptions has removed its cache items.
                view.SwitchToView(view.ViewInfo, false, null, MvcCreatingStrategyUpdateKind.Cache, null, "");
            }, mainView);
        }

        private static IMvcBaseView GetMainView()
        {
            return MvcFormService.MainForm.With(i => i.TemplateControl.Template.View);
        }

        /// <summary>
        /// LoadOptions and SaveOptions share this filter, so the enabled state is read and written
        /// over the same set: detail views with an entity item defined.
        /// </summary>
        private ICfgAdditionalViewInfo[] AdditionalDetailViewInfos(ICfgView view)
        {
            return view.AdditionalViewInfos(false).Where(
                i => i.AdditionalView.IsDetailView() &&
                    i.AdditionalView.IsEntityItemDefined()).ToArray();
        }

        public void LoadOptions()
        {
            // Rows are rebuilt from scratch on each load.
            DataSource.Clear();

            foreach (var view in ClientViewsConfiguration.Views())
            {
                // Views hidden from the main form, not allowed for the current connection, or
                // without any qualifying detail view get no row.
                if (view.AvailableForMainForm && view.IsAllowShowView(Connection))
                {
                    var addInfos = AdditionalDetailViewInfos(view);

                    if (addInfos.Length > 0)
                    {
                        var i = (IBfcDetailViewEnabledDataObject)DataSource.AddNew();

                        i.Enabled = addInfos.All(i_ => i_.Enabled);
                        i.ViewName = new AllalioLookupValue(view.ViewName, view.Caption);

                        // Clears the modified state so the freshly loaded values do not look like
                        // user edits.
                        i.ResetModified();
                    }
                }
            }
        }

        public void ValidateOptions(AllalioErrorInfoContainer errorInfo)
        {
        }

        public void CancelOptions()
        {
        }

        #endregion IMvcOptionsSubViewSaveLoadSupport Members

        #region IMvcControlBindingsProvider Members

        public MvcBindingSource<AllalioImageComboBoxItem> ViewList
        {
            get
            {
                if (viewList == null)
                {
                    viewList = new MvcBindingSource<AllalioImageComboBoxItem>();

                    viewList.SetupDataSource(ClientViewsConfiguration.Views()
                        .Where(i => i.AvailableForMainForm)
                        .Select(i => AllalioImageComboBoxItem.CreateWithValueAsLookup(i.ViewName, i.Caption,
                        i.SmallImageSafe())));
                }

                return viewList;
            }
        }

        public IEnumerable<MvcViewControlBinding> ControlBindings
        {
            get
            {
                // Gives the ViewName column its lookup list of captions and images from ViewList.
                yield return MvcViewControlBinding.CreateLookupDataSourceBinding<IBfcDetailViewEnabledDataObject>(
                    i => i.ViewName, ViewList);
            }
        }
        #endregion IMvcControlBindingsProvider Members
    }
}
