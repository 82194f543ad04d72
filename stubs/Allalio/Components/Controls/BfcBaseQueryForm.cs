// Stand-in for the maker's framework: the base of the small query dialogs (a layout with the caller's editors above
// OK / Cancel buttons; OK is enabled while OkEnabled holds and closes the dialog when DoValidate holds).
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using Allalio.Bf.Client.Configuration;
using Allalio.Components;

namespace Allalio.Bf.Client.Forms
{
	public class BfcBaseQueryForm : XtraForm
	{
		protected LayoutControl layoutControl1;
		protected LayoutControlGroup layoutControlGroup1;
		protected LayoutControlGroup mainControlGroup;
		protected LayoutControlGroup buttonControlGroup;
		protected SimpleButton button_Ok;
		protected SimpleButton button_Cancel;
		protected LayoutControlItem layoutControlItem1;
		protected LayoutControlItem layoutControlItem2;
		protected EmptySpaceItem emptySpaceItem1;
		private IBfcLocalApplicationSettingsProvider applicationConfiguration;

		public BfcBaseQueryForm()
		{
			layoutControl1 = new LayoutControl { Name = "layoutControl1", Dock = DockStyle.Fill };
			layoutControlGroup1 = layoutControl1.Root;
			layoutControlGroup1.Name = "layoutControlGroup1";
			mainControlGroup = new LayoutControlGroup { Name = "mainControlGroup", Text = string.Empty, TextVisible = false };
			buttonControlGroup = new LayoutControlGroup { Name = "buttonControlGroup", Text = string.Empty, TextVisible = false };
			button_Ok = new SimpleButton { Name = "button_Ok", Text = "Ok" };
			button_Cancel = new SimpleButton { Name = "button_Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			layoutControl1.Controls.Add(button_Ok);
			layoutControl1.Controls.Add(button_Cancel);
			emptySpaceItem1 = new EmptySpaceItem { Name = "emptySpaceItem1" };
			layoutControlItem1 = new LayoutControlItem { Name = "layoutControlItem1", Control = button_Ok, TextVisible = false };
			layoutControlItem2 = new LayoutControlItem { Name = "layoutControlItem2", Control = button_Cancel, TextVisible = false };
			buttonControlGroup.Items.Add(emptySpaceItem1);
			buttonControlGroup.Items.Add(layoutControlItem1);
			buttonControlGroup.Items.Add(layoutControlItem2);
			layoutControlGroup1.Items.Add(mainControlGroup);
			layoutControlGroup1.Items.Add(buttonControlGroup);
			Controls.Add(layoutControl1);
			AcceptButton = button_Ok;
			CancelButton = button_Cancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = AllalioAppKernel.BaseCaption;
			button_Ok.Click += (s, e) =>
			{
				if (OkEnabled() && DoValidate())
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			};
			Application.Idle += OnIdle;
		}

		/// <summary>The local application settings (from the kernel unless set).</summary>
		public IBfcLocalApplicationSettingsProvider ApplicationConfiguration
		{
			get { return applicationConfiguration ?? (applicationConfiguration = AllalioAppKernel.Kernel.Get<IBfcLocalApplicationSettingsProvider>()); }
			set { applicationConfiguration = value; }
		}

		/// <summary>Whether OK may be pressed now.</summary>
		protected virtual bool OkEnabled()
		{
			return true;
		}

		/// <summary>Checks the input when OK is pressed; false keeps the dialog open.</summary>
		protected virtual bool DoValidate()
		{
			return true;
		}

		private void OnIdle(object sender, EventArgs e)
		{
			if (!IsDisposed && Visible)
				button_Ok.Enabled = OkEnabled();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Application.Idle -= OnIdle;
			base.Dispose(disposing);
		}
	}

	/// <summary>Reading and checking editor values in the query dialogs.</summary>
	public static class BfcQueryFormEditExtensions
	{
		/// <summary>True when the editor's value converts to T and passes the check.</summary>
		public static bool CheckValue<T>(this BaseEdit edit, Func<T, bool> check)
		{
			T value;
			return TryGet(edit, out value) && check(value);
		}

		/// <summary>Like CheckValue; on failure the editor shows the message key as its error and gets the focus.</summary>
		public static bool CheckValue<T>(this BaseEdit edit, Func<T, bool> check, string errorKey)
		{
			bool ok = CheckValue(edit, check);
			edit.ErrorText = ok ? string.Empty : errorKey;
			if (!ok)
				edit.Focus();
			return ok;
		}

		/// <summary>Reads the editor's value into the variable when it converts to T.</summary>
		public static bool GetValue<T>(this BaseEdit edit, ref T value)
		{
			T result;
			if (!TryGet(edit, out result))
				return false;
			value = result;
			return true;
		}

		private static bool TryGet<T>(BaseEdit edit, out T value)
		{
			try
			{
				value = edit.EditValue.As<T>();
				return edit.EditValue != null || default(T) == null;
			}
			catch (Exception ex)
			{
				if (!(ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException))
					throw;
				value = default(T);
				return false;
			}
		}
	}
}
