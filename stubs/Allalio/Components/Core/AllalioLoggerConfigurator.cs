// Stand-in for the maker's framework: log4net set-up from a configuration file, or a plain file log.
using System;
using System.IO;
using System.Reflection;
using log4net.Appender;
using log4net.Layout;
using Allalio.Components;
using Allalio.Components.UsageMonitor;

namespace Allalio.Components.UsageMonitor
{
	/// <summary>Where AllalioLoggerConfigurator looks for the configuration file first.</summary>
	public enum AllalioLogFilePathKind
	{
		ApplicationFolder,
		LocalApplicationData
	}
}

namespace log4net.Config
{
	public static class AllalioLoggerConfigurator
	{
		public const string DefaultConfigFileName = "loggers.cfg";

		/// <summary>Configuration file "loggers.cfg" beside the program, else a file log.</summary>
		public static void ConfigureFromFile()
		{
			ConfigureFromFile(AllalioLogFilePathKind.ApplicationFolder, string.Empty, DefaultConfigFileName);
		}

		/// <summary>
		/// Configures log4net from the file found in the given place (then beside the program); without such a file,
		/// logs to "&lt;program&gt;.log" in the "Logs" folder of the user data folder.
		/// </summary>
		public static void ConfigureFromFile(AllalioLogFilePathKind kind, string subFolder, string fileName)
		{
			var appDir = AppDomain.CurrentDomain.BaseDirectory;
			var first = kind == AllalioLogFilePathKind.LocalApplicationData ? AllalioPaths.UserAppDataPath : appDir;
			var candidates = new[] { Path.Combine(Path.Combine(first, subFolder ?? string.Empty), fileName), Path.Combine(appDir, fileName) };
			foreach (var candidate in candidates)
				if (File.Exists(candidate))
				{
					XmlConfigurator.ConfigureAndWatch(new FileInfo(candidate));
					return;
				}
			var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
			layout.ActivateOptions();
			var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
			var appender = new RollingFileAppender
			{
				File = Path.Combine(Path.Combine(AllalioPaths.UserAppDataPath, "Logs"), asm.GetName().Name + ".log"),
				AppendToFile = true,
				RollingStyle = RollingFileAppender.RollingMode.Size,
				MaxSizeRollBackups = 5,
				MaximumFileSize = "5MB",
				StaticLogFileName = true,
				Layout = layout
			};
			appender.ActivateOptions();
			BasicConfigurator.Configure(appender);
		}
	}
}
