/*
 * Shows a modal sign-in dialog that lists users by name and returns the Guid of the chosen user,
 * or Guid.Empty. Show builds the form, waits for it to close and then disposes it. The constructor
 * keeps the caller's password checker and fills the user list. When the dialog is closed with OK,
 * the FormClosing handler first runs the validation provider and then the checker. If either one
 * fails, the close is cancelled and the dialog stays open, so OK yields a user only once the
 * password is accepted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraLayout.Utils;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;

namespace Allalio.Bf.Client.App.Forms
{
	public class BfcLogOnForm : DevExpress.XtraEditors.XtraForm
	{
		/// <summary>
		/// Called with the selected user id and the typed password; a false result blocks closing
		/// with OK.
		/// </summary>
		private Func<Guid, string, bool> passwordChecker;

		private IContainer components;

		private DevExpress.XtraLayout.LayoutControl layoutControl;

		private SimpleButton bOk;

		private SimpleButton bCancel;

		private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;

		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem_bCancel;

		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem_bOk;

		private TextEdit ePassword;

		private ImageComboBoxEdit eUser;

		private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;

		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem_User;

		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem_Password;

		private DXValidationProvider dxValidationProvider;

		#region Constructors (1) 

		/// <summary>
		/// Конструктор.
		/// </summary>
		private BfcLogOnForm(Dictionary<Guid, string> users, Func<Guid, string, bool> passwordChecker)
		{
			if (users == null)
				throw new ArgumentNullException("users", "users is null.");
			if (passwordChecker == null)
				throw new ArgumentNullException("passwordChecker", "passwordChecker is null.");

			this.passwordChecker = passwordChecker;

			// Must run before FillUsersList, because eUser is created here.
			InitializeComponent();
			FillUsersList(users);
		}

		#endregion Constructors 

		#region Methods (3) 

		// Private Methods (2) 

		private void FillUsersList(Dictionary<Guid, string> users)
		{
			this.eUser.Properties.Items.Clear();
			foreach (KeyValuePair<Guid, string> kvp in users)
			{
				// Each item shows the name and carries the Guid as its value, which is why
				// GetSelectedId can cast EditValue straight to Guid.
				this.eUser.Properties.Items.Add(new ImageComboBoxItem(kvp.Value, kvp.Key));
			}
		}

		private Guid GetSelectedId()
		{
			// With nothing selected, this returns Guid.Empty, the same value Show returns on
			// cancel.
			return (eUser.EditValue == null) ? Guid.Empty : (Guid)eUser.EditValue;
		}

		// Internal Methods (1) 

		internal static Guid Show(Dictionary<Guid, string> users, Func<Guid, string, bool> passwordChecker)
		{
			using (BfcLogOnForm form = new BfcLogOnForm(users, passwordChecker))
			{
				// Any result other than OK, such as Cancel, Escape or the window's close box,
				// gives Guid.Empty.
				return (form.ShowDialog() == System.Windows.Forms.DialogResult.OK) ? form.GetSelectedId() : Guid.Empty;
			}
		}

		// Event Handlers (1) 

		private void FrmLogin_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only a close caused by the OK DialogResult (the Ok button or Enter through
			// AcceptButton) is checked; every other close passes unchecked.
			if (e.CloseReason == CloseReason.None &&
				this.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
				// Clears an earlier "Invalid password" message so it does not stay shown during
				// this attempt.
				this.ePassword.ErrorText = "";
				e.Cancel = !this.dxValidationProvider.Validate();


				// The checker runs only after validation passes; with no user selected it receives
				// Guid.Empty.
				if (!e.Cancel && !passwordChecker(GetSelectedId(), (string)ePassword.EditValue))
				{
					this.ePassword.ErrorText = "Invalid password";
					this.ePassword.Focus();
					e.Cancel = true;
				}
			}
		}

		#endregion Methods 










		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">Значение <see langword="true"/>, если управляемые ресурсы должны быть удалены; иначе <see langword="false"/>.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Код конструктора форм

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BfcLogOnForm));
			this.layoutControl = new DevExpress.XtraLayout.LayoutControl();
			this.ePassword = new DevExpress.XtraEditors.TextEdit();
			this.eUser = new DevExpress.XtraEditors.ImageComboBoxEdit();
			this.bOk = new DevExpress.XtraEditors.SimpleButton();
			this.bCancel = new DevExpress.XtraEditors.SimpleButton();
			this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
			this.layoutControlItem_bCancel = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem_bOk = new DevExpress.XtraLayout.LayoutControlItem();
			this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
			this.layoutControlItem_User = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem_Password = new DevExpress.XtraLayout.LayoutControlItem();
			this.dxValidationProvider = new DevExpress.XtraEditors.DXErrorProvider.DXValidationProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.layoutControl)).BeginInit();
			this.layoutControl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ePassword.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eUser.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem_bCancel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem_bOk)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem_User)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem_Password)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dxValidationProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// layoutControl
			// 
			this.layoutControl.Controls.Add(this.ePassword);
			this.layoutControl.Controls.Add(this.eUser);
			this.layoutControl.Controls.Add(this.bOk);
			this.layoutControl.Controls.Add(this.bCancel);
			this.layoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutControl.Location = new System.Drawing.Point(0, 0);
			this.layoutControl.Name = "layoutControl";
			this.layoutControl.Root = this.layoutControlGroup1;
			this.layoutControl.Size = new System.Drawing.Size(258, 109);
			this.layoutControl.TabIndex = 0;
			this.layoutControl.Text = "layoutControl1";
			// 
			// ePassword
			// 
			this.ePassword.EditValue = "";
			this.ePassword.Location = new System.Drawing.Point(62, 43);
			this.ePassword.Name = "ePassword";
			this.ePassword.Properties.PasswordChar = '*';
			this.ePassword.Size = new System.Drawing.Size(184, 20);
			this.ePassword.StyleController = this.layoutControl;
			this.ePassword.TabIndex = 7;
			// 
			// eUser
			// 
			this.eUser.Location = new System.Drawing.Point(62, 12);
			this.eUser.Name = "eUser";
			this.eUser.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.eUser.Size = new System.Drawing.Size(184, 20);
			this.eUser.StyleController = this.layoutControl;
			this.eUser.TabIndex = 6;
			// 
			// bOk
			// 
			this.bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOk.Location = new System.Drawing.Point(68, 74);
			this.bOk.Name = "bOk";
			this.bOk.Size = new System.Drawing.Size(87, 22);
			this.bOk.StyleController = this.layoutControl;
			this.bOk.TabIndex = 5;
			this.bOk.Text = "Ok";
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(159, 74);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(87, 22);
			this.bCancel.StyleController = this.layoutControl;
			this.bCancel.TabIndex = 4;
			this.bCancel.Text = "Cancel";
			// 
			// layoutControlGroup1
			// 
			this.layoutControlGroup1.CustomizationFormText = "layoutControlGroup1";
			this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
			this.layoutControlItem_bCancel,
            this.layoutControlItem_bOk,
            this.emptySpaceItem2,
            this.layoutControlItem_User,
            this.layoutControlItem_Password});
			this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
			this.layoutControlGroup1.Name = "layoutControlGroup1";
			this.layoutControlGroup1.Size = new System.Drawing.Size(258, 109);
			this.layoutControlGroup1.Text = "layoutControlGroup1";
			this.layoutControlGroup1.TextVisible = false;
			// 
			// layoutControlItem_bCancel
			// 
			this.layoutControlItem_bCancel.Control = this.bCancel;
			this.layoutControlItem_bCancel.CustomizationFormText = "ButtonCancel";
			this.layoutControlItem_bCancel.Location = new System.Drawing.Point(147, 62);
			this.layoutControlItem_bCancel.Name = "layoutControlItem_bCancel";
			this.layoutControlItem_bCancel.Size = new System.Drawing.Size(91, 27);
			this.layoutControlItem_bCancel.Text = "ButtonCancel";
			this.layoutControlItem_bCancel.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem_bCancel.TextToControlDistance = 0;
			this.layoutControlItem_bCancel.TextVisible = false;
			// 
			// layoutControlItem_bOk
			// 
			this.layoutControlItem_bOk.Control = this.bOk;
			this.layoutControlItem_bOk.CustomizationFormText = "ButtonOk";
			this.layoutControlItem_bOk.Location = new System.Drawing.Point(56, 62);
			this.layoutControlItem_bOk.Name = "layoutControlItem_bOk";
			this.layoutControlItem_bOk.Size = new System.Drawing.Size(91, 27);
			this.layoutControlItem_bOk.Text = "ButtonOk";
			this.layoutControlItem_bOk.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem_bOk.TextToControlDistance = 0;
			this.layoutControlItem_bOk.TextVisible = false;
			// 
			// emptySpaceItem2
			// 
			this.emptySpaceItem2.CustomizationFormText = "emptySpaceItem2";
			this.emptySpaceItem2.Location = new System.Drawing.Point(0, 62);
			this.emptySpaceItem2.Name = "emptySpaceItem2";
			this.emptySpaceItem2.Size = new System.Drawing.Size(56, 27);
			this.emptySpaceItem2.Text = "emptySpaceItem2";
			this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
			// 
			// layoutControlItem_User
			// 
			this.layoutControlItem_User.Control = this.eUser;
			this.layoutControlItem_User.CustomizationFormText = "User";
			this.layoutControlItem_User.Location = new System.Drawing.Point(0, 0);
			this.layoutControlItem_User.MaxSize = new System.Drawing.Size(0, 31);
			this.layoutControlItem_User.MinSize = new System.Drawing.Size(159, 31);
			this.layoutControlItem_User.Name = "layoutControlItem_User";
			this.layoutControlItem_User.Size = new System.Drawing.Size(238, 31);
			this.layoutControlItem_User.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
			this.layoutControlItem_User.Text = "User";
			this.layoutControlItem_User.TextSize = new System.Drawing.Size(46, 13);
			// 
			// layoutControlItem_Password
			// 
			this.layoutControlItem_Password.Control = this.ePassword;
			this.layoutControlItem_Password.CustomizationFormText = "Password";
			this.layoutControlItem_Password.Location = new System.Drawing.Point(0, 31);
			this.layoutControlItem_Password.MaxSize = new System.Drawing.Size(0, 31);
			this.layoutControlItem_Password.MinSize = new System.Drawing.Size(159, 31);
			this.layoutControlItem_Password.Name = "layoutControlItem_Password";
			this.layoutControlItem_Password.Size = new System.Drawing.Size(238, 31);
			this.layoutControlItem_Password.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
			this.layoutControlItem_Password.Text = "Password";
			this.layoutControlItem_Password.TextSize = new System.Drawing.Size(46, 13);
			// 
			// BfcLogOnForm
			// 
			this.AcceptButton = this.bOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(258, 109);
			this.Controls.Add(this.layoutControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BfcLogOnForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Authorization";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmLogin_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.layoutControl)).EndInit();
			this.layoutControl.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ePassword.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eUser.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem_bCancel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem_bOk)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem_User)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem_Password)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dxValidationProvider)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
