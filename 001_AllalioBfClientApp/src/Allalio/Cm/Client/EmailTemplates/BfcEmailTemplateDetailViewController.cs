/*
 * Adds field-code display to the subject and body rich-text editors of an email template detail
 * view; the Checker attaches it only to detail views of IDBfEmailTemplate. On the view's first
 * activation it looks up both RtfEdit controls by the template's property names and turns
 * formatting off in the subject editor. After each view update it starts a 50 ms timer. When the
 * timer fires, every field in both editors' documents is switched to show its code instead of its
 * result.
 */
using System;
using System.Linq;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.Utils.Commands;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Cm.Shared;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Components.Controls.RtfEditor;
using System.Windows.Forms;
using DevExpress.XtraRichEdit.API.Native;

namespace Allalio.Cm.Client.EmailTemplates
{
    [MvcController]
    public class BfcEmailTemplateDetailViewController : MvcBaseDetailViewController
    {
        // IDBfEmailTemplate subject
        private static readonly string pSubject = ReflectOn<IDBfEmailTemplate>.GetPropertyName(i =>
            i.Subject);
        // IDBfEmailTemplate body
        private static readonly string pBody = ReflectOn<IDBfEmailTemplate>.GetPropertyName(i =>
            i.Body);

        private RtfEdit subjectEditor;
        private RtfEdit bodyEditor;

        [Inject]
        public IMvcTimerManager TimerManager { get; set; }

        [Subscribe(MvcEventKeys.MvcView_Activate)]
        void DoView_Activate(object sender, MvcFirstEventEventArgs ea)
        {
            // Later activations keep the editors found the first time.
            if (!ea.FirstEvent)
            {
                return;
            }
            // Editors are matched by control name equal to the property name; First throws if no
            // control has that name, and the cast throws if the control is not an RtfEdit.
            subjectEditor = (RtfEdit)View.Controls.First(i => i.Name == pSubject);
            bodyEditor = (RtfEdit)View.Controls.First(i => i.Name == pBody);
            subjectEditor.Properties.DisableFormats = true;
            showFieldCodesBody = MakeShowFieldCodesAction(bodyEditor);
            showFieldCodesSubject = MakeShowFieldCodesAction(subjectEditor);
        }

        Action showFieldCodesBody, showFieldCodesSubject;

        static Action MakeShowFieldCodesAction(RtfEdit editor)
        {
            // The command and its UI state are created once per editor, and each call of the
            // returned delegate runs that same command again.
            ShowAllFieldCodesCommand cmd = new ShowAllFieldCodesCommand(editor.InnerRichEditControl);
            ICommandUIState uiState = cmd.CreateDefaultCommandUIState();
            return () => cmd.ForceExecute(uiState);
        }

        [Subscribe(MvcEventKeys.MvcView_Updated)]
        void DoView_Updated(object sender, EventArgs ea)
        {
            // The timer is keyed by ThisClassId and uses the editors captured during the first
            // activation.
            TimerManager.SetTimer(ThisClassId, 50, r =>
            {
                bodyEditor.InnerRichEditControl.Document.Fields.ForEach(i =>
                    i.ShowCodes = true);
                subjectEditor.InnerRichEditControl.Document.Fields.ForEach(i =>
                    i.ShowCodes = true);
            }, null);
        }

        #region Checker

        class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewDetail<IDBfEmailTemplate>();
            }

            #endregion
        }

        #endregion

    }
}
