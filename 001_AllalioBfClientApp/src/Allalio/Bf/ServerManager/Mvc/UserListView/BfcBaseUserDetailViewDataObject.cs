/*
 * Holds the editable fields of a user detail form: domain, password, confirmation password and a
 * stored password hash, plus flags that the binding attributes read to show or enable fields.
 * Setting Domain shows or hides the domain field. Setting Password outside initialization, while
 * passwords are enabled, recomputes PasswordHash. Turning EnabledPassword off clears both password
 * fields. Validation requires both passwords while they are enabled and requires them to match.
 */
using System;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Data.DataObjects;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.Resources;
using Allalio.Components.Utils;

namespace Allalio.Bf.ServerManager.Mvc.UserListView
{
	[Serializable]
	public class BfcBaseUserDetailViewDataObject : AllalioBaseDataObject
	{
		public BfcBaseUserDetailViewDataObject() { }
		protected BfcBaseUserDetailViewDataObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		/// <summary>
		/// Defers entirely to the base serialization and writes nothing of its own.
		/// </summary>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		bool domainVisible;

		public bool DomainVisible
		{
			get { return domainVisible; }
			set { SetPropertyValue(() => DomainVisible, ref domainVisible, value); }
		}

		string domain;

		[BfdBindingVisible("DomainVisible")]
		public string Domain
		{
			get { return domain; }
			set
			{
				SetPropertyValue(() => Domain, ref domain, value);
				// Visibility follows the value just stored, so setting an empty domain hides the
				// field.
				DomainVisible = Domain.IsNotEmpty();
			}
		}

		string passwordHash;

		public string PasswordHash
		{
			get { return passwordHash; }
			set { SetPropertyValue(() => PasswordHash, ref passwordHash, value); }
		}

		string password;

		[BfdBindingEnabled("EnabledPassword")]
		[BfdBindingEnabled("IsNew")]
		public string Password
		{
			get { return password; }
			set
			{
				// The hash is recomputed only when SetPropertyValue returns true, passwords are
				// enabled and the object is not in initialization, so values loaded during init
				// leave the existing PasswordHash untouched.
				if (SetPropertyValue(() => Password, ref password, value) && !IsInInit && EnabledPassword)
				{
					PasswordHash = Password.ComputeMD5HashSafe();
				}
			}
		}

		bool isNew;

		public bool IsNew
		{
			get { return isNew; }
			set { SetPropertyValue(() => IsNew, ref isNew, value); }
		}

		bool enabledPassword;

		public bool EnabledPassword
		{
			get { return enabledPassword; }
			set
			{
				SetPropertyValue(() => EnabledPassword, ref enabledPassword, value);

				// The flag is stored first, so the Password setter called below sees
				// EnabledPassword as false and leaves PasswordHash unchanged while clearing the
				// text.
				if (!EnabledPassword)
				{
					Password = string.Empty;
					ConfirmationPassword = string.Empty;
				}
			}
		}

		string confiramtionPassword;

		[BfdBindingEnabled("EnabledPassword")]
		[BfdBindingEnabled("IsNew")]
		public string ConfirmationPassword
		{
			get { return confiramtionPassword; }
			set { SetPropertyValue(() => ConfirmationPassword, ref confiramtionPassword, value); }
		}

		protected override void DoValidate(AllalioErrorInfoContainer errorInfo, Func<string, string> localizator)
		{
			base.DoValidate(errorInfo, localizator);
			// Each assert passes whenever passwords are disabled; with EnabledPassword true and
			// Password empty, Password gets a "PropertyShouldBeNotEmpty" error.
			errorInfo.Assert(!EnabledPassword || !string.IsNullOrEmpty(Password), () => Password, "PropertyShouldBeNotEmpty");
			errorInfo.Assert(!EnabledPassword || !string.IsNullOrEmpty(ConfirmationPassword), () => ConfirmationPassword, "PropertyShouldBeNotEmpty");

			// The match is checked only when both fields are filled, so an empty field reports
			// only the not-empty error and never a mismatch as well.
			if (EnabledPassword && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(ConfirmationPassword))
			{
				errorInfo.Assert(Equals(Password, ConfirmationPassword), () => Password, "DifferentPasswords");
			}
		}
	}
}
