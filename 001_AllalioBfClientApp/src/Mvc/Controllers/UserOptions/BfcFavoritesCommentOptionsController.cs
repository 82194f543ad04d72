/*
 * Drives the favorites part of the user options detail view. On load it fills a list of candidate
 * views marked with their current favorite state. On save it sends the checked views, in order, to
 * the main form's ribbon action container. The Checker attaches it only to user options detail
 * views, and a message-broker subscription adjusts the comment label once the view's controls
 * exist. DoSave reads only the Views list and not the options row, so with an empty list it sends
 * an empty favorites array.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.RibbonBar;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Controllers.OptionsView;
using Allalio.Components;
using Allalio.Components.BindingList;
using Allalio.Components.Controls;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using Allalio.Components.Data;
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [MvcController(MvcControllerFlags.ServiceController)]
    public class BfcFavoritesCommentOptionsController
        : MvcBaseOptionsViewController<IBfcFavoritesCommentDataObject>
        , IBfcFavoritesCommentOptionsController 
    {
        #region Checker

        class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsUserOptionsDetailView();
            }

            #endregion
        }

        #endregion

        [Ninject.Core.Inject]
        public IBfcConnection Connection { get; set; }

        [Ninject.Core.Inject]
        public IBfcDatabaseClientViewsConfiguration ClientViewsConfiguration { get; set; }

        #region Events controller

        /// <summary>
        /// Runs after the detail view creates its controls. It looks up the label by the
        /// FavoritesComment property name and puts its line on top without word wrap. If no control
        /// has that name, nothing changes.
        /// </summary>
        [Allalio.Components.MessageBroker.Subscribe(MvcEventKeys.DoDetailView_ControlsCreated)]
        void DoDetailView_ControlsCreated(object sender, EventArgs ea)
        {
            string lblName = ReflectOn<IBfcFavoritesCommentDataObject>.GetPropertyName(i => i.FavoritesComment);

            AllalioLabelEx lbl = (AllalioLabelEx)View.Controls.FirstOrDefault(i => i.Name == lblName);
            if (lbl != null)
            {
                lbl.LabelControl.LineLocation = LineLocation.Top;
                lbl.LabelControl.Appearance.TextOptions.WordWrap = WordWrap.NoWrap;
            }
        }
        #endregion

        /// <summary>
        /// The list is created on first access to Views and reused afterwards, so later loads
        /// refill the same instance.
        /// </summary>
        AllalioDataObjectBindingList<IBfcFavoritesDataObject> views;

        public AllalioDataObjectBindingList<IBfcFavoritesDataObject> Views 
        {
            get
            {
                if (views == null)
                {
                    views = new AllalioDataObjectBindingList<IBfcFavoritesDataObject>();
                }
                return views;
            }
        }

        protected override void DoValidate(IBfcFavoritesCommentDataObject dataRow, AllalioErrorInfoContainer errorInfo)
        {
        }

        protected override void DoLoad(IBfcFavoritesCommentDataObject optionsDataRow)
        {
            BfFavoriteViewItem[] favoriteViews = ClientViewsConfiguration.GetFavoriteViews();

            optionsDataRow.FavoritesComment = GetString("FavoritesComment");

            // Clearing first keeps repeated loads from adding duplicate rows.
            Views.Clear();
            // Only views available on the main form and allowed for the current connection become
            // candidates.
            foreach (var view in ClientViewsConfiguration.Views().Where(i => i.AvailableForMainForm && i.IsAllowShowView(Connection)))
            {
                // This is the view's position in the current favorites, or -1 if it is not a
                // favorite. With favorites [A, B], view B gets 1 and is checked with B's LargeIcon
                // flag, while view C gets -1, unchecked, with LargeIcon false.
                var index = favoriteViews.FindIndex(i => i.ViewName == view.ViewName);

                IBfcFavoritesDataObject row = Views.AddNew();

                row.Check = index >= 0;
                row.LargeIcon = index >= 0 ? favoriteViews[index].LargeIcon : false;
                row.Index = index;
                row.ViewName = new AllalioLookupValue(view.ViewName, view.Caption);

                // Marks the freshly loaded row as unmodified so the loaded state does not count as
                // a user edit.
                row.ResetModified();
            }
        }

        protected override void DoSave(IBfcFavoritesCommentDataObject optionsDataRow)
        {
            // Checked rows are sorted by their loaded favorites position, and newly checked views
            // keep -1, so they come first. Checked C(-1), B(1), A(0) save as C, A, B.
            BfFavoriteViewItem[] favoriteViews
                = Views.Where(i => i.Check).OrderBy(i => i.Index).Select(i => new BfFavoriteViewItem(i.ViewName.ToId<string>(), i.LargeIcon)).ToArray();

            // Goes from the main form's template services to the ribbon action container and hands
            // it the new favorites array.
            MvcFormService.MainForm.With(i => i.TemplateControl.Template.Services.Service<IMvcRibbonActionContainer>())
                    .With(i => i.SetFavoriteViews(favoriteViews));
        }
    }
}
