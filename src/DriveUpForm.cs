/*
 * Lets the user pick one of five fixed wait times in minutes. Each button's click handler stores
 * its value in minutes, and each button also carries DialogResult.OK, so when the form is shown as
 * a dialog one click both records the choice and ends the dialog, after which the caller reads
 * Minutes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TaxiTerminal
{
	public class DriveUpForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button fiveMinBtn;
		private System.Windows.Forms.Button tenMinBtn;
		private System.Windows.Forms.Button fifteenMinBtn;
		private System.Windows.Forms.Button twentyMinBtn;
		private System.Windows.Forms.Button thirtyMinBtn;

		public DriveUpForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Starts at 5, so Minutes returns 5 if the form ends without any button click.
		/// </summary>
		private int minutes = 5;
		public int Minutes
		{
			get { return this.minutes; }
		}
		
		private void fiveMinBtn_Click(object sender, EventArgs e)
		{
			minutes = 5;
		}
		
		private void tenMinBtn_Click(object sender, EventArgs e)
		{
			minutes = 10;
		}
		
		private void fifteenMinBtn_Click(object sender, EventArgs e)
		{
			minutes = 15;
		}
		
		private void twentyMinBtn_Click(object sender, EventArgs e)
		{
			minutes = 20;
		}
		
		private void thirtyMinBtn_Click(object sender, EventArgs e)
		{
			minutes = 30;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.fiveMinBtn = new System.Windows.Forms.Button();
			this.tenMinBtn = new System.Windows.Forms.Button();
			this.fifteenMinBtn = new System.Windows.Forms.Button();
			this.twentyMinBtn = new System.Windows.Forms.Button();
			this.thirtyMinBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// fiveMinBtn
			// 
			this.fiveMinBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.fiveMinBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fiveMinBtn.Location = new System.Drawing.Point(3, 3);
			this.fiveMinBtn.Name = "fiveMinBtn";
			this.fiveMinBtn.Size = new System.Drawing.Size(234, 40);
			this.fiveMinBtn.TabIndex = 0;
			this.fiveMinBtn.Text = "5 минут";
			this.fiveMinBtn.Click += new System.EventHandler(this.fiveMinBtn_Click);
			// 
			// tenMinBtn
			// 
			this.tenMinBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tenMinBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.tenMinBtn.Location = new System.Drawing.Point(3, 49);
			this.tenMinBtn.Name = "tenMinBtn";
			this.tenMinBtn.Size = new System.Drawing.Size(234, 40);
			this.tenMinBtn.TabIndex = 1;
			this.tenMinBtn.Text = "10 минут";
			this.tenMinBtn.Click += new System.EventHandler(this.tenMinBtn_Click);
			// 
			// fifteenMinBtn
			// 
			this.fifteenMinBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.fifteenMinBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fifteenMinBtn.Location = new System.Drawing.Point(3, 95);
			this.fifteenMinBtn.Name = "fifteenMinBtn";
			this.fifteenMinBtn.Size = new System.Drawing.Size(234, 40);
			this.fifteenMinBtn.TabIndex = 2;
			this.fifteenMinBtn.Text = "15 минут";
			this.fifteenMinBtn.Click += new System.EventHandler(this.fifteenMinBtn_Click);
			// 
			// twentyMinBtn
			// 
			this.twentyMinBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.twentyMinBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.twentyMinBtn.Location = new System.Drawing.Point(3, 141);
			this.twentyMinBtn.Name = "twentyMinBtn";
			this.twentyMinBtn.Size = new System.Drawing.Size(234, 40);
			this.twentyMinBtn.TabIndex = 3;
			this.twentyMinBtn.Text = "20 минут";
			this.twentyMinBtn.Click += new System.EventHandler(this.twentyMinBtn_Click);
			// 
			// thirtyMinBtn
			// 
			this.thirtyMinBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.thirtyMinBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.thirtyMinBtn.Location = new System.Drawing.Point(3, 187);
			this.thirtyMinBtn.Name = "thirtyMinBtn";
			this.thirtyMinBtn.Size = new System.Drawing.Size(234, 40);
			this.thirtyMinBtn.TabIndex = 4;
			this.thirtyMinBtn.Text = "30 минут";
			this.thirtyMinBtn.Click += new System.EventHandler(this.thirtyMinBtn_Click);
			// 
			// DriveUpForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.thirtyMinBtn);
			this.Controls.Add(this.twentyMinBtn);
			this.Controls.Add(this.fifteenMinBtn);
			this.Controls.Add(this.tenMinBtn);
			this.Controls.Add(this.fiveMinBtn);
			this.Name = "DriveUpForm";
			this.Text = "Подъеду через";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
	}
}
