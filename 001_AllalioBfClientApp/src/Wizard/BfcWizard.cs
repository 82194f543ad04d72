using System;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.App.Configuration;

namespace Allalio.Bf.Client.App.Wizard
{
	/// <summary>
	/// Тип по умолчанию для <see cref="IBfcWizard"/>.
	/// </summary>
	public class BfcWizard : IBfcWizard, IInitializable
	{
		/// <summary>
		/// Получает или устанавливает конфигурацию клиентского приложения.
		/// </summary>
		/// <value>Конфигурация клиентского приложения.</value>
		[Inject]
		public IBfcClientApplicationConfiguration Configuration
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the wizard form controller.
		/// </summary>
		/// <value>The wizard form controller.</value>
		[Inject]
		public IBfcWizardFormController WizardFormController
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the wizard form.
		/// </summary>
		/// <value>The wizard form.</value>
		[Inject]
		public IBfcWizardForm Form
		{
			get;
			set;
		}

		#region Implementation of IInitializable

		/// <summary>
		/// Connects the injected form to its controller once, when the wizard is created.
		/// </summary>
		public void Initialize ()
		{
			WizardFormController.WizardForm = Form;
		}

		#endregion

		#region Implementation of IBfcWizard

		public DialogResult Show ()
		{
			// The selection is cleared before each showing, so after a cancel the last result is
			// an empty id and name, not a previous choice.
			WizardFormController.DatabaseId = Guid.Empty;
			WizardFormController.DatabaseName = "";
			return Form.ShowModal ();
		}

		#region Implementation of IBfcWizard

		public Guid DatabaseId
		{
			get
			{
				return WizardFormController.DatabaseId;
			}
		}

		public String DatabaseName
		{
			get
			{
				return WizardFormController.DatabaseName;
			}
		}

		#endregion

		#endregion
	}
}
