/*
 * Holds the editable settings of one database, and every setter stores its value through the base
 * SetPropertyValue. Setting ActiveFlag recomputes ReadOnlyMode, the property named by the
 * BfdBindingReadOnly attributes on the connection string, name and solutions. AutoBackup,
 * RestrictBackupsCount and SendReportToEmail are named by the BfdBindingEnabled attributes on
 * their dependent fields. Setting RecurrenceInfo derives starting values for a recurrence editor
 * and a localized next-backup text that reads Configuration, so Configuration must be set before a
 * non-null schedule is assigned. DoValidate requires a schedule and a name prefix when auto backup
 * is on, and an email when reports are also sent.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.Controls;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Configuration;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [Serializable]
    public class BfcBaseDatabaseViewDataObject : AllalioBaseDataObject, IAllalioConfigurationHolder
    {
        private AllalioEnumValue activeFlag;
        private bool readOnlyMode;
        private string connectionString;
        private string name;
        private AllalioEnumValue solutions;
        private bool autoBackup;
        private AllalioRecurrenceInfo recurrenceInfo;
        private DateTimeOffset initialRecurrenceEditFinish;
        private DateTimeOffset initialRecurrenceEditStart;
        private bool initialRecurrenceEditAllDay;
        private int? initialRecurrenceEditCount;
        private string nextOcurrenceDiplayText;
        private string backupNamePrefix;
        private bool restrictBackupsCount;
        private int maxBackupsCount;
        private bool sendReportToEmail;
        private string email;

        public BfcBaseDatabaseViewDataObject()
        {
        }

        protected BfcBaseDatabaseViewDataObject(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Only the base state is written; none of this class's fields is added to
        /// SerializationInfo here.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public AllalioEnumValue ActiveFlag
        {
            get
            {
                return this.activeFlag;
            }
            set
            {
                base.SetPropertyValue<AllalioEnumValue>(() => this.ActiveFlag, ref this.activeFlag, value);
                // ReadOnlyMode becomes true only when the flag maps to LockedByDevelopment, and
                // any other state clears it; it is computed after the store so it reads the new
                // flag.
                this.ReadOnlyMode = this.ActiveFlag.ToValue<BfDatabaseActiveState>() == BfDatabaseActiveState.LockedByDevelopment;
            }
        }

        public bool ReadOnlyMode
        {
            get
            {
                return this.readOnlyMode;
            }
            set
            {
                base.SetPropertyValue<bool>(() => this.ReadOnlyMode, ref this.readOnlyMode, value);
            }
        }

        [BfdBindingReadOnly("ReadOnlyMode")]
        public string ConnectionString
        {
            get
            {
                return this.connectionString;
            }
            set
            {
                base.SetPropertyValue<string>(() => this.ConnectionString, ref this.connectionString, value);
            }
        }

        [BfdBindingReadOnly("ReadOnlyMode")]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                base.SetPropertyValue<string>(() => this.Name, ref this.name, value);
            }
        }

        [BfdBindingReadOnly("ReadOnlyMode")]
        public AllalioEnumValue Solutions
        {
            get
            {
                return this.solutions;
            }
            set
            {
                base.SetPropertyValue<AllalioEnumValue>(() => this.Solutions, ref this.solutions, value);
            }
        }

        /// <summary>
        /// A plain auto-property that does not pass through SetPropertyValue; the RecurrenceInfo
        /// setter reads it for the next-time text.
        /// </summary>
        public IAllalioConfiguration Configuration { get; set; }

        public bool AutoBackup
        {
            get
            {
                return this.autoBackup;
            }
            set
            {
                base.SetPropertyValue<bool>(() => this.AutoBackup, ref this.autoBackup, value);
            }
        }

        [BfdBindingEnabled("AutoBackup")]
        public AllalioRecurrenceInfo RecurrenceInfo
        {
            get
            {
                return this.recurrenceInfo;
            }
            set
            {
                base.SetPropertyValue<AllalioRecurrenceInfo>(() => this.RecurrenceInfo, ref this.recurrenceInfo, value);
                // A null schedule seeds the editor with a one-day, all-day span that starts at
                // tomorrow's midnight in the current local offset. For example, a set at 15:30 on
                // the 9th at +02:00 gives a start of 00:00 on the 10th and a finish of 00:00 on
                // the 11th, both at +02:00, with count -1 and an empty next-time text.
                if (this.recurrenceInfo.IsNull)
                {
                    DateTimeOffset now = DateTimeOffset.Now;
                    DateTimeOffset offset2 = now.AddDays(1.0);
                    this.InitialRecurrenceEditStart = new DateTimeOffset(offset2.Year, offset2.Month, offset2.Day, 0, 0, 0, offset2.Offset);
                    this.InitialRecurrenceEditFinish = this.InitialRecurrenceEditStart.AddDays(1.0);
                    this.InitialRecurrenceEditAllDay = true;
                    this.InitialRecurrenceEditCount = -1;
                    this.NextOcurrenceDiplayText = "";
                }
                else
                {
                    // Otherwise the editor starts from the schedule's first start and end and its
                    // occurrence count; all-day is true in both branches.
                    this.InitialRecurrenceEditStart = (DateTimeOffset)this.RecurrenceInfo.FirstStart;
                    this.InitialRecurrenceEditFinish = (DateTimeOffset)this.RecurrenceInfo.FirstEnd;
                    this.InitialRecurrenceEditAllDay = true;
                    this.InitialRecurrenceEditCount = new int?(this.RecurrenceInfo.OcurrenceCount);
                    // Finds the first occurrence after the current local time. DateTime.MaxValue
                    // counts as none and leaves the text empty; any other time fills the
                    // STR_BackupNextOcurrenceTime format string from Configuration.
                    DateTime time2 = this.RecurrenceInfo.FindNextOcurrenceTimeAfter(DateTime.Now);
                    this.NextOcurrenceDiplayText = (time2 < DateTime.MaxValue) ? this.Configuration.GetStringValue("STR_BackupNextOcurrenceTime").FormatEx(new object[] { time2 }) : "";
                }
            }
        }

        public DateTimeOffset InitialRecurrenceEditFinish
        {
            get
            {
                return this.initialRecurrenceEditFinish;
            }
            set
            {
                base.SetPropertyValue<DateTimeOffset>(() => this.InitialRecurrenceEditFinish, ref this.initialRecurrenceEditFinish, value);
            }
        }

        public DateTimeOffset InitialRecurrenceEditStart
        {
            get
            {
                return this.initialRecurrenceEditStart;
            }
            set
            {
                base.SetPropertyValue<DateTimeOffset>(() => this.InitialRecurrenceEditStart, ref this.initialRecurrenceEditStart, value);
            }
        }

        public bool InitialRecurrenceEditAllDay
        {
            get
            {
                return this.initialRecurrenceEditAllDay;
            }
            set
            {
                base.SetPropertyValue<bool>(() => this.InitialRecurrenceEditAllDay, ref this.initialRecurrenceEditAllDay, value);
            }
        }

        public int? InitialRecurrenceEditCount
        {
            get
            {
                return this.initialRecurrenceEditCount;
            }
            set
            {
                base.SetPropertyValue<int?>(() => this.InitialRecurrenceEditCount, ref this.initialRecurrenceEditCount, value);
            }
        }

        [BfdBindingEnabled("AutoBackup")]
        public string NextOcurrenceDiplayText
        {
            get
            {
                return this.nextOcurrenceDiplayText;
            }
            set
            {
                base.SetPropertyValue<string>(() => this.NextOcurrenceDiplayText, ref this.nextOcurrenceDiplayText, value);
            }
        }

        [BfdBindingEnabled("AutoBackup")]
        public string BackupNamePrefix
        {
            get
            {
                return this.backupNamePrefix;
            }
            set
            {
                base.SetPropertyValue<string>(() => this.BackupNamePrefix, ref this.backupNamePrefix, value);
            }
        }

        [BfdBindingEnabled("AutoBackup")]
        public bool RestrictBackupsCount
        {
            get
            {
                return this.restrictBackupsCount;
            }
            set
            {
                base.SetPropertyValue<bool>(() => this.RestrictBackupsCount, ref this.restrictBackupsCount, value);
            }
        }

        /// <summary>
        /// Named by BfdBindingEnabled for both AutoBackup and RestrictBackupsCount, and declares a
        /// range of 1 to 100.
        /// </summary>
        [BfdBindingEnabled("RestrictBackupsCount"), BfdRangeValues(1, 100), BfdBindingEnabled("AutoBackup")]
        public int MaxBackupsCount
        {
            get
            {
                return this.maxBackupsCount;
            }
            set
            {
                base.SetPropertyValue<int>(() => this.MaxBackupsCount, ref this.maxBackupsCount, value);
            }
        }

        [BfdBindingEnabled("AutoBackup")]
        public bool SendReportToEmail
        {
            get
            {
                return this.sendReportToEmail;
            }
            set
            {
                base.SetPropertyValue<bool>(() => this.SendReportToEmail, ref this.sendReportToEmail, value);
            }
        }

        /// <summary>
        /// Named by BfdBindingEnabled for both SendReportToEmail and AutoBackup.
        /// </summary>
        [BfdBindingEnabled("SendReportToEmail"), BfdBindingEnabled("AutoBackup")]
        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                base.SetPropertyValue<string>(() => this.Email, ref this.email, value);
            }
        }

        protected override void DoValidate(AllalioErrorInfoContainer errorInfo, Func<string, string> localizator)
        {
            // The base checks run first, then the three rules below add PropertyShouldBeNotEmpty
            // for the property that fails.
            base.DoValidate(errorInfo, localizator);
            // Each condition passes when AutoBackup is off; when it is on, the schedule must not
            // be null and the name prefix must not be empty.
            errorInfo.Assert<AllalioRecurrenceInfo>(!this.AutoBackup || !this.RecurrenceInfo.IsNull, () => RecurrenceInfo, "PropertyShouldBeNotEmpty");
            errorInfo.Assert<string>(!this.AutoBackup || this.BackupNamePrefix.IsNotEmpty(), () => BackupNamePrefix, "PropertyShouldBeNotEmpty");
            // Email is checked only when both AutoBackup and SendReportToEmail are on.
            errorInfo.Assert<string>(!this.AutoBackup || !this.SendReportToEmail || this.Email.IsNotEmpty(), () => Email, "PropertyShouldBeNotEmpty");
        }
    }
}
