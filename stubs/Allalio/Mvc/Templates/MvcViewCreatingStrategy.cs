// Stand-in for the maker's framework: creates views (the WinForms control of the view's kind, its template and
// its controllers) and shows modal views in a dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Templates
{
    [Singleton]
    public class MvcViewCreatingStrategy : IMvcViewCreatingStrategy
    {
        [Inject]
        public IKernel Kernel { get; set; }

        /// <summary>While set, new views do not load their saved settings.</summary>
        public static bool DisableLoadSettings { get; set; }

        /// <summary>The view kind of a configuration item, read from the configuration interfaces it implements.</summary>
        public static MvcViewKind KindOf(ICfgView viewInfo)
        {
            if (viewInfo == null) return MvcViewKind.Grid;
            var types = new List<Type> { viewInfo.GetType() };
            var nodeType = viewInfo.GetType().GetProperty("NodeType");
            var declared = nodeType == null ? null : nodeType.GetValue(viewInfo, null) as Type;
            if (declared != null) types.Add(declared);
            var names = new HashSet<string>(types.SelectMany(t => t.GetInterfaces().Concat(new[] { t })).Select(i => i.Name));
            Func<string, bool> has = n => names.Any(x => x.StartsWith(n, StringComparison.Ordinal));
            if (has("ICfgAdminView") || has("CfgAdminView")) return MvcViewKind.Admin;
            if (Allalio.Configuration.AllalioConfigurationNodeExtensions.GetNodeValue<bool>(viewInfo, "IsDateNavigator")) return MvcViewKind.DateNavigator;
            if (has("ICfgDetailView") || has("CfgDetailView")) return MvcViewKind.Detail;
            if (has("ICfgTreeView") || has("CfgTreeView") || Allalio.Bf.CfgViewModel.ViewKind(viewInfo) == BfViewKind.TreeView) return MvcViewKind.Tree;
            if (has("ICfgPivotGridView")) return MvcViewKind.Pivot;
            if (has("ICfgChartView") || Allalio.Bf.CfgViewModel.ViewKind(viewInfo) == BfViewKind.ChartView) return MvcViewKind.Chart;
            if (has("ICfgCalendarView") || Allalio.Bf.CfgViewModel.ViewKind(viewInfo) == BfViewKind.CalendarView) return MvcViewKind.Calendar;
            return MvcViewKind.Grid;
        }

        /// <summary>Finds a view of the configuration a view belongs to by its name.</summary>
        public static ICfgView FindView(ICfgView anyView, string viewName)
        {
            if (anyView == null || string.IsNullOrEmpty(viewName)) return null;
            return MvcConfigurationSearch.FindNode<ICfgView>(anyView.Configuration, v => v.ViewName == viewName);
        }

        protected virtual MvcBaseView NewView(ICfgView viewInfo)
        {
            switch (KindOf(viewInfo))
            {
                case MvcViewKind.Admin: return new MvcAdminViewBase(viewInfo, Kernel);
                case MvcViewKind.Detail: return new MvcDetailViewBase(viewInfo, Kernel);
                case MvcViewKind.Tree: return new MvcTreeViewBase(viewInfo, Kernel);
                case MvcViewKind.Calendar: return new MvcCalendarView(viewInfo, Kernel);
                case MvcViewKind.Pivot: return new MvcPivotGridView(viewInfo, Kernel);
                case MvcViewKind.Chart: return new MvcChartView(viewInfo, Kernel);
                case MvcViewKind.DateNavigator: return new MvcDateNavigatorView(viewInfo, Kernel);
                default: return new MvcGridView(viewInfo, Kernel);
            }
        }

        public MvcCreatedViews CreateView(ICfgView viewInfo, MvcGeneralTemplateComponents templateContext, BfViewFlags viewFlags)
        {
            return CreateView(viewInfo, templateContext, null, null, MvcCreatingStrategyUpdateKind.None, null, viewFlags, string.Empty);
        }

        public MvcCreatedViews CreateView(ICfgView viewInfo, MvcGeneralTemplateComponents templateContext, IMvcViewSpace spaceBuilder = null,
            Action<IMvcBaseView> beforeShowing = null, MvcCreatingStrategyUpdateKind updateKind = MvcCreatingStrategyUpdateKind.None,
            IMvcBaseView masterView = null, BfViewFlags flags = default(BfViewFlags), string viewContext = "")
        {
            return CreateView(viewInfo, templateContext, spaceBuilder, beforeShowing, masterView, viewContext, null);
        }

        /// <summary>Creates the view; given the main window, the view is its main view before its controllers are attached.</summary>
        internal MvcCreatedViews CreateView(ICfgView viewInfo, MvcGeneralTemplateComponents templateContext, IMvcViewSpace spaceBuilder,
            Action<IMvcBaseView> beforeShowing, IMvcBaseView masterView, string viewContext, IMvcFormService mainForm)
        {
            var view = Build(viewInfo, templateContext, mainForm == null ? masterView : null, viewContext, null, mainForm: mainForm);
            var space = spaceBuilder ?? Kernel.Get<IMvcViewSpaceManager>().ActiveViewSpace;
            view.ViewSpace = space;
            if (space != null) space.Add(view);
            if (beforeShowing != null) beforeShowing(view);
            return new MvcCreatedViews(view, kind =>
            {
                if ((kind & (MvcCreatingStrategyUpdateKind.Update | MvcCreatingStrategyUpdateKind.OnlyData)) != 0) view.RefreshData();
            });
        }

        public MvcCreatedViews CreateView(ICfgView viewInfo, IMvcTemplate template, IMvcViewSpace spaceBuilder, Action<IMvcBaseView> beforeShowing,
            MvcCreatingStrategyUpdateKind updateKind, IMvcBaseView masterView, BfViewFlags flags, string viewContext)
        {
            var old = template as MvcTemplate;
            // a view made again in the window of a modal view is made as that one was (on its row) and shown there
            if (old != null && old.Remake != null) return new MvcCreatedViews(old.Remake(viewInfo), null);
            var context = old == null ? MvcGeneralTemplateComponents.Control : old.TemplateContext & ~MvcGeneralTemplateComponents.Form;
            var form = old == null ? null : old.FormService;
            var main = form != null && old.View.IsMain ? form : null;
            var created = CreateView(viewInfo, context, spaceBuilder, beforeShowing, masterView, viewContext, main);
            var view = (MvcBaseView)created.MainView;
            var control = ((MvcTemplate)view.Template).TemplateControl;
            if (form != null)
            {
                if (main == null) ((MvcTemplate)view.Template).Services.Add(form);
                form.TemplateControl = control;
            }
            else if (old != null && old.TemplateControl.Parent != null)
            {
                var parent = old.TemplateControl.Parent;
                parent.Controls.Remove(old.TemplateControl);
                control.Dock = DockStyle.Fill;
                parent.Controls.Add(control);
            }
            view.Activate();
            return created;
        }

        /// <summary>Creates the view, its template (and for a top-level window the main form) and attaches the controllers.</summary>
        internal MvcBaseView Build(ICfgView viewInfo, MvcGeneralTemplateComponents templateContext, IMvcBaseView ownerView, string viewContext,
            Action<IMvcBaseView> onCreateControllers, IMvcBaseView parentView = null, bool additional = false, IMvcFormService mainForm = null)
        {
            var view = NewView(viewInfo);
            view.OwnerView = ownerView;
            // an additional view is one before its controllers are attached
            view.IsAdditional = additional;
            // a sub view knows its parent before its controllers are attached
            view.ParentView = parentView;
            view.ViewContext = viewContext;
            view.TemplateContext = templateContext;
            var template = new MvcTemplate(view, templateContext);
            var topLevel = (templateContext & (MvcGeneralTemplateComponents.Form | MvcGeneralTemplateComponents.IntegratedAdminGrid
                | MvcGeneralTemplateComponents.IntegratedTreeList | MvcGeneralTemplateComponents.IntegratedAdminSplitContainer)) != 0
                && ownerView == null;
            if (topLevel)
            {
                view.IsMain = true;
                var main = MvcFormService.MainForm;
                if (main == null || main.Form.IsDisposed || (main.TemplateControl != null && main.Form.Visible))
                {
                    var form = new MvcRibbonForm();
                    if (main == null || main.Form.IsDisposed) form.SetupMainForm();
                    main = form;
                }
                template.Services.Add(main);
            }
            // the view replacing the main window's view is main before its controllers are attached
            if (mainForm != null) { view.IsMain = true; template.Services.Add(mainForm); }
            MvcViewRegistry.Add(view);
            view.CreateControllers(onCreateControllers);
            template.Toolbar.Build();
            if (topLevel)
            {
                var ribbon = template.FormService as MvcRibbonForm;
                if (ribbon != null && ribbon.TemplateControl == null) ribbon.TemplateControl = template.TemplateControl;
            }
            return view;
        }

        public bool ShowModalView(IMvcBaseView ownerView, ICfgView viewInfo, object prepareSource = null, bool saveState = false,
            IDictionary<object, object> requestedFieldValues = null, object focusedObject = null, object[] parameters = null,
            IDictionary<object, object> initialFieldValues = null, Action<IMvcBaseView> onBeforeShowView = null, bool wait = false,
            Action<IMvcBaseView> onCreateControllers = null, MvcGeneralTemplateComponents template = MvcGeneralTemplateComponents.None,
            Action<IMvcBaseView> onCreated = null, int tag = 0, Action<IMvcBaseView> beforeCreatedView = null,
            Action<IMvcBaseView> prepareView = null, Action<IMvcBaseView> savedEvent = null,
            Action<IMvcBaseView> beforeAttachClientComponents = null, Action<IMvcBaseView> afterAttach = null)
        {
            Action<IMvcBaseView> beforeControllers = v =>
            {
                var mv = (MvcBaseView)v;
                if (parameters != null) foreach (var p in parameters) mv.InputParameters().Add(p);
                if (requestedFieldValues != null) mv.InputParameters().Add(requestedFieldValues);
                if (initialFieldValues != null) mv.InputParameters().Add(initialFieldValues);
                // the detail view's controllers start from the given values and hand back the requested ones
                foreach (var c in mv.Controllers)
                {
                    var general = c as Allalio.Bf.Client.Mvc.Controllers.DetailView.MvcBaseDetailViewGeneralController;
                    if (general != null && requestedFieldValues is Dictionary<object, object>) general.DetailViewResult = new Allalio.Bf.Client.Mvc.Controllers.DetailView.MvcDetailViewResult { RequestedResultsFieldValues = requestedFieldValues };
                    var values = c as Allalio.Bf.Client.Mvc.Controllers.Parameters.IMvcViewInputFieldValuesParameter;
                    if (values != null && initialFieldValues != null) foreach (var pair in initialFieldValues) values.InitialFieldValues[pair.Key] = pair.Value;
                }
                if (focusedObject != null) mv.InputParameters().Add(focusedObject);
                if (prepareSource != null) mv.InputParameters().Add(prepareSource);
                if (beforeCreatedView != null) beforeCreatedView(v);
                if (onCreateControllers != null) onCreateControllers(v);
            };
            Func<ICfgView, MvcBaseView> make = info =>
            {
                var made = Build(info, template | MvcGeneralTemplateComponents.ObjectActionListEditor, ownerView, string.Empty, beforeControllers);
                if (focusedObject != null)
                {
                    // the view opened on a row of its owner knows that row (its data source controllers read it)
                    var focused = made.GetService<Allalio.Bf.Client.Mvc.Controllers.Parameters.IMvcViewInputFocusedSelectedParameter>();
                    if (focused != null) focused.FocusedObject = focusedObject;
                }
                foreach (var a in new[] { prepareView, beforeAttachClientComponents, onBeforeShowView }) if (a != null) a(made);
                // a detail view without a data source of its own shows the row it was opened on
                if (focusedObject != null && made.DataSource == null && made.IsDetailView() && !made.Controllers.OfType<IMvcDataSourceProvider>().Any()) made.SetDataSource(focusedObject);
                return made;
            };
            var view = make(viewInfo);
            // a detail view takes its first data before it is shown (a new file record asks for its file); a controller may stop it
            try { if (view.IsDetailView()) view.Bus.Publish(MvcEventKeys.DoDetailView_InitData, view, EventArgs.Empty); }
            catch (Allalio.Bf.Client.Mvc.Controllers.Parameters.MvcBreakCreateViewException) { view.Close(saveState); return false; }
            bool saved;
            using (var form = new MvcRibbonForm { CloseViewOnClose = false, Text = viewInfo == null ? view.ViewName : (viewInfo.Caption ?? view.ViewName),
                Size = new System.Drawing.Size(640, 480), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, ShowInTaskbar = false })
            {
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var ok = new Button { Text = "OK" };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.Add(buttons);
                Action<MvcBaseView> attach = null;
                attach = shown =>
                {
                    var shownTemplate = (MvcTemplate)shown.Template;
                    shownTemplate.Services.Add(form);
                    form.TemplateControl = shownTemplate.TemplateControl;
                    // a view whose controllers never save it (a notification) hides and disables OK
                    var update = new Allalio.Bf.Client.Mvc.Actions.MvcSimpleAction();
                    shown.Bus.Publish(MvcEventKeys.DetailTemplate_BtnUpdate_Disable, update, EventArgs.Empty);
                    ok.Visible = ok.Enabled = update.IsAvailable;
                    // the view closed by its controllers (after a save or a delete) closes its window, unless it has been made
                    // again there (Reload View) by then
                    shown.Bus.Subscribe(MvcEventKeys.ViewClosed, (o, e) => { if (form.Visible) form.BeginInvoke((Action)(() => { if (view.IsDisposed) form.Close(); })); });
                    // made again in this window (Reload View), the view is made as this one was, on the same row
                    shownTemplate.Remake = info =>
                    {
                        var made = make(info);
                        if (made.IsDetailView()) made.Bus.Publish(MvcEventKeys.DoDetailView_InitData, made, EventArgs.Empty);
                        view = made;
                        attach(made);
                        made.Activate();
                        return made;
                    };
                };
                attach(view);
                form.Shown += (o, e) => view.Activate();
                // OK saves first (its messages are shown while the window is still open) and closes only after a save
                ok.Click += (o, e) =>
                {
                    var args = new System.ComponentModel.CancelEventArgs();
                    view.Publish(MvcEventKeys.MvcEditActionsController_Saving, args);
                    if (args.Cancel) return;
                    view.Publish(MvcEventKeys.MvcEditActionsController_Saved, EventArgs.Empty);
                    form.DialogResult = DialogResult.OK;
                };
                saved = form.ShowDialog(MvcServicesLocator.OwnerForm) == DialogResult.OK;
                form.TemplateControl = null;
                ((MvcTemplate)view.Template).Services.Remove(form);
            }
            if (saved)
            {
                if (afterAttach != null) afterAttach(view);
                if (onCreated != null) onCreated(view);
                if (savedEvent != null) savedEvent(view);
            }
            view.Close(saveState);
            return saved;
        }

        public void SaveCachedViewSettings()
        {
            foreach (var v in MvcViewRegistry.Views) v.SaveControlLayout();
        }

        public void RemoveCacheItems(ICfgView viewInfo, bool all) { }
    }

    public static class MvcViewExtensions
    {
        public static bool ShowModalView(this IMvcViewCreatingStrategy strategy, IMvcBaseView ownerView, ICfgView viewInfo, object prepareSource,
            bool saveState, IDictionary<object, object> requestedFieldValues, object focusedObject, object[] parameters,
            IDictionary<object, object> initialFieldValues)
        {
            return strategy.ShowModalView(ownerView, viewInfo, prepareSource, saveState, requestedFieldValues, focusedObject, parameters, initialFieldValues, null);
        }

        /// <summary>Opens the first view over rows of TRow of the view's configuration that matches the predicate.</summary>
        public static IMvcBaseView SwitchToView<TRow>(IMvcBaseView view, Func<ICfgView, bool> predicate)
        {
            var configuration = view.ViewInfo == null ? null : view.ViewInfo.Configuration;
            var target = MvcConfigurationSearch.FindNode<ICfgView>(configuration, v => v.IsViewOf<TRow>() && (predicate == null || predicate(v)));
            return target == null ? null : view.SwitchToView(target, false, null, MvcCreatingStrategyUpdateKind.None, null, string.Empty);
        }

    }
}
