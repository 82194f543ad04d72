// Stand-in for the maker's framework: base of the controllers the host attaches to views.
using System;
using Allalio.Bf.Client.Mvc.Actions;
using Ninject.Core;
using Ninject.Core.Logging;

namespace Allalio.Bf.Client.Mvc
{
    /// <summary>
    /// A controller of one view. The host creates it, sets View and Scope, fills its [Inject] members through the
    /// kernel, connects its [Publish]/[Subscribe] members inside the view scope, then calls Initialize.
    /// </summary>
    public abstract class MvcBaseController : Ninject.Core.Infrastructure.IDisposableEx
    {
        private IMvcBaseView view;

        public virtual IMvcBaseView View { get { return view; } }
        public MvcViewScope Scope { get; private set; }
        public bool IsDisposed { get; private set; }

        [Inject, Optional]
        public ILogger Logger { get; set; }

        /// <summary>Key this controller uses for its parts of Enabled / Visible values and its timers.</summary>
        public string ThisClassId { get { return GetType().FullName; } }

        /// <summary>The views configuration of the view this controller belongs to.</summary>
        public Allalio.Configuration.IAllalioConfiguration Configuration
        {
            get { return View == null || View.ViewInfo == null ? null : View.ViewInfo.Configuration; }
        }

        internal void Attach(IMvcBaseView ownerView, MvcViewScope scope)
        {
            view = ownerView;
            Scope = scope;
        }

        public virtual void Initialize() { }

        /// <summary>Localized text: the key itself.</summary>
        public virtual string GetString(string stringId) { return stringId; }

        public string GetString(string stringId, params object[] args)
        {
            var s = GetString(stringId);
            return args == null || args.Length == 0 ? s : string.Format(s, args);
        }

        protected void SetupSimpleAction(MvcSimpleAction action, EventHandler execute = null, EventHandler update = null)
        {
            if (action == null) return;
            action.Controller = this;
            if (execute != null) action.Execute += execute;
            if (update != null) action.Update += update;
        }

        protected void SetupTextButtonAction(MvcTextButtonAction action, EventHandler execute = null, EventHandler update = null)
        {
            SetupSimpleAction(action, execute, update);
        }

        protected void SetupChoiceAction(MvcChoiceAction action, EventHandler<MvcChoiceActionItemEventArgs> execute = null, EventHandler update = null)
        {
            if (action == null) return;
            action.Controller = this;
            if (execute != null) action.Execute += execute;
            if (update != null) action.Update += update;
        }

        protected void SetupCommandsAction(MvcChoiceAction action, EventHandler<MvcChoiceActionItemEventArgs> execute = null, EventHandler update = null)
        {
            SetupChoiceAction(action, execute, update);
        }

        protected void UpdateActionEnable(object action, bool value) { ((MvcBaseAction)action).Enabled.SetItemValue(ThisClassId, value); }
        protected void UpdateActionVisible(object action, bool value) { ((MvcBaseAction)action).Visible.SetItemValue(ThisClassId, value); }
        protected void UpdateActionCheck(object action, bool value) { ((MvcSimpleAction)action).Checked.SetItemValue(ThisClassId, value); }
        protected void UpdateActionCaption(object action, string caption) { ((MvcBaseAction)action).Caption = caption; }
        protected void UpdateActionBoldCaption(object action, bool bold) { ((MvcBaseAction)action).BoldCaption = bold; }
        protected void UpdateActionHint(object action, string hint) { ((MvcBaseAction)action).Hint = hint; }

        /// <summary>The execute / can-execute form: the action is enabled while canExecute returns true.</summary>
        protected void SetupSimpleAction(MvcSimpleAction action, Action execute, Func<bool> canExecute)
        {
            SetupSimpleAction(action, execute == null ? null : (EventHandler)((o, e) => execute()),
                canExecute == null ? null : (EventHandler)((o, e) => UpdateActionEnable(o, canExecute())));
        }

        /// <summary>Flags of the actions controllers mark for special handling.</summary>
        protected static class ActionFlags
        {
            public const MvcActionFlags Wizard = MvcActionFlags.Wizard;
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
