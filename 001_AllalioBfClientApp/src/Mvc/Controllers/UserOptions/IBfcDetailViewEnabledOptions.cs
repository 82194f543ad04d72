/*
 * User-options contract holding a captionless free-text comment of up to 1024 characters and a
 * flag captioned as using the detail view panel for Add and Edit.
 */
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Bf.Configuration.OptionsViews;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [BfUserOptions]
    public interface IBfcDetailViewEnabledOptions
    {
        [AllalioEditor(AllalioEditorKind.TextEditor)]
        [AllalioStringSize(1024)]
        [AllalioDisplayName(" ")]
        string DetailViewEnabledComment { get; set; }

        [AllalioDisplayName("Use detail view panel for 'Add' and 'Edit' operations")]
        bool ForceUseFloatDetailView { get; set; }        
    }
}
