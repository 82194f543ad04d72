/*
 * Loads, validates and saves the work-time user options. DoLoad turns the stored time spans into
 * DateTimes on today's date for the editors, and DoSave keeps only their TimeOfDay, so the date
 * part never reaches configuration. The nested checker attaches the controller to user-options
 * detail views.
 */
using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.OptionsView;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Bf.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [MvcController]
    public class BfcWorkTimeUserOptionsController : MvcBaseOptionsViewController<IBfWorkTimeOptions>
    {
        protected override void DoValidate(IBfWorkTimeOptions dataRow, AllalioErrorInfoContainer errorInfo)
        {
            // Start must be strictly earlier than end by time of day, so equal times or a range
            // across midnight such as 22:00 to 06:00 fail. The error is attached to the
            // WorkTimeStart field.
            errorInfo.Assert(dataRow.WorkTimeStart.TimeOfDay < dataRow.WorkTimeEnd.TimeOfDay,
                ReflectOn<IBfWorkTimeOptions>.GetPropertyName(i => i.WorkTimeStart), GetString("InvalidWorkingTimeRange"));
        }

        protected override void DoLoad(IBfWorkTimeOptions optionsDataRow)
        {
            optionsDataRow.WorkTimeStart = DateTime.Today.Add(Configuration.UserOptions().WorkTimeUserOptions().WorkTimeBegin);
            optionsDataRow.WorkTimeEnd = DateTime.Today.Add(Configuration.UserOptions().WorkTimeUserOptions().WorkTimeEnd);
            optionsDataRow.ShowOnlyWorkTime = Configuration.UserOptions().WorkTimeUserOptions().ShowOnlyWorkTime;
        }

        protected override void DoSave(IBfWorkTimeOptions optionsDataRow)
        {
            Configuration.UserOptions().WorkTimeUserOptions().WorkTimeBegin = optionsDataRow.WorkTimeStart.TimeOfDay;
            Configuration.UserOptions().WorkTimeUserOptions().WorkTimeEnd = optionsDataRow.WorkTimeEnd.TimeOfDay;
            Configuration.UserOptions().WorkTimeUserOptions().ShowOnlyWorkTime = optionsDataRow.ShowOnlyWorkTime;
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                return view.ViewInfo.IsUserOptionsDetailView();
            }
        }
    }
}
