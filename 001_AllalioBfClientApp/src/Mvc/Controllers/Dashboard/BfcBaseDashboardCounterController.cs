/*
 * Base controller for dashboard counters shown as HyperLinkEdit controls on a detail view. A
 * subclass calls RegisterCounter with a field name and a criteria builder, and each counter binds
 * to the link control of that name. Each counter's visibility comes from entity select permission
 * or from storage registry visibility. On click, the counter switches to a main-form view of TView
 * and applies its filter. The shared counters list is walked when permissions change, when the
 * data source is refreshed, and when control bindings are read.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers.Dashboard
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using DevExpress.Data.Filtering;
    using DevExpress.LookAndFeel;
    using DevExpress.Skins;
    using DevExpress.XtraEditors;
    using Ninject.Core;
    using Allalio.Bf.Client.Connection;
    using Allalio.Bf.Client.Mvc;
    using Allalio.Bf.Client.Mvc.Actions;
    using Allalio.Bf.Client.Mvc.Controllers;
    using Allalio.Bf.Client.Mvc.Views;
    using Allalio.Bf.Client.Mvc.Views.DetailView;
    using Allalio.Bf.Configuration;
    using Allalio.Bf.Configuration.Permissions2;
    using Allalio.Bf.Dtl.Data;
    using Allalio.Bf.Server.EntityManager.Configuration;
    using Allalio.Bf.StorageRegistry.Configuration;
    using Allalio.Components;
    using Allalio.Components.DataObject;
    using Allalio.Components.MessageBroker;
    using Allalio.TableManager.Configuration;

    public partial class BfcBaseDashboardCounterController : MvcBaseController, IMvcControlBindingsProvider
    {
        /// <summary>
        /// Filled by RegisterCounter in call order, and the handlers below walk it.
        /// </summary>
        private readonly List<IBfcDashboardCounterItem> counters = new List<IBfcDashboardCounterItem>();

        [Inject]
        public IBfcConnection Connection { get; set; }

        protected IBfcDashboardCounterItem RegisterCounter<TView, TData>(string fieldName, Func<IAllalioCriteriaProvider<TData>, CriteriaOperator> criteriaBuilder)
        {
            var filter = Criteria.Build<TData>(i => criteriaBuilder(i));
            // Single throws unless exactly one HyperLinkEdit carries the field name, and the cast
            // throws if View is not a detail view, so counters can be registered only on a detail
            // view that already has its controls.
            var result = new CounterItem<TView, TData>(filter, fieldName, this.CounterControls.Single(i => i.Name == fieldName), this.Connection, (IMvcDetailView)View);
            this.counters.Add(result);

            return result;
        }

        /// <summary>
        /// Only HyperLinkEdit controls among the view's controls are candidates for counters.
        /// </summary>
        private IEnumerable<HyperLinkEdit> CounterControls
        {
            get { return ((IMvcDetailView)View).Controls.OfType<HyperLinkEdit>(); }
        }

        [Subscribe(BfcPermissionUpdateEventKind.Changed)]
        private void DoPermissionsChanged(object sender, EventArgs ea)
        {
            // Visibility is recomputed for every counter, since permissions decide it.
            this.counters.ForEach(i => i.UpdateVisible());
        }

        public IEnumerable<MvcViewControlBinding> ControlBindings
        {
            get
            {
                foreach (var i in this.counters)
                {
                    // Binds the visibility of the control named by FieldName to the counter's
                    // Visible property, so setting Visible shows or hides the link.
                    yield return new MvcViewControlBinding(i.FieldName, MvcControlBindingsConst.STR_ControlVisible, i, ReflectOn<IBfcDashboardCounterItem>.GetPropertyName(k => k.Visible));
                }
            }
        }

        [Subscribe(MvcEventKeys.View_RefreshDataSourceAction)]
        private void DoUpdateDataSource(object sender, EventArgs ea)
        {
            this.counters.ForEach(i => i.Update());
        }

        private partial class CounterItem<TView, TData> : AllalioBaseDataObject, IBfcDashboardCounterItem
        {
            private bool visible;
            private IBfcConnection connection;
            private IMvcDetailView dashBoardView;

            public CriteriaOperator Filter { get; set; }

            public string FieldName { get; set; }

            public string ClickViewName { get; set; }

            public bool IgnoreFilterWhenProcessClick { get; set; }


            public HyperLinkEdit Editor { get; set; }

            public CounterItem(CriteriaOperator filter, string fieldName, HyperLinkEdit editor, IBfcConnection connection, IMvcDetailView dashBoardView)
            {
                this.Filter = filter;
                this.FieldName = fieldName;
                this.connection = connection;
                this.dashBoardView = dashBoardView;

                this.Editor = editor;
                // The click on the link reaches Click through DoCounterClick.
                this.Editor.OpenLink += this.DoCounterClick;

                // Уствнавливает имя представления
                this.ClickViewName = dashBoardView.ViewInfo.Configuration.Views()
                    .FirstOrDefault(i => i.IsViewOf<TView>() && i.AvailableForMainForm).With(i => i.ViewName);

                // Visibility is worked out once at construction; later permission changes
                // recompute it through the controller.
                this.UpdateVisible();
            }

            // Отрабатывает клик по счетчику
            public void Click(long value)
            {
                // A zero count, no target view, or suspended actions make the click do nothing.
                if (value == 0 || this.ClickViewName.IsNullOrEmpty() || MvcBaseAction.SuspendExecutingActions)
                {
                    return;
                }

                // The filter is applied in the callback on the view switched to, and only when
                // that view is a table view and IgnoreFilterWhenProcessClick is false.
                this.dashBoardView.SwitchToView(this.ClickViewName, false, view =>
                {
                    // Устанавливает фильтр 
                    if (view is IMvcTableView && !this.IgnoreFilterWhenProcessClick)
                    {
                        ((IMvcTableView)view).CurrentLayout().SetFilter(this.Filter);
                    }
                });
            }

            public bool Visible
            {
                get { return this.visible; }
                set { this.SetPropertyValue(() => this.Visible, ref this.visible, value); }
            }

            public void UpdateVisible()
            {
                var cfg = this.dashBoardView.ViewInfo.Configuration;

                // По сущности
                var metaName = cfg.FindEntityItemInfo(typeof(TData)).With(i => i.EntityInfo().MetaName);
                // The entity permission decides when TData maps to an entity; the storage registry
                // is consulted only otherwise.
                if (metaName.IsNotEmpty())
                {
                    this.Visible = cfg.IsAllowEntityOperation(this.connection, BfdPermissionEntityOperationFlags.select, metaName);
                    return;
                }

                // По реестру хранения
                cfg.FindStorageRegistry(typeof(TData)).With(i =>
                {
                    this.Visible = cfg.IsStorageRegistryVisible(this.connection, i.MetaName);
                });
            }

            private void ProcessCounterResults(BfdSelectQueryResult result)
            {
                // Reads the field from the first result row; a null count becomes 0.
                long value = (long?)result.Table[0][this.FieldName] ?? 0;

                this.dashBoardView.DataRow.Set(FieldName, value);

                // A zero count shows as regular, read-only text in the skin's disabled colour,
                // while a nonzero count shows bold and underlined in the skin's Question colour
                // and stays clickable.
                this.Editor.Properties.LinkColor = this.GetColor(value);
                this.Editor.Properties.Appearance.Font = new Font(
                    this.Editor.Properties.Appearance.Font, value == 0 ? FontStyle.Regular : FontStyle.Bold | FontStyle.Underline);
                
                this.Editor.Properties.ReadOnly = value == 0;
            }

            private Color GetColor(long value)
            {
                var skin = CommonSkins.GetSkin(UserLookAndFeel.Default);
                Color result = value == 0 ? skin.Colors[CommonColors.DisabledText] : skin.Colors["Question"];

                return result;
            }

            private void DoCounterClick(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
            {
                // Marking the event handled stops the editor's default link action, so only Click
                // runs.
                e.Handled = true;
                // An edit value that is not a long becomes 0, which Click ignores.
                long value = e.EditValue as long? ?? 0;

                this.Click(value);
            }
        }
    }
}
