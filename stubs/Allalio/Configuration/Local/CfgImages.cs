// Stand-in for the maker's framework: the images of configuration nodes. A node names its images by the values
// "SmallImageName" / "LargeImageName"; the bytes are ICfgImage items of the configuration's ICfgImages node. Missing
// images give a blank placeholder bitmap.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Allalio.Configuration;
using Allalio.Configuration.Images;

namespace Allalio.Bf
{
	public static class CfgImageModel
	{
		/// <summary>The node's 16x16 image, else a blank placeholder.</summary>
		public static Image SmallImageSafe(this IAllalioConfigurationNode node) { return ImageOf(node, "SmallImageName", 16); }

		/// <summary>The node's 32x32 image, else a blank placeholder.</summary>
		public static Image LargeImageSafe(this IAllalioConfigurationNode node) { return ImageOf(node, "LargeImageName", 32); }

		static Image ImageOf(IAllalioConfigurationNode node, string valueName, int size)
		{
			var name = node == null ? null : node.GetNodeValue<string>(valueName);
			var configuration = node == null ? null : node.Configuration;
			var image = name == null || configuration == null ? null : configuration.Root.GetChild<ICfgImages>(false).GetChild<ICfgImage>(true, name);
			if (image != null && image.Data != null && image.Data.Length > 0)
			{
				try { return Image.FromStream(new MemoryStream(image.Data)); }
				catch (ArgumentException) { }
			}
			return new Bitmap(size, size);
		}
	}
}
