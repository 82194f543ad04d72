// Stand-in for the maker's framework: the window functions of the operating system that the programs call,
// carried out through WinForms on the windows of this process (windows of other processes are not reachable).
using System;
using System.Windows.Forms;

namespace Allalio.Components.UsageMonitor
{
	public static class AllalioNativeConstants
	{
		public const int GWL_STYLE = -16;
		public const int WS_MINIMIZE = 0x20000000;
		public const int WS_VISIBLE = 0x10000000;
		public const int WS_MAXIMIZE = 0x01000000;
	}

	public static class AllalioNativeMethods
	{
		public const int GWL_STYLE = AllalioNativeConstants.GWL_STYLE;
		public const int WS_MINIMIZE = AllalioNativeConstants.WS_MINIMIZE;
		public const int WINDOW_SHOW_MODE_RESTORE = SW_.RESTORE;

		private static Control Find(IntPtr hWnd)
		{
			return hWnd == IntPtr.Zero ? null : Control.FromHandle(hWnd);
		}

		public static bool IsWindowVisible(IntPtr hWnd)
		{
			var control = Find(hWnd);
			return control != null && control.Visible;
		}

		/// <summary>Hides, shows, minimizes, maximizes or restores the window; returns whether it was visible before.</summary>
		public static bool ShowWindow(IntPtr hWnd, int command)
		{
			var control = Find(hWnd);
			if (control == null)
				return false;
			bool wasVisible = control.Visible;
			var form = control as Form;
			switch (command)
			{
				case SW_.HIDE:
					control.Hide();
					break;
				case SW_.MINIMIZE:
				case SW_.SHOWMINIMIZED:
					if (form != null) form.WindowState = FormWindowState.Minimized;
					control.Show();
					break;
				case SW_.SHOWMAXIMIZED:
					if (form != null) form.WindowState = FormWindowState.Maximized;
					control.Show();
					break;
				case SW_.RESTORE:
				case SW_.SHOWNORMAL:
					if (form != null && form.WindowState != FormWindowState.Normal) form.WindowState = FormWindowState.Normal;
					control.Show();
					break;
				default:
					control.Show();
					break;
			}
			return wasVisible;
		}

		public static bool SetForegroundWindow(int hWnd)
		{
			var form = Find(new IntPtr(hWnd)) as Form;
			if (form == null)
				return false;
			form.Activate();
			return true;
		}

		/// <summary>Activates the window; returns the handle of the window that was active before (or zero).</summary>
		public static int SetActiveWindow(int hWnd)
		{
			var form = Find(new IntPtr(hWnd)) as Form;
			if (form == null)
				return 0;
			var previous = Form.ActiveForm;
			form.Activate();
			return previous == null ? 0 : previous.Handle.ToInt32();
		}

		/// <summary>For GWL_STYLE: the visible / minimized / maximized style bits of the window; otherwise 0.</summary>
		public static int GetWindowLong(int hWnd, int index)
		{
			var control = Find(new IntPtr(hWnd));
			if (control == null || index != GWL_STYLE)
				return 0;
			int style = control.Visible ? AllalioNativeConstants.WS_VISIBLE : 0;
			var form = control as Form;
			if (form != null && form.WindowState == FormWindowState.Minimized)
				style |= AllalioNativeConstants.WS_MINIMIZE;
			if (form != null && form.WindowState == FormWindowState.Maximized)
				style |= AllalioNativeConstants.WS_MAXIMIZE;
			return style;
		}
	}
}

namespace Allalio.Components
{
	/// <summary>Show commands of AllalioNativeMethods.ShowWindow.</summary>
	public static class SW_
	{
		public const int HIDE = 0;
		public const int SHOWNORMAL = 1;
		public const int SHOWMINIMIZED = 2;
		public const int SHOWMAXIMIZED = 3;
		public const int SHOW = 5;
		public const int MINIMIZE = 6;
		public const int RESTORE = 9;
	}
}
