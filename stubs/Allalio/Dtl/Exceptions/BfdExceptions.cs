// Stand-in for the maker's framework: the exceptions the application server (stand-in) raises to the client.
using System;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Configuration.Validation;

namespace Allalio.Bf.Dtl.Exceptions
{
	/// <summary>An error reported by the server; the message is the localization key formatted with its arguments.</summary>
	[Serializable]
	public class BfdServerException : Exception, IAllalioException
	{
		public BfdServerException(string message, params object[] args)
			: base(args == null || args.Length == 0 ? message : string.Format(message, args)) { }

		public BfdServerException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>Wrong user name or password, or no session for the database.</summary>
	[Serializable]
	public class BfdAuthenticationException : BfdServerException
	{
		public BfdAuthenticationException(string message, params object[] args) : base(message, args) { }
	}

	[Serializable]
	public class BfdPermissionException : BfdServerException
	{
		public BfdPermissionException(string message, params object[] args) : base(message, args) { }
	}

	[Serializable]
	public class BfdModulePermissionException : BfdPermissionException
	{
		public BfdModulePermissionException(string message, params object[] args) : base(message, args) { }
	}

	[Serializable]
	public class BfdLicenseException : BfdServerException
	{
		public BfdLicenseException(string message, params object[] args) : base(message, args) { }
	}

	/// <summary>A licence key the server does not accept (the stand-in accepts none).</summary>
	[Serializable]
	public class BfdInvalidLicenseKeyException : BfdLicenseException
	{
		public BfdInvalidLicenseKeyException(string message, params object[] args) : base(message, args) { }
	}

	/// <summary>A committed configuration that the server refused, with the validation items.</summary>
	[Serializable]
	public class BfdConfigurationInvalidException : BfdServerException
	{
		public BfdConfigurationInvalidException(BfdConfigurationValidateItem[] items, string message = "ConfigurationIsInvalid")
			: base(message)
		{
			Items = items ?? new BfdConfigurationValidateItem[0];
		}

		public BfdConfigurationValidateItem[] Items { get; private set; }
	}

	[Serializable]
	public class BfdExchangeServerCertificateInvlaidException : BfdServerException
	{
		public BfdExchangeServerCertificateInvlaidException(string message, params object[] args) : base(message, args) { }
	}

	/// <summary>Answer of the save-error hook of detail views.</summary>
	public enum SaveExceptionResult
	{
		NotHandled,
		Handled
	}

	/// <summary>Trial state of the server, taken from its data folder's first-use date.</summary>
	[Serializable]
	public class BfdTrialInformation
	{
		public bool IsTrial { get; set; }
		public DateTime TrialExparationDate { get; set; }
	}
}

namespace Allalio.Bf.Dtl.Entity
{
	/// <summary>The entity is locked by the system and cannot be edited.</summary>
	[Serializable]
	public class BfdEntitySystemLockException : Allalio.Bf.Dtl.Exceptions.BfdServerException
	{
		public BfdEntitySystemLockException(string message, params object[] args) : base(message, args) { }
	}
}

namespace Allalio.Dtl
{
	/// <summary>The server is newer than the client.</summary>
	[Serializable]
	public class AllalioServerGreaterVersionException : Exception
	{
		public AllalioServerGreaterVersionException(string message) : base(message) { }
	}
}
