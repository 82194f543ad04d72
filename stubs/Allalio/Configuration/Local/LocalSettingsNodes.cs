// Stand-in for the maker's framework: the node types of the programs' local settings (local application settings,
// connection, site urls, strings, images).
using Allalio.Configuration;

namespace Allalio.Bf.Client.Configuration
{
	/// <summary>Settings of the program on this machine; hangs under the root.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgLocalApplicationSettings : IAllalioConfigurationNode
	{
		string SkinName { get; set; }
		string LastViewName { get; set; }
		string SpellCheckLangs { get; set; }
	}
}

namespace Allalio.Configuration
{
	/// <summary>Where the application server is reached.</summary>
	[AllalioConfigurationNode(false, typeof(Allalio.Bf.Client.Configuration.ICfgLocalApplicationSettings))]
	public interface ICfgConnectionSettings : IAllalioConfigurationNode
	{
		string Host { get; set; }
		int Port { get; set; }
		string ServerClassName { get; set; }
	}

	/// <summary>A named property of the client application (list item keyed by Name).</summary>
	[AllalioConfigurationNode(true, typeof(Allalio.Bf.Client.Configuration.ICfgLocalApplicationSettings))]
	public interface ICfgClientApplicationProperty : IAllalioConfigurationNode
	{
		[Allalio.Components.Data.AllalioKey]
		string Name { get; set; }
		string Value { get; set; }
	}

	/// <summary>Links to the product's site.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgSiteUrls : IAllalioConfigurationNode
	{
		string Support { get; set; }
		string Purchase { get; set; }
	}
}

namespace Allalio.Configuration.Common
{
	/// <summary>A table of strings (children: ICfgStringItem).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgStrings : IAllalioConfigurationNode { }

	/// <summary>A string by name.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgStrings))]
	public interface ICfgStringItem : IAllalioConfigurationNode
	{
		[Allalio.Components.Data.AllalioKey]
		string Name { get; set; }
		string Value { get; set; }
	}
}

namespace Allalio.Configuration.Images
{
	/// <summary>The images of a configuration (children: ICfgImage).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgImages : IAllalioConfigurationNode { }

	/// <summary>An image by name, its bytes in Data.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgImages))]
	public interface ICfgImage : IAllalioConfigurationNode
	{
		[Allalio.Components.Data.AllalioKey]
		string Name { get; set; }
		byte[] Data { get; set; }
	}

	/// <summary>A node that refers to images (mixed into other node types).</summary>
	public interface ICfgImageHolder : IAllalioConfigurationNode { }

	/// <summary>The default images of a configuration.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgImages))]
	public interface ICfgDefaultImageHolder : ICfgImageHolder { }
}

namespace Vqs.Configuration.Images
{
	/// <summary>The image holder under its older namespace (node types that hold images derive from this one, so they are
	/// image holders under both names).</summary>
	public interface ICfgImageHolder : Allalio.Configuration.Images.ICfgImageHolder { }
}
