/*
 * Builds one grid view over IBfcDetailViewEnabledDataObject rows that shows each view name beside
 * its enabled flag. Toolbars, column headers and the summary are hidden, and rows are sorted by
 * name in ascending order.
 */
using System.Collections.Generic;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.GridView;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    public class BfcDetailViewEnabledOptionsInitializer : IMvcOptionsSubViewInitializer
    {

        /// <summary>
        /// This is an iterator, so the builder chain runs only when a caller enumerates the result.
        /// Each enumeration builds the view again and yields exactly one view info.
        /// </summary>
        public IEnumerable<ICfgView> Init(IBfViewsBuilder viewsBuilder)
        {

            var view = viewsBuilder.CreateGridView<IBfcDetailViewEnabledDataObject>()
                .SetViewVersion(3)
                .SetContextProp(i =>
                    {
                        i.HideAllToolbars = AllalioDefBool.True;
                    })
                .SetVisibleColumns(i => i.ViewName, i => i.Enabled)
                .SetColumnProperties(i => i.Enabled, i =>
                  {
                      i.Width = 50;
                  })
                .SetColumnProperties(i => i.ViewName, i =>
                  {
                      i.Width = 300;
                  })
                .SetupCurrentLayout(i =>
                  {
                      i.HideColumnsHeader = true;
                  })
                .SetupCurrentLayout(i =>
                  {
                      i.SummaryVisible = false;
                  })
                .SetGroupSort(i =>
                  {
                      i.AddSortAsc(j => j.ViewName);
                  })
                .LoadDefaultLayout();

            // Only the finished view's info is returned, not the builder itself.
            yield return view.ViewInfo;
        }
    }
}
