/*
 * Builds a fixed-size, screen-centred dialog titled Donations whose only content is a label asking
 * the user to consider a donation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GreenScreen
{
	/// <summary>
	/// Donations window, opened from the tray menu and from the donate picture of the settings
	/// window.
	/// </summary>
	public class Donate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblDonate;

		public Donate()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblDonate = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblDonate
			// 
			this.lblDonate.Location = new System.Drawing.Point(8, 8);
			this.lblDonate.Name = "lblDonate";
			this.lblDonate.Size = new System.Drawing.Size(272, 48);
			this.lblDonate.TabIndex = 0;
			this.lblDonate.Text = "If GreenScreen is useful to you, please consider a donation to support its development.";
			// 
			// Donate
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(288, 64);
			this.Controls.Add(this.lblDonate);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Donate";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Donations";
			this.ResumeLayout(false);

		}
	}
}
