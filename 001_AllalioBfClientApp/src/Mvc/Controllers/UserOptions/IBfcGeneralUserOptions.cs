/*
 * General user-options contract for tray, startup, skin and automatic-refresh settings, extending
 * IAllalioModifiedObject. Two of its settings carry BfdBindingEnabled, each naming another boolean
 * property of this same contract.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    using Allalio.Bf.Configuration.OptionsViews;
    using Allalio.Bf.Dtl.Data;
    using Allalio.Components;
    using Allalio.Components.Data;
    using Allalio.Components.DataObject;

    [AllalioDisplayName("General User Options")]
    [BfUserOptions]
    public interface IBfcGeneralUserOptions : IAllalioModifiedObject
    {
        /// <summary>
        /// Its BfdBindingEnabled attribute names EnabledTrayIcon, the property declared next.
        /// </summary>
        [AllalioDisplayName("Minimize to tray")]
        [BfdBindingEnabled("EnabledTrayIcon")]
        bool MimimizeToTray { get; set; }

        [AllalioDisplayName("Show application in tray")]
        bool EnabledTrayIcon { get; set; }

        [AllalioDisplayName("Run application on Windows startup")]
        bool RunAtStartWindows { get; set; }

        [AllalioDisplayName("Start application minimized")]
        bool StartMinimized { get; set; }

        [AllalioDisplayName("Always start application with dashboard")]
        bool AlwaysStartWithDashboard { get; set; }

        /// <summary>
        /// SkinName is the only property here marked AllalioAllowNull, and it is capped at 64
        /// characters.
        /// </summary>
        [AllalioAllowNull]
        [AllalioDisplayName("Skin")]
        [AllalioStringSize(64)]
        string SkinName { get; set; }

        [AllalioDisplayName("Refresh current main view automatically each")]
        bool RefreshMainViewEnabled { get; set; }

        /// <summary>
        /// The allowed range runs from 1 to 0x7fffffff, which is int.MaxValue (2147483647), so zero
        /// and negative values fall outside it. The value is captioned (min), and its
        /// BfdBindingEnabled attribute names RefreshMainViewEnabled.
        /// </summary>
        [AllalioDisplayName("(min)")]
        [BfdRangeValues(1, 0x7fffffff)]
        [BfdBindingEnabled("RefreshMainViewEnabled")]
        int RefreshMainViewTimeout { get; set; }
    }
}
