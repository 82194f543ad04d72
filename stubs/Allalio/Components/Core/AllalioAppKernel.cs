// Stand-in for the maker's framework: the application kernel holder (one dependency container per process),
// the main thread and the application icon.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core;

namespace Allalio.Components
{
	public static class AllalioAppKernel
	{
		private static readonly object sync = new object();
		private static IKernel kernel;
		private static Icon mainIcon;

		/// <summary>The process-wide container, created on first use.</summary>
		public static IKernel Kernel
		{
			get
			{
				lock (sync)
					return kernel ?? (kernel = new StandardKernel());
			}
		}

		/// <summary>Loads the modules into the kernel in the given order.</summary>
		public static void AddModules(params IModule[] modules)
		{
			Kernel.Load(modules);
		}

		public static int MainThreadId { get; private set; }

		/// <summary>Remembers the calling thread as the UI thread.</summary>
		public static void SetupMainThread()
		{
			MainThreadId = Thread.CurrentThread.ManagedThreadId;
			if (SynchronizationContext.Current == null)
				SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
		}

		/// <summary>Shows an error to the user; set by the program once its messaging service exists.</summary>
		public static Action<Exception> ShowErrorEvent { get; set; }

		/// <summary>The product title of the entry assembly, or its name.</summary>
		public static string BaseCaption
		{
			get
			{
				var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
				var title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
				return title != null && !string.IsNullOrEmpty(title.Title) ? title.Title : asm.GetName().Name;
			}
		}

		/// <summary>The icon associated with the executable, or a blank icon.</summary>
		public static Icon MainIcon
		{
			get
			{
				lock (sync)
				{
					if (mainIcon == null)
					{
						try
						{
							var asm = Assembly.GetEntryAssembly();
							if (asm != null && File.Exists(asm.Location))
								mainIcon = Icon.ExtractAssociatedIcon(asm.Location);
						}
						catch (Exception)
						{
							mainIcon = null;
						}
						if (mainIcon == null)
							using (var bmp = new Bitmap(32, 32))
								mainIcon = Icon.FromHandle(bmp.GetHicon());
					}
					return mainIcon;
				}
			}
		}
	}

	/// <summary>Per-user folders of the application.</summary>
	public static class AllalioPaths
	{
		/// <summary>Environment variable that redirects the per-user data folder (used by tests).</summary>
		public const string AppDataVariable = "ALLALIO_APPDATA";

		/// <summary>LocalApplicationData\Allalio\&lt;entry assembly name&gt;, created on demand.</summary>
		public static string UserAppDataPath
		{
			get
			{
				var path = Environment.GetEnvironmentVariable(AppDataVariable);
				if (string.IsNullOrEmpty(path))
				{
					var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
					path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Allalio"), asm.GetName().Name);
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Replaces the characters not allowed in a file name.</summary>
		public static string SanitizeFileName(string fileName, char replacement)
		{
			if (fileName == null)
				return null;
			var invalid = Path.GetInvalidFileNameChars();
			var chars = fileName.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
				if (Array.IndexOf(invalid, chars[i]) >= 0)
					chars[i] = replacement;
			return new string(chars);
		}
	}
}
