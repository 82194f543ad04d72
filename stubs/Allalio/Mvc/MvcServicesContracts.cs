// Stand-in for the maker's framework: the host's service contracts (view creation, updating, view spaces, modules).
using System;
using System.Collections.Generic;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;

namespace Allalio.Bf.Client.Mvc
{
    /// <summary>Creates views (with their template and controllers) and shows modal ones.</summary>
    public interface IMvcViewCreatingStrategy
    {
        MvcCreatedViews CreateView(ICfgView viewInfo, MvcGeneralTemplateComponents templateContext, IMvcViewSpace spaceBuilder = null,
            Action<IMvcBaseView> beforeShowing = null, MvcCreatingStrategyUpdateKind updateKind = MvcCreatingStrategyUpdateKind.None,
            IMvcBaseView masterView = null, BfViewFlags flags = default(BfViewFlags), string viewContext = "");

        MvcCreatedViews CreateView(ICfgView viewInfo, MvcGeneralTemplateComponents templateContext, BfViewFlags viewFlags);

        /// <summary>Creates the view in place of the view of an existing template (reloading it).</summary>
        MvcCreatedViews CreateView(ICfgView viewInfo, IMvcTemplate template, IMvcViewSpace spaceBuilder, Action<IMvcBaseView> beforeShowing,
            MvcCreatingStrategyUpdateKind updateKind, IMvcBaseView masterView, BfViewFlags flags, string viewContext);

        bool ShowModalView(IMvcBaseView ownerView, ICfgView viewInfo, object prepareSource = null, bool saveState = false,
            IDictionary<object, object> requestedFieldValues = null, object focusedObject = null, object[] parameters = null,
            IDictionary<object, object> initialFieldValues = null, Action<IMvcBaseView> onBeforeShowView = null, bool wait = false,
            Action<IMvcBaseView> onCreateControllers = null, MvcGeneralTemplateComponents template = MvcGeneralTemplateComponents.None,
            Action<IMvcBaseView> onCreated = null, int tag = 0, Action<IMvcBaseView> beforeCreatedView = null,
            Action<IMvcBaseView> prepareView = null, Action<IMvcBaseView> savedEvent = null,
            Action<IMvcBaseView> beforeAttachClientComponents = null, Action<IMvcBaseView> afterAttach = null);

        void SaveCachedViewSettings();
        void RemoveCacheItems(ICfgView viewInfo, bool all);
    }

    /// <summary>Refreshes views (their data and the controllers' state).</summary>
    public interface IMvcViewUpdatingStrategy
    {
        bool IsInUpdate { get; }
        void Update();
        void Update(IMvcBaseView view);
        void Update(IEnumerable<IMvcBaseView> views, bool byUserCommand = false, object refreshUserFilter = null);
        /// <summary>Refreshes the views (asyncUpdate: later, when the program is idle).</summary>
        void Update(IEnumerable<IMvcBaseView> updatingViews, bool asyncUpdate);
        /// <summary>Runs the action, then refreshes the view (an IMvcBaseView, or null for every open view).</summary>
        void Update(object view, Action action, bool byUserCommand = false, object refreshUserFilter = null);
        void Update(IEnumerable<IMvcBaseView> views, Action action);
        void Update(IEnumerable<IMvcBaseView> views, Action action, bool byUserCommand, object refreshUserFilter);
        void Update(Action action, IMvcViewSpace viewSpace = null, bool byUserCommand = false, IMvcBaseView syncView = null);
    }

    /// <summary>Groups views opened together (a window and the views it opened).</summary>
    public interface IMvcViewSpaceManager
    {
        IMvcViewSpace ActiveViewSpace { get; }
        void ShowInNewViewSpace(Action show);
    }

    public interface IMvcModuleManager
    {
        IEnumerable<Allalio.Bf.Client.Mvc.Services.MvcModuleInfo> AvailableModules { get; }
        IEnumerable<IMvcSubscriptionTokenController> SubscriptionTokenControllers { get; }
    }

    /// <summary>Offers the tokens (document variables) a subscription's message texts may use.</summary>
    public interface IMvcSubscriptionTokenController
    {
        IEnumerable<Allalio.Components.Controls.RtfEditor.AllalioRtfEditDocumentVariable> GetTokens(
            Allalio.Configuration.IAllalioConfiguration configuration, Allalio.Bf.Configuration.IDBfSubscription subscription);
    }

    public interface IMvcDataSourceProvider
    {
        dynamic DataSource { get; }
    }

    /// <summary>Something commands for the server are added to (a packet context).</summary>
    public interface IBfcCommandsSupport
    {
        void AddCommand(IDtlCommand command, Action<object> onResult = null, int timeout = 0, Action<Exception> onError = null);
    }
}

namespace Allalio.Bf.Client.Mvc.Services
{
    /// <summary>A set of views opened together.</summary>
    public interface IMvcViewSpace
    {
        void CheckForClose();
        bool AutoClose { get; set; }
        void Add(IMvcBaseView view);
        void Remove(IMvcBaseView view);
        IEnumerable<IMvcBaseView> Views { get; }
    }
}
