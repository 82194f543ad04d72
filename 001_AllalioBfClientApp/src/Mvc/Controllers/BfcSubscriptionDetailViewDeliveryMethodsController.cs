/*
 * Two controllers work on subscription detail views, and each nested Checker lets them attach only
 * to views of IDBfBaseSubscriptionDetailView. The delivery-methods controller loads the
 * subscription's delivery method rows through the connection when the data source refreshes. It
 * keeps those rows in a field and hands them, with the current delivery method, to the data row on
 * each direct data update. When entity changes are collected, it queues an update command built
 * from the row's DeliveryMethods. The tokens controller finds the subject and body RTF editors on
 * first activation and fills both with the tokens from every subscription token controller,
 * whenever the tracked Data property changes or data is updated directly.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers {
	using System;
	using System.Linq;
	using System.Linq.Expressions;
	using Allalio;
	using Allalio.Dtl;
	using Allalio.Components;
	using Allalio.Components.Data;
	using Allalio.Components.Expressions;
	using Allalio.Components.DataObjectTracker;
	using Allalio.Components.ConfigurationBase;
	using Allalio.Components.Controls.RtfEditor;
	using Allalio.TableManager.Configuration;
	using Allalio.ExtendableEnumerationKind;
	using Allalio.Components.MessageBroker;
	using System.Windows.Forms;
	using Allalio.Configuration.Notifications;
	using Allalio.Dtl.Data;
	using Allalio.Dtl.Expressions;
	using Allalio.Bf.Configuration;
	using Allalio.Bf.Configuration.Cm;
	using Allalio.Bf.Configuration.Cm.Entities;
	using Allalio.Bf.Client;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Dtl;
	using Allalio.Bf.Dtl.Data;
	using Allalio.Bf.Dtl.Expressions;
	using Allalio.Bf.Dtl.Expressions.CriteriaOperator;
	using Allalio.Bf.Dtl.Expressions.MemberInfo;
	using Allalio.Bf.Server.EntityManager.Configuration;
	using Allalio.Bf.Client.Connection;
	using Allalio.Bf.Client.App;
	using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
	using Allalio.Bf.Client.Mvc.Controllers.DetailView;
	using DevExpress.Data.Filtering;
	using Allalio.Bf.Configuration.Notifications;
	using Ninject.Core;
	using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;

	[MvcController]
	public class BfcSubscriptionDetailViewDeliveryMethodsController : MvcBaseDetailViewController {

		/// <summary>
		/// Delivery method passed to SetDeliveryMethods; it is reset to Email on each activation
		/// and replaced by the row's CurrentDeliveryMethod when the view updates.
		/// </summary>
		AllalioEnumValue currentDeliveryMethod;

		/// <summary>
		/// Rows from the last delivery method query; null until the first query completes.
		/// </summary>
		BfdDeliveryMethodItem[] deliveryItems;

		#region IBfcConnection Connection { ... } : InjectAttribute

		[Inject]
		public IBfcConnection Connection { get; set; }

		#endregion

		#region IBfcDetailViewGeneralEntityItemController DetailViewGeneralEntityItemController { ... } : InjectAttribute

		[Inject]
		public IBfcDetailViewGeneralEntityItemController DetailViewGeneralEntityItemController { get; set; }

		#endregion

		[Subscribe(MvcEventKeys.View_Activate)]
		void DoView_Activate(Object sender, EventArgs ea) {
			// Each activation starts from Email until DetailView_Updating reads the value from the
			// row.
			this.currentDeliveryMethod = BfDeliveryMethodKind.Email.ToEnumValue();
		}

		[Subscribe(MvcEventKeys.DetailView_Updating)]
		void DoView_Updating(Object sender, EventArgs ea) {
			// The as cast yields null if the row is not a BfcBaseSubscriptionDataObject.
			this.currentDeliveryMethod = (this.View.DataRow as BfcBaseSubscriptionDataObject).With(i => i.CurrentDeliveryMethod);
		}

		private class Checker : IChecker {

			public Boolean IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
				// Accepts only views of IDBfBaseSubscriptionDetailView, so the controller attaches
				// to subscription detail views alone.
				return view.ViewInfo.IsViewOf<IDBfBaseSubscriptionDetailView>();
			}

		}

		[Subscribe(MvcEventKeys.DetailView_DataUpdateDirect)]
		void DoView_DataUpdateDirect(Object sender, EventArgs ea) {

			// Keeps SetDeliveryMethods from receiving null when no query result has arrived yet;
			// it gets an empty array instead.
			if(this.deliveryItems == null) {
				this.deliveryItems = new BfdDeliveryMethodItem[0];
			}

			(this.View.DataRow as BfcBaseSubscriptionDataObject).With(i => {
				i.SetDeliveryMethods(this.deliveryItems, this.currentDeliveryMethod);
			});

		}

		[Subscribe(MvcEventKeys.DetailView_CollectEntityItemChangingsEvent)]
		void DoEntityDetailView_CollectEntityItemChangingsEvent(Object sender, EventArgs ea) {

			// Adds the update to the connection's commands rather than sending it here. It carries
			// the row's entity id and a copy of its DeliveryMethods taken with ToArray. Both casts
			// through Object throw InvalidCastException if the row is not of that type.
			this.Connection.AddCommand(
				new BfdCommandSubscriptionDeliveryMethodsUpdate(
					((IBfBaseEntityItem)(Object)this.View.DataRow).EntityId, 
					((BfcBaseSubscriptionDataObject)(Object)this.View.DataRow).DeliveryMethods.ToArray()
				)
			);

		}

		[Subscribe(MvcEventKeys.MvcDataRefreshingController_UpdateDataSource)]
		void DoDataRefreshingController_UpdateDataSource(Object sender, EventArgs ea) {
			// Reads the subscription's delivery methods with the view's data; the next direct data
			// update passes them to SetDeliveryMethods.
			this.Connection.WrapSendCommand(this.Configuration.DatabaseId(), ctx => ctx.SendSelectData(Guid.Empty,
				new BfdSelectQuery(typeof(IDBfSubsciptionDeliveryMethod).Name, new Object[] {
					(Func<IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod>, Object>)AddDeliveryMethodItemsSelectQueryCriteria_2,
					(Func<IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod>, Object>)AddDeliveryMethodItemsSelectQueryCriteria_3,
					(Func<IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod>, Object>)AddDeliveryMethodItemsSelectQueryCriteria_4,
					(Func<IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod>, Object>)AddDeliveryMethodItemsSelectQueryCriteria_5,
					(Func<IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod>, Object>)AddDeliveryMethodItemsSelectQueryCriteria_6
				}) { Criteria = (Func<IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod>, Object>)AddDeliveryMethodItemsSelectQueryCriteria },
				this.DeliveryMethodItemsSelectQueryResultCompleted), false);
		}

		/// <summary>
		/// Callback of the select query; it replaces deliveryItems with one item per result row, so
		/// an empty result yields an empty array.
		/// </summary>
		private void DeliveryMethodItemsSelectQueryResultCompleted(BfdSelectQueryResult r) {
			// Column names are the select query's properties; the Boolean and AllalioEnumValue casts
			// throw if a row holds null or a value of another type.
			this.deliveryItems = r.Table.Select(i => new BfdDeliveryMethodItem {
				Subject = i["Subject"] as String,
				Body = i["Body"] as String,
				DeliveryMethodActive = (Boolean)(i["DeliveryMethodActive"]),
				Kind = ((AllalioEnumValue)(i["DeliveryMethodKind"])).ToValue<BfDeliveryMethodKind>(),
				TextFormat = ((AllalioEnumValue)(i["TextFormat"])).ToValue<BfDeliveryMethodTextFormat>()
			}).ToArray();
		}

		/// <summary>
		/// Row filter: editable or original rows, chosen by RefreshByEditableData, whose EntityId
		/// equals the first editable entity id. For example, with RefreshByEditableData true and
		/// ids {7, 9}, only editable rows with EntityId 7 are read. First throws if
		/// EditableEntityIds is empty.
		/// </summary>
		private CriteriaOperator AddDeliveryMethodItemsSelectQueryCriteria(IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod> i) {

			return (this.DetailViewGeneralEntityItemController.RefreshByEditableData ? i.IsEditable() : i.IsOriginal()) &
				i.Property(j => j.EntityId).Eq(this.DetailViewGeneralEntityItemController.EditableEntityIds.First());

		}

		/// <summary>
		/// This method and the next four name the columns the query returns;
		/// DeliveryMethodItemsSelectQueryResultCompleted reads them back by these property names.
		/// </summary>
		private static CriteriaOperator AddDeliveryMethodItemsSelectQueryCriteria_2(IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod> i) {
			return i.Property(j => j.TextFormat);
		}

		private static CriteriaOperator AddDeliveryMethodItemsSelectQueryCriteria_3(IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod> i) {
			return i.Property(j => j.DeliveryMethodKind);
		}

		private static CriteriaOperator AddDeliveryMethodItemsSelectQueryCriteria_4(IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod> i) {
			return i.Property(j => j.DeliveryMethodActive);
		}

		private static CriteriaOperator AddDeliveryMethodItemsSelectQueryCriteria_5(IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod> i) {
			return i.Property(j => j.Body);
		}

		private static CriteriaOperator AddDeliveryMethodItemsSelectQueryCriteria_6(IAllalioCriteriaProvider<IDBfSubsciptionDeliveryMethod> i) {
			return i.Property(j => j.Subject);
		}

		[Subscribe(MvcEventKeys.DetailView_BeforeBeginEditByPropertyChanged)]
		void DoDetailView_BeforeBeginEditByPropertyChanged(Object sender, System.ComponentModel.CancelEventArgs ea) {
			// Cancels starting an edit from a property change while the row is processing a
			// delivery method change outside its initialization.
			ea.Cancel = (this.View.DataRow as BfcBaseSubscriptionDataObject).With(i => !i.IsInInit && i.ProcessingDeliveryMethodChange);
		}

	}

	[MvcController]
	public class BfcSubscriptionDetailViewTokensController : MvcBaseDetailViewController, IBfcSubscriptionDetailViewTokensController {

		/// <summary>
		/// Property name of IDBfSubscription.Data, compared with tracker notifications to decide
		/// when the tokens are rebuilt.
		/// </summary>
		readonly String propertyName_Data;
		readonly String propertyName_TextFormat;

		#region IMvcModuleManager ModuleManager { ... } : InjectAttribute

		[Inject]
		public IMvcModuleManager ModuleManager { get; set; }

		#endregion

		#region IMvcDataObjectTrackingService DataObjectTrackingService { ... } : InjectAttribute

		[Inject]
		public IMvcDataObjectTrackingService DataObjectTrackingService { get; set; }

		#endregion

		public override void Initialize() {

			base.Initialize();

			// The handler checks only the property name, not the sender, so a Data change on any
			// object the tracker reports rebuilds the tokens.
			this.DataObjectTrackingService.Tracker.PropertyChanged += new EventHandler<AllalioObjectPropertyChangedEventArgs>(Tracker_PropertyChanged);

		}

		void Tracker_PropertyChanged(Object sender, AllalioObjectPropertyChangedEventArgs e) {
			if(e.PropertyName == this.propertyName_Data) {
				this.UpdateTokens();
			}
		}

		#region void UpdateTokens()

		public void UpdateTokens() {

			// Merges the tokens that every subscription token controller returns for the current
			// row, drops duplicates by their equality and sorts them by DisplayName. For example,
			// lists {Name, Date} and {Date} give Date, Name when the two Date tokens compare
			// equal.
			AllalioRtfEditDocumentVariable[] variables = (from i in this.ModuleManager.SubscriptionTokenControllers from j in i.GetTokens(this.Configuration, (IDBfSubscription)(Object)this.View.DataRow) select j).Distinct().OrderBy(j => j.DisplayName).ToArray();

			// Both editors get the same array, so subject and body offer identical tokens; the
			// editor fields stay null until the first activation assigns them.
			this.subjectEditor.With(i => i.Properties.DocumentVariables = variables);
			this.bodyEditor.With(i => i.Properties.DocumentVariables = variables);

		}

		#endregion

		#region  - third components -

		Allalio.Components.Controls.RtfEditor.RtfEdit subjectEditor;
		Allalio.Components.Controls.RtfEditor.RtfEdit bodyEditor;

		[Subscribe(MvcEventKeys.View_Activate)]
		void DoView_Activate(Object sender, MvcFirstEventEventArgs ea) {

			// Only the first activation looks up the editors; later activations keep the
			// references found then.
			if(!ea.FirstEvent) {
				return;
			}

			// Editors are found by the control name that equals the view's Subject or Body
			// property name. First throws if no control matches, and the cast throws if the
			// control is not an RtfEdit.
			this.subjectEditor = (Allalio.Components.Controls.RtfEditor.RtfEdit)(from i in this.View.Controls where i.Name == ReflectOn<IDBfBaseSubscriptionDetailView>.GetPropertyName(j => j.Subject) select i).First();
			// Formatting is disabled for the subject editor only; the body editor keeps its
			// formats.
			this.subjectEditor.Properties.DisableFormats = true;

			this.bodyEditor = (Allalio.Components.Controls.RtfEditor.RtfEdit)(from i in this.View.Controls where i.Name == ReflectOn<IDBfBaseSubscriptionDetailView>.GetPropertyName(j => j.Body) select i).First();

		}

		#endregion

		[Subscribe(MvcEventKeys.DetailView_DataUpdateDirect)]
		void DoView_DataUpdateDirect(Object sender, EventArgs ea) {
			// Rebuilds the tokens after each direct data update, since GetTokens receives the
			// current row.
			this.UpdateTokens();
		}

		#region + class Checker : IChecker

		private class Checker : IChecker {

			public Boolean IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
				return view.ViewInfo.IsViewOf<IDBfBaseSubscriptionDetailView>();
			}

		}

		#endregion

		public BfcSubscriptionDetailViewTokensController() {
			// Property names come from lambdas, so they follow the interface properties they refer
			// to.
			this.propertyName_Data = ReflectOn<IDBfSubscription>.GetPropertyName(i => i.Data);
			this.propertyName_TextFormat = ReflectOn<IDBfBaseSubscriptionDetailView>.GetPropertyName(i => i.TextFormat);
		}

	}

}
