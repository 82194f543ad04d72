/*
 * Runs a detail view that edits several records at once and shows, for each edited item, whether
 * the records agree, differ or are read-only. On its first activation it collects the item
 * processors from the view scope and builds one PropertyOptions per item name. ControlBindings
 * then bind each editor's empty-value text and read-only state to those options. Tracked data
 * objects skip null validation on fields the user left untouched. Check editors get a third,
 * undecided state when the records differ. The other handlers and properties rely on the arrays
 * built at that first activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Components;
using Allalio.Components.DataObject;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView {

[MvcController(MvcControllerFlags.SuppressActivation)]
public class BfcDetailViewMultipleEditProcessorController : MvcBaseController, IBfcMultipleEditDataProcessService, IMvcDataObjectOptionsProvider, IMvcControlBindingsProvider {
	
	private static readonly string nullTextPromptControlProperty = Reflect.GetPropertyPathName<TextEdit>(i => i.Properties.NullValuePrompt);
	private static readonly string nullTextControlProperty = Reflect.GetPropertyPathName<BaseEdit>(i => i.Properties.NullText);
	private static readonly string nullTextOption = Reflect.GetPropertyPathName<PropertyOptions>(i => i.NullText);
	
	private class Checker : IChecker {
		public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
			return view.IsNotInLayoutEditMode() && view.ViewInfo.IsDetailViewMultipleEdit() && view.ViewInfo.IsEntityItemDefined();
		}
	}

	[Inject]
	public IMvcDataObjectTrackingService TrackingService { get; set; }
	[Inject]
	public IMvcTimerManager TimerManager { get; set; }

	public IBfcMultipleEditItemsProcessor[] ItemProcessors { get; private set; }
	public IBfcMultipleEditPropertyOptions[] PropertyOptionsList { get; private set; }

	public new IMvcDetailView View {
		get { return (IMvcDetailView)base.View; }
	}

	/// <summary>
	/// Subset of PropertyOptionsList whose same-named control is a CheckEdit; only these get the
	/// cycling in DoDataObjectTracking_PropertyChanged.
	/// </summary>
	private IBfcMultipleEditPropertyOptions[] checkEditProperties;
	/// <summary>
	/// True while this controller writes a value itself, so the tracking event that write raises is
	/// ignored instead of cycling again.
	/// </summary>
	private bool isInPropertyChanged;

	/// <summary>
	/// SingleOrDefault gives null when nothing is tracked and throws when more than one object is.
	/// </summary>
	private IAllalioChangedObjectItem ChangedObjectData {
		get { return TrackingService.Tracker.ChangedObjects.SingleOrDefault(); }
	}

	[Subscribe(MvcEventKeys.ViewActivate)]
	private void DoView_Activate(object sender, MvcFirstEventEventArgs ea) {
		// Later activations keep the arrays built the first time.
		if (!ea.FirstEvent) {
			return;
		}
		
		ItemProcessors = View.Scope.Services.OfType<IBfcMultipleEditItemsProcessor>().ToArray();
		string diffTextConst = GetString("DifferentValues");
		string readOnlyTextConst = GetString("ReadOnlyValues");
		// A name listed by two processors yields two options; the lookups below use the first
		// match.
		PropertyOptionsList = ItemProcessors.SelectMany(i => i.ItemNames).Select(i => new PropertyOptions(View, i, diffTextConst, readOnlyTextConst)).Cast<IBfcMultipleEditPropertyOptions>().ToArray();
		checkEditProperties = PropertyOptionsList.Where(i => View.Controls.FirstOrDefault(c => c.Name == i.PropertyName) is CheckEdit).ToArray();
	}
	
	[Subscribe(MvcEventKeys.ViewDataRefreshing)]
	private void DoView_DataRefreshing(object sender, EventArgs ea) {
		ItemProcessors.ForEach(i => i.Refresh());
	}
	
	[Subscribe(MvcEventKeys.ViewDataUpdateStart)]
	private void DoView_DataUpdateStart(object sender, EventArgs ea) {
		if(View.With(i => i.DataSource) == null) {
			return;
		}
		var binding = (BindingSource)View.DataSource;
		// An empty binding source gets one new row, so the editors have a current row to hold the
		// combined values.
		if (binding.Count == 0) {
			binding.AddNew();
		}
	}
	
	[Subscribe(MvcEventKeys.DataObjectTrackingListChanged)]
	private void DoDataObjectTracking_ListChanged(object sender, AllalioObjectListChangedEventArgs ea) {
		// Unsubscribing on removal keeps objects that leave the tracker from calling back into
		// this controller.
		if (ea.AddedDataObject != null) {
			((AllalioBaseDataObject)ea.AddedDataObject).CanValidateFieldForNull += dataObject_CanValidateFieldForNull;
		}
		if (ea.RemovedDataObject != null) {
			((AllalioBaseDataObject)ea.RemovedDataObject).CanValidateFieldForNull -= dataObject_CanValidateFieldForNull;
		}
	}

	/// <summary>
	/// Keeps a field out of null validation unless the user changed it. Untouched fields, left
	/// blank because the records differ, then do not fail required checks.
	/// </summary>
	private void dataObject_CanValidateFieldForNull(object sender, AllalioDataObjectCanValidateFieldForNullEventArgs e) {
		if (!e.Filtered) {
			e.Filtered = !IsChanged(sender, e.PropertyAccessor.PropertyName);
		}
	}

	private bool IsChanged(object dataObject, string name) {
		return TrackingService.Tracker.ChangedObjects
			.With(i => i.FirstOrDefault(co => co.DataObject == dataObject))
			.With(i => i.IsChanged(name));
	}

	private IEnumerable<ICfgDetailViewItem> Items {
		get {
			return View.ViewInfo.Items().Items().Where(i => PropertyOptionsList.Any(p => p.PropertyName == i.Name));
		}
	}

	public IEnumerable<MvcViewControlBinding> ControlBindings {
		get {
			var result = new List<MvcViewControlBinding>();
			foreach (var item in Items) {
				// Items with no matching BaseEdit still get the read-only binding below.
				BaseEdit control = View.Controls.OfType<BaseEdit>().FirstOrDefault(i => i.Name == item.Name);
				IBfcMultipleEditPropertyOptions[] properties = PropertyOptionsList.Where(i => i.PropertyName == item.Name).ToArray();
				IBfcMultipleEditPropertyOptions property = properties.FirstOrDefault();
				if (control != null) {
					if (control is TextEdit) {
						// Text editors also bind their prompt and show it for empty values, so the
						// differing or read-only text appears in an empty field.
						result.Add(new MvcViewControlBinding(item.Name, nullTextPromptControlProperty, property, nullTextOption));
						((TextEdit)control).Properties.NullValuePromptShowForEmptyValue = true; 
					}
					result.Add(new MvcViewControlBinding(item.Name, nullTextControlProperty, property, nullTextOption));
				}
				result.Add(MvcViewControlBinding.CreateReadOnlyBinding(item.Name, property, i => i.ReadOnly, MvcViewControlBindingKind.DataGotSet));
			}
			return result;
		}
	}

	public IEnumerable<AllalioPropertyInfo> AdditionalProperties {
		// Non-nullable value types get a nullable twin, for example int becomes int?, so the row
		// can hold null when the records disagree.
		get { return Items.Where(i => i.ValueType.IsValueType && !i.ValueType.IsNullable()).Select(i => new AllalioPropertyInfo(i.Name, typeof(Nullable<>).MakeGenericType(i.ValueType))); }
	}

	public IEnumerable<Type> AdditionalViewInterfaces {
		get { yield break; }
	}

	public IEnumerable<Type> AdditionalDataInterfaces {
		get { yield break; }
	}

	/// <summary>
	/// Runs handle with the guard set. The finally clears the guard even if handle throws.
	/// </summary>
	private void DoPropertyChanged(Action handle) {
		if (handle == null) {
			throw new ArgumentNullException("handle", "handle is null.");
		}
		isInPropertyChanged = true;
		try {
			handle();
		} finally {
			isInPropertyChanged = false;
		}
	}
	
	[Subscribe(MvcEventKeys.DataObjectTrackingPropertyChanged)]
	private void DoDataObjectTracking_PropertyChanged(object sender, AllalioObjectPropertyChangedEventArgs ea) {
		if (isInPropertyChanged) {
			return;
		}
		// The new value is derived from the old one. Null becomes true and true becomes false.
		// False becomes true when the records agreed, or null when they differed, so a differing
		// box cycles null, true, false, null.
		IBfcMultipleEditPropertyOptions property = checkEditProperties.FirstOrDefault(i => i.PropertyName == ea.PropertyName);
		if (property != null) {
			bool? newValue = ea.OldValue as bool?;
			if (!newValue.HasValue) {
				newValue = true;
			} else if (newValue.Value) {
				newValue = false;
			} else if (!property.IsDiff) {
				newValue = true;
			} else {
				newValue = null;
			}
			// When the records differed, InitialValue is null, so returning to null counts as
			// unchanged.
			bool isOriginalValue = Equals(newValue, property.InitialValue);
			// The editor's own value is replaced only when it differs from the computed one, for
			// example when the box flips false to true but null is wanted.
			if (!Equals(newValue, ea.NewValue)) {
				var dataObject = (AllalioBaseDataObject)ea.DataObject;

				DoPropertyChanged(() => dataObject.Set(ea.PropertyName, newValue));
				// A uniquely named timer re-raises PropertyChanged on a later tick under the
				// guard, so the editor shows the overwritten value. It also clears tracked changes
				// again when the value is back to its original.
				TimerManager.SetTimer(Guid.NewGuid().ToString(), 1, i => DoPropertyChanged(() => {
					dataObject.RaisePropertyChanged(ea.PropertyName);
					if (isOriginalValue) {
						ChangedObjectData.ResetChanges(ea.PropertyName);
					}
				}), null);
			}
			// Going back to the initial value removes the property from the tracked changes.
			if (isOriginalValue) {
				ChangedObjectData.ResetChanges(ea.PropertyName);
			}
		}
	}
	
	/// <summary>
	/// Per-property state, itself a data object. NullText, IsDiff and ReadOnly are set through
	/// SetPropertyValue, and the bindings above read them.
	/// </summary>
	private class PropertyOptions : AllalioBaseDataObject, IBfcMultipleEditPropertyOptions {
		private readonly IMvcDetailView view;
		private readonly string diffTextConst;
		private readonly string readOnlyTextConst;
		
		public PropertyOptions(IMvcDetailView view, string propertyName, string diffTextConst, string readOnlyTextConst) {
			this.view = view;
			this.diffTextConst = diffTextConst;
			this.readOnlyTextConst = readOnlyTextConst;
			PropertyName = propertyName;
		}
		
		public string PropertyName { get; private set; }

		private AllalioBaseDataObject DataRow {
			get { return (AllalioBaseDataObject)view.DataRow; }
		}

		private string nullText;
		public string NullText {
			get { return nullText; }
			set { SetPropertyValue(() => NullText, ref nullText, value); }
		}

		private bool isDiff;
		public bool IsDiff {
			get { return isDiff; }
			set { SetPropertyValue(() => IsDiff, ref isDiff, value); }
		}

		private bool readOnly;
		public bool ReadOnly {
			get { return readOnly; }
			set { SetPropertyValue(() => ReadOnly, ref readOnly, value); }
		}

		public object Value {
			get {
				return ((AllalioBaseDataObject)view.DataRow).With(i => i.Get(PropertyName, false));
			}
		}

		private object initialValue;
		public object InitialValue {
			get { return initialValue; }
		}

		/// <summary>
		/// A valueCount of 1 keeps the value. With 0 the field is read-only, and with more than 1
		/// it is marked as differing. In both of those cases the initial value is null. Example: a
		/// valueCount of 3 gives InitialValue null, IsDiff true, ReadOnly false and the differing
		/// text.
		/// </summary>
		public void Setup(object value, int valueCount) {
			if (valueCount != 1) {
				value = null;
			}
			initialValue = value;
			DataRow.DataObjectInfo.PropertyAccessors.First(i => i.PropertyName == PropertyName);
			IsDiff = valueCount > 1;
			ReadOnly = valueCount == 0;
			// The IsCleaned setter already runs UpdateValue.
			IsCleaned = false;
			UpdateValue();
		}

		private bool isCleaned;
		/// <summary>
		/// A cleaned field writes null to the row and drops the differing text, leaving the
		/// read-only text or none.
		/// </summary>
		public bool IsCleaned {
			get { return isCleaned; }
			set {
				isCleaned = value;
				UpdateValue();
			}
		}

		/// <summary>
		/// Writes null or the initial value to the row, then picks the empty-value text. The
		/// differing text wins unless the field is cleaned, then the read-only text, else none.
		/// </summary>
		private void UpdateValue() {
			DataRow.Set(PropertyName, IsCleaned ? null : InitialValue);
			if (IsDiff && !IsCleaned) {
				NullText = diffTextConst;
			} else if (ReadOnly) {
				NullText = readOnlyTextConst;
			} else {
				NullText = null;
			}
		}
	}

}

}
