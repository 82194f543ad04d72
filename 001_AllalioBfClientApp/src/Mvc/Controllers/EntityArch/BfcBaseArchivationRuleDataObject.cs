/*
 * A serializable base data object for an archivation rule that holds a configuration reference,
 * the target entity's meta name and a filter criteria. Changing EntityMetaName outside
 * initialization resets Filter to empty, so a filter never stays attached to a different entity.
 * Serialization only delegates to the base class.
 */
using System;
using System.Runtime.Serialization;
using Allalio.Configuration;
using Allalio.Components.Data;
using Allalio.Components.DataObject;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityArch
{
	[Serializable]
	public abstract class BfcBaseArchivationRuleDataObject : AllalioBaseDataObject, IAllalioConfigurationHolder
	{
		protected BfcBaseArchivationRuleDataObject(SerializationInfo info, StreamingContext context) : base(info, context) {}
		protected BfcBaseArchivationRuleDataObject() {}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		public IAllalioConfiguration Configuration {
			get;
			set;
		}

		string entityMetaName;
		public string EntityMetaName {
			get {
				return entityMetaName;
			}
			set {
				// Filter is cleared only when SetPropertyValue reports a change and IsInInit is
				// false, so assigning the meta name during initialization keeps the loaded filter.
				if (SetPropertyValue(() => EntityMetaName, ref entityMetaName, value) && !IsInInit)
				{
					Filter = AllalioCriteriaValue.Empty;
				}
			}
		}

		AllalioCriteriaValue filter;
		public AllalioCriteriaValue Filter {
			get {
				return filter;
			}
			set {
				SetPropertyValue(() => Filter, ref filter, value);
			}
		}
	}
}
