/*
 * Modal dialog that collects a license key of up to 60 characters. The caller shows it, checks for
 * DialogResult.OK, and only then reads LicenseKey, which returns the text field contents.
 */
namespace Allalio.Bf.ServerManager.Mvc.LicenseKeyView
{
	using System;
	using System.Windows.Forms;
	using DevExpress.XtraEditors;

	public class BfcLicenseFormAddKey : XtraForm
	{
		public BfcLicenseFormAddKey()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
				this.components.Dispose();

			base.Dispose(disposing);
		}

		#region Windows Code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BfcLicenseFormAddKey));
			this.buttonAddKey = new DevExpress.XtraEditors.SimpleButton();
			this.textLicenseKey = new DevExpress.XtraEditors.TextEdit();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
			((System.ComponentModel.ISupportInitialize)(this.textLicenseKey.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonAddKey
			// 
			this.buttonAddKey.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonAddKey.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonAddKey.Location = new System.Drawing.Point(307, 65);
			this.buttonAddKey.Name = "buttonAddKey";
			this.buttonAddKey.Size = new System.Drawing.Size(75, 23);
			this.buttonAddKey.TabIndex = 1;
			this.buttonAddKey.Text = "Add";
			this.buttonAddKey.Click += new System.EventHandler(this.buttonAddKey_Click);
			// 
			// textLicenseKey
			// 
			this.textLicenseKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textLicenseKey.EditValue = "";
			this.textLicenseKey.Location = new System.Drawing.Point(12, 31);
			this.textLicenseKey.Name = "textLicenseKey";
			this.textLicenseKey.Properties.MaxLength = 60;
			this.textLicenseKey.Size = new System.Drawing.Size(451, 20);
			this.textLicenseKey.TabIndex = 0;
			// 
			// labelControl1
			// 
			this.labelControl1.Location = new System.Drawing.Point(12, 12);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(174, 13);
			this.labelControl1.TabIndex = 2;
			this.labelControl1.Text = "Add license code to text field below:";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(388, 65);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// BfcLicenseFormAddKey
			// 
			this.AcceptButton = this.buttonAddKey;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(475, 100);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelControl1);
			this.Controls.Add(this.textLicenseKey);
			this.Controls.Add(this.buttonAddKey);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BfcLicenseFormAddKey";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add license key";
			((System.ComponentModel.ISupportInitialize)(this.textLicenseKey.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// Returns the text exactly as typed, without trimming. It can be empty, because nothing
		/// here checks the input before Add closes the dialog.
		/// </summary>
		public string LicenseKey
		{
			get { return this.textLicenseKey.Text; }
		}

		#region Event Methods

		void buttonAddKey_Click(object sender, EventArgs e)
		{
			// Setting the form's result closes the modal dialog with OK. Pressing Enter reaches
			// this handler too, because Add is the form's AcceptButton.
			DialogResult = DialogResult.OK;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private SimpleButton buttonAddKey;
		private TextEdit textLicenseKey;
		private LabelControl labelControl1;
		private SimpleButton buttonCancel;

		#endregion
	}
}
