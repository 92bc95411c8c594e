using System;
using System.Drawing;
using System.Windows.Forms;

namespace Text2Video
{
	public class About : System.Windows.Forms.Form
	{
	  private System.Windows.Forms.Label nameLabel;
	  private System.Windows.Forms.Button okButton;
	  private System.ComponentModel.Container components = null;

		public About()
		{
		  InitializeComponent();
		  // The label takes the assembly version at run time, so it changes with each build's
		  // version stamp rather than being set in the designer.
		  nameLabel.Text = "Text2Video " + typeof(About).Assembly.GetName().Version;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
      this.nameLabel = new System.Windows.Forms.Label();
      this.okButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // nameLabel
      // 
      this.nameLabel.Location = new System.Drawing.Point(8, 16);
      this.nameLabel.Name = "nameLabel";
      this.nameLabel.Size = new System.Drawing.Size(264, 24);
      this.nameLabel.TabIndex = 0;
      this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // okButton
      // 
      this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.okButton.Location = new System.Drawing.Point(104, 56);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(72, 23);
      this.okButton.TabIndex = 1;
      this.okButton.Text = "OK";
      // 
      // About
      // 
      this.AcceptButton = this.okButton;
      this.ClientSize = new System.Drawing.Size(280, 92);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.nameLabel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "About";
      this.Text = "About Text2Video";
      this.ResumeLayout(false);

    }
		#endregion
	}
}
