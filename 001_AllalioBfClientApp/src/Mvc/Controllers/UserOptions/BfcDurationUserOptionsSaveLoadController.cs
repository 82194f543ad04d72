/*
 * Loads and saves the user's duration summary display kind, moving it between the user options
 * configuration and an options data row. It also keeps the stored summary format string in step
 * with that kind. The Checker limits this controller to user options detail views. Load and save
 * both end by calling SetSummaryFormatString, so each of them rewrites the format string from a
 * localized resource.
 */
using System.Linq.Expressions;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Components;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Components.Duration;
using Allalio.Components.Data;
using Allalio.Bf.Client.Mvc.Controllers.OptionsView;


namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [MvcController]
    public class BfcDurationUserOptionsSaveLoadController
        : MvcBaseOptionsViewController<IBfcDurationUserOptions>
    {
        #region Checker

        /// <summary>
        /// Attaches the controller only when the view's info reports a user options detail view,
        /// whatever the template is.
        /// </summary>
        class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsUserOptionsDetailView();
            }

            #endregion
        }

        #endregion

        [Ninject.Core.Inject]
        public IMvcMessagingService Messaging { get; set; }

        protected override void DoLoad(IBfcDurationUserOptions optionsDataRow)
        {
            // The configured kind is the source of truth on load, and the row gets a wrapped copy
            // of it.
            AllalioDurationDisplaySummaryKind kind
                = Configuration.UserOptions().DurationUserOptions().DisplaySummaryValueType;

            // The row holds the kind as an AllalioEnumValue, so DoSave has to convert it back with
            // ToValue.
            optionsDataRow.DisplaySummaryValueType = new AllalioEnumValue(kind);
            SetSummaryFormatString(kind);
        }

        protected override void DoSave(IBfcDurationUserOptions optionsDataRow)
        {
            // Unwraps the enum value the user picked in the row into the typed kind.
            AllalioDurationDisplaySummaryKind kind
                = optionsDataRow.DisplaySummaryValueType.ToValue<AllalioDurationDisplaySummaryKind>();

            // The kind is stored before the format string is derived, so the two settings stay
            // matched.
            Configuration.UserOptions().DurationUserOptions().DisplaySummaryValueType = kind;
            SetSummaryFormatString(kind);
        }

        private void SetSummaryFormatString(AllalioDurationDisplaySummaryKind type)
        {
            // Maps each of four kinds to its resource key. Any other kind matches no case and
            // leaves the previous format string unchanged.
            switch (type)
            {
                    //pure hours
                case AllalioDurationDisplaySummaryKind.PureHours:
                    Configuration.UserOptions().DurationUserOptions().SummaryFormatString = GetString("SummaryFormatPureHours");
                    break;
                    //pure days
                case AllalioDurationDisplaySummaryKind.PureWorkingDays:
                    Configuration.UserOptions().DurationUserOptions().SummaryFormatString = GetString("SummaryFormatPureDays");
                    break;
                    //pure weeks
                case AllalioDurationDisplaySummaryKind.PureWorkingWeeks:
                    Configuration.UserOptions().DurationUserOptions().SummaryFormatString = GetString("SummaryFormatPureWeeks");
                    break;
                    //pure months
                case AllalioDurationDisplaySummaryKind.PureMonthHours:
                    Configuration.UserOptions().DurationUserOptions().SummaryFormatString = GetString("SummaryFormatPureMon");
                    break;
            }
        }

        /// <summary>
        /// Adds no errors, so every selected kind passes validation.
        /// </summary>
        protected override void DoValidate(IBfcDurationUserOptions dataRow, AllalioErrorInfoContainer errorInfo)
        {
        }
    }
}
