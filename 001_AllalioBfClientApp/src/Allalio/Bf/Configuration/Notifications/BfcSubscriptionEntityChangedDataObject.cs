/*
 * Edits an entity-changed subscription. DoUpdatePropertiesByData unpacks the stored
 * BfdSubsciptionEntityChangedData into the EntityInfo and Filter properties, and
 * DoUpdateDataByProperties packs them back into a new data instance. The three properties are
 * linked: choosing another entity clears the filter, and FilterEnabled follows whether an entity
 * is set.
 */
using System;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.ComponentModel;
using Allalio.Components.Data;
using Allalio.Components.Data.Configuration;
using Allalio.Components.Data.Criteria;
using Allalio.Components.Images;
using Allalio.Configuration;
using Allalio.Configuration.Images;
using Allalio.Configuration.Locale;

namespace Allalio.Bf.Configuration.Notifications
{
	[Serializable]
	public class BfcSubscriptionEntityChangedDataObject : BfcBaseSubscriptionDataObject
	{

		private AllalioLookupValue entityInfo;
		private AllalioCriteriaValue filter;
		private bool filterEnabled;

		protected BfcSubscriptionEntityChangedDataObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		public BfcSubscriptionEntityChangedDataObject()
		{
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		protected override void DoUpdatePropertiesByData()
		{
			var data = Data is BfdSubsciptionEntityChangedData ? (BfdSubsciptionEntityChangedData)Data : default(BfdSubsciptionEntityChangedData);
			// EntityInfo must be assigned first because a changed entity resets Filter to empty.
			// If Filter were set before it, the loaded filter would be wiped.
			EntityInfo = data.EntityInfo;
			// The display text is rebuilt from the current Configuration, because only the
			// criteria are written back into the data.
			Filter = new AllalioCriteriaValue(data.Filter, data.GetFilterText(Configuration));
		}

		protected override void DoUpdateDataByProperties()
		{
			Data = new BfdSubsciptionEntityChangedData(EntityInfo, Filter.Criteria);
		}

		[BfdBindingReadOnly("SystemLockEntityReadonly")]
		[BfdBindingReadOnly("SystemLockReadonly")]
		public AllalioLookupValue EntityInfo
		{
			get
			{
				return entityInfo;
			}
			set
			{
				// Filter is cleared only when SetPropertyValue reports a change, so assigning the
				// same entity again keeps the filter.
				if (SetPropertyValue(() => EntityInfo, ref entityInfo, value))
				{
					Filter = AllalioCriteriaValue.Empty;
				}
				// This runs on every assignment, even an unchanged one, so FilterEnabled is true
				// exactly when a non-empty entity is chosen.
				FilterEnabled = !EntityInfo.IsEmpty;
			}
		}

		[BfdBindingEnabled("FilterEnabled")]
		[BfdBindingReadOnly("SystemLockEntityReadonly")]
		[BfdBindingReadOnly("SystemLockReadonly")]
		public AllalioCriteriaValue Filter
		{
			get
			{
				return filter;
			}
			set
			{
				SetPropertyValue(() => Filter, ref filter, value);
			}
		}

		public bool FilterEnabled
		{
			get
			{
				return filterEnabled;
			}
			set
			{
				SetPropertyValue(() => FilterEnabled, ref filterEnabled, value);
			}
		}

	}

}
