using System;
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.ViewConfigurations;
using Allalio.Bf.Configuration.ViewConfigurations.CModule;
using Allalio.Bf.Configuration.ViewConfigurations.StorageView;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Entity;
using Allalio.Bf.Dtl.TableManager;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Dtl;
using Allalio.Dtl.Entity;
using Allalio.Dtl.Storage;

namespace Allalio.Bf.Client.App.Mvc.Controllers {
    /// <summary>
    /// Контроллер действий для View, предназначенного для редактирования строк.
    /// </summary>
    [MvcController]
    public class BfcSystemLockEditActionsController : MvcBaseController {

        public override void Initialize() {
            base.Initialize();
            // Worked out once, because the view's entity item is fixed for the controller's
            // lifetime.
            isRoot = View.ViewInfo.EntityItemInfo().IsRoot();
        }

        /// <summary>
        /// Обработчик события проверки доступности действия, связанного с редактированием записи.
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="ea">параметры события</param>
        [Subscribe(MvcEventKeys.DoEdit_CanEdit)]
        private void DoEdit_CanEdit(
            object sender,
            MvcCanActionEventArgs ea
        ) {
            // On root entities editing is never blocked here, even if EditRecord is set.
            if (isRoot){
                return;
            }
            var view = (IMvcTableView)View;
            // Editing is blocked only when a row is focused and it has EditRecord; with nothing
            // focused, or a focused object that is not a AllalioBaseDataObject, the decision is
            // left unchanged.
            if (view.HasFocusedValue()
                    && (view.GetFocusedDataObject() as AllalioBaseDataObject)
                        .With(i => IsLock(i, BfSytemLockFlags.EditRecord))) {
                ea.CanAction = false;
            }
        }

        /// <summary>
        /// Обработчик события проверки доступности действия, связанного с удалением записи.
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="ea">параметры события</param>
        [Subscribe(MvcEventKeys.DoEdit_CanDelete)]
        private void DoEdit_CanDelete(
            object sender,
            MvcCanActionEventArgs ea
        ) {
            var view = (IMvcTableView)View;
            // Delete is blocked only when every selected row is locked, and mixed selections stay
            // deletable. All() returns true on an empty selection, so with nothing selected delete
            // is blocked as well. Root entities use DeleteEntity and others use DeleteRecord.
            if (view.GetSelectedDataObjects().OfType<AllalioBaseDataObject>()
                    .All(i => View.ViewInfo.EntityItemInfo().IsRoot()
                        ? IsLock(i, BfSytemLockFlags.DeleteEntity)
                        : IsLock(i, BfSytemLockFlags.DeleteRecord))) {
                ea.CanAction = false;
            }
        }

        private bool isRoot;
        private static readonly string STR_SystemLock = ReflectOn<IBfSystemLock>
            .GetPropertyName(i => i.SystemLock);

        /// <summary>
        /// Unlike the detail controller's static IsLock, this one lets subscribers replace the
        /// stored lock value before the flag test.
        /// </summary>
        private bool IsLock(AllalioBaseDataObject dataRow, BfSytemLockFlags flag) {
            var value = dataRow.Get<AllalioEnumValue>(STR_SystemLock).ToValue<BfSytemLockFlags>();

            BfcGetSystemLockValueEventArgs ea;
            if (GetSystemLockValueEvent != null) {
                ea = new BfcGetSystemLockValueEventArgs(dataRow, value);
                GetSystemLockValueEvent(this, ea);
                // The replacement value counts only when a subscriber sets Handled; otherwise the
                // stored value is used even if LockValue was changed.
                if (ea.Handled) {
                    value = ea.LockValue;
                }
            }

            return value.AnyOfFlags(flag);
        }

        /// <summary>
        /// Published through the message broker so other controllers can supply a computed lock
        /// value for a row.
        /// </summary>
        [Publish("GetSystemLockValueEvent")]
        public event EventHandler<BfcGetSystemLockValueEventArgs> GetSystemLockValueEvent;

        class Checker : IChecker {
            /// <summary>
            /// Определяет, можно ли подключить контроллер к представлению
            /// </summary>
            /// <param name="view">представление</param>
            /// <param name="template">вышестоящий шаблон</param>
            /// <returns>Истина, если подключить контроллер к данному представлению можно</returns>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                if (view.IsGridView() || view.IsTreeView()) {
                    if (view.ViewInfo.IsEntityItemDefined()) {
                        if (view.ViewInfo.IsViewOf<IBfSystemLock>()) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Аргументы события, для получения статуса записи об ее блокировке
    /// </summary>
    public class BfcGetSystemLockValueEventArgs : EventArgs {

        /// <summary>
        /// Создать новый экземпляр класса
        /// </summary>
        /// <param name="dataObject">объект данных</param>
        /// <param name="val">значение признака</param>
        public BfcGetSystemLockValueEventArgs(
            object dataObject,
            BfSytemLockFlags val
        ) {
            DataObject = dataObject;
            LockValue = val;
        }

        /// <summary>
        /// Объект данных
        /// </summary>
        public object DataObject { get; private set; }

        /// <summary>
        /// Значение признака блокирования записи
        /// </summary>
        public BfSytemLockFlags LockValue { get; set; }

        /// <summary>
        /// Была ли обработана обработка события
        /// </summary>
        public bool Handled { get; set; }
    }

}
