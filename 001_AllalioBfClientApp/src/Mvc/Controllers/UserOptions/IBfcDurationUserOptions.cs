using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.Duration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    /// <summary>
    /// Chooses how a total duration is displayed to the user.
    /// </summary>
    [AllalioDisplayName("Duration User Options")]
    [BfUserOptions]
    public interface IBfcDurationUserOptions
    {
        /// <summary>
        /// Stored as a generic enum value; the allowed members come from
        /// AllalioDurationDisplaySummaryKind.
        /// </summary>
        [AllalioDisplayName("Display total duration in")]
        [BfdEnumType(typeof(AllalioDurationDisplaySummaryKind))]        
        AllalioEnumValue DisplaySummaryValueType { get; set; }
    }
}
