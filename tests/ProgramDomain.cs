using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AllalioBf.Tests
{
	/// <summary>
	/// Test helper: starts a program's own Main in an application domain of its own, as the program is started (so the
	/// program is the entry assembly and its module binds), with fresh folders for the local settings and the server
	/// stand-in's data. The test drives the running program from the message loop through a step function.
	/// </summary>
	public sealed class ProgramDomain : IDisposable
	{
		private readonly AppDomain domain;
		private readonly string folder;
		private readonly bool ownsFolder;
		// the runner's current folder, which a program's file dialog changes (a program of its own process would end)
		private readonly string directory = Environment.CurrentDirectory;

		/// <summary>A new program domain; given the domain of an earlier run, it uses that run's folders (a restart).</summary>
		public ProgramDomain(ProgramDomain earlierRun = null)
		{
			folder = earlierRun != null ? earlierRun.folder : Path.Combine(Path.GetTempPath(), "allalio-tests", Guid.NewGuid().ToString("N"));
			ownsFolder = earlierRun == null;
			Environment.SetEnvironmentVariable("ALLALIO_APPDATA", Path.Combine(folder, "appdata"));
			Environment.SetEnvironmentVariable("ALLALIO_SERVER_DATA", Path.Combine(folder, "server"));
			var setup = new AppDomainSetup { ApplicationBase = Folder };
			domain = AppDomain.CreateDomain("program-" + Guid.NewGuid().ToString("N"), null, setup);
		}

		/// <summary>The tests' folder, where the programs lie beside them (the runner runs the tests in its own domain).</summary>
		internal static readonly string Folder = Path.GetDirectoryName(typeof(ProgramDomain).Assembly.Location);

		/// <summary>
		/// Runs the program (an exe beside the tests) until it ends. Whenever its message loop is idle, step is called
		/// inside the program's domain until it returns true; after timeoutSeconds the loop is ended.
		/// </summary>
		public void Run(string exeName, string[] args, Func<bool> step, int timeoutSeconds = 180)
		{
			domain.SetData("step", step);
			domain.SetData("timeout", timeoutSeconds);
			domain.DoCallBack(InstallStep);
			// a program its watchdog cannot end (a loop that takes no timer tick, dialogs opening without end) is aborted a
			// minute later: its test fails with the place where it hung, and the run goes on
			var thread = System.Threading.Thread.CurrentThread;
			var ended = false;
			using (new System.Threading.Timer(state => { if (!ended) thread.Abort(); }, null, (timeoutSeconds + 60) * 1000, System.Threading.Timeout.Infinite))
			{
				domain.ExecuteAssembly(Path.Combine(Folder, exeName), args);
				ended = true;
			}
		}

		/// <summary>A value the step recorded with Record.</summary>
		public T Recorded<T>(string key)
		{
			return (T)domain.GetData("recorded:" + key);
		}

		/// <summary>Hands the running program's step a value, read there with Recorded.</summary>
		public void Tell(string key, object value)
		{
			domain.SetData("recorded:" + key, value);
		}

		/// <summary>Called inside the program's domain: a value the test told.</summary>
		public static T Told<T>(string key)
		{
			return (T)AppDomain.CurrentDomain.GetData("recorded:" + key);
		}

		/// <summary>Called inside the program's domain: keeps a value for the test.</summary>
		public static void Record(string key, object value)
		{
			AppDomain.CurrentDomain.SetData("recorded:" + key, value);
		}

		/// <summary>Called inside the program's domain: the visible forms of the program.</summary>
		public static Form[] VisibleForms()
		{
			return Application.OpenForms.Cast<Form>().Where(i => i.Visible).ToArray();
		}

		/// <summary>Called inside the program's domain: the control and all controls below it.</summary>
		public static Control[] AllControls(Control control)
		{
			return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(AllControls)).ToArray();
		}

		/// <summary>
		/// Called inside the program's domain: clicks the enabled menu or toolbar item with the text; false while there
		/// is none (action states follow the program's own timer).
		/// </summary>
		public static bool Click(Form form, string text, string answer = null)
		{
			var item = Item(form, text);
			if (item == null)
				return false;
			if (answer != null)
				AnswerNextDialog(answer);
			item.PerformClick();
			return true;
		}

		/// <summary>Called inside the program's domain: the enabled menu or toolbar item with the text, else null.</summary>
		public static ToolStripItem Item(Form form, string text)
		{
			return AllControls(form).OfType<ToolStrip>().SelectMany(i => Items(i.Items))
				.FirstOrDefault(i => i.Text == text && i.Enabled && i.Available);
		}

		/// <summary>Called inside the program's domain: opens the grid's popup menu on the row as a right click there does (at
		/// the row's left end, or its right end), the mouse on the row first (the menu reads where the mouse is: on a column
		/// header it opens that column's menu).</summary>
		public static ContextMenuStrip ShowPopup(DataGridView grid, int row, bool rightEnd = false)
		{
			var columns = grid.Columns.Cast<DataGridViewColumn>().Where(i => i.Visible);
			var cell = Shown(grid).GetCellDisplayRectangle((rightEnd ? columns.OrderBy(i => i.DisplayIndex).Last() : columns.First()).Index, row, false);
			var point = new System.Drawing.Point(rightEnd ? cell.Right - 2 : cell.X + 2, cell.Y + 2);
			Cursor.Position = grid.PointToScreen(point);
			grid.ContextMenuStrip.Show(grid, point);
			return grid.ContextMenuStrip;
		}

		internal static System.Collections.Generic.IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
		{
			foreach (ToolStripItem item in items)
			{
				yield return item;
				var dropDown = item as ToolStripDropDownItem;
				if (dropDown != null && dropDown.Enabled && dropDown.Available)
				{
					// the items of a choice are made when its list opens (a hidden one the user cannot open)
					dropDown.ShowDropDown();
					dropDown.HideDropDown();
				}
				if (dropDown != null)
					foreach (var child in Items(dropDown.DropDownItems))
						yield return child;
			}
		}

		/// <summary>
		/// Called inside the program's domain: true when the control, drawn as on the screen, shows something in the area
		/// (more than one colour inside its border).
		/// </summary>
		public static bool Inked(Control control, System.Drawing.Rectangle area)
		{
			using (var bitmap = new System.Drawing.Bitmap(control.Width, control.Height))
			{
				control.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, control.Width, control.Height));
				var colours = new System.Collections.Generic.HashSet<int>();
				for (var y = Math.Max(0, area.Top + 2); y < Math.Min(control.Height, area.Bottom - 2); y++)
					for (var x = Math.Max(0, area.Left + 2); x < Math.Min(control.Width, area.Right - 2); x++)
						colours.Add(bitmap.GetPixel(x, y).ToArgb());
				return colours.Count > 1;
			}
		}

		/// <summary>Called inside the program's domain: the control, once the user can see and reach it (shown, enabled); else it throws.</summary>
		public static T Shown<T>(T control) where T : Control
		{
			if (!control.Visible || !control.Enabled)
				throw new InvalidOperationException((control.Name == "" ? control.GetType().Name : control.Name) + " is not shown and enabled (visible " + control.Visible + ", enabled " + control.Enabled + ")");
			return control;
		}

		/// <summary>Called inside the program's domain: selects the tree node with the text.</summary>
		public static void SelectNode(Form form, string text)
		{
			var tree = AllControls(form).OfType<TreeView>().First();
			Shown(tree).SelectedNode = Nodes(tree.Nodes).First(i => i.Text == text);
		}

		private static System.Collections.Generic.IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				yield return node;
				foreach (var child in Nodes(node.Nodes))
					yield return child;
			}
		}

		/// <summary>
		/// Called inside the program's domain: on the last visible form that has an enabled button with the text, runs
		/// fill and clicks the button once the step has returned; false while there is none.
		/// </summary>
		public static bool ClickButton(string text, Action<Form> fill = null)
		{
			Func<Form, Button> find = f => AllControls(f).OfType<Button>().FirstOrDefault(i => i.Text == text && i.Enabled && i.Visible);
			var form = VisibleForms().LastOrDefault(i => find(i) != null);
			if (form == null)
				return false;
			if (fill != null)
				fill(form);
			var button = find(form);
			Later(form, button.PerformClick);
			return true;
		}

		/// <summary>Called inside the program's domain: the values of the grid's column with the header, row by row.</summary>
		public static string[] Column(DataGridView grid, string header)
		{
			var column = grid.Columns.Cast<DataGridViewColumn>().First(i => i.HeaderText == header && i.Visible).Index;
			return grid.Rows.Cast<DataGridViewRow>().Select(i => Convert.ToString(i.Cells[column].FormattedValue)).ToArray();
		}

		/// <summary>
		/// Called inside the program's domain: focuses the grid's row (and selects the rows given) and, once the step has
		/// returned, double-clicks it or presses the key on it as the user would.
		/// </summary>
		public static void OnRow(DataGridView grid, int row, Keys key = Keys.None, params int[] selected)
		{
			Shown(grid).CurrentCell = grid.Rows[row].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
			foreach (var index in selected)
				grid.Rows[index].Selected = true;
			var cell = grid.GetCellDisplayRectangle(grid.CurrentCell.ColumnIndex, row, false);
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			Later(grid, () => typeof(Control).GetMethod(key == Keys.None ? "OnMouseDoubleClick" : "OnKeyDown", flags).Invoke(grid,
				new object[] { key == Keys.None ? (EventArgs)new MouseEventArgs(MouseButtons.Left, 2, cell.X + 2, cell.Y + 2, 0) : new KeyEventArgs(key) }));
		}

		private static DateTime queued = DateTime.MinValue;

		/// <summary>
		/// Runs the user's click or key on the control once the step has returned. Until it has run the step waits: the
		/// program's loop goes idle before it (inside a dialog that is still open), and a step that ended the program there
		/// would end that dialog's loop only (under Mono).
		/// </summary>
		internal static void Later(Control control, Action action)
		{
			queued = DateTime.Now;
			control.BeginInvoke((Action)(() =>
			{
				queued = DateTime.MinValue;
				action();
			}));
		}

		private static readonly System.Collections.Generic.Queue<Tuple<string, Action<Form>>> answers = new System.Collections.Generic.Queue<Tuple<string, Action<Form>>>();
		private static Timer answering;
		private static int answered;

		/// <summary>
		/// Called inside the program's domain: answers the next dialog that opens (after the ones already planned) by
		/// filling it and clicking its button with the text; the dialog's caption is recorded under "dialog", the number of dialogs answered under "dialogs".
		/// </summary>
		public static void AnswerNextDialog(string buttonText, Action<Form> fill = null)
		{
			answers.Enqueue(Tuple.Create(buttonText, fill));
			if (answering != null)
				return;
			var main = Application.OpenForms.Cast<Form>().ToArray();
			answering = new Timer { Interval = 100 };
			answering.Tick += (sender, e) =>
			{
				if (answers.Count == 0)
					return;
				var answer = answers.Peek();
				var dialog = VisibleForms().Where(i => !main.Contains(i) && i.Modal).LastOrDefault();
				// a button that is not shown and enabled yet (a dialog still being laid out) takes no click
				var button = dialog == null ? null : AllControls(dialog).OfType<Button>().FirstOrDefault(i => i.Text == answer.Item1 && i.CanSelect);
				if (button == null)
					return;
				answers.Dequeue();
				Record("dialog", dialog.Text);
				Record("dialogs", ++answered);
				try
				{
					if (answer.Item2 != null)
						answer.Item2(dialog);
				}
				catch (Exception ex)
				{
					Record("error", ex.ToString());
				}
				// clicked after this tick returns: a click that opens the next dialog must not keep the timer inside this tick
				Later(dialog, button.PerformClick);
			};
			answering.Start();
		}

		private static void InstallStep()
		{
			var step = (Func<bool>)AppDomain.CurrentDomain.GetData("step");
			// the test's stage, where it keeps one, tells which state the program never reached
			var test = step.Method.DeclaringType;
			while (test.DeclaringType != null && test.Name.StartsWith("<"))
				test = test.DeclaringType;
			var stage = test.GetField("stage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			var timeout = (int)AppDomain.CurrentDomain.GetData("timeout");
			EventHandler onIdle = null;
			var busy = false;
			var stepped = DateTime.MinValue;
			// a step runs at most every 100 ms (a step that opens menus to find an item would keep the loop from its own
			// timers); the pulse's ticks make the loop idle again
			var pulse = new Timer { Interval = 100 };
			pulse.Start();
			onIdle = (sender, e) =>
			{
				// a step that opens a modal dialog runs its loop, which is idle too: the step does not run inside itself
				if (busy || DateTime.Now < queued.AddSeconds(10) || DateTime.Now < stepped.AddMilliseconds(100))
					return;
				stepped = DateTime.Now;
				bool done;
				busy = true;
				try
				{
					done = step();
				}
				catch (Exception ex)
				{
					Record("error", ex.ToString());
					done = true;
					Application.Exit();
				}
				finally
				{
					busy = false;
				}
				if (done)
				{
					Application.Idle -= onIdle;
					pulse.Stop();
				}
			};
			Application.Idle += onIdle;
			// a timer of the program's thread, so that it also ends the program while a modal dialog is open
			var watchdog = new Timer { Interval = timeout * 1000 };
			watchdog.Tick += (sender, e) =>
			{
				watchdog.Stop();
				Record("error", "the program did not end in time" + (stage == null ? "" : " at stage " + stage.GetValue(null)) + " seen: " + AppDomain.CurrentDomain.GetData("recorded:seen") + (AppDomain.CurrentDomain.GetData("recorded:error") as string)
					+ " open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(i => i.GetType().Name + (i.Visible ? "+visible" : "") + (i.Modal ? "+modal" : "")))
					// the loops the program runs in (a dialog's, a timer's) and what it did not handle tell why it hangs
					+ " in: " + string.Join(" < ", Environment.StackTrace.Split('\n').Select(i => i.Trim()).Where(i => i.Contains("Allalio") || i.Contains("ShowDialog") || i.Contains("RunLoop") || i.Contains("DoEvents")))
					+ string.Concat(Directory.Exists(Environment.GetEnvironmentVariable("ALLALIO_APPDATA")) ? Directory.GetFiles(Environment.GetEnvironmentVariable("ALLALIO_APPDATA"), "crash_*", SearchOption.AllDirectories).Select(File.ReadAllText) : new string[0]));
				foreach (var form in Application.OpenForms.Cast<Form>().Reverse().ToArray())
					form.Close();
				Application.Exit();
			};
			watchdog.Start();
		}

		/// <summary>Destroys the top-level windows an ended program leaves in its loaded domain (popups and menus never shown,
		/// hidden forms): left to the display, they made every later search of its windows slower.</summary>
		private void DestroyWindows()
		{
			domain.DoCallBack(RecordClient);
			var client = (long)domain.GetData("client");
			var display = client == 0 ? IntPtr.Zero : XOpenDisplay(IntPtr.Zero);
			if (display == IntPtr.Zero)
				return;
			IntPtr root, parent, children;
			int count;
			XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
			for (var i = 0; i < count; i++)
				// the X server gives each connection (each program's domain) its own range of window ids
				if (Marshal.ReadInt64(children, i * 8) >> 21 == client)
					XDestroyWindow(display, Marshal.ReadIntPtr(children, i * 8));
			if (children != IntPtr.Zero)
				XFree(children);
			XCloseDisplay(display);
		}

		private static void RecordClient()
		{
			var fosterParent = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("FosterParent", BindingFlags.Static | BindingFlags.NonPublic);
			AppDomain.CurrentDomain.SetData("client", ((IntPtr)fosterParent.GetValue(null)).ToInt64() >> 21);
		}

		[DllImport("libX11")]
		private static extern IntPtr XOpenDisplay(IntPtr name);

		[DllImport("libX11")]
		private static extern IntPtr XDefaultRootWindow(IntPtr display);

		[DllImport("libX11")]
		private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

		[DllImport("libX11")]
		private static extern int XDestroyWindow(IntPtr display, IntPtr window);

		[DllImport("libX11")]
		private static extern int XFree(IntPtr data);

		[DllImport("libX11")]
		private static extern int XCloseDisplay(IntPtr display);

		public void Dispose()
		{
			Environment.CurrentDirectory = directory;
			// The domain is left loaded: the programs leave background threads (pipe server, timers) that would block its
			// unloading; the test process ends them.
			// A client's url pipe server still waiting for a connection when its program ended is woken, so its aborted
			// thread ends instead of taking the next program's urls.
			using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", Allalio.Bf.Client.App.UrlHandlers.BfcUrlPrtocolServer.PipeName, System.IO.Pipes.PipeDirection.Out))
				try { pipe.Connect(100); } catch (TimeoutException) { } catch (IOException) { }
			DestroyWindows();
			try
			{
				// a restart's folders belong to the first run
				if (ownsFolder)
					Directory.Delete(folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
