// Stand-in for the maker's framework: data rows of the server administration views (licence keys, mail settings, users, options).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Allalio.Components.Data;

namespace Allalio.Bf.Dtl.Data
{
	/// <summary>Base of the data rows: raises PropertyChanged and remembers that a value changed.</summary>
	[Serializable]
	public abstract class BfdDataRowBase : INotifyPropertyChanged, ISupportInitialize
	{
		[NonSerialized] PropertyChangedEventHandler propertyChanged;
		int initializing;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { propertyChanged += value; }
			remove { propertyChanged -= value; }
		}

		/// <summary>True once a property got a new value (outside BeginInit/EndInit).</summary>
		public bool Modified { get; set; }

		public void ResetModified()
		{
			Modified = false;
		}

		protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			if (Equals(field, value)) return;
			field = value;
			if (initializing == 0) Modified = true;
			var handler = propertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(name));
		}

		void ISupportInitialize.BeginInit() { initializing++; }
		void ISupportInitialize.EndInit() { if (initializing > 0) initializing--; }
	}

	/// <summary>Options of one database kept by the server.</summary>
	[Serializable]
	public class BfdGeneralDatabaseOptions : BfdDataRowBase, Allalio.Bf.Dtl.Data.AdminDurationSettings.IBfdGeneralDatabaseOptions
	{
		long maxFileSize;
		int maxResultsRecordsCount;

		public long MaxFileSize { get { return maxFileSize; } set { Set(ref maxFileSize, value); } }
		public int MaxResultsRecordsCount { get { return maxResultsRecordsCount; } set { Set(ref maxResultsRecordsCount, value); } }
	}
}

namespace Allalio.Bf.Dtl.Data.AdminDurationSettings
{
	/// <summary>General options of a database (file size limit in bytes, maximum rows of a result).</summary>
	public interface IBfdGeneralDatabaseOptions
	{
		long MaxFileSize { get; set; }
		int MaxResultsRecordsCount { get; set; }
	}
}

namespace Allalio.Bf.Dtl.Data.AdminLicenseKeyView
{
	/// <summary>A licence key installed on the server.</summary>
	public interface IBfdAdminLicenseKeyViewDataRow
	{
		Guid Id { get; }
		string Key { get; }
		string Kind { get; }
		DateTime? ExpireDate { get; }
		bool FullLicense { get; }
		string Description { get; }
	}

	[Serializable]
	public class BfdAdminLicenseKeyViewDataRow : IBfdAdminLicenseKeyViewDataRow
	{
		public Guid Id { get; set; }
		public string Key { get; set; }
		public string Kind { get; set; }
		public DateTime? ExpireDate { get; set; }
		public bool FullLicense { get; set; }
		public string Description { get; set; }
	}
}

namespace Allalio.Bf.Dtl.Data.AdminMailSettings
{
	/// <summary>Mail server settings of the application server (SMTP or Exchange).</summary>
	public interface IBfdAdminMailSettingsViewDataRow
	{
		bool EmailServerTypeSmtp { get; set; }
		bool EmailServerTypeExchange { get; set; }
		string SenderAddress { get; set; }
		string SmtpServer { get; set; }
		int SmtpPort { get; set; }
		bool SmtpUseSsl { get; set; }
		string SmtpUserName { get; set; }
		string SmtpPassword { get; set; }
		string ExchangeServiceUri { get; set; }
		string ExchangeUserName { get; set; }
		string ExchangePassword { get; set; }
		bool ExchangeIgnoreCertificate { get; set; }
	}

	[Serializable]
	public class BfdAdminMailSettingsViewDataRow : Allalio.Bf.Dtl.Data.BfdDataRowBase, IBfdAdminMailSettingsViewDataRow
	{
		bool smtp = true, exchange, smtpUseSsl, exchangeIgnoreCertificate;
		string senderAddress, smtpServer, smtpUserName, smtpPassword, exchangeServiceUri, exchangeUserName, exchangePassword;
		int smtpPort = 25;
		[NonSerialized] AllalioErrorInfoContainer errorInfoContainer;

		public BfdAdminMailSettingsViewDataRow() { }

		/// <summary>A copy of other settings (e.g. the row the server sent).</summary>
		public BfdAdminMailSettingsViewDataRow(IBfdAdminMailSettingsViewDataRow source)
		{
			if (source != null) CopyFrom(source);
			Modified = false;
		}

		public bool EmailServerTypeSmtp { get { return smtp; } set { Set(ref smtp, value); if (value) EmailServerTypeExchange = false; } }
		public bool EmailServerTypeExchange { get { return exchange; } set { Set(ref exchange, value); if (value) EmailServerTypeSmtp = false; } }
		public string SenderAddress { get { return senderAddress; } set { Set(ref senderAddress, value); } }
		public string SmtpServer { get { return smtpServer; } set { Set(ref smtpServer, value); } }
		public int SmtpPort { get { return smtpPort; } set { Set(ref smtpPort, value); } }
		public bool SmtpUseSsl { get { return smtpUseSsl; } set { Set(ref smtpUseSsl, value); } }
		public string SmtpUserName { get { return smtpUserName; } set { Set(ref smtpUserName, value); } }
		public string SmtpPassword { get { return smtpPassword; } set { Set(ref smtpPassword, value); } }
		public string ExchangeServiceUri { get { return exchangeServiceUri; } set { Set(ref exchangeServiceUri, value); } }
		public string ExchangeUserName { get { return exchangeUserName; } set { Set(ref exchangeUserName, value); } }
		public string ExchangePassword { get { return exchangePassword; } set { Set(ref exchangePassword, value); } }
		public bool ExchangeIgnoreCertificate { get { return exchangeIgnoreCertificate; } set { Set(ref exchangeIgnoreCertificate, value); } }

		/// <summary>Index of the server-type radio group: 0 SMTP, 1 Exchange.</summary>
		public int ServerTypeChecks_RadioGroupIndex { get { return EmailServerTypeExchange ? 1 : 0; } set { EmailServerTypeExchange = value == 1; EmailServerTypeSmtp = value != 1; } }
		public int ServerTypeChecks_CheckStyle { get; set; }
		public char PasswordChar { get { return '*'; } set { } }

		/// <summary>Validation errors of the row.</summary>
		public AllalioErrorInfoContainer ErrorInfoContainer
		{
			get { return errorInfoContainer ?? (errorInfoContainer = new AllalioErrorInfoContainer()); }
		}

		/// <summary>Checks the settings of the chosen server type anew (the messages are localization keys passed to
		/// <paramref name="localize"/>); throws an ArgumentException naming the errors when any.</summary>
		public void Validate(Func<string, string> localize)
		{
			var errors = ErrorInfoContainer;
			errors.ResetAllErrors();
			errors.Assert(!string.IsNullOrEmpty(SenderAddress), () => SenderAddress, localize("PropertyShouldBeNotEmpty"));
			errors.Assert(!EmailServerTypeSmtp || !string.IsNullOrEmpty(SmtpServer), () => SmtpServer, localize("PropertyShouldBeNotEmpty"));
			errors.Assert(!EmailServerTypeSmtp || (SmtpPort > 0 && SmtpPort < 65536), () => SmtpPort, localize("PropertyValueIsOutOfRange"));
			errors.Assert(!EmailServerTypeExchange || Uri.IsWellFormedUriString(ExchangeServiceUri ?? string.Empty, UriKind.Absolute), () => ExchangeServiceUri, localize("PropertyShouldBeValidUrl"));
			if (errors.IsHasAnyError) throw new ArgumentException(errors.ToString());
		}

		/// <summary>The Exchange web service address the autodiscover service of the sender's domain names; no such service
		/// answers here (nothing is contacted), so the lookup fails as one that finds no service.</summary>
		public string AutoDiscoverExchangeUrl()
		{
			var address = SenderAddress ?? ExchangeUserName ?? string.Empty;
			var at = address.IndexOf('@');
			if (at < 0 || at == address.Length - 1) throw new ArgumentException("SenderAddressIsRequiredForAutodiscover");
			throw new InvalidOperationException("ExchangeAutodiscoverServiceNotFound autodiscover." + address.Substring(at + 1));
		}

		public void CopyFrom(IBfdAdminMailSettingsViewDataRow source)
		{
			EmailServerTypeSmtp = source.EmailServerTypeSmtp;
			EmailServerTypeExchange = source.EmailServerTypeExchange;
			SenderAddress = source.SenderAddress;
			SmtpServer = source.SmtpServer;
			SmtpPort = source.SmtpPort;
			SmtpUseSsl = source.SmtpUseSsl;
			SmtpUserName = source.SmtpUserName;
			SmtpPassword = source.SmtpPassword;
			ExchangeServiceUri = source.ExchangeServiceUri;
			ExchangeUserName = source.ExchangeUserName;
			ExchangePassword = source.ExchangePassword;
			ExchangeIgnoreCertificate = source.ExchangeIgnoreCertificate;
		}
	}
}

namespace Allalio.Bf.Dtl.Data.AdminUserListView
{
	/// <summary>Dialog row: a user or group of the Windows domain to add.</summary>
	public interface IBfdAdminUserAddFromDomainDetailViewDataRow
	{
		AllalioLookupValue Name { get; set; }
	}

	[Serializable]
	public class BfdAdminUserAddFromDomainDetailViewDataRow : Allalio.Bf.Dtl.Data.BfdDataRowBase, IBfdAdminUserAddFromDomainDetailViewDataRow
	{
		AllalioLookupValue name;
		public AllalioLookupValue Name { get { return name; } set { Set(ref name, value); } }
	}

	/// <summary>Dialog row: new password of a local user.</summary>
	public interface IBfdAdminUserResetPasswordDetailViewDataRow
	{
		Guid UserId { get; set; }
		string Name { get; set; }
		string Password { get; set; }
		string ConfirmationPassword { get; set; }
	}

	[Serializable]
	public class BfdAdminUserResetPasswordDetailViewDataRow : Allalio.Bf.Dtl.Data.BfdDataRowBase, IBfdAdminUserResetPasswordDetailViewDataRow, IDataErrorInfo
	{
		Guid userId;
		string name, password, confirmationPassword;

		public Guid UserId { get { return userId; } set { Set(ref userId, value); } }
		public string Name { get { return name; } set { Set(ref name, value); } }
		public string Password { get { return password; } set { Set(ref password, value); } }
		public string ConfirmationPassword { get { return confirmationPassword; } set { Set(ref confirmationPassword, value); } }

		/// <summary>The new password must be given and match its confirmation (messages are localization keys).</summary>
		public string Error { get { return this["Password"] ?? this["ConfirmationPassword"]; } }

		public string this[string columnName]
		{
			get
			{
				var value = columnName == "Password" ? password : columnName == "ConfirmationPassword" ? confirmationPassword : null;
				if ((columnName == "Password" || columnName == "ConfirmationPassword") && string.IsNullOrEmpty(value)) return "PropertyShouldBeNotEmpty";
				return columnName == "Password" && password != confirmationPassword ? "DifferentPasswords" : null;
			}
		}
	}

	/// <summary>Kind of a user account (local, domain user, domain group).</summary>
	public enum ActiveDirectoryUserKind
	{
		LocalSystemUser = 0,
		User = 1,
		Group = 2,
		UserGroup = 3
	}
}

namespace Allalio.Bf.Dtl
{
	/// <summary>
	/// The user-list view's types as the lookup lists name them (AdminUserListView.ActiveDirectoryUserKind); the enum has the same
	/// values as Allalio.Bf.Dtl.Data.AdminUserListView.ActiveDirectoryUserKind, so a boxed value of one unboxes as the other.
	/// </summary>
	public static class AdminUserListView
	{
		public enum ActiveDirectoryUserKind
		{
			LocalSystemUser = 0,
			User = 1,
			Group = 2,
			UserGroup = 3
		}
	}
}

namespace Allalio.Bf.Dtl.Data.Filters
{
	/// <summary>Grid row of the users and roles view.</summary>
	public interface IDBfRoleGridView : Allalio.Bf.Configuration.Permissions.IDBfRole, Allalio.Bf.Server.EntityManager.Configuration.IBfBaseEntityItem, Allalio.Bf.Server.EntityManager.Configuration.IDBfTitleSupport
	{
		/// <summary>For the personal role of a user: the user's system lock flags.</summary>
		Allalio.Components.Data.AllalioEnumValue UserSystemLock { get; set; }
	}
}
