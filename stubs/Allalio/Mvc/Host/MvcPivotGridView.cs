// Stand-in for the maker's framework: the pivot grid view (a PivotGridControl over the rows of a storage registry: its
// dimensions in rows, its date in columns, its measures summed in the cells) and the data source of such views.
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views.PivotGridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.PivotGridView;
using Allalio.Bf.StorageRegistry.Configuration;
using DevExpress.XtraPivotGrid;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Host
{
    public class MvcPivotGridView : MvcTableViewBase, IMvcPivotGridView
    {
        private PivotGridControl pivot;

        public MvcPivotGridView(ICfgView viewInfo, IKernel kernel) : base(viewInfo, kernel, MvcViewKind.Pivot) { }

        public PivotGridControl ControlPivotGrid { get { var c = Control; return pivot; } }

        public new ICfgPivotGridView ViewInfo { get { return (ICfgPivotGridView)base.ViewInfo; } }

        protected override Control CreateControl()
        {
            pivot = new PivotGridControl { Dock = DockStyle.Fill };
            pivot.BeginUpdate();
            foreach (var item in base.ViewInfo.Items().Items().OfType<ICfgPivotGridViewItem>().Where(i => !i.Hidden))
            {
                var kind = item.SourceRegistryField == null ? BfStorageRegistryFieldKind.Default : item.SourceRegistryField.Kind;
                var area = kind == BfStorageRegistryFieldKind.Measure ? PivotArea.DataArea : kind == BfStorageRegistryFieldKind.Date ? PivotArea.ColumnArea : PivotArea.RowArea;
                pivot.Fields.Add(new PivotGridField(item.FieldName, area) { Name = item.Name, Caption = item.DisplayName });
            }
            pivot.EndUpdate();
            return pivot;
        }

        protected override void OnDataSourceChanged()
        {
            ControlPivotGrid.DataSource = RawDataSource;
        }

        protected override void OnDataRefreshed()
        {
            if (pivot != null) pivot.RefreshData();
            base.OnDataRefreshed();
        }

        public override object GetFocusedDataObject() { return null; }

        public override object[] GetSelectedDataObjects() { return new object[0]; }

        public override void SetFocus(object keyValue) { }

        public override void SetSelection(IEnumerable keys) { }

        public override bool IsItem(int x, int y) { return false; }

        public override object GetDataObject(int x, int y) { return null; }
    }

    /// <summary>The rows of a pivot grid view (data objects of its row interface).</summary>
    [MvcController(MvcControllerFlags.AttachForced)]
    public class MvcPivotGridDataSourceController : Allalio.Bf.Client.Mvc.Controllers.NewDataSource.MvcBaseDataSourceController
    {
        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) { return view.ViewInfo.IsPivotGridView(); }
        }
    }
}
