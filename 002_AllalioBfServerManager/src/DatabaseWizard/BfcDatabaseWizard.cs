using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.ServerManager.DatabaseWizard.Form;

namespace Allalio.Bf.ServerManager.DatabaseWizard
{
    /// <summary>
    /// Реализация мастера установки фреймворка на сервер вручную.
    /// </summary>
    public class BfcDatabaseWizard : IBfcDatabaseWizard, IInitializable
    {
        /// <summary>
        /// Controller объекта, реализующего <see cref="IBfcDatabaseWizardForm"/>
        /// </summary>
        [Inject]
        public IBfcDatabaseWizardFormController WizardFormController { get; set; }

        /// <summary>
        /// Представление мастера установки фреймворка на сервер вручную.
        /// </summary>
        [Inject]
        public IBfcDatabaseWizardForm Form { get; set; }

        /// <summary>
        /// Инициализация экземпляра класса
        /// </summary>
        public void Initialize()
        {
            // Runs after both injected properties are set, linking the controller to the form
            // before any Show or DatabaseInfo call.
            WizardFormController.WizardForm = Form;
        }

        /// <summary>
        /// Data collected by the wizard, read through the controller on every access rather than
        /// stored here.
        /// </summary>
        public IBfcWizardDatabaseInfo DatabaseInfo
        {
            get
            {
                return WizardFormController.DatabaseInfo;
            }
        }

        /// <summary>
        /// Отобразить мастер установки фреймворка на сервер вручную.
        /// </summary>
        public DialogResult Show()
        {
            // Blocks until the modal form closes; the caller checks the result before reading
            // DatabaseInfo.
            DialogResult result = Form.ShowModal();

            return result;
        }

    }
}
