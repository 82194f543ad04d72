/*
 * Chooses the view the client application starts with and creates it for the main form. Configured
 * views are first filtered to those usable as main-form views and, for entity-bound views, to
 * those the current connection may read. FindStartView picks one view from that filtered set, and
 * InializeViewsCache builds it as a master form through the injected creation strategy, then hands
 * its template control to the main form template. CreateView shares the static
 * MvcViewCreatingStrategy.DisableLoadSettings flag with the strategy and resets it to false once
 * creation ends. With close set, it builds a view in a stub view space and closes it at once.
 */
namespace Allalio.Bf.Client.App
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using Ninject.Core;
	using Allalio.Bf.Client.App.Configuration;
	using Allalio.Bf.Client.Configuration;
	using Allalio.Bf.Client.Connection;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Client.Mvc.Services;
	using Allalio.Bf.Client.Mvc.Templates;
	using Allalio.Bf.Configuration;
	using Allalio.Bf.Configuration.Permissions2;
	using Allalio.Bf.Configuration.Views;
	using Allalio.Bf.Server.EntityManager.Configuration;

	public class BfcViewsInitializationHelper : IBfcViewsInitializationHelper
	{
		/// <summary>
		/// View space handed to the strategy only for views created with close set, so those views
		/// land in its private list rather than a visible space.
		/// </summary>
		private readonly IMvcViewSpace viewSpaceSoother = new MvcViewSpaceSoother();

		/// <summary>
		/// Maps view names to a skip flag; a name mapped to true makes CreateView return null when
		/// close is set.
		/// </summary>
		private readonly Dictionary<string, bool> disabledPrecreateViews = new Dictionary<string, bool>();


		#region Injected

		/// <summary>
		/// Получает или задает подключение.
		/// </summary>
		[Inject]
		public IBfcConnection Connection
		{
			get;
			set;
		}

		/// <summary>
		/// Получает или задает проводник конфигурации локальных настроек приложения.
		/// </summary>
		[Inject]
		public IBfcLocalApplicationSettingsProvider LocalApplicationSettingsProvider
		{
			get;
			set;
		}

		/// <summary>
		/// Получает или задает конфигурацию представлений.
		/// </summary>
		[Inject]
		public IBfcDatabaseClientViewsConfiguration ClientViewsConfiguration
		{
			get;
			set;
		}

		/// <summary>
		/// Получает или задает контроллер инициализации сообщений.
		/// </summary>
		[Inject]
		public IMvcMessagingService MessagingService
		{
			get;
			set;
		}

		/// <summary>
		/// Получает или задает стратегии создания представлений.
		/// </summary>
		[Inject]
		public IMvcViewCreatingStrategy ViewCreatingStrategy
		{
			get;
			set;
		}

		#endregion Injected

		#region Public methods

		/// <summary>
		/// Инициализирует кэширование представлений.
		/// </summary>
		/// <param name="startView">Представление, с которым будет запущено приложение.</param>
		/// <param name="mainForm">Шаблон главной формы.</param>
		/// <returns>Данные о созданных представлениях.</returns>
		/// <remarks>Перед всеми текущими представлениями вызывается предкэширование шаблонов представлений.
		/// Их контроллеры не создаются. </remarks>
		public MvcCreatedViews InializeViewsCache(ICfgView startView, IMvcFormService mainForm)
		{
			var result = default(MvcCreatedViews);
			var avalibleViews = GetAvailableStartViews();

			// Counts two steps per available view, e.g. 5 views give 10.0, and is passed to
			// CreateView together with the running processed value.
			double cnt = avalibleViews.Length * 2;
			var processed = 0d;
			var disableCaching = true;
			var sw = Stopwatch.StartNew();


			if (!disableCaching)
			{
				// Each available view expands to itself as a form plus its detail views as
				// controls. The start view, views flagged to skip precreation or caching, and
				// names containing "TestEntity" are dropped.
				var preCreateViews = avalibleViews.SelectMany(GetMainViewWithSlaveViews).Where(i => i.Item1 != startView && !i.Item1.DisablePrecreateOnApplicationStart && /* Отключение из-за размножение Тестовых */ !i.Item1.ViewName.Contains("TestEntity") && !i.Item1.DisableCachingView).ToArray();

				// Each item is created with close set, so it is built and closed immediately;
				// processed grows by one per item.
				preCreateViews.ForEach(i => CreateView(i.Item1, i.Item2, preCreateViews.Length, processed++, true));
			}

			// The start view is created as a form with close false, so it stays open, is flagged
			// as master and gets no stub view space.
			result = CreateView(startView, templateContext: MvcGeneralTemplateComponents.Form, cnt: cnt, processed: processed++, close: false);

			mainForm.TemplateControl = result.MainView.Template.TemplateControl;

			return result;
		}

		/// <summary>
		/// Yields the view as a Form first, then its detail view and multiple-edit detail view as
		/// Controls when present; a view with only a DetailView yields two tuples.
		/// </summary>
		private static IEnumerable<Tuple<ICfgView, MvcGeneralTemplateComponents>> GetMainViewWithSlaveViews(ICfgView viewInfo)
		{
			yield return new Tuple<ICfgView, MvcGeneralTemplateComponents>(viewInfo, MvcGeneralTemplateComponents.Form);
			var detailViews = viewInfo.HasEditDetailViews() ? viewInfo.EditDetailViews() : null;
			if (detailViews != null)
			{
				if (detailViews.DetailView != null)
				{
					yield return new Tuple<ICfgView, MvcGeneralTemplateComponents>(detailViews.DetailView, MvcGeneralTemplateComponents.Control);
				}

				if (detailViews.MultipleEditDetailView != null)
				{
					yield return new Tuple<ICfgView, MvcGeneralTemplateComponents>(detailViews.MultipleEditDetailView, MvcGeneralTemplateComponents.Control);
				}
			}
		}

		private MvcCreatedViews CreateView(ICfgView viewInfo, MvcGeneralTemplateComponents templateContext, double cnt, double processed, bool close)
		{
			// The skip list only matters for precreation; a view created with close false is built
			// regardless of its entry.
			if (disabledPrecreateViews.GetCacheValueOrDefaultInstance(viewInfo.ViewName))
			{
				if (close)
				{
					return null;
				}
			}

			var isMain = templateContext == MvcGeneralTemplateComponents.Form;
			if (isMain)
			{
				// For a form being precreated, settings loading is switched off before the
				// strategy runs.
				if (close)
				{
					MvcViewCreatingStrategy.DisableLoadSettings = true;
				}
			}

			var result = default(MvcCreatedViews);
			try
			{
				// Master flag only for forms, empty view context, and the stub view space only
				// when the view will be closed.
				result = ViewCreatingStrategy.CreateView(viewInfo, templateContext, spaceBuilder: close ? viewSpaceSoother : null, beforeShowing: null, updateKind: MvcCreatingStrategyUpdateKind.None, masterView: null, flags: isMain ? BfViewFlags.IsMaster : default(BfViewFlags), viewContext: string.Empty);
				MvcViewCreatingStrategy.DisableLoadSettings = true;
				if (close)
				{
					// Closing right after creation leaves no precreated view open.
					result.MainView.Close(false);
				}
			}
			finally
			{
				// Runs even if creation throws, so later view creation loads settings again.
				MvcViewCreatingStrategy.DisableLoadSettings = false;
			}

			return result;
		}

		private ICfgView[] GetAvailableStartViews()
		{
			return ClientViewsConfiguration.Views().Where(i => IsAvailableForMainView(i) && HasView(i)).ToArray();
		}

		/// <summary>
		/// Возвращает запускаемое представление.
		/// </summary>
		/// <returns>Порядок поиска приоритетов:</returns>
		public ICfgView FindStartView()
		{
			// OrderBy is stable, so dashboard views move to the front keeping their order: [A, D1,
			// B, D2] becomes [D1, D2, A, B].
			var avalibleViews = GetAvailableStartViews().OrderBy(i => i.IsDashboardSafe() ? 0 : 1).ToArray();

			var lastViewName = LocalApplicationSettingsProvider.LocalApplicationSettings.LastViewName;
			// The view last used, by name from local settings, wins when it is still available.
			var startView = avalibleViews.FirstOrDefault(i => i.ViewName == lastViewName);
			if (startView != null)
			{
				return startView;
			}

			// Otherwise a dashboard view, if any exists, is first after sorting and is returned.
			if (avalibleViews.FirstOrDefault().IsDashboardSafe())
			{
				return avalibleViews.First();
			}

			// Next comes the first view flagged as default start view, then simply the first
			// available view.
			startView = avalibleViews.FirstOrDefault(i => i.DefaultStartView);
			if (startView != null)
			{
				return startView;
			}

			return avalibleViews.FirstOrDefault();
		}

		private static bool IsAvailableForMainView(ICfgView view)
		{
			return view.IsAvailableForMainFormView();
		}

		private bool HasView(ICfgView view)
		{
			// Views not bound to an entity need no permission check.
			if (!view.IsEntityItemDefined())
			{
				return true;
			}

			// Entity-bound views need the EntityViewGet permission for the entity's meta name on
			// the current connection.
			return ClientViewsConfiguration.IsAllowEntityOperation(Connection, BfdPermissionEntityOperationFlags.EntityViewGet, view.EntityItemInfo().EntityInfo().MetaName);
		}

		#endregion Public methods

		/// <summary>
		/// CheckForClose does nothing and AutoClose is a plain property; added views are only kept
		/// in a list until removed.
		/// </summary>
		private class MvcViewSpaceSoother : IMvcViewSpace
		{
			public void CheckForClose()
			{
			}

			public bool AutoClose { get; set; }

			public void Add(IMvcBaseView view)
			{
				views.Add(view);
			}

			public void Remove(IMvcBaseView view)
			{
				views.Remove(view);
			}

			public IEnumerable<IMvcBaseView> Views
			{
				get
				{
					return views;
				}
			}

			private readonly List<IMvcBaseView> views = new List<IMvcBaseView>();
		}
	}
}
