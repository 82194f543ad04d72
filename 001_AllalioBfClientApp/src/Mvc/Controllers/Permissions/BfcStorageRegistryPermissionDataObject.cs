/*
 * Holds the editable state of one storage-registry permission, which is the target registry's meta
 * name and a filter criteria. ActionKind is switched off at initialization, and changing the
 * registry clears the filter unless the previous name was empty.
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

namespace Allalio.Bf.Client.App.Mvc.Controllers.Permissions {
	[Serializable]
	public class BfcStorageRegistryPermissionDataObject : BfcBasePermissionDataObject {
		private String storageRegistryMetaName;
		private AllalioCriteriaValue filter;
		
		protected BfcStorageRegistryPermissionDataObject(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		public BfcStorageRegistryPermissionDataObject() {
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}
		
		/// <summary>
		/// Calls the base first, then disables ActionKind for every storage-registry permission.
		/// </summary>
		public override void Initialize() {
			base.Initialize();
			
			ActionKindEnabled = false;
		}
		
		public String StorageRegistryMetaName {
			get {
				return storageRegistryMetaName;
			}
			set {
				// The previous name is captured before SetPropertyValue replaces the field, so the
				// emptiness check below sees the value that was replaced.
				var oldStorageRegistryMetaName = storageRegistryMetaName;
				
				if (SetPropertyValue(()=>StorageRegistryMetaName, ref storageRegistryMetaName, value)) {
					// Filter is cleared only when a non-empty name is replaced, so the first
					// assignment onto an empty name keeps any existing Filter. Example: null to
					// "A" keeps Filter, while "A" to "B" empties it.
					if (oldStorageRegistryMetaName.IsNotEmpty()) {
						Filter = AllalioCriteriaValue.Empty;
					}
				}
			}
		}
		
		public AllalioCriteriaValue Filter {
			get {
				return filter;
			}
			set {
				SetPropertyValue(()=>Filter, ref filter, value);
			}
		}
	}
}
