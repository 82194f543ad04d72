// Stand-in for the maker's framework: a program's local configuration, kept as an XML file in the program's per-user
// data folder (AllalioPaths.UserAppDataPath: environment variable ALLALIO_APPDATA, else
// LocalApplicationData/Allalio/<program>). Loaded when the kernel initializes the instance: the schema is registered,
// LoadDefaultSettings runs, the saved file (if present) is merged on top of the defaults; then Initialized.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Allalio.Configuration;
using Allalio.Bf.Configuration;
using Ninject.Core;

namespace Allalio.Bf.Client.Configuration
{
	/// <summary>Also an IAllalioConfiguration itself (Root, Schema, file: those of Data).</summary>
	public abstract class BfcBaseLocalConfiguration : IInitializable, IBfcLocalApplicationSettingsProvider, IAllalioConfiguration
	{
		public const string FileExtension = ".config.xml";
		readonly AllalioConfiguration data;

		protected BfcBaseLocalConfiguration()
		{
			data = new AllalioConfiguration(new AllalioConfigurationSchema());
		}

		[Inject]
		public IKernel Kernel { get; set; }

		/// <summary>The configuration tree (Root ...).</summary>
		public IAllalioConfiguration Data { get { return data; } }

		public bool IsInitialized { get; private set; }

		public IAllalioConfigurationNode Root { get { return data.Root; } }
		public AllalioConfigurationSchema Schema { get { return data.Schema; } }
		public string StorePath { get { return data.StorePath; } set { data.StorePath = value; } }
		public string FileName { get { return data.FileName; } set { data.FileName = value; } }

		/// <summary>The folder of the local configuration files (the program's per-user data folder; environment variable
		/// ALLALIO_APPDATA overrides it).</summary>
		public static string LocalDataFolder
		{
			get { return Allalio.Components.AllalioPaths.UserAppDataPath; }
		}

		/// <summary>File name without extension; by default the program's name.</summary>
		protected virtual string GetFileName()
		{
			var path = Application.ExecutablePath;
			return string.IsNullOrEmpty(path) ? GetType().Name : Path.GetFileNameWithoutExtension(path);
		}

		protected abstract void RegisterObjects(AllalioConfigurationSchema schema);

		protected virtual void LoadDefaultSettings() { }

		protected virtual void Initialized() { }

		public void Initialize()
		{
			data.Schema.RegisterObjects(typeof(ICfgRoot));
			RegisterObjects(data.Schema);
			data.StorePath = LocalDataFolder;
			data.FileName = GetFileName() + FileExtension;
			// the defaults first, then what was saved (SaveDifference) on top of them
			LoadDefaultSettings();
			try { data.Load(); }
			catch (Exception) { }
			data.ResetModified();
			IsInitialized = true;
			// the language kept by SetLanguage
			BfcConfigurationHelper.SetThreadLanguage(LocalApplicationSettings.GetNodeValue<string>("Language"));
			Initialized();
		}

		/// <summary>Creates the connection settings with the defaults (this machine, port 6495).</summary>
		protected void SetupConnectionDefaultParameters()
		{
			var connection = LocalApplicationSettings.GetChild<ICfgConnectionSettings>(false);
			connection.Host = "localhost";
			connection.Port = 6495;
		}

		public ICfgLocalApplicationSettings LocalApplicationSettings
		{
			get { return data.Root.GetChild<ICfgLocalApplicationSettings>(false); }
		}

		public ICfgConnectionSettings ConnectionSettings()
		{
			return LocalApplicationSettings.ConnectionSettings();
		}

		/// <summary>Merges the embedded resources of the assemblies whose name ends with the suffix (in assembly order).</summary>
		protected void MergeDataFromResources(string suffix, IEnumerable<Assembly> assemblies)
		{
			foreach (var assembly in assemblies.Where(a => a != null).Distinct())
			{
				string[] names;
				try { names = assembly.GetManifestResourceNames(); }
				catch (NotSupportedException) { continue; }
				foreach (var name in names.Where(n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)).OrderBy(n => n))
					using (var stream = assembly.GetManifestResourceStream(name))
						if (stream != null) data.Merge(stream);
			}
		}

		protected void MergeDataFromResources(string suffix, params Assembly[] assemblies)
		{
			MergeDataFromResources(suffix, (IEnumerable<Assembly>)assemblies);
		}

		public void ResetModified() { data.ResetModified(); }

		public bool IsModified { get { return data.IsModified; } }

		public void Save() { data.Save(); }

		public void SaveDifference() { data.SaveDifference(); }

		/// <summary>Stores the language (culture name) in the local application settings (value "Language").</summary>
		public virtual void SetLanguage(string cultureInfoName)
		{
			LocalApplicationSettings.SetNodeValue("Language", cultureInfoName);
		}
	}

	/// <summary>Gives access to the local application settings node.</summary>
	public interface IBfcLocalApplicationSettingsProvider
	{
		ICfgLocalApplicationSettings LocalApplicationSettings { get; }
	}

	public static class BfcLocalApplicationSettingsExtensions
	{
		public static ICfgConnectionSettings ConnectionSettings(this IBfcLocalApplicationSettingsProvider provider)
		{
			return provider.LocalApplicationSettings.ConnectionSettings();
		}

		public static ICfgConnectionSettings ConnectionSettings(this ICfgLocalApplicationSettings settings)
		{
			return settings.GetChild<ICfgConnectionSettings>(false);
		}

		/// <summary>The site urls node at the root of the configuration holding the settings.</summary>
		public static ICfgSiteUrls SiteUrls(this IBfcLocalApplicationSettingsProvider provider)
		{
			return provider.LocalApplicationSettings.Configuration.Root.GetChild<ICfgSiteUrls>(false);
		}
	}

	/// <summary>Configuration helpers of the programs.</summary>
	public static class BfcConfigurationHelper
	{
		static readonly List<string> arguments = new List<string>();

		/// <summary>The command line given to ProcessArgs.</summary>
		public static IEnumerable<string> Arguments { get { return arguments; } }

		/// <summary>Keeps the command line; an argument "/lang:NAME" or "-lang=NAME" switches the thread language.</summary>
		public static void ProcessArgs(string[] args)
		{
			arguments.Clear();
			if (args == null) return;
			arguments.AddRange(args);
			foreach (var arg in args)
			{
				var a = arg.TrimStart('/', '-');
				if (a.StartsWith("lang:", StringComparison.OrdinalIgnoreCase) || a.StartsWith("lang=", StringComparison.OrdinalIgnoreCase))
					SetThreadLanguage(a.Substring(5));
			}
		}

		/// <summary>Sets the current thread's (and new threads') culture and UI culture.</summary>
		public static void SetThreadLanguage(string cultureInfoName)
		{
			if (string.IsNullOrEmpty(cultureInfoName)) return;
			CultureInfo culture;
			try { culture = CultureInfo.GetCultureInfo(cultureInfoName); }
			catch (CultureNotFoundException) { return; }
			Thread.CurrentThread.CurrentUICulture = culture;
			Thread.CurrentThread.CurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;
			CultureInfo.DefaultThreadCurrentCulture = culture;
		}

		/// <summary>Raises the layout version of every view of the configuration by one, so stored user layouts of
		/// the views are considered outdated.</summary>
		public static void IncrementViewLayoutVersion(IAllalioConfiguration configuration)
		{
			foreach (var view in configuration.Root.Descendants().OfType<Allalio.Bf.Configuration.ICfgView>().ToList())
				view.SetViewVersion(view.ViewVersion() + 1);
		}
	}
}
