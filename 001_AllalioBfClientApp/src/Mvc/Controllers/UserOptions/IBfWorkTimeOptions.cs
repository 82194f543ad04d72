/*
 * User-options contract for a working-time window: a flag to show working time only, plus start
 * and finish values, each with its display caption.
 */
using System;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Components;
using Allalio.Components.DataObject;
using Allalio.Components.ObjectFormatter;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [Allalio.Components.AllalioDisplayNameAttribute("Working Time Options")]
    [BfUserOptions]
    public interface IBfWorkTimeOptions
    {
        [Allalio.Components.AllalioDisplayNameAttribute("Show Working Time Only")]
        bool ShowOnlyWorkTime { get; set; }
        
        /// <summary>
        /// Both bounds are held as DateTimeOffset but formatted with the standard "t" short-time
        /// pattern, so only the time of day is shown, e.g. 9:00 AM.
        /// </summary>
        [AllalioDisplayName("Working Time Start")]
        [AllalioEditor(AllalioEditorKind.DateTime)]
        [AllalioFormatString("t")]
        DateTimeOffset WorkTimeStart { get; set; }

        [AllalioDisplayName("Working Time Finish")]
        [AllalioEditor(AllalioEditorKind.DateTime)]
        [AllalioFormatString("t")]
        DateTimeOffset WorkTimeEnd { get; set; }
    }
}
