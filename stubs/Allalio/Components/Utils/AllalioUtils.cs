// Stand-in for the maker's framework: small utilities (UI-thread invoker, call-rate limiter, paired begin/end calls,
// the spell checker's language choice and user word list).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Allalio.Components.Utils
{
	/// <summary>Runs delegates on the thread that called Init (the UI thread).</summary>
	public static class AllalioInvoker
	{
		private static Control marshaller;

		public static void Init()
		{
			if (marshaller != null)
				return;
			var control = new Control();
			control.CreateControl();
			marshaller = control;
		}

		/// <summary>Queues the action to the UI thread; before Init (or after the UI closed) it runs at once.</summary>
		public static void BeginInvoke(Action action)
		{
			var control = marshaller;
			if (control != null && control.IsHandleCreated && !control.IsDisposed)
				control.BeginInvoke(action);
			else
				action();
		}
	}

	/// <summary>
	/// Runs an action at most once per interval: the first call runs at once, calls inside the interval are merged
	/// into one call at its end (on the caller's synchronization context).
	/// </summary>
	public class AllalioFrequencyLimitCalling : IDisposable
	{
		private readonly object sync = new object();
		private readonly int intervalMs;
		private readonly System.Threading.Timer timer;
		private bool running;
		private Action pending;
		private SynchronizationContext context;

		public AllalioFrequencyLimitCalling(int intervalMs)
		{
			this.intervalMs = intervalMs;
			timer = new System.Threading.Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
		}

		public void Raise(Action action)
		{
			bool runNow;
			lock (sync)
			{
				context = SynchronizationContext.Current;
				runNow = !running;
				if (runNow)
				{
					running = true;
					timer.Change(intervalMs, Timeout.Infinite);
				}
				else
					pending = action;
			}
			if (runNow)
				action();
		}

		private void OnTimer(object state)
		{
			Action action;
			SynchronizationContext ctx;
			lock (sync)
			{
				action = pending;
				ctx = context;
				pending = null;
				if (action == null)
				{
					running = false;
					return;
				}
				timer.Change(intervalMs, Timeout.Infinite);
			}
			if (ctx != null)
				ctx.Post(_ => action(), null);
			else
				action();
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}

	/// <summary>Calls begin at once and end when disposed.</summary>
	public sealed class AllalioUpdateTransaction : IDisposable
	{
		private Action end;

		public AllalioUpdateTransaction(Action begin, Action end)
		{
			this.end = end;
			if (begin != null)
				begin();
		}

		public void Dispose()
		{
			var e = end;
			end = null;
			if (e != null)
				e();
		}
	}

	/// <summary>
	/// Languages of the spell checker (available: one per dictionary file "&lt;culture&gt;.dic" in the dictionaries
	/// folder) and the user's own word list, kept in a file in the user folder.
	/// </summary>
	public static class AllalioSpellChecker
	{
		public const string UserDictionaryFileName = "UserDictionary.dic";
		private static readonly List<CultureInfo> available = new List<CultureInfo>();
		private static readonly List<CultureInfo> selected = new List<CultureInfo>();
		private static readonly List<string> userWords = new List<string>();
		private static string userDictionaryPath;

		public static CultureInfo[] AvailableLangs
		{
			get { lock (available) return available.ToArray(); }
		}

		public static CultureInfo[] SelectedLangs
		{
			get { lock (selected) return selected.ToArray(); }
		}

		/// <summary>Finds the dictionaries (default folder: "Dictionaries" beside the program) and loads the user word list.</summary>
		public static void LoadDictionaries(string dictionariesDir, string userDictionaryDir)
		{
			var dir = dictionariesDir ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dictionaries");
			lock (available)
			{
				available.Clear();
				if (Directory.Exists(dir))
					foreach (var file in Directory.GetFiles(dir, "*.dic").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
					{
						var culture = TryCulture(Path.GetFileNameWithoutExtension(file));
						if (culture != null && !available.Contains(culture))
							available.Add(culture);
					}
			}
			lock (userWords)
			{
				userWords.Clear();
				userDictionaryPath = string.IsNullOrEmpty(userDictionaryDir) ? null : Path.Combine(userDictionaryDir, UserDictionaryFileName);
				if (userDictionaryPath != null && File.Exists(userDictionaryPath))
					userWords.AddRange(File.ReadAllLines(userDictionaryPath, Encoding.UTF8).Where(w => w.Trim().Length > 0).Distinct());
			}
		}

		/// <summary>Selects the languages named in a list like "en-US;de-DE" (commas also separate).</summary>
		public static void SelectLangs(string langs)
		{
			SelectLangs((langs ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(i => TryCulture(i.Trim())).Where(i => i != null).ToArray());
		}

		public static void SelectLangs(CultureInfo[] langs)
		{
			lock (selected)
			{
				selected.Clear();
				foreach (var lang in langs ?? new CultureInfo[0])
					if (lang != null && !selected.Contains(lang))
						selected.Add(lang);
			}
		}

		/// <summary>The selected languages as "en-US;de-DE".</summary>
		public static string SelectedLangsStr()
		{
			lock (selected)
				return string.Join(";", selected.Select(i => i.Name));
		}

		/// <summary>Writes the user word list back to its file.</summary>
		public static void SaveUserDictionary()
		{
			lock (userWords)
			{
				if (userDictionaryPath == null)
					return;
				Directory.CreateDirectory(Path.GetDirectoryName(userDictionaryPath));
				File.WriteAllLines(userDictionaryPath, userWords.ToArray(), Encoding.UTF8);
			}
		}

		private static CultureInfo TryCulture(string name)
		{
			try
			{
				return string.IsNullOrEmpty(name) ? null : CultureInfo.GetCultureInfo(name);
			}
			catch (CultureNotFoundException)
			{
				return null;
			}
		}
	}
}
