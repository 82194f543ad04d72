// Stand-in for the maker's framework: base controller of detail views over an object the program makes itself,
// the bottom actions (OK / Apply / Cancel) of detail templates, editor helpers and the input box.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Configuration;
using DevExpress.XtraEditors;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Templates
{
    /// <summary>
    /// Controller of a detail view over a TRow object it creates itself (CreateAndInitializeDataRow); saving the view
    /// calls DoSaveData. It attaches to detail views of TInterface.
    /// </summary>
    public abstract class MvcBaseCustomObjectDetailViewController<TRow, TInterface> : MvcBaseController, IMvcSelfChecker, IMvcDataSourceProvider, IMvcControlBindingsProvider
        where TRow : class
    {
        private TRow dataRow;

        [Inject, Optional]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject, Optional]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        public TRow DataRow { get { return dataRow ?? (dataRow = CreateAndInitializeDataRow(true)); } }

        public dynamic DataSource { get { return DataRow; } }

        public IEnumerable<MvcViewControlBinding> ControlBindings
        {
            get
            {
                var bindings = new List<MvcViewControlBinding>();
                FillControlBindigs(bindings);
                return bindings;
            }
        }

        public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
        {
            return view.IsDetailView() && view.ViewInfo != null && Allalio.Bf.CfgViewModel.RowType(view.ViewInfo) == typeof(TInterface);
        }

        protected virtual void FillControlBindigs(List<MvcViewControlBinding> bindings) { }

        protected virtual TRow CreateAndInitializeDataRow(bool isNew) { return CreateNewDataObject<TRow>(); }

        protected T CreateNewDataObject<T>() where T : class { return (T)Activator.CreateInstance(typeof(T), true); }

        protected abstract void DoSaveData(bool continueEdit, TRow dataRow);

        /// <summary>Saves when the view is confirmed, then refreshes the view that opened it; a failure keeps the view open and is shown.</summary>
        [Allalio.Components.MessageBroker.Subscribe("MvcEditActionsController_Saving")]
        private void DoSaving(object sender, CancelEventArgs ea)
        {
            var validated = DataRow as IDataErrorInfo;
            if (validated != null && !string.IsNullOrEmpty(validated.Error))
            {
                if (MessagingService != null) MessagingService.ShowError(validated.Error);
                ea.Cancel = true;
                return;
            }
            try
            {
                DoSaveData(false, DataRow);
                if (ViewUpdatingStrategy != null && View.OwnerView != null) ViewUpdatingStrategy.Update(View.OwnerView);
            }
            catch (Exception ex)
            {
                if (ex is OutOfMemoryException) throw;
                if (MessagingService != null) MessagingService.ShowError(ex);
                ea.Cancel = true;
            }
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Actions
{
    /// <summary>The bottom actions of detail templates.</summary>
    public class MvcDetailTemplateActionsController : MvcBaseController
    {
        public MvcDetailTemplateActionsController()
        {
            ActionOk = new MvcSimpleAction { Caption = "OK" };
            ActionApply = new MvcSimpleAction { Caption = "Apply" };
            ActionCancel = new MvcSimpleAction { Caption = "Cancel" };
        }

        public MvcSimpleAction ActionOk { get; private set; }
        public MvcSimpleAction ActionApply { get; private set; }
        public MvcSimpleAction ActionCancel { get; private set; }
    }

    /// <summary>Adds the action settings to a views configuration; the plain host needs none.</summary>
    public class MvcActionConfigurationUpdater : IAllalioConfigurationUpdater
    {
        public void UpdateConfiguration(IAllalioConfiguration configuration) { }
    }
}

namespace Allalio.Bf.Client.Mvc.Configuration
{
    /// <summary>Editor helpers.</summary>
    public static class MvcEditorProvider
    {
        /// <summary>Sets the editor's value the way the user would (raising its change events).</summary>
        public static void SetEditValue(BaseEdit editor, object value)
        {
            if (editor != null) editor.EditValue = value;
        }
    }
}

namespace Allalio.Bf.Client.Mvc
{
    /// <summary>A small dialog asking for one text.</summary>
    public static class MvcInputBoxExtensions
    {
        /// <summary>Asks for a text (caption and prompt are keys, shown as such); false when cancelled.</summary>
        public static bool InputBox(this IKernel kernel, IAllalioConfiguration configuration, ref string value, string captionKey, string promptKey, string defaultValue = null)
        {
            using (var form = new Form { Text = captionKey, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(420, 110), ShowInTaskbar = false })
            {
                var label = new Label { Text = promptKey, Location = new Point(10, 10), AutoSize = true };
                var text = new TextBox { Text = value ?? defaultValue ?? string.Empty, Location = new Point(10, 35), Width = 400 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(250, 72) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 72) };
                form.Controls.AddRange(new Control[] { label, text, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                var owner = MvcServicesLocator.OwnerForm;
                var result = owner != null ? form.ShowDialog(owner) : form.ShowDialog();
                if (result != DialogResult.OK) return false;
                value = text.Text;
                return true;
            }
        }
    }
}
