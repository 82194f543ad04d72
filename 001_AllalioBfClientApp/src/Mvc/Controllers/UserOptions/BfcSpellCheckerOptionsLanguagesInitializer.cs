/*
 * Defines the grid view for the spell-checker language list. Toolbars are hidden, only the Use and
 * DisplayName columns are shown at widths 30 and 300, and the summary is turned off. The default
 * layout is loaded before its ViewInfo is returned as the single view yielded.
 */
using System.Collections.Generic;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Configurators;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    public class BfcSpellCheckerOptionsLanguagesInitializer : IMvcOptionsSubViewInitializer
    {
        public IEnumerable<ICfgView> Init(IBfViewsBuilder viewsBuilder)
        {
            yield return viewsBuilder.CreateGridView<IBfcSpellCheckerLangDataObject>()
                .SetContextProp(i => { i.HideAllToolbars = AllalioDefBool.True; })
                .SetVisibleColumns(i => i.Use, i => i.DisplayName)
                .SetColumnProperties(i => i.Use, i => { i.Width = 30; })
                .SetColumnProperties(i => i.DisplayName, i => { i.Width = 300; })
                .SetupCurrentLayout(i => i.SummaryVisible = false)
                .LoadDefaultLayout().ViewInfo;
        }
    }
}
