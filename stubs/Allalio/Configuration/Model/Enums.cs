// Stand-in for the maker's framework: enumerations of the configuration model (values as the programs name them).
using System;

namespace Allalio.Bf
{
	/// <summary>The solutions a database holds (a mask).</summary>
	[Flags]
	public enum BfSolutionKind
	{
		None = 0,
		Invalid = 1,
	}
}

namespace Allalio.Bf.Configuration
{
	/// <summary>What a system lock forbids.</summary>
	[Flags]
	public enum BfSytemLockFlags
	{
		None = 0,
		EditRecord = 1,
		EditEntity = 2,
		DeleteRecord = 4,
		DeleteEntity = 8,
		System = 16,
		Administrative = 32,
	}
}

namespace Allalio.Bf.Configuration.Database
{
	public enum BfDatabaseActiveState
	{
		NotActive = 0,
		Active = 1,
		LockedByDevelopment = 2,
	}

	public enum BfDatabaseOperationState
	{
		NoOperation = 0,
		Idle = 1,
	}
}

namespace Allalio.Bf.Configuration.Filter
{
	/// <summary>Which change of a property a notification clause reacts to.</summary>
	[Flags]
	public enum BfClauseChangedMask
	{
		None = 0,
		PropertyChanged = 1,
		PropertyChangedFrom = 2,
		PropertyChangedTo = 4,
	}

	public enum BfTimeEventOffsetKind
	{
		Immediately,
		EndCurrentDayTime,
	}
}

namespace Allalio.Bf.Configuration.LoggerView
{
	public enum BfConfigurationMode
	{
		DatabaseConfiguration,
		ApplicationServerConfiguration,
	}
}

namespace Allalio.Bf.Configuration.Notifications
{
	public enum BfDeliveryMethodKind
	{
		PopUp,
		Email,
	}

	public enum BfDeliveryMethodTextFormat
	{
		PlainText,
		Html,
	}
}

namespace Allalio.Bf.Configuration.Permissions2
{
	public enum BfPermissionEntityKind
	{
		Read,
		Write,
	}

	public enum BfRoleKind
	{
		User,
		Role,
		Group,
		Composite,
		AdDomainUser,
		AdDomainGroup,
	}

	/// <summary>Operations on entities a permission allows.</summary>
	[Flags]
	public enum BfdPermissionEntityOperationFlags
	{
		None = 0,
		select = 1,
		Browse = select,
		Reading = 2,
		ReadOnly = Reading,
		EntityViewGet = 4,
		Create = 8,
		AllowCreate = Create,
		CreationNewItem = 16,
		Edit = 32,
		Delete = 64,
	}
}

namespace Allalio.Bf.Server.EntityManager.Configuration
{
	public enum BfdEntityLinkSourceKind
	{
		Default,
		Related,
	}
}

namespace Allalio.Bf.StorageRegistry.Configuration
{
	public enum BfStorageRegistryFieldKind
	{
		Default,
		Date,
		Dimension,
		Measure,
	}
}

namespace Allalio.Configuration.Validation
{
	public enum AllalioValidationResultKind
	{
		Info,
		Warning,
		Error,
	}
}

namespace Allalio.TableManager.Providers
{
	public enum AllalioDatabaseProviderKind
	{
		MsSql,
		SqLite,
	}
}
