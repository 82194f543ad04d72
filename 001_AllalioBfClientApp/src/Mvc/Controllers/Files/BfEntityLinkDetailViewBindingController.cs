/*
 * Controller for detail views of IDBfEntityLinkDetailView that shapes the editors around the
 * entity link. It binds the Entity editor to a lookup dialog whose view name comes from the data
 * object's LookupView. It keeps the Entity layout item's caption in step with the chosen entity
 * type and adds a file-open button to the HyperLink editor once view settings load. Property names
 * are resolved once in the static constructor and compared against event data and layout item
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Allalio.Components.MessageBroker;
using Allalio.Bf.Dtl;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Dtl.Data;
using DevExpress.XtraGrid.Columns;
using Allalio.Bf.Client.Actions;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Client.Mvc.Controllers;
using DevExpress.XtraLayout;
using DevExpress.XtraEditors.Controls;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using Allalio.Components.DataObjectTracker;
using Allalio.Components;
using Allalio.Components.Controls.FilePathControl;
using Allalio.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
    [MvcController(MvcControllerFlags.AutoSubscribe)]
    public class BfEntityLinkDetailViewBindingController : MvcBaseBindingsController
    {
        static BfEntityLinkDetailViewBindingController()
        {
            // Resolving names through expressions keeps them in step with the interface if its
            // properties are renamed.
            pType = ReflectOn<IDBfEntityLinkDetailView>.GetPropertyName(i => i.EntityType);
            pEntity = ReflectOn<IDBfEntityLinkDetailView>.GetPropertyName(i => i.Entity);
            pHyperLink = ReflectOn<IDBfEntityLinkDetailView>.GetPropertyName(i => i.HyperLink);
        }

        /// <summary>
        /// Lets the controller attach only to views of IDBfEntityLinkDetailView.
        /// </summary>
        class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<IDBfEntityLinkDetailView>();
            }

            #endregion
        }

        static readonly string pType;
        static readonly string pEntity;
        static readonly string pHyperLink;

        public override IEnumerable<MvcViewControlBinding> ControlBindings
        {
            // Yields a single binding: the Entity control uses the lookup dialog editor, and the
            // dialog's view comes from the data object's LookupView property.
            get { yield return new MvcViewControlBinding(ReflectOn<IDBfEntityLinkDetailView>.GetPropertyName(i => i.Entity), MvcControlBindingsConst.STR_LookupDialogEditViewName, View.DataSource, ReflectOn<BfEntityLinkDetailViewDataObject>.GetPropertyName(i => i.LookupView)); }
        }

        [Subscribe(MvcEventKeys.ViewInitialized)]
        void DoView_Initialized(object sender, EventArgs ea)
        {
            // Passing null sets the caption to the default text "Entity".
            UpdateLabel(null);
        }

        private void UpdateLabel(object val)
        {
            (View as IMvcDetailView).
                With(i =>
                {
                    // The layout item is found by the Entity property name. If the view is not a
                    // detail view or no such item exists, the With chain stops and nothing
                    // changes.
                    return i.LayoutControl.Items.FindByName(pEntity);
                }).
                With(i => i.Text = ((object)val).With(j => j.ToStringSafe(), "Entity"));
        }

        [Subscribe(MvcEventKeys.ObjectTrackingPropertyChanged)]
        void DoDataObjectTracking_PropertyChanged(object sender, AllalioObjectPropertyChangedEventArgs ea)
        {
            // Only EntityType changes affect the caption; all other tracked properties are
            // ignored.
            if (ea.PropertyName != pType)
                return;
            // Choosing the hyperlink type leaves the caption as it was instead of showing the
            // hyperlink value's text.
            if (View.ViewInfo.Configuration.EntityHyperLinkValue().Equals(ea.NewValue))
                return;
            UpdateLabel(ea.NewValue);
        }

        #region SettingsLoaded
        [Subscribe(MvcEventKeys.ViewSettingsLoaded)]
        void DoView_SettingsLoaded(object sender, EventArgs ea)
        {
            ((ICfgDetailView)(object)View.ViewInfo).Items().Items().FirstOrDefault(i => i.Name == pHyperLink).With(i =>
                View.DefineEditorButton(i, "bOpenDiloag", ButtonPredefines.Glyph,
                    b =>
                    {
                        b.Image = CfgImagesExtensions.ImageSafe("file_open_16");
                    }, DoOpenDialogClick));
        }

        void DoOpenDialogClick(BaseEdit editor, ICfgRepositoryItem itemInfo)
        {
            bool showFileName = true;
            // The dialog starts from the editor's current text. The callback writes the chosen
            // path back into the editor and returns true.
            MvcRepositoryItemFilePathEdit.ShowOpenFileDialog(editor.EditValue as string, editor.FindForm(), i =>
            {
                editor.EditValue = i;
                return true;
            }, null, 0, showFileName);

        }
        #endregion

    }
}
