/*
 * Fills the general "Create" choice action with one entry per entity that the current connection
 * may create and that has a detail view, and opens that detail view in create mode when an entry
 * is picked. Initialize wires the action to an execute handler and to an update handler that
 * enables it only while it holds items. A permissions-changed message rebuilds the entries. After
 * a create from the entity's own general list view, the new row is focused and selected there;
 * otherwise views are refreshed through the updating strategy. Other subscribed handlers record
 * the last view name and answer view-visibility queries from permissions.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DrawingEx.IconEncoder;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Taskbar;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.TableView;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Allalio.Dtl;
using Allalio.TableManager.Configuration;
using CategoryOrder=Allalio.Bf.Client.Mvc.Actions.MvcActionAttribute.CategoryOrder;

#endregion Using Directives

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcControllerAttribute]
    public class BfcGeneralActionController : BfcBaseGeneralActionController
    {

        #region Nested Types

        /// <summary>
        /// Attachability is decided from the template alone through BfcApplication.IsClientApp; the
        /// view argument is not consulted.
        /// </summary>
        private class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return BfcApplication.IsClientApp(template);
            }

            #endregion IChecker Members
        }

        /// <summary>
        /// One create-menu entry: the entity to create, the detail view that edits it, and the
        /// title and group used for display. A null category is turned into an empty string, so
        /// Category is not null right after construction.
        /// </summary>
        private class Item
        {

            #region Constructors

            public Item(ICfgEntityInfo entityInfo, string title, ICfgDetailView detailView, string category = null, Guid? processTemplateId = null)
            {
                EntityInfo = entityInfo;
                ProcessTemplateId = processTemplateId;
                Title = title;
                DetailView = detailView;
                Category = category ?? String.Empty;
            }

            #endregion Constructors

            #region Properties

            public ICfgEntityInfo EntityInfo { get; set; }

            public Guid? ProcessTemplateId { get; set; }

            public string Title { get; set; }

            public string Category { get; set; }

            public ICfgDetailView DetailView { get; set; }

            #endregion Properties

            /// <summary>
            /// The title is the text shown for the entry, since UpdateActionCreateItems passes
            /// ToString() to AddItem.
            /// </summary>
            public override string ToString()
            {
                return Title;
            }
        }

        #endregion Nested Types

        #region Static

        /// <summary>
        /// Built on first read of JumpList; ExecutionAndPublication makes concurrent first reads on
        /// different threads share a single instance.
        /// </summary>
        private static readonly Lazy<JumpList> jumpList = new Lazy<JumpList>(
            JumpList.CreateJumpList,
            LazyThreadSafetyMode.ExecutionAndPublication
        );

        private static JumpList JumpList { get { return jumpList.Value; } }

        /// <summary>
        /// Returns the path of a per-entity .ico file in an EntityIcons folder under the user's app
        /// data path. The file is built from the small and large images only when it does not exist
        /// yet; an existing file is returned without looking at the images again. Returns null when
        /// neither image could be added.
        /// </summary>
        private static string GetIconFile(
            string entityMetaName, Image smallImage, Image largeImage
        )
        {
            var iconDir = Path.Combine(
                AllalioPaths.UserAppDataPath, "EntityIcons"
            );
            var iconFile = Path.Combine(iconDir, entityMetaName + ".ico");
            if (!File.Exists(iconFile))
            {
                var icon = new DrawingEx.IconEncoder.Icon();
                AddIconImageSafe(icon, smallImage);
                AddIconImageSafe(icon, largeImage);
                // AddIconImageSafe adds every non-null image, so zero images means both were null;
                // no file or folder is written in that case.
                if (icon.Images.Count == 0)
                {
                    return null;
                }
                if (!Directory.Exists(iconDir))
                {
                    Directory.CreateDirectory(iconDir);
                }
                icon.Save(iconFile);
            }
            return iconFile;
        }

        /// <summary>
        /// helper метод для добавления нового изображения в иконку.
        /// </summary>
        /// <remarks>Метод иключает взможность возникновения исключительной ситуации если входящие параметры не валидны.</remarks>
        private static void AddIconImageSafe(DrawingEx.IconEncoder.Icon icon, Image image)
        {
            if (image == null) { return; }
            var bitmap = image as Bitmap;
            // IconImage32bpp takes a Bitmap, so any other kind of Image is first copied into a new
            // Bitmap.
            if (bitmap == null) { bitmap = new Bitmap(image); }
            icon.Images.Add(new IconImage32bpp(bitmap));
        }

        #endregion Static

        #region Properties

        /// <summary>
        /// Used on permission changes to recompute which main views are visible.
        /// </summary>
        [Inject]
        public IMvcChoiceMainViewController ChoiceMainViewController { get; set; }

        /// <summary>
        /// Choice action whose item values are Item objects; its list is rebuilt by
        /// UpdateActionCreateItems and read back in DoEntityCreateExecute.
        /// </summary>
        [MvcActionAttribute("General", "Create", Flags = MvcActionFlags.NotCaption)]
        [AllalioImageAttribute("AddAction")]
        [Inject]
        public MvcChoiceAction ActionEntityCreate { get; set; }

        [Inject]
        public IBfcLocalApplicationSettingsProvider LocalApplicationSettingsProvider
        {
            get;
            set;
        }

        /// <summary>
        /// Refreshes views after a create when the current view is not the created entity's general
        /// list view.
        /// </summary>
        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// base.Initialize runs first; then the create action gets DoEntityCreateExecute for
        /// picking an item and DoProcessCreateUpdate for its enabled state.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            SetupCommandsAction(
                ActionEntityCreate,
                DoEntityCreateExecute,
                DoProcessCreateUpdate
            );
        }

        private void UpdateActionCreateItems(bool updateJumpList)
        {
            if (!TaskbarManager.IsPlatformSupported)
            {
                updateJumpList = false;
            }
            updateJumpList = false;
            var jumpListItems = new List<Tuple<string, string, Image, Image>>();
            // BeginUpdate and EndUpdate bracket the clear and refill, and the finally block keeps
            // them paired even when a configuration or permission lookup throws.
            ActionEntityCreate.BeginUpdate();
            try
            {
                // Clearing first means a rebuild after a permission change drops entities that are
                // no longer allowed instead of adding duplicates.
                ActionEntityCreate.Clear();
                var items = new List<Item>();
                // Fetched once, outside the loop, so the entity template entity can be excluded by
                // reference comparison below.
                var entityTemplateInfo = Configuration.GetEntityInfo<IDBfEntityTemplate>();
                foreach (var entityInfo in View.ViewInfo.Configuration.EntityInfos())
                {
                    // Entities the connection has no Create permission for are left out of the
                    // menu.
                    if (!Configuration.IsAllowEntityOperation(
                            Connection, BfdPermissionEntityOperationFlags.Create, entityInfo.MetaName
                        ))
                    {
                        continue;
                    }
                    var detailView = entityInfo.FindDetailViewInfo(false);
                    // Entities without a detail view cannot be opened in create mode, so they are
                    // skipped, as is the entity template entity.
                    if (detailView == null || entityInfo == entityTemplateInfo)
                    {
                        continue;
                    }
                    var category = entityInfo.RootEntityItemInfo().DisplayName;
                    // The entity's display name is the title and the root item's display name is
                    // the category, so items of one root share a menu group.
                    items.Add(new Item(entityInfo, entityInfo.DisplayName, detailView, category));
                }

                // The sort key joins the root display name and the title, so entries group by root
                // and sort by title inside it; for example, root "Sales" with titles "Order" and
                // "Invoice" gives keys "SalesInvoice" and "SalesOrder", putting Invoice first.
                items.OrderBy(i => i.EntityInfo.RootEntityItemInfo().DisplayName + i.Title)
                    .ForEach(i =>
                             {
                                 // The Item itself is stored as the entry value, which
                                 // DoEntityCreateExecute reads back with ValueAs<Item>.
                                 ActionEntityCreate.AddItem(i, i.ToString(), i.Category, i.EntityInfo);
                                 if (i.ProcessTemplateId.HasValue) { return; }
                                 if (updateJumpList)
                                 {
                                     jumpListItems.Add(Tuple.Create(
                                                           i.EntityInfo.MetaName, i.Title,
                                                           i.EntityInfo.SmallImageSafe(), i.EntityInfo.LargeImageSafe())
                                     );
                                 }
                             });

                if (updateJumpList)
                {
                    Task.Factory.StartNew(() =>
                                          {
                                              try
                                              {
                                                  JumpList.ClearAllUserTasks();
                                                  var category = new JumpListCustomCategory(
                                                      GetString("STR_EntityCreateCategory")
                                                  );
                                                  JumpList.AddCustomCategories(category);
                                                  foreach (var item in jumpListItems.OrderBy(i => i.Item2))
                                                  {
                                                      var link = new JumpListLink(
                                                          BfdUrlBuilder.CreateEntity(item.Item1), item.Item2
                                                      );

                                                      var iconFile = GetIconFile(item.Item1, item.Item3, item.Item4);
                                                      if (iconFile.IsNotEmpty())
                                                      {
                                                          link.IconReference = new IconReference(iconFile, 0);
                                                      }

                                                      category.AddJumpListItems(link);
                                                  }
                                                  if (updateJumpList) { JumpList.Refresh(); }
                                              }
                                              catch (Exception exception)
                                              {
                                                  if (exception is OutOfMemoryException) { throw; }
                                                  Logger.Error(exception, "Failed update jump list");
                                              }
                                          }
                    );
                }
            }
            finally
            {
                ActionEntityCreate.EndUpdate();
            }
        }

        /// <summary>
        /// Opens the picked entity's detail view in create mode, then brings the new row into view.
        /// requestValues carries an Id slot set to null before Show; a value placed there is used
        /// as the id of the created row, and a null value ends the method with no refresh at all.
        /// </summary>
        private void DoEntityCreateExecute(object sender, MvcChoiceActionItemEventArgs ea)
        {
            var item = ea.Item.ValueAs<Item>();
            var contextItem = new Dictionary<object, object>();
            var requestValues = new Dictionary<object, object>();
            var fieldId = BfdQueryField.Create<IBfBaseEntityItem>(i => i.Id);
            requestValues[fieldId] = null;
            // The current view is passed to the detail view only when it is the entity's general
            // list view; otherwise null is passed.
            var view = View.ViewInfo == item.EntityInfo.FindGeneralListView() ? View : null;
            item.DetailView.Show(null, view, requestValues, contextItem, MvcDetailViewState.EntityCreate);
            var focusedItemId = requestValues[fieldId];
            if (focusedItemId == null) { return; }
            if (view == null)
            {
                // No matching list view is open, so views are refreshed through the strategy
                // instead of focusing a row.
                ViewUpdatingStrategy.Update();
            }
            else
            {
                (View as IMvcTableView).With(
                    i =>
                    {
                        // Focus moves to the new row, and the selection is set to a single-element
                        // array holding its id.
                        i.SetFocus(focusedItemId);
                        i.SetSelection(new[] { focusedItemId });
                    });
            }
        }

        /// <summary>
        /// The sender is the create action; under this controller's key (ThisClassId) its Enabled
        /// value is true only when it has at least one item, so an empty create menu is disabled.
        /// </summary>
        private void DoProcessCreateUpdate(object sender, EventArgs e)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(
                ThisClassId, ((MvcChoiceAction)sender).Items.Any()
            );
        }

        #region Handling Events

        /// <summary>
        /// Runs on BeforeTemplateAttached. The view name is stored as the last view only when the
        /// current managed thread id equals AllalioAppKernel.MainThreadId; on any other thread the
        /// settings stay unchanged.
        /// </summary>
        [Subscribe(MvcEventKeys.BeforeTemplateAttached)]
        private void DoView_Activate(object sender, EventArgs ea)
        {
            // ReSharper disable PossibleNullReferenceException
            if (AllalioAppKernel.MainThreadId == Thread.CurrentThread.ManagedThreadId)
                // ReSharper restore PossibleNullReferenceException
            {
                LocalApplicationSettingsProvider.LocalApplicationSettings.LastViewName = View.ViewName;
            }
        }

        /// <summary>
        /// When ea.Activate is false, main view visibility is recomputed first; in every case the
        /// create items are rebuilt afterwards to match the new permissions.
        /// </summary>
        [Subscribe(BfcPermissionUpdateEventKind.ClearCacheOnly)]
        private void DoPermissionsChanged(object sender, BfcPermissionsChangedEventArgs ea)
        {
            if (!ea.Activate)
            {
                ChoiceMainViewController.UpdateViewsVisible();
            }
            UpdateActionCreateItems(true);
        }

        /// <summary>
        /// The answer comes from the view's IsAllowShowView for the current connection and
        /// overwrites whatever ea.Visible already held.
        /// </summary>
        [Subscribe(MvcEventKeys.GetClientViewVisible)]
        private void DoMainViewChoiceController_GetViewVisible(object sender, MvcGetViewVisibleEventArgs ea)
        {
            ea.Visible = ea.View.IsAllowShowView(Connection);
        }

        #endregion Handling Events

        #endregion Methods
    }
}
