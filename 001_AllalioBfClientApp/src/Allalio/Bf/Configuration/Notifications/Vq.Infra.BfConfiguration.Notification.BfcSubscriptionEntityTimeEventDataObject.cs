/*
 * Maps a time-event subscription record (BfdSubsciptionEntityTimeEventData, held in Data) to and
 * from bindable properties: DoUpdatePropertiesByData loads the properties from it, and
 * DoUpdateDataByProperties builds a fresh record from them. Choosing an entity clears both
 * filters, rebuilds DateItems from the entity's DateTimeOffset filter items and selects the first
 * one. Choosing a date item lets UpdateOffsetKind force and lock OffsetKind when that item carries
 * only the Date flag or only the Time flag. Most edits stamp VersionTime with the current time, so
 * the order in which properties are assigned during loading matters.
 */
namespace Allalio.Bf.Configuration.Notifications
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using Allalio.Bf.Configuration;
    using Allalio.Bf.Configuration.Filter;
    using Allalio.Bf.Dtl.Data;
    using Allalio.Bf.Server.EntityManager.Configuration;
    using Allalio.Components;
    using Allalio.Components.Data;
    using Allalio.Components.Duration;

    [Serializable]
    [BfdBindingCustomAttribute("DateItems", "Properties.DataSource", "DateItem")]
    public class BfcSubscriptionEntityTimeEventDataObject : BfcBaseSubscriptionDataObject
    {
        /// <summary>
        /// Readonly and refilled in place by UpdateDateItems, so the instance handed out by
        /// DateItems stays the same for the object's lifetime.
        /// </summary>
        private readonly BindingList<AllalioLookupValue> dateItems = new BindingList<AllalioLookupValue>();

        protected BfcSubscriptionEntityTimeEventDataObject(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public BfcSubscriptionEntityTimeEventDataObject()
        {
        }

        /// <summary>
        /// Adds no fields of its own, and the serialization constructor above only calls the base,
        /// so every property here is restored through Data.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Default record used when Data is not a time-event record: empty entity, null filters,
        /// Immediately, a one-day offset, an empty date item name, the current time and reset off.
        /// </summary>
        private BfdSubsciptionEntityTimeEventData New()
        {
            return new BfdSubsciptionEntityTimeEventData(AllalioLookupValue.Empty, null, null, BfTimeEventOffsetKind.Immediately, this.Configuration.CreateDuration(1, AllalioDurationValueKind.Day, true), string.Empty, DateTimeOffset.Now, false);
        }

        /// <summary>
        /// The order is required: the EntityInfo setter clears Filter and ResetFilter and rebuilds
        /// DateItems, so those values are assigned after it. Several setters also overwrite
        /// VersionTime with Now, so the stored time is assigned last.
        /// </summary>
        protected override void DoUpdatePropertiesByData()
        {
            BfdSubsciptionEntityTimeEventData _data = Data is BfdSubsciptionEntityTimeEventData ? (BfdSubsciptionEntityTimeEventData)Data : New();

            EntityInfo = _data.EntityInfo;
            Filter = new AllalioCriteriaValue(_data.Filter, _data.GetFilterText(Configuration, _data.Filter));
            ResetFilter = new AllalioCriteriaValue(_data.ResetFilter, _data.GetFilterText(Configuration, _data.ResetFilter));
            // Looks the stored name up in the list just rebuilt for this entity, giving the
            // default value when the name is not among DateItems. The setter may then force
            // OffsetKind, which is assigned again from the record on the next lines.
            DateItem = this.DateItems.FirstOrDefault(i => object.Equals(_data.DateItemName, i.Id));
            Offset = _data.Offset;
            OffsetKind = _data.OffsetKind.ToEnumValue();
            ResetAllow = _data.ResetAllow;
            VersionTime = _data.VersionTime;
        }

        protected override void DoUpdateDataByProperties()
        {
            // Builds a new record on each call instead of changing the existing one. DateItem's Id
            // is stored as the date item name.
            Data = new BfdSubsciptionEntityTimeEventData(EntityInfo, Filter.Criteria, ResetFilter.Criteria, OffsetKind.ToValue<BfTimeEventOffsetKind>(), Offset, DateItem.Id.As<string>(), VersionTime, ResetAllow);
        }

        /// <summary>
        /// Stamped with DateTimeOffset.Now whenever the entity, date item, offset, offset kind or
        /// either filter changes. A change to ResetAllow does not stamp it.
        /// </summary>
        public DateTimeOffset VersionTime
        {
            get
            {
                return this.versionTime;
            }
            set
            {
                SetPropertyValue(() => this.VersionTime, ref this.versionTime, value);
            }
        }

        private DateTimeOffset versionTime;

        private void UpdateVersionTime()
        {
            VersionTime = DateTimeOffset.Now;
        }

        [BfdBindingReadOnlyAttribute("SystemLockEntityReadonly")]
        [BfdBindingReadOnlyAttribute("SystemLockReadonly")]
        public AllalioLookupValue EntityInfo
        {
            get
            {
                return this.entityInfo;
            }
            // Filters and date items are reset only when the entity actually changes.
            // FilterEnabled and the offset-kind lock are recomputed on every assignment, even when
            // the value is unchanged.
            set
            {
                if (SetPropertyValue(() => this.EntityInfo, ref this.entityInfo, value))
                {
                    Filter = AllalioCriteriaValue.Empty;
                    ResetFilter = AllalioCriteriaValue.Empty;

                    UpdateDateItems();

                    // Picks the first date field of the new entity, whose setter then runs
                    // UpdateOffsetKind for it.
                    DateItem = this.DateItems.FirstOrDefault();

                    UpdateVersionTime();
                }

                FilterEnabled = !EntityInfo.IsEmpty;
                UpdateOffsetKind();
            }
        }

        private AllalioLookupValue entityInfo;

        /// <summary>
        /// Collects the entity's filter items of type DateTimeOffset, including those from its
        /// base. An item with no TimeEventDateItemFlags counts as Date|Time and is listed. Only an
        /// item whose flags equal Clear is left out.
        /// </summary>
        private void UpdateDateItems()
        {
            DateItems.Clear();
            Configuration.FindEntityInfoByMetaName(EntityInfo.Id.As<string>(), false)
                .With(i =>
                {
                    foreach (ICfgFilterItem item in i.RootEntityItemInfo().FilterItems().ItemsWithBase(true).Where(k => k.ValueType.Is<DateTimeOffset>()))
                    {
                        var flags = item.TimeEventDateItemFlags ?? AllalioTimeEventDateItemFlags.Date | AllalioTimeEventDateItemFlags.Time;

                        if (flags != AllalioTimeEventDateItemFlags.Clear)
                        {
                            DateItems.Add(new AllalioLookupValue(item.Name, item.DisplayName));
                        }
                    }
                });
        }

        public BindingList<AllalioLookupValue> DateItems
        {
            get
            {
                return this.dateItems;
            }
        }

        [BfdBindingReadOnlyAttribute("SystemLockReadonly")]
        [BfdBindingEnabledAttribute("FilterEnabled")]
        [BfdBindingEnabledAttribute("OffsetKindEnabled")]
        [BfdBindingReadOnlyAttribute("SystemLockEntityReadonly")]
        public AllalioEnumValue OffsetKind
        {
            get
            {
                return this.offsetKind;
            }
            set
            {
                if (SetPropertyValue(() => this.OffsetKind, ref this.offsetKind, value))
                {
                    UpdateVersionTime();
                }
            }
        }

        private AllalioEnumValue offsetKind;

        [BfdBindingEnabledAttribute("FilterEnabled")]
        [BfdBindingReadOnlyAttribute("SystemLockEntityReadonly")]
        [BfdBindingReadOnlyAttribute("SystemLockReadonly")]
        public AllalioDuration Offset
        {
            get
            {
                return this.offset;
            }
            set
            {
                if (SetPropertyValue(() => this.Offset, ref this.offset, value))
                {
                    UpdateVersionTime();
                }
            }
        }

        private AllalioDuration offset;

        public bool OffsetKindEnabled
        {
            get
            {
                return this.offsetKindEnabled;
            }
            set
            {
                SetPropertyValue(() => this.OffsetKindEnabled, ref this.offsetKindEnabled, value);
            }
        }

        private bool offsetKindEnabled;

        /// <summary>
        /// Reads the flags of the selected date item, with Date|Time as the default, the same
        /// default UpdateDateItems uses. Date alone forces EndCurrentDayTime and Time alone forces
        /// Immediately, and both lock the kind. For example, Date|Time matches neither case, so the
        /// kind is left as it is and stays editable.
        /// </summary>
        private void UpdateOffsetKind()
        {
            AllalioTimeEventDateItemFlags? flags = Configuration.FindEntityInfoByMetaName(EntityInfo.Id.As<string>(), false)
                .With(i =>
                        i.RootEntityItemInfo().FilterItems().ItemsWithBase(true).Where(k => k.ValueType.Is<DateTimeOffset>())
                            .Where(k => object.Equals(k.Name, DateItem.Id)).FirstOrDefault()
                            .With(k => k.TimeEventDateItemFlags),
                (AllalioTimeEventDateItemFlags?)(AllalioTimeEventDateItemFlags.Date | AllalioTimeEventDateItemFlags.Time));

            if ((flags == AllalioTimeEventDateItemFlags.Date) && flags.HasValue)
            {
                OffsetKind = BfTimeEventOffsetKind.EndCurrentDayTime.ToEnumValue();
                OffsetKindEnabled = false;
            }
            else
            {
                if ((flags == AllalioTimeEventDateItemFlags.Time) && flags.HasValue)
                {
                    OffsetKind = BfTimeEventOffsetKind.Immediately.ToEnumValue();
                    OffsetKindEnabled = false;
                }
                else
                {
                    OffsetKindEnabled = true;
                }
            }
        }

        [BfdBindingReadOnlyAttribute("SystemLockEntityReadonly")]
        [BfdBindingReadOnlyAttribute("SystemLockReadonly")]
        [BfdBindingEnabledAttribute("FilterEnabled")]
        public AllalioLookupValue DateItem
        {
            get
            {
                return this.dateItem;
            }
            // UpdateOffsetKind runs even when the value is unchanged, so assigning the same item
            // again reapplies the lock for its flags.
            set
            {
                if (SetPropertyValue(() => this.DateItem, ref this.dateItem, value))
                {
                    UpdateVersionTime();
                }

                UpdateOffsetKind();
            }
        }

        private AllalioLookupValue dateItem;

        [BfdBindingReadOnlyAttribute("SystemLockEntityReadonly")]
        [BfdBindingReadOnlyAttribute("SystemLockReadonly")]
        [BfdBindingEnabledAttribute("FilterEnabled")]
        [BfdBindingEnabledAttribute("ResetAllow")]
        public AllalioCriteriaValue ResetFilter
        {
            get
            {
                return this.resetFilter;
            }
            set
            {
                if (SetPropertyValue(() => this.ResetFilter, ref this.resetFilter, value))
                {
                    UpdateVersionTime();
                }
            }
        }

        private AllalioCriteriaValue resetFilter;

        [BfdBindingReadOnlyAttribute("SystemLockEntityReadonly")]
        [BfdBindingReadOnlyAttribute("SystemLockReadonly")]
        [BfdBindingEnabledAttribute("FilterEnabled")]
        public bool ResetAllow
        {
            get
            {
                return this.resetAllow;
            }
            set
            {
                SetPropertyValue(() => this.ResetAllow, ref this.resetAllow, value);
            }
        }

        /// <summary>
        /// Validation ties this flag to ResetFilter, which must not be empty while it is true.
        /// </summary>
        private bool resetAllow;

        [BfdBindingReadOnlyAttribute("SystemLockReadonly")]
        [BfdBindingEnabledAttribute("FilterEnabled")]
        [BfdBindingReadOnlyAttribute("SystemLockEntityReadonly")]
        public AllalioCriteriaValue Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                if (SetPropertyValue(() => this.Filter, ref this.filter, value))
                {
                    UpdateVersionTime();
                }
            }
        }

        private AllalioCriteriaValue filter;
        
        /// <summary>
        /// Set by the EntityInfo setter: true exactly when an entity is chosen.
        /// </summary>
        public bool FilterEnabled
        {
            get
            {
                return this.filterEnabled;
            }
            set
            {
                SetPropertyValue(() => this.FilterEnabled, ref this.filterEnabled, value);
            }
        }

        private bool filterEnabled;
        
        /// <summary>
        /// Adds a PropertyShouldBeNotEmpty error on ResetFilter only when ResetAllow is true and
        /// ResetFilter is empty. With ResetAllow false, an empty reset filter passes.
        /// </summary>
        protected override void DoValidate(AllalioErrorInfoContainer errorInfo, Func<string, string> localizator)
        {
            base.DoValidate(errorInfo, localizator);
            errorInfo.Assert(!this.ResetAllow || !this.ResetFilter.IsEmpty, () => this.ResetFilter, "PropertyShouldBeNotEmpty");
        }
    }
}
