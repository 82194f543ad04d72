/*
 * Adds an "Add test entities" action to client-app views that creates test records of the view's
 * entity on the server. Running it asks for a count in a small dialog, which defaults to 1000. It
 * then sends test-fill commands in blocks of 50 and updates a wait indicator with the percent
 * done. Escape in the view control, or a cancel reported by the messaging service, sets a flag
 * that stops the loop before the next block. The update handler shows and enables the action only
 * on ordinary entity item views and displays a check state that flips on each run.
 */
using System;
using Ninject.Core;
using System.Windows.Forms;
using System.Drawing;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    /// <summary>
    /// Attaches only when the template reports IsClientApp, as tested by Checker below.
    /// </summary>
    [MvcController]
    public class BfcEntityChoiceController : MvcBaseController
    {
        protected class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return template.IsClientApp();
            }
        }

        /// <summary>
        /// Set by either cancel handler, cleared before each dialog and polled before each block is
        /// sent.
        /// </summary>
        private bool isEscPressed;

        private bool _checked = false;

        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject, MvcAction("General", "Add test entities")]
        public MvcSimpleAction ActionAddTestEntities { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            SetupSimpleAction(ActionAddTestEntities,
                (sender, e) =>
                {
                    // Flips on every click, even when the dialog is then cancelled; the update
                    // handler shows it as the action's checked state.
                    _checked = !_checked;

                    using (var form = new Form() { Text = "Create {0}".FormatEx(View.ViewInfo.EntityItemInfo().DisplayName), Size = new Size(200, 120), FormBorderStyle = FormBorderStyle.FixedSingle, StartPosition = FormStartPosition.CenterParent, KeyPreview = true })
                    {
                        int cnt;

                        var editor = new DevExpress.XtraEditors.TextEdit() { Parent = form, Location = new Point(10, 10), Width = 180, Text = "1000" };
                        var button = new DevExpress.XtraEditors.SimpleButton()
                        {
                            Parent = form,
                            Location = new Point(10, 50),
                            Width = 180,
                            Text = "Go",
                            DialogResult = DialogResult.OK
                        };
                        // Enter triggers the button, whose DialogResult is OK, so Enter and
                        // clicking Go both close the dialog with OK.
                        form.AcceptButton = button;


                        isEscPressed = false;
                        // Nothing is sent unless the dialog returns OK and the text parses as an
                        // integer above zero.
                        if (form.ShowDialog() == DialogResult.OK && int.TryParse(editor.Text, out cnt) && cnt > 0)
                        {
                            var blockSize = 50;

                            var idx = 0;
                            // Both cancel handlers are attached before the loop and detached in
                            // the finally block, so an exception from a send still removes them.
                            View.ViewControl.KeyDown += form_KeyDown;
                            MessagingService.CancelKeyPressed += MessagingService_CancelKeyPressed;

                            using (MessagingService.BeginWait("Creating '{0}'...", View.ViewInfo.EntityItemInfo().DisplayName))
                            {
                                try
                                {
                                    while (idx < cnt)
                                    {
                                        // Cancellation is only seen between blocks, so a block
                                        // already sent is not undone.
                                        if (cnt < 1 || isEscPressed)
                                            break;
                                        // Percent done before each block, e.g. for 120 items it
                                        // reports 0, about 41.7 and about 83.3.
                                        MessagingService.UpdateWait(idx * 100.0 / cnt);

                                        // The last block takes the remainder, e.g. 120 items are
                                        // sent as blocks of 50, 50 and 20.
                                        var subCnt = Math.Min(blockSize, cnt - idx);
                                        Connection.WrapSendCommand(Configuration.DatabaseId(),
                                            ctx => ctx.AddCommand(new BfdCommandTestFillEntity(View.ViewInfo.EntityItemInfo().MetaName, subCnt)));
                                        idx += subCnt;
                                    }
                                }
                                finally
                                {
                                    MessagingService.CancelKeyPressed -= MessagingService_CancelKeyPressed;
                                    View.ViewControl.KeyDown -= form_KeyDown;
                                }
                            }
                        }
                    }
                }, (sender, e) =>
                {
                    // Entity item views count here, except admin and pivot grid views; the same
                    // flag drives both enabled and visible.
                    var isEmntityCommonItemView = View.ViewInfo.IsEntityItemView() &&
                                                  !(View.ViewInfo is Bf.Configuration.Views.AdminView.ICfgAdminView) &&
                                                  !(View.ViewInfo is Bf.Configuration.Views.PivotGridView.ICfgPivotGridView);

                    UpdateActionEnable(sender, isEmntityCommonItemView);
                    UpdateActionVisible(sender, isEmntityCommonItemView);

                    UpdateActionCheck(sender, _checked);
                });
        }

        void MessagingService_CancelKeyPressed(object sender, EventArgs e)
        {
            isEscPressed = true;
        }

        void form_KeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.KeyCode == Keys.Escape)
                isEscPressed = true;
        }
    }
}
