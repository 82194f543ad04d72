namespace Allalio.Bf.ServerManager.Forms
{
	partial class BfcQueryDatabaseNameForm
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
			this.nameEdit = new DevExpress.XtraEditors.TextEdit();
			this.itemDatabaseName = new DevExpress.XtraLayout.LayoutControlItem();
			( ( System.ComponentModel.ISupportInitialize )( this.emptySpaceItem1 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem1 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem2 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControl1 ) ).BeginInit();
			this.layoutControl1.SuspendLayout();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlGroup1 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.buttonControlGroup ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.mainControlGroup ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.nameEdit.Properties ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.itemDatabaseName ) ).BeginInit();
			this.SuspendLayout();
			// 
			// button_Cancel
			// 
			this.button_Cancel.Location = new System.Drawing.Point( 244, 60 );
			// 
			// button_Ok
			// 
			this.button_Ok.Location = new System.Drawing.Point( 134, 60 );
			// 
			// emptySpaceItem1
			// 
			this.emptySpaceItem1.Size = new System.Drawing.Size( 120, 51 );
			// 
			// layoutControlItem1
			// 
			this.layoutControlItem1.Location = new System.Drawing.Point( 120, 0 );
			this.layoutControlItem1.Size = new System.Drawing.Size( 110, 51 );
			// 
			// layoutControlItem2
			// 
			this.layoutControlItem2.Location = new System.Drawing.Point( 230, 0 );
			this.layoutControlItem2.Size = new System.Drawing.Size( 110, 51 );
			// 
			// layoutControl1
			// 
			this.layoutControl1.Controls.Add( this.nameEdit );
			this.layoutControl1.Size = new System.Drawing.Size( 356, 113 );
			this.layoutControl1.Controls.SetChildIndex( this.nameEdit, 0 );
			this.layoutControl1.Controls.SetChildIndex( this.button_Ok, 0 );
			this.layoutControl1.Controls.SetChildIndex( this.button_Cancel, 0 );
			// 
			// layoutControlGroup1
			// 
			this.layoutControlGroup1.OptionsItemText.TextToControlDistance = 8;
			this.layoutControlGroup1.Size = new System.Drawing.Size( 356, 113 );
			// 
			// buttonControlGroup
			// 
			this.buttonControlGroup.Location = new System.Drawing.Point( 0, 46 );
			this.buttonControlGroup.Size = new System.Drawing.Size( 340, 51 );
			// 
			// mainControlGroup
			// 
			this.mainControlGroup.Items.AddRange( new DevExpress.XtraLayout.BaseLayoutItem[] {
			this.itemDatabaseName} );
			this.mainControlGroup.OptionsItemText.TextToControlDistance = 8;
			this.mainControlGroup.Size = new System.Drawing.Size( 340, 46 );
			// 
			// nameEdit
			// 
			this.nameEdit.Location = new System.Drawing.Point( 102, 21 );
			this.nameEdit.Name = "nameEdit";
			this.nameEdit.Size = new System.Drawing.Size( 233, 20 );
			this.nameEdit.StyleController = this.layoutControl1;
			this.nameEdit.TabIndex = 8;
			// 
			// itemDatabaseName
			// 
			this.itemDatabaseName.Control = this.nameEdit;
			this.itemDatabaseName.CustomizationFormText = "DatabaseName";
			this.itemDatabaseName.Location = new System.Drawing.Point( 0, 0 );
			this.itemDatabaseName.Name = "itemDatabaseName";
			this.itemDatabaseName.Size = new System.Drawing.Size( 326, 32 );
			this.itemDatabaseName.Spacing = new DevExpress.XtraLayout.Utils.Padding( 4, 4, 4, 4 );
			this.itemDatabaseName.Text = "DatabaseName";
			this.itemDatabaseName.TextSize = new System.Drawing.Size( 73, 13 );
			// 
			// BfcQueryDatabaseNameForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.ClientSize = new System.Drawing.Size( 356, 113 );
			this.Name = "BfcQueryDatabaseNameForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			( ( System.ComponentModel.ISupportInitialize )( this.emptySpaceItem1 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem1 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem2 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControl1 ) ).EndInit();
			this.layoutControl1.ResumeLayout( false );
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlGroup1 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.buttonControlGroup ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.mainControlGroup ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.nameEdit.Properties ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.itemDatabaseName ) ).EndInit();
			this.ResumeLayout( false );		
		}

		#endregion
		private DevExpress.XtraEditors.TextEdit nameEdit;
		private DevExpress.XtraLayout.LayoutControlItem itemDatabaseName;
	}
}
