namespace Allalio.Bf.ServerManager.Forms
{
	partial class BfcQueryServerAddress
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.portEdit = new DevExpress.XtraEditors.SpinEdit();
			this.itemPort = new DevExpress.XtraLayout.LayoutControlItem();
			this.hostEdit = new DevExpress.XtraEditors.ComboBoxEdit();
			this.itemHost = new DevExpress.XtraLayout.LayoutControlItem();
			( ( System.ComponentModel.ISupportInitialize )( this.emptySpaceItem1 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem1 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem2 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControl1 ) ).BeginInit();
			this.layoutControl1.SuspendLayout();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlGroup1 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.buttonControlGroup ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.mainControlGroup ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.portEdit.Properties ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.itemPort ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.hostEdit.Properties ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.itemHost ) ).BeginInit();
			this.SuspendLayout();
			// 
			// button_Cancel
			// 
			this.button_Cancel.Location = new System.Drawing.Point( 226, 92 );
			// 
			// button_Ok
			// 
			this.button_Ok.Location = new System.Drawing.Point( 116, 92 );
			// 
			// emptySpaceItem1
			// 
			this.emptySpaceItem1.Size = new System.Drawing.Size( 102, 49 );
			// 
			// layoutControlItem1
			// 
			this.layoutControlItem1.Location = new System.Drawing.Point( 102, 0 );
			this.layoutControlItem1.Size = new System.Drawing.Size( 110, 49 );
			// 
			// layoutControlItem2
			// 
			this.layoutControlItem2.Location = new System.Drawing.Point( 212, 0 );
			this.layoutControlItem2.Size = new System.Drawing.Size( 110, 49 );
			// 
			// layoutControl1
			// 
			this.layoutControl1.Controls.Add( this.hostEdit );
			this.layoutControl1.Controls.Add( this.portEdit );
			this.layoutControl1.Size = new System.Drawing.Size( 338, 143 );
			this.layoutControl1.Controls.SetChildIndex( this.portEdit, 0 );
			this.layoutControl1.Controls.SetChildIndex( this.hostEdit, 0 );
			this.layoutControl1.Controls.SetChildIndex( this.button_Ok, 0 );
			this.layoutControl1.Controls.SetChildIndex( this.button_Cancel, 0 );
			// 
			// layoutControlGroup1
			// 
			this.layoutControlGroup1.OptionsItemText.TextToControlDistance = 8;
			this.layoutControlGroup1.Size = new System.Drawing.Size( 338, 143 );
			// 
			// buttonControlGroup
			// 
			this.buttonControlGroup.Location = new System.Drawing.Point( 0, 78 );
			this.buttonControlGroup.Size = new System.Drawing.Size( 322, 49 );
			// 
			// mainControlGroup
			// 
			this.mainControlGroup.Items.AddRange( new DevExpress.XtraLayout.BaseLayoutItem[] {
			this.itemHost,
			this.itemPort} );
			this.mainControlGroup.OptionsItemText.TextToControlDistance = 8;
			this.mainControlGroup.Size = new System.Drawing.Size( 322, 78 );
			// 
			// portEdit
			// 
			this.portEdit.Location = new System.Drawing.Point( 51, 53 );
			this.portEdit.Name = "portEdit";
			this.portEdit.Size = new System.Drawing.Size( 266, 20 );
			this.portEdit.StyleController = this.layoutControl1;
			this.portEdit.TabIndex = 8;
			this.portEdit.Properties.MinValue = 1;
			this.portEdit.Properties.MaxValue = 65535;
			// 
			// itemPort
			// 
			this.itemPort.Control = this.portEdit;
			this.itemPort.CustomizationFormText = "layoutControlItem3";
			this.itemPort.Location = new System.Drawing.Point( 0, 32 );
			this.itemPort.Name = "itemPort";
			this.itemPort.Size = new System.Drawing.Size( 308, 32 );
			this.itemPort.Spacing = new DevExpress.XtraLayout.Utils.Padding( 4, 4, 4, 4 );
			this.itemPort.Text = "Port";
			this.itemPort.TextSize = new System.Drawing.Size( 22, 13 );
			// 
			// hostEdit
			// 
			this.hostEdit.Location = new System.Drawing.Point( 51, 21 );
			this.hostEdit.Name = "hostEdit";
			this.hostEdit.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
			new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo )} );
			this.hostEdit.Size = new System.Drawing.Size( 266, 20 );
			this.hostEdit.StyleController = this.layoutControl1;
			this.hostEdit.TabIndex = 9;
			this.hostEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler( this.hostEdit_EditValueChanging );
			// 
			// itemHost
			// 
			this.itemHost.Control = this.hostEdit;
			this.itemHost.CustomizationFormText = "layoutControlItem4";
			this.itemHost.Location = new System.Drawing.Point( 0, 0 );
			this.itemHost.Name = "itemHost";
			this.itemHost.Size = new System.Drawing.Size( 308, 32 );
			this.itemHost.Spacing = new DevExpress.XtraLayout.Utils.Padding( 4, 4, 4, 4 );
			this.itemHost.Text = "Host";
			this.itemHost.TextSize = new System.Drawing.Size( 22, 13 );
			// 
			// BfcQueryServerAddress
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.ClientSize = new System.Drawing.Size( 338, 143 );
			this.Name = "BfcQueryServerAddress";
			( ( System.ComponentModel.ISupportInitialize )( this.emptySpaceItem1 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem1 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem2 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControl1 ) ).EndInit();
			this.layoutControl1.ResumeLayout( false );
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlGroup1 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.buttonControlGroup ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.mainControlGroup ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.portEdit.Properties ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.itemPort ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.hostEdit.Properties ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.itemHost ) ).EndInit();
			this.ResumeLayout( false );

		}

		#endregion
		private DevExpress.XtraEditors.SpinEdit portEdit;
		private DevExpress.XtraLayout.LayoutControlItem itemPort;
		private DevExpress.XtraEditors.ComboBoxEdit hostEdit;
	    private DevExpress.XtraLayout.LayoutControlItem itemHost;
	}
}
