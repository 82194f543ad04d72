// Stand-in for the maker's framework: process start-up helpers (crash handler, protobuf set-up, visual styles).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ProtoBuf;
using ProtoBuf.Meta;
using DevExpress.LookAndFeel;

namespace Allalio.Components.UsageMonitor
{
	/// <summary>Writes a crash text file for unhandled exceptions and optionally shows them.</summary>
	public static class AllalioUnhandledExceptionProcessor
	{
		private static bool initialized;

		public static bool ShowMessageDialog { get; set; }

		public static string CrashDumpOutputDir { get; set; }

		/// <summary>Hooks the UI-thread and app-domain unhandled exception events (once).</summary>
		public static void Init()
		{
			if (initialized)
				return;
			initialized = true;
			try
			{
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			}
			catch (InvalidOperationException)
			{
				// A window already exists; the mode stays as it is.
			}
			Application.ThreadException += (s, e) => Process(e.Exception, true);
			AppDomain.CurrentDomain.UnhandledException += (s, e) => Process(e.ExceptionObject as Exception, false);
		}

		/// <summary>Writes the crash file and shows the error; returns the file written (or null).</summary>
		public static string Process(Exception ex, bool canContinue)
		{
			if (ex == null)
				return null;
			string file = WriteCrashFile(ex);
			log4net.LogManager.GetLogger(typeof(AllalioUnhandledExceptionProcessor)).Error("Unhandled exception", ex);
			if (ShowMessageDialog)
			{
				var show = AllalioAppKernel.ShowErrorEvent;
				if (canContinue && show != null)
					show(ex);
				else
					MessageBox.Show(ex.Message + (file != null ? Environment.NewLine + Environment.NewLine + file : string.Empty),
						AllalioAppKernel.BaseCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return file;
		}

		private static string WriteCrashFile(Exception ex)
		{
			try
			{
				var dir = CrashDumpOutputDir;
				if (string.IsNullOrEmpty(dir))
					dir = AllalioPaths.UserAppDataPath;
				Directory.CreateDirectory(dir);
				var file = Path.Combine(dir, string.Format(CultureInfo.InvariantCulture, "crash_{0:yyyyMMdd_HHmmss_fff}.txt", DateTime.Now));
				File.WriteAllText(file, string.Format(CultureInfo.InvariantCulture, "{0:o}{1}{2}{1}{3}{1}{1}{4}", DateTime.Now, Environment.NewLine,
					(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).FullName, Environment.OSVersion, ex));
				return file;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}

	/// <summary>Registers the protobuf surrogates the framework's data need.</summary>
	public static class AllalioProtoBufExtensions
	{
		private static int initialized;

		public static void Init()
		{
			if (Interlocked.Exchange(ref initialized, 1) == 1)
				return;
			var model = RuntimeTypeModel.Default;
			model.Add(typeof(DateTimeOffset), false).SetSurrogate(typeof(DateTimeOffsetSurrogate));
			model.AllowParseableTypes = true;
		}

		/// <summary>DateTimeOffset as UTC ticks plus the offset in minutes.</summary>
		[ProtoContract]
		public class DateTimeOffsetSurrogate
		{
			[ProtoMember(1)]
			public long UtcTicks { get; set; }

			[ProtoMember(2)]
			public short OffsetMinutes { get; set; }

			public static implicit operator DateTimeOffset(DateTimeOffsetSurrogate s)
			{
				if (s == null)
					return default(DateTimeOffset);
				var offset = TimeSpan.FromMinutes(s.OffsetMinutes);
				return new DateTimeOffset(s.UtcTicks + offset.Ticks, offset);
			}

			public static implicit operator DateTimeOffsetSurrogate(DateTimeOffset d)
			{
				return new DateTimeOffsetSurrogate { UtcTicks = d.UtcTicks, OffsetMinutes = (short)d.Offset.TotalMinutes };
			}
		}
	}

	/// <summary>Windows visual styles and the current skin name of the look-and-feel.</summary>
	public static class AllalioVisualStylesConfigurator
	{
		private static string currentSkinName;

		/// <summary>Visual styles and GDI+ text rendering, before the first window is made.</summary>
		public static void BaseInit()
		{
			Application.EnableVisualStyles();
			try
			{
				Application.SetCompatibleTextRenderingDefault(false);
			}
			catch (InvalidOperationException)
			{
				// A window already exists.
			}
		}

		/// <summary>Applies the current skin name (if one was chosen) to the default look-and-feel.</summary>
		public static void InitVisualStyles()
		{
			if (!string.IsNullOrEmpty(currentSkinName))
				ApplySkin(currentSkinName);
		}

		public static string CurrentSkinName
		{
			get { return currentSkinName; }
			set
			{
				currentSkinName = value;
				if (!string.IsNullOrEmpty(value))
					ApplySkin(value);
			}
		}

		private static void ApplySkin(string skinName)
		{
			UserLookAndFeel.Default.SkinName = skinName;
		}
	}
}
