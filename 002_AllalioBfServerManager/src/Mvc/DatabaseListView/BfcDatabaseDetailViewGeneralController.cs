/*
 * Handles the general page of a database detail view. After the base setup, Initialize turns
 * ShowTime off. The ControlBindings tell the recurrence editor where to read its start, end,
 * all-day and count values, and its show-time setting. Saving queues one edit command on the
 * injected connection, built from the current row. Cancel sends nothing, so only a save reaches
 * the server.
 */
namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView {
    using System.Collections.Generic;
    using Allalio.Bf.Client.Mvc;
    using Allalio.Bf.Client.Mvc.Actions;
    using Allalio.Bf.Client.Mvc.Controllers.DetailView;
    using Allalio.Bf.Client.Mvc.Controllers;
    using Allalio.Bf.Dtl.Commands;
    using Allalio.Bf.Configuration.Database;
    
    using Ninject.Core;
    using Allalio.Bf.Client.Connection;
    using Allalio.Bf.Client.Mvc.Services;
    using Allalio.Bf.Configuration;
    using Allalio.Bf.Configuration.DataModel;
    using Allalio.Bf.Configuration.Solutions;
    using Allalio.Bf.Dtl.BasicTypes;
    using Allalio.Bf.Dtl;
    using Allalio.TableManager;
    using Allalio.TableManager.Configuration;
    using Allalio.Components;
    using Allalio.Components.Controls;
    using Allalio.Bf.Client.Iml;
    using Allalio.Bf.Client.Mvc.Views;
    

    [MvcController]
    public class BfcDatabaseDetailViewGeneralController : MvcBaseDetailViewGeneralController,
                                                          IMvcControlBindingsProvider {

        /// <summary>
        /// Set by injection; DoSave uses it to queue the edit command.
        /// </summary>
        [Inject]
        public IBfcConnection Connection { get; set; }

        public override void Initialize() {
            base.Initialize();
            // Runs after base.Initialize so the base cannot overwrite it; the last binding in
            // ControlBindings passes this false value to the recurrence editor as its show-time
            // setting.
            ShowTime = false;
        }

        /// <summary>
        /// continueEdit is not used. The cast relies on Checker, which attaches this controller
        /// only to detail views of IDBfDatabaseDetailView rows.
        /// </summary>
        protected override void DoSave(bool continueEdit) {
            IDBfDatabaseDetailView row = (IDBfDatabaseDetailView)this.DataRow;
            // The values go in the order the command constructor expects, so a reordering here
            // silently swaps values.
            Connection.AddCommand(new BfdCommandDatabaseEditProperties(row.Id, row.Name, row.Blocked, row.AutoActivate, row.AutoBackup, row.RecurrenceInfo, row.BackupNamePrefix, row.RestrictBackupsCount, row.MaxBackupsCount, row.SendReportToEmail, row.Email));
        }

        /// <summary>
        /// Left empty: no command is queued before DoSave, so there is nothing to withdraw on
        /// cancel.
        /// </summary>
        protected override void DoCancel(MvcDetailViewState fromState) {
        }

        public bool ShowTime { get; set; }

        /// <summary>
        /// An iterator, so View.DataSource is read each time the bindings are enumerated, not when
        /// the controller is built. Every binding targets the RecurrenceInfo control and names one
        /// editor setting, a source object and a property on that object.
        /// </summary>
        public IEnumerable<MvcViewControlBinding> ControlBindings {
            get {
                // The first four bindings take the editor's initial start, end, all-day and count
                // values from properties of the view's data source.
                yield return new MvcViewControlBinding(
                    ReflectOn<BfcBaseDatabaseDetailViewDataObject>.GetPropertyName(i => i.RecurrenceInfo),
                    MvcControlBindingsConst.STR_RecurrenceEditInitStart,
                    this.View.DataSource,
                    ReflectOn<BfcBaseDatabaseDetailViewDataObject>.GetPropertyName(i => i.InitialRecurrenceEditStart)
                );

                yield return new MvcViewControlBinding(
                    ReflectOn<BfcBaseDatabaseDetailViewDataObject>.GetPropertyName(i => i.RecurrenceInfo),
                    MvcControlBindingsConst.STR_RecurrenceEditInitEnd,
                    this.View.DataSource,
                    ReflectOn<BfcBaseDatabaseDetailViewDataObject>.GetPropertyName(i => i.InitialRecurrenceEditFinish)
                );
                yield return new MvcViewControlBinding(
                    ReflectOn<BfcBaseDatabaseDetailViewDataObject>.GetPropertyName(i => i.RecurrenceInfo),
                    MvcControlBindingsConst.STR_RecurrenceEditInitAllDay,
                    this.View.DataSource,
                    ReflectOn<BfcBaseDatabaseDetailViewDataObject>.GetPropertyName(i => i.InitialRecurrenceEditAllDay)
                );
                yield return new MvcViewControlBinding(
                    ReflectOn<BfcBaseDatabaseDetailViewDataObject>.GetPropertyName(i => i.RecurrenceInfo),
                    MvcControlBindingsConst.STR_RecurrenceEditInitCount,
                    this.View.DataSource,
                    ReflectOn<BfcBaseDatabaseDetailViewDataObject>.GetPropertyName(i => i.InitialRecurrenceEditCount)
                );
                // Unlike the others, this binding's source is the controller itself, so the
                // editor's show-time setting follows ShowTime.
                yield return new MvcViewControlBinding(ReflectOn<BfcBaseDatabaseDetailViewDataObject>.GetPropertyName(i => i.RecurrenceInfo), MvcControlBindingsConst.STR_RecurrenceEditShowTime, this, ReflectOn<BfcDatabaseDetailViewGeneralController>.GetPropertyName(i => i.ShowTime));
            }
        }

        /// <summary>
        /// Attaches the controller only to detail views whose row type is IDBfDatabaseDetailView.
        /// </summary>
        class Checker : IChecker {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                return view.ViewInfo.IsViewDetail<IDBfDatabaseDetailView>();
            }
        }
    }
}
