/*
 * Extension helpers for the client MVC layer. One group builds an edit-entity command from a data
 * row's id and changed values, or from an explicit id and value map. Another opens a detail view
 * for an existing or new entity in a new view space. Others switch a view to an entity's default
 * main view, or resolve an input value from a data object, an owner-view service, or a caller
 * fallback, tried in that order.
 */
using System;
using System.Collections.Generic;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Components;
using Allalio.Components.Data;
using Ninject.Core.Infrastructure;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;

namespace Allalio.Bf.Client.App.Mvc
{
	public static class BfcDataRowEntityExtensions
	{
		public static BfdCommandEditEntityItem MakeEntityItemEditCommand(
			this AllalioDataRow source,
			bool withValidating,
			string entityItemInfoMetaName)
		{
			// Reads the row's Id column, named after IBfBaseEntityItem.Id, so the row's table must
			// contain that column holding a Guid.
			Guid entityItemId = source.DataTable.GetRowValue<Guid>(
				source,
				ReflectOn<IBfBaseEntityItem>.GetPropertyName(i => i.Id));
			// Only the values changed in the row go into the command, not the whole row.
			Dictionary<string, object> newValues = source.ChangedValuesToMap();
			return MakeEntityItemEditCommand(withValidating, entityItemInfoMetaName, entityItemId, newValues);
		}

		public static BfdCommandEditEntityItem MakeEntityItemEditCommand(
			bool withValidating,
			string entityItemInfoMetaName,
			Guid entityItemId,
			Dictionary<string, object> newValues)
		{
			// The command always targets exactly one entity, wrapped in a one-element id array.
			return new BfdCommandEditEntityItem(
				entityItemInfoMetaName,
				newValues,
				withValidating,
				new Guid[] { entityItemId });
		}
	}

	public static class BfcEntityViewExtensions
	{
		/// <summary>
		/// Представление.
		/// деталь.
		/// </summary>
		public static void Show(
			this ICfgDetailView detailViewInfo,
			Guid? entityId = null,
			IMvcBaseView ownerView = null,
			IDictionary<object, object> requestedFieldValues = null,
			Dictionary<object, object> initialFieldValues = null,
			MvcDetailViewState? detailViewState = MvcDetailViewState.ShowInput)
		{
			// A null or Guid.Empty id means a new entity. For example, entityId = null gives
			// AddNew with isNew true, while a real Guid gives EditCurrent.
			var isNew = (!entityId.HasValue || entityId.Value == Guid.Empty);
			// Null dictionaries are replaced by empty ones. The callback pushes detailViewState
			// into the view's initial-state input parameter before the view is used.
			AllalioAppKernel.Kernel.Get<IMvcViewSpaceManager>().ShowInNewViewSpace(
				() => AllalioAppKernel.Kernel.Get<IMvcViewCreatingStrategy>().ShowModalView(
					ownerView,
					detailViewInfo,
					(isNew) ? MvcEditActionKind.AddNew : MvcEditActionKind.EditCurrent,
					isNew,
					requestedFieldValues ?? new Dictionary<object, object>(),
					entityId,
					new object[] { },
					initialFieldValues ?? new Dictionary<object, object>(),
					detailView =>
					{
						detailView.InputParameters().ProcessParameter<IMvcViewInputDetailInitialStateParameter>(
							i => i.InitialState = detailViewState.Value);
					}));
		}

		public static bool SwitchViewByEntity<T>(this IMvcBaseView view)
			where T : IBfBaseEntityItem
		{
			var entityItemInfo =
				view.ViewInfo.Configuration.FindEntityItemInfo<T>();
			// Returns false when the view's configuration has no entity item info for T.
			if (entityItemInfo == null)
			{
				return false;
			}
			return view.SwitchViewByEntity(entityItemInfo);
		}

		public static bool SwitchViewByEntity(this IMvcBaseView view, ICfgEntityItemInfo entityItemInfo)
		{
			var detailViewName = entityItemInfo.Configuration.FindDefaultMainViewForEntityItem(entityItemInfo);
			// Returns false when the configuration has no default main view for the entity or when
			// the switch yields no view. Focus is moved only when the view has a control.
			if (detailViewName == null)
			{
				return false;
			}
			var detailView = view.SwitchToView(detailViewName.ViewName);
			if (detailView == null)
			{
				return false;
			}
			if (detailView.ViewControl != null)
			{
				detailView.ViewControl.Focus();
			}
			return true;
		}

			public static TResult GetEntityInputId<TDataObject, TResult>(this IMvcBaseView view, object dataObject,
																				 Func<IBfcEntityItemInputParametersExtractor, TResult> action1,
																							 Func<TDataObject, TResult> action2) {

			// The first source wins: a dataObject that already is a TResult is returned as it is.
			// Otherwise the owner view's extractor service is used if one is found. Otherwise
			// action2 receives dataObject cast to TDataObject, and that cast throws if the type
			// does not match.
			if (dataObject is TResult) { return (TResult)(dataObject); }
			var extractor = view.OwnerView.With(i => i.FindService<IBfcEntityItemInputParametersExtractor>());
			if (extractor != null) { return action1(extractor); }

			return action2((TDataObject)(dataObject));
		}
	}
}
