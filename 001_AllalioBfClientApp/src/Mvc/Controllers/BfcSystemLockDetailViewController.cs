/*
 * Controls editability of detail views for entities carrying a system lock. The controller adds
 * two boolean columns to the data object, fills them from the row's SystemLock flags and binds
 * each matching control's ReadOnly to them. The columns are recomputed after a direct data update,
 * and also whenever the tracker reports a SystemLock change. If a begin-edit attempt fails because
 * of a lock, the view is put back into View state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.CModule;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Configuration.ViewConfigurations;
using Allalio.Bf.Configuration.ViewConfigurations.CFolder;
using Allalio.Bf.Configuration.ViewConfigurations.CModule;
using Allalio.Bf.Configuration.ViewConfigurations.CView;
using Allalio.Bf.Configuration.ViewConfigurations.StorageView;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Entity;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Allalio.Dtl;
using Allalio.Dtl.Entity;

namespace Allalio.Bf.Client.App.Mvc.Controllers {
    /// <summary>
    /// Контроллер реализует поведение, связанное с отображением признака, заблокирована ли запись
    /// для редактирования пользователями
    /// </summary>
    [MvcController(MvcControllerFlags.DoShowInController)]
    public class BfcSystemLockDetailViewController : MvcBaseBindingsController, IMvcDataObjectOptionsProvider {

        /// <summary>
        /// Optional injection: without a tracking service, the read-only columns are refreshed only
        /// on DoView_DataUpdateDirect.
        /// </summary>
        [Optional]
        [Inject]
        public IMvcDataObjectTrackingService DataObjectTrackingService { get; set; }

        /// <summary>
        /// Выполнить инициализацию контроллера
        /// </summary>
        public override void Initialize() {
            base.Initialize();

            if (DataObjectTrackingService != null) {
                DataObjectTrackingService.Tracker.PropertyChanged += Tracker_PropertyChanged;
            }
        }

        /// <summary>
        /// Обработчик обработки ошибки при проверке записи на возможность редактирования.
        /// Пытается проанализировать причину ошибки сервера и обработать ее
        /// </summary>
        /// <param name="sender">источник события</param>
        /// <param name="ea">параметры события</param>
        [Subscribe(MvcEventKeys.DoEntityDetailView_ProcessErrorsOnEntityBeginEdit)]
        private void DoEntityDetailView_ProcessErrorsOnEntityBeginEdit(
            object sender,
            BfcErrorEntityEditEventArgs ea
        ) {
            // Another subscriber has already handled the error, so its chosen state is kept.
            if (ea.Handle) {
                return;
            }
            // The error counts as a lock when the first entity's exception is a system-lock
            // exception or any entity is flagged SystemLockEdit. The view then returns to View
            // state, and Handle is set so later subscribers leave it alone.
            if (ea.EntityInfos.FirstOrDefault().Exception is BfdEntitySystemLockException
                || ea.EntityInfos.Any(i => i.SystemLockEdit)) {
                ea.NewState = MvcDetailViewState.View;
                ea.Handle = true;
            }
        }

        /// <summary>
        /// Property names are resolved once from the interfaces and compared as plain strings in
        /// the handlers and bindings below.
        /// </summary>
        private static readonly string STR_SystemLock = ReflectOn<IBfSystemLock>
            .GetPropertyName(i => i.SystemLock);
        private static readonly string pComment = ReflectOn<IDBfEntityComments>
            .GetPropertyName(i => i.Comment);

        private void Tracker_PropertyChanged(object sender, AllalioObjectPropertyChangedEventArgs e) {
            // Only SystemLock changes affect the read-only columns; every other tracked property
            // is ignored.
            if (e.PropertyName != STR_SystemLock) {
                return;
            }
            UpdateSystemLockReadOnly();
        }

        /// <summary>
        /// Обработчик события обновления данных.
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="ea">параметры события</param>
        [Subscribe(MvcEventKeys.DoView_DataUpdateDirect)]
        private void DoView_DataUpdateDirect(
            object sender,
            EventArgs ea
        ) {
            UpdateSystemLockReadOnly();
        }

        private void UpdateSystemLockReadOnly() {
            // With no current row there is nothing to write, so both columns keep their previous
            // values.
            var row = (AllalioBaseDataObject)((IMvcDetailView)View).DataRow;
            if (row == null) {
                return;
            }
            // The two flags are independent. For example, SystemLock holding only EditEntity gives
            // SystemLockReadonly false and SystemLockEntityReadonly true.
            row.Set("SystemLockReadonly", IsLock(row, BfSytemLockFlags.EditRecord));
            row.Set("SystemLockEntityReadonly", IsLock(row, BfSytemLockFlags.EditEntity));
        }

        /// <summary>
        /// Reads SystemLock as an enum value, converts it to BfSytemLockFlags and tests it against
        /// the requested flag with AnyOfFlags.
        /// </summary>
        public static bool IsLock(AllalioBaseDataObject dataRow, BfSytemLockFlags flag) {
            return dataRow.Get<AllalioEnumValue>(STR_SystemLock).ToValue<BfSytemLockFlags>()
                .AnyOfFlags(flag);
        }

        /// <summary>
        /// These names must match the columns written in UpdateSystemLockReadOnly and the
        /// properties bound in ControlBindings.
        /// </summary>
        public IEnumerable<AllalioPropertyInfo> AdditionalProperties {
            get {
                yield return new AllalioPropertyInfo("SystemLockReadonly", typeof(bool));
                yield return new AllalioPropertyInfo("SystemLockEntityReadonly", typeof(bool));
            }
        }

        public IEnumerable<Type> AdditionalViewInterfaces {
            get {
                yield break;
            }
        }

        public IEnumerable<Type> AdditionalDataInterfaces {
            get {
                yield break;
            }
        }

        /// <summary>
        /// Attaches only to detail views whose entity item is defined and whose view is of
        /// IBfSystemLock.
        /// </summary>
        class Checker : IChecker {
            /// <summary>
            /// Определяет, можно ли подключить контроллер к представлению
            /// </summary>
            /// <param name="view">представление</param>
            /// <param name="template">вышестоящий шаблон</param>
            /// <returns>Истина, если подключить контроллер к данному представлению можно</returns>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                return view.IsDetailView() && view.ViewInfo.IsEntityItemDefined()
                    && view.ViewInfo.IsViewOf<IBfSystemLock>();
            }
        }

        public override IEnumerable<MvcViewControlBinding> ControlBindings {
            get {
                // Walks the view's configured items and looks up a control of the same name; items
                // without a control produce no bindings.
                foreach (ICfgTableViewItem item in ((ICfgTableView)View.ViewInfo).Items().Items()) {
                    var control = ((IMvcDetailView)View).Controls.FirstOrDefault(i => i.Name == item.Name);
                    if (control == null) {
                        continue;
                    }
                    // Every matched control is made read-only by the entity-level lock.
                    yield return new MvcViewControlBinding(
                        item.Name,
                        MvcControlBindingsConst.STR_ReadOnly,
                        View.DataSource,
                        "SystemLockEntityReadonly"
                    );
                    // Items with no FieldName, or named like the comment property, skip the
                    // record-level binding. Such an item, for example the comment, stays editable
                    // under EditRecord and is locked only by EditEntity.
                    if (item.FieldName.IsNullOrEmpty() || pComment == item.Name) {
                        continue;
                    }
                    yield return new MvcViewControlBinding(
                        item.Name,
                        MvcControlBindingsConst.STR_ReadOnly,
                        View.DataSource,
                        "SystemLockReadonly"
                    );
                }
            }
        }
    }
}
