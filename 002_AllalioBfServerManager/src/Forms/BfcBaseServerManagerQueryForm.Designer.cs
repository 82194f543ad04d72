namespace Allalio.Bf.ServerManager.Forms
{
	using System.ComponentModel;
	using System.Drawing.Imaging;
	using System.Windows.Forms;
	using DevExpress.XtraBars;
	using DevExpress.XtraBars.Docking;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using DevExpress.XtraEditors.DXErrorProvider;
	using DevExpress.XtraGrid;
	using DevExpress.XtraGrid.Columns;
	using DevExpress.XtraGrid.Views.Grid;
	using DevExpress.XtraGrid.Views.Grid.ViewInfo;
	using DevExpress.XtraLayout;
	using Allalio.Bf.Client.Forms;

	public class BfcBaseServerManagerQueryForm : BfcBaseQueryForm
	{
		private void InitializeComponent()
		{
			( ( System.ComponentModel.ISupportInitialize )( this.emptySpaceItem1 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem1 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem2 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControl1 ) ).BeginInit();
			this.layoutControl1.SuspendLayout();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlGroup1 ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.buttonControlGroup ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.mainControlGroup ) ).BeginInit();
			this.SuspendLayout();
			// 
			// layoutControl1
			// 
			this.layoutControl1.Controls.SetChildIndex( this.button_Ok, 0 );
			this.layoutControl1.Controls.SetChildIndex( this.button_Cancel, 0 );
			// 
			// layoutControlGroup1
			// 
			this.layoutControlGroup1.OptionsItemText.TextToControlDistance = 8;
			// 
			// mainControlGroup
			// 
			this.mainControlGroup.OptionsItemText.TextToControlDistance = 8;
			// 
			// BfcBaseServerManagerQueryForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.ClientSize = new System.Drawing.Size( 344, 170 );
			this.Name = "BfcBaseServerManagerQueryForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			( ( System.ComponentModel.ISupportInitialize )( this.emptySpaceItem1 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem1 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlItem2 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControl1 ) ).EndInit();
			this.layoutControl1.ResumeLayout( false );
			( ( System.ComponentModel.ISupportInitialize )( this.layoutControlGroup1 ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.buttonControlGroup ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.mainControlGroup ) ).EndInit();
			this.ResumeLayout( false );
		}
	}
}
