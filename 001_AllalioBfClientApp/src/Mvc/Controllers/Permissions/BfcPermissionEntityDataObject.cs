/*
 * Holds the editable state of one entity permission and keeps its linked properties consistent
 * when any of them changes. IsRead, IsWrite and EntityPermissionKind drive each other: the flags
 * set the kind, and the kind sets the flags, the priority range and default, PriorityEnabled and
 * ActionKind. The shared Filter value mirrors whichever of ReadFilter or WriteFilter belongs to
 * the current kind, and a new EntityMetaName outside initialization clears both. Setters that call
 * back into each other wrap those calls in UpdateProperty under a shared key.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using Ninject.Core;
using Ninject.Extensions.MessageBroker;

using DevExpress.XtraLayout;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraEditors.DXErrorProvider;

using PostSharp.Extensibility;
using PostSharp.Laos;

using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.CollectionView;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource.Linq;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource.FieldInfos;

using Allalio.Components.Data;

using Allalio.Bf.Configuration.Localization;
using Allalio.Bf.Configuration.Objectify;
using Allalio.Bf.Configuration.Objectify.Templates;
using Allalio.Bf.Configuration.Functions;
using Allalio.Bf.Configuration.Functions.Templates;
using Allalio.Bf.Configuration.Data;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Linq;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Configuration.Permissions2;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Permissions {
	[Serializable]
	public class BfcPermissionEntityDataObject : BfcBasePermissionDataObject {
		/// <summary>
		/// The bounds offered to the Priority editor, set by the EntityPermissionKind setter: 101
		/// to 29999 for Write, otherwise 0 to Int32.MaxValue.
		/// </summary>
		private Decimal priorityMinValue;
		private Decimal priorityMaxValue;
		private Int32 priority;
		private Boolean priorityEnabled;
		private Boolean isRead;
		private Boolean isWrite;
		private AllalioEnumValue entityPermissionKind;
		private AllalioEnumValue entityEventKind;
		private String entityMetaName;
		private AllalioCriteriaValue writeFilter;
		private AllalioCriteriaValue readFilter;
		private AllalioCriteriaValue filter;
		
		protected BfcPermissionEntityDataObject(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		public BfcPermissionEntityDataObject() {
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}

		public Decimal PriorityMinValue {
			get {
				return priorityMinValue;
			}
			set {
				SetPropertyValue(()=>PriorityMinValue, ref priorityMinValue, value);
			}
		}
		
		public Decimal PriorityMaxValue {
			get {
				return priorityMaxValue;
			}
			set {
				SetPropertyValue(()=>PriorityMaxValue, ref priorityMaxValue, value);
			}
		}
		
		/// <summary>
		/// The Priority editor's enabled state follows PriorityEnabled, and its Properties.MinValue
		/// and Properties.MaxValue follow the two bound properties.
		/// </summary>
		[BfdBindingEnabled("PriorityEnabled")]
		[BfdBindingCustom("PriorityMaxValue", "Properties.MaxValue")]
		[BfdBindingCustom("PriorityMinValue", "Properties.MinValue")]
		public Int32 Priority {
			get {
				return priority;
			}
			set {
				SetPropertyValue(()=>Priority, ref priority, value);
			}
		}
		
		public Boolean PriorityEnabled {
			get {
				return priorityEnabled;
			}
			set {
				SetPropertyValue(()=>PriorityEnabled, ref priorityEnabled, value);
			}
		}
		
		public Boolean IsRead {
			get {
				return isRead;
			}
			set {
				SetPropertyValue(()=>IsRead, ref isRead, value);
				
				// Re-derives the kind after either flag changes, so that the kind and the flags
				// stay in step.
				UpdateEntityPermissionKind();
			}
		}
		
		public Boolean IsWrite {
			get {
				return isWrite;
			}
			set {
				SetPropertyValue(()=>IsWrite, ref isWrite, value);
				
				UpdateEntityPermissionKind();
			}
		}
		
		/// <summary>
		/// IsRead true maps to Read, and every other state maps to Write, including both flags
		/// false. Example: setting IsRead to false yields Write, and the kind setter then makes
		/// IsWrite true.
		/// </summary>
		private void UpdateEntityPermissionKind() {
			UpdateProperty("EntityPermissionKind", ()=>{
				EntityPermissionKind = IsRead ? BfPermissionEntityKind.Read.ToEnumValue() : BfPermissionEntityKind.Write.ToEnumValue();
			});
		}

		public AllalioEnumValue EntityPermissionKind {
			get {
				return entityPermissionKind;
			}
			set {
				SetPropertyValue(()=>EntityPermissionKind, ref entityPermissionKind, value);
				
				var kind = EntityPermissionKind.ToValue<BfPermissionEntityKind>();
				// The flags are set under the same UpdateProperty key that
				// UpdateEntityPermissionKind uses, because the flag setters call back into this
				// setter.
				UpdateProperty("EntityPermissionKind", ()=>{
					IsRead = kind == BfPermissionEntityKind.Read;
					IsWrite = EntityPermissionKind.ToValue<BfPermissionEntityKind>() == BfPermissionEntityKind.Write;
				});
				
				// ActionKind can be edited only for Write. A non-system Read permission whose
				// action kind is General is moved to Always.
				ActionKindEnabled = kind == BfPermissionEntityKind.Write;

				if (!IsSystem) {
					if (ActionKind.ToValue<BfdPermissionActionKind>() == BfdPermissionActionKind.General && kind == BfPermissionEntityKind.Read) {
						ActionKind = BfdPermissionActionKind.Always.ToEnumValue();
					}
				}
				
				PriorityEnabled = kind == BfPermissionEntityKind.Write;
				
				// Example: Write limits Priority to 101..29999. Read and any other kind allow 0 to
				// Int32.MaxValue, and for them the editor is disabled.
				if (kind == BfPermissionEntityKind.Write) {
					PriorityMinValue = 101;
					PriorityMaxValue = 29999;
				}
				else {
					PriorityMinValue = 0;
					PriorityMaxValue = Int32.MaxValue;
				}
				
				// Non-system defaults: Read always gets priority 1, and switching to Write while
				// Priority is still 1 moves it to 101, the lowest Write value. System permissions
				// keep their stored priority.
				if (!IsSystem && kind == BfPermissionEntityKind.Read) {
					Priority = 1;
				}
				
				if (!IsSystem && kind == BfPermissionEntityKind.Write && Priority == 1) {
					Priority = 101;
				}
				
				#region init Filters
				// During initialization, the stored Filter is split into ReadFilter or WriteFilter
				// to match the loaded kind.
				if (IsInInit) {
					UpdateFilters();
				}
				#endregion  init Filters
			}
		}
		
		[BfdBindingEnabled("IsWrite")]
		public AllalioEnumValue EntityEventKind {
			get {
				return entityEventKind;
			}
			set {
				SetPropertyValue(()=>EntityEventKind, ref entityEventKind, value);
			}
		}
		
		public String EntityMetaName {
			get {
				return entityMetaName;
			}
			set {
				// A changed entity name outside initialization resets both filters to empty.
				// Assignments made during initialization keep them.
				if (SetPropertyValue(()=>EntityMetaName, ref entityMetaName, value)) {
					if (!IsInInit) {
						ReadFilter  = AllalioCriteriaValue.Empty;
						WriteFilter = AllalioCriteriaValue.Empty;
					}
				}
			}
		}
		
		[BfdBindingEnabled("IsWrite")]
		public AllalioCriteriaValue WriteFilter {
			get {
				return writeFilter;
			}
			set {
				// When a side filter changes, it is copied into Filter under the "Filters" key.
				// Filter's setter then calls UpdateFilters, which writes the value back to the
				// side that matches the current kind.
				if (SetPropertyValue(()=>WriteFilter, ref writeFilter, value)) {
					UpdateProperty("Filters", ()=>{
						Filter  = WriteFilter;
					});
				}
			}
		}
		
		[BfdBindingEnabled("IsRead")]
		public AllalioCriteriaValue ReadFilter {
			get {
				return readFilter;
			}
			set {
				if (SetPropertyValue(()=>ReadFilter, ref readFilter, value)) {
					UpdateProperty("Filters", ()=>{
						Filter  = ReadFilter;
					});
				}
			}
		}
		
		public AllalioCriteriaValue Filter {
			get {
				return filter;
			}
			set {
				if (SetPropertyValue(()=>Filter, ref filter, value)) {
					UpdateFilters();
				}
			}
		}
		
		/// <summary>
		/// Read comes first: with IsRead true, Filter goes to ReadFilter and WriteFilter is
		/// emptied. With only IsWrite true, it is the reverse. With neither flag set, nothing
		/// changes.
		/// </summary>
		private void UpdateFilters() {
			UpdateProperty("Filters", ()=>{
				if (IsRead) {
					ReadFilter  = Filter;
					WriteFilter = AllalioCriteriaValue.Empty;
				}
				else if (IsWrite) {
					ReadFilter  = AllalioCriteriaValue.Empty;
					WriteFilter = Filter;
				}
			});
		}
	}
}
