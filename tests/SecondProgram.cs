using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace AllalioBf.Tests
{
	/// <summary>
	/// Test helper: a second client program started as its own process, as a user starts it (mono on the client exe with
	/// /multiple), on the server data of the program the test runs and with local settings of its own. The test sees and
	/// drives it through its windows on the same X display, with xdotool.
	/// </summary>
	public sealed class SecondProgram : IDisposable
	{
		private readonly Process process;
		private readonly long[] others;
		private readonly System.Collections.Generic.Queue<string> errors = new System.Collections.Generic.Queue<string>();

		public SecondProgram(params string[] args)
		{
			AppData = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA")), "second-appdata");
			others = Clients(Xdotool("search", "--name", ".")).ToArray();
			var exe = Path.Combine(ProgramDomain.Folder, "Allalio.Bf.Client.App.exe");
			var start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(i => "\"" + i + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			start.EnvironmentVariables["ALLALIO_APPDATA"] = AppData;
			process = Process.Start(start);
			process.OutputDataReceived += (sender, e) => { };
			// the last lines it wrote tell why a program that ended did
			process.ErrorDataReceived += (sender, e) => { lock (errors) { errors.Enqueue(e.Data); if (errors.Count > 15) errors.Dequeue(); } };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		/// <summary>The folder of its local settings.</summary>
		public string AppData { get; private set; }

		/// <summary>The crash reports the program has written (it writes one for each exception it did not handle).</summary>
		public string[] Crashes
		{
			get { return Directory.Exists(AppData) ? Directory.GetFiles(AppData, "crash_*", SearchOption.AllDirectories) : new string[0]; }
		}

		/// <summary>Whether the program still runs.</summary>
		public bool Running
		{
			get { return !process.HasExited; }
		}

		/// <summary>The program's visible windows (top-level and child windows) whose text matches the pattern, oldest first.</summary>
		public long[] Windows(string pattern)
		{
			return Xdotool("search", "--onlyvisible", "--name", pattern).Split('\n').Where(i => i != "").Select(long.Parse)
				.Where(i => !others.Contains(Client(i))).OrderBy(i => i).ToArray();
		}

		/// <summary>The text of a window (a form's caption, a button's or label's text).</summary>
		public string Text(long window)
		{
			return Xdotool("getwindowname", window.ToString()).TrimEnd('\n');
		}

		/// <summary>Waits for the program's window with the text (a pattern), made after the window given, and returns the newest one.</summary>
		public long Wait(string pattern, long after = 0, int seconds = 180)
		{
			for (var waited = 0; waited < seconds * 10; waited++)
			{
				var found = Windows(pattern).Where(i => i > after).ToArray();
				if (found.Length > 0)
					return found.Last();
				if (!Running)
					lock (errors)
						throw new InvalidOperationException("the second program ended while waiting for " + pattern + " (exit code " + process.ExitCode + "): "
							+ string.Join(Environment.NewLine, errors.Concat(Crashes.Select(File.ReadAllText))));
				Thread.Sleep(100);
			}
			throw new TimeoutException("the second program showed no window " + pattern + "; it shows: "
				+ string.Join(", ", Windows(".").Select(Text)));
		}

		/// <summary>Brings the form to the front and clicks (or double-clicks) the mouse on its control at x, y.</summary>
		public void Click(long form, long control, int x = 5, int y = 5, int clicks = 1)
		{
			Xdotool("windowraise", form.ToString(), "mousemove", "--window", control.ToString(), x.ToString(), y.ToString(),
				"click", "--repeat", clicks.ToString(), "--delay", "100", "1");
			Thread.Sleep(300);
		}

		/// <summary>Selects all (Ctrl+A) in the control under the mouse and types the text over it (keys go where the mouse
		/// is on a display without a window manager).</summary>
		public void Type(string text)
		{
			Xdotool("key", "ctrl+a", "type", "--delay", "20", text);
			Thread.Sleep(300);
		}

		/// <summary>Presses the keys (xdotool key names, e.g. Tab) in the control that has the focus.</summary>
		public void Key(params string[] keys)
		{
			Xdotool(new[] { "key" }.Concat(keys).ToArray());
			Thread.Sleep(300);
		}

		/// <summary>Waits until the window is gone.</summary>
		public void WaitClosed(long window, int seconds = 180)
		{
			for (var waited = 0; Windows(".").Contains(window); waited++)
				if (waited > seconds * 10 || !Running)
					throw new TimeoutException("the second program's window " + Text(window) + " stayed open");
				else
					Thread.Sleep(100);
		}

		/// <summary>Does what the user does (e.g. double-clicks a row) until the program shows a window with the text (a
		/// pattern) made after the window given (what is done while a form still loads is lost), and returns that window.</summary>
		public long Until(Action action, string pattern, long after)
		{
			for (var tries = 1; ; tries++)
			{
				action();
				try
				{
					return Wait(pattern, after, 5);
				}
				catch (TimeoutException) when (tries < 12)
				{
				}
			}
		}

		private static long Client(long window)
		{
			// the X server gives each connection (each program) its own range of window ids
			return window >> 21;
		}

		private static System.Collections.Generic.IEnumerable<long> Clients(string windows)
		{
			return windows.Split('\n').Where(i => i != "").Select(i => Client(long.Parse(i))).Distinct();
		}

		private static string Xdotool(params string[] args)
		{
			var start = new ProcessStartInfo("xdotool", string.Join(" ", args.Select(i => "\"" + i.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			using (var xdotool = Process.Start(start))
			{
				var output = xdotool.StandardOutput.ReadToEndAsync();
				xdotool.StandardError.ReadToEndAsync();
				// an xdotool that does not end fails the test instead of holding the run
				if (!xdotool.WaitForExit(60000))
				{
					xdotool.Kill();
					throw new TimeoutException("xdotool " + string.Join(" ", args) + " did not end");
				}
				return output.Result;
			}
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
			process.WaitForExit(10000);
			process.Dispose();
		}
	}
}
