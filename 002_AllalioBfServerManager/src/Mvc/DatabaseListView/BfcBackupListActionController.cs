/*
 * Uploads, downloads and deletes database backups for a grid view of backups. Initialize pairs
 * each of the three injected actions with an execute handler and an update handler, and each
 * update handler copies the matching Can property into the action's enabled state. Upload reads a
 * metadata header from a local .dbk file, gets a data id from the server, streams the whole file,
 * then sends a finish command and refocuses the grid. Download gets a data handle from the server
 * and streams it into a chosen file. Both transfers run on a worker task through RunAsync while
 * the UI thread keeps pumping messages.
 */
using Ninject.Core;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Allalio.Bf.Client;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.BaseInterfaces;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Dtl;
using ProtoBuf;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [MvcController]
    public class BfcBackupListActionController : MvcBaseGridViewController
    {
        // Methods
        public override void Initialize()
        {
            base.Initialize();
            // Each action gets an execute handler that does the work and an update handler that
            // refreshes its enabled state.
            base.SetupSimpleAction(this.ActionBackupDelete, new EventHandler(this.DoActionBackupDeleteExecute), new EventHandler(this.DoActionBackupDeleteUpdate));
            base.SetupSimpleAction(this.ActionBackupDownload, new EventHandler(this.DoActionBackupDownloadExecute), new EventHandler(this.DoActionBackupDownloadUpdate));
            base.SetupSimpleAction(this.ActionBackupUpload, new EventHandler(this.DoActionBackupUploadExecute), new EventHandler(this.DoActionBackupUploadUpdate));
        }

        private void DoActionBackupUploadExecute(object sender, EventArgs ea)
        {
            // The execute handler checks the same condition that drives the enabled state; for
            // upload that condition is always true.
            if (this.CanActionBackupUpload)
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.CheckFileExists = true;
                    dlg.Filter = "Backup files (*.dbk)|*.dbk";
                    dlg.Multiselect = false;
                    dlg.Title = base.GetString("SelectBackupFileForUploadToServer");
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        BfdBackupMetaData metaData = null;
                        try
                        {
                            using (FileStream file = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read))
                            {
                                // The header is a BfdBackupMetaData written by protobuf-net with a
                                // fixed 32-bit length prefix at the start of the file; this stream
                                // is closed again before the upload reopens the file.
                                metaData = Serializer.DeserializeWithLengthPrefix<BfdBackupMetaData>(file, PrefixStyle.Fixed32);
                            }
                        }
                        catch (Exception exception)
                        {
                            // Out-of-memory is rethrown; any other failure to read the header is
                            // swallowed and leaves metaData null.
                            if (exception is OutOfMemoryException)
                            {
                                throw;
                            }
                            metaData = null;
                        }
                        // metaData may be null here and goes through With rather than being
                        // dereferenced; a header whose Id is empty is reported as an invalid
                        // format. A backup from a provider other than the list's is uploaded only
                        // if the user confirms the warning.
                        if (metaData.With<BfdBackupMetaData, Guid>(i => i.Id, null) == Guid.Empty)
                        {
                            this.MessagingService.ShowLocalizedError("InvalidBackupFileFormat", new object[0]);
                        }
                        else if (this.BackupListController.IsValidProvider(metaData.DatabaseProviderName) || this.MessagingService.ShowLocalizedWarningQuery("TheBackupHaveAnotherTypeThanRequared", new object[] { metaData.DatabaseProviderName, this.BackupListController.DatabaseProviderName }))
                        {
                            using (this.MessagingService.BeginWait("UploadingFile", new object[0]))
                            {
                                Guid dataId = Guid.Empty;
                                // The start command carries the file name and metadata, and its
                                // response is cast to the Guid for this upload. dataId is read
                                // right after this call, so the response callback must have run
                                // before WrapSendCommand returns.
                                this.Connection.WrapSendCommand(Guid.Empty, p => p.AddCommand(new BfdCommandUploadBackupStart(dlg.FileName, metaData), r => dataId = (Guid)r, 0), false);
                                // If dataId is still empty, the method returns before any data is
                                // sent, so neither the finish command nor the completion
                                // notification follows.
                                if (dataId == Guid.Empty)
                                {
                                    return;
                                }
                                RunAsync(() =>
                                {
                                    // The file is reopened from its start, so the whole file,
                                    // header included, is sent under dataId.
                                    using (FileStream file = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read))
                                    {
                                        this.Connection.UploadDataToServer(file, dataId, 32768L, null);
                                    }
                                });
                                // RunAsync has returned by this point, so the finish command
                                // follows the last of the sent data.
                                this.Connection.WrapSendCommand(Guid.Empty, (Allalio.Bf.Client.Connection.IBfcPacketContext p) => p.AddCommand(new BfdCommandUploadBackupFinish(dataId), null, 0), false);
                                // Refreshes the grid and moves focus to the row whose id is the
                                // uploaded header's Id.
                                this.ViewUpdatingStrategy.Update(base.View, () => this.View.GetService<IMvcViewNextFocusAndSelectValueProvider>().FocuseTo(metaData.Id), false, null);
                            }
                            this.MessagingService.ShowLocalizedNotification("UploadBackupHaveCompletted", new object[] { metaData.Name });
                        }
                    }
                }
            }
        }

        private void DoActionBackupDownloadExecute(object sender, EventArgs ea)
        {
            if (this.CanActionBackupDownload)
            {
                // Download works on the focused row only, not on the selection; the row's Id and
                // Name are captured before the dialog opens.
                IBfcBackupListView info = (IBfcBackupListView)base.View.GetFocusedDataObject();
                Guid backupId = info.Id;
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.Title = base.GetString("EnterBackupFileName");
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // The suggested name is the backup name passed through
                    // AllalioPaths.SanitizeFileName with '_', plus the .dbk extension.
                    dlg.FileName = "{0}.dbk".FormatEx(AllalioPaths.SanitizeFileName(info.Name, '_'));
                    dlg.Filter = "Backup files (*.dbk)|*.dbk";
                    dlg.OverwritePrompt = true;
                    dlg.DefaultExt = "dbk";
                    dlg.CheckPathExists = true;
                    dlg.AddExtension = true;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        using (this.MessagingService.BeginWait("DownloadBackup", new object[0]))
                        {
                            AllalioDataItemHandle dataHandle = null;
                            // The server answers with a handle to the backup's data; as with
                            // upload, the callback must have set dataHandle by the time the call
                            // returns.
                            this.Connection.WrapSendCommand(Guid.Empty, p => p.AddCommand(new BfdCommandDownloadBackup(backupId), r => dataHandle = (AllalioDataItemHandle)r, 0), false);
                            // A null handle ends the method before the file is created and before
                            // any notification.
                            if (dataHandle == null)
                            {
                                return;
                            }
                            RunAsync(() =>
                            {
                                // FileMode.Create truncates an existing file; the dialog has
                                // already asked before overwriting.
                                using (FileStream file = new FileStream(dlg.FileName, FileMode.Create))
                                {
                                    this.Connection.DownloadDataFromServer(dataHandle, file, null);
                                }
                            });
                        }
                        this.MessagingService.ShowLocalizedNotification("DownloadBackupHaveCompletted", new object[] { info.Name });
                    }
                }
            }
        }

        /// <summary>
        /// Runs the action on a thread-pool task and blocks the caller until it finishes, waking
        /// every 250 ms to call Application.DoEvents so the window keeps repainting and handling
        /// input. Because DoEvents processes input, other UI handlers can run during the wait. An
        /// exception from the action comes out of task.Wait as an AggregateException.
        /// </summary>
        private static void RunAsync(Action newVariable)
        {
            Task task = Task.Factory.StartNew(newVariable);
            while (!task.Wait(250))
            {
                Application.DoEvents();
            }
        }

        private void DoActionBackupDeleteExecute(object sender, EventArgs ea)
        {
            if (this.CanActionBackupDelete)
            {
                // Keeps only the selected rows that are backup views and drops any other selected
                // object type.
                IBfcBackupListView[] backupInfos = (from i in base.View.GetSelectedDataObjects()
                    where i is IBfcBackupListView
                    select (IBfcBackupListView)i).ToArray<IBfcBackupListView>();
                // A single backup gets one confirmation that names it, and several get one
                // confirmation with their count. With zero backups neither prompt appears, and the
                // loop below queues nothing.
                if ((backupInfos.Length != 1) || this.MessagingService.ShowLocalizedWarningQuery("DoYouWantToDeleteBackup", new object[] { backupInfos[0].Name }))
                {
                    if (backupInfos.Length > 1)
                    {
                        if (!this.MessagingService.ShowLocalizedWarningQuery("DoYouWantToDeleteSelectedBackups", new object[] { backupInfos.Length }))
                        {
                            return;
                        }
                    }
                    // One delete command per backup is queued inside a single
                    // ViewUpdatingStrategy.Update call.
                    this.ViewUpdatingStrategy.Update(base.View, delegate
                    {
                        backupInfos.ForEach(delegate(IBfcBackupListView i) {
                            this.Connection.AddCommand(new BfdCommandDeleteBackup(i.Id), null, 0, null);
                        });
                    }, false, null);
                }
            }
        }

        /// <summary>
        /// Each of the three update handlers stores its Can value under ThisClassId in the action's
        /// Enabled items.
        /// </summary>
        private void DoActionBackupDeleteUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(this.ThisClassId, this.CanActionBackupDelete);
        }

        private void DoActionBackupDownloadUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(this.ThisClassId, this.CanActionBackupDownload);
        }

        private void DoActionBackupUploadUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(this.ThisClassId, this.CanActionBackupUpload);
        }

        // Properties
        public bool CanActionBackupDelete
        {
            get
            {
                // Delete needs at least one selected row.
                return base.View.HasSelectedValues();
            }
        }

        public bool CanActionBackupDownload
        {
            get
            {
                // Download needs a focused row.
                return base.View.HasFocusedValue();
            }
        }

        public bool CanActionBackupUpload
        {
            get
            {
                // Upload does not depend on the grid's state.
                return true;
            }
        }

        /// <summary>
        /// The attribute gives the action's category and caption, AllalioImage gives its icon key,
        /// and Inject has Ninject supply the instance.
        /// </summary>
        [MvcActionAttribute("General view commands", "Delete backup(s)", new object[0]), AllalioImage("DelAction"), Inject]
        public MvcSimpleAction ActionBackupDelete { get; set; }

        [MvcActionAttribute("General view commands", "Download  backup...", new object[0]), AllalioImage("Download_backup"), Inject]
        public MvcSimpleAction ActionBackupDownload { get; set; }

        [AllalioImage("Upload_backup"), MvcActionAttribute("General view commands", "Upload backup...", new object[0]), Inject]
        public MvcSimpleAction ActionBackupUpload { get; set; }

        /// <summary>
        /// Carries every command and every data transfer to the server.
        /// </summary>
        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IBfcBackupListController BackupListController { get; set; }

        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        // Nested Types
        private class Checker : IChecker
        {
            /// <summary>
            /// Attaches this controller only to grid views whose rows are IBfcBackupListView.
            /// </summary>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IBfcBackupListView>();
            }
        }
    }
}
