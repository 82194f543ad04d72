// Stand-in for the maker's framework: the chart view (a ChartControl; its controllers give it its series and points).
using System.Collections;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Views.ChartView;
using Allalio.Bf.Configuration;
using DevExpress.XtraCharts;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Host
{
    public class MvcChartView : MvcTableViewBase, IMvcChartView
    {
        private ChartControl chart;

        public MvcChartView(ICfgView viewInfo, IKernel kernel) : base(viewInfo, kernel, MvcViewKind.Chart) { }

        public ChartControl ChartControl { get { var c = Control; return chart; } }

        protected override Control CreateControl()
        {
            chart = new ChartControl { Dock = DockStyle.Fill };
            return chart;
        }

        public override object GetFocusedDataObject() { return null; }

        public override object[] GetSelectedDataObjects() { return new object[0]; }

        public override void SetFocus(object keyValue) { }

        public override void SetSelection(IEnumerable keys) { }

        public override bool IsItem(int x, int y) { return false; }

        public override object GetDataObject(int x, int y) { return null; }
    }
}
