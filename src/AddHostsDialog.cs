/*
 * Modal dialog with one public text box for host names; OK and Cancel set its DialogResult, and
 * Enter and Escape press them.
 */
using System;
using System.Windows.Forms;

namespace wmpiconfig
{
public class AddHostsDialog : System.Windows.Forms.Form
{
	private System.Windows.Forms.Label label_Hosts;
	public System.Windows.Forms.TextBox textBox_Hosts;
	private System.Windows.Forms.Button button_OK;
	private System.Windows.Forms.Button button_Cancel;

	public AddHostsDialog()
	{
		InitializeComponent();
	}

	#region Windows Form Designer generated code
	private void InitializeComponent()
	{
		this.label_Hosts = new System.Windows.Forms.Label();
		this.textBox_Hosts = new System.Windows.Forms.TextBox();
		this.button_OK = new System.Windows.Forms.Button();
		this.button_Cancel = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// label_Hosts
		// 
		this.label_Hosts.Location = new System.Drawing.Point(12, 9);
		this.label_Hosts.Name = "label_Hosts";
		this.label_Hosts.Size = new System.Drawing.Size(320, 26);
		this.label_Hosts.TabIndex = 0;
		this.label_Hosts.Text = "Enter host names, separated by spaces, commas, semicolons or colons:";
		// 
		// textBox_Hosts
		// 
		this.textBox_Hosts.Location = new System.Drawing.Point(12, 38);
		this.textBox_Hosts.Name = "textBox_Hosts";
		this.textBox_Hosts.Size = new System.Drawing.Size(320, 20);
		this.textBox_Hosts.TabIndex = 1;
		// 
		// button_OK
		// 
		this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.button_OK.Location = new System.Drawing.Point(176, 70);
		this.button_OK.Name = "button_OK";
		this.button_OK.Size = new System.Drawing.Size(75, 23);
		this.button_OK.TabIndex = 2;
		this.button_OK.Text = "OK";
		this.button_OK.UseVisualStyleBackColor = true;
		// 
		// button_Cancel
		// 
		this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.button_Cancel.Location = new System.Drawing.Point(257, 70);
		this.button_Cancel.Name = "button_Cancel";
		this.button_Cancel.Size = new System.Drawing.Size(75, 23);
		this.button_Cancel.TabIndex = 3;
		this.button_Cancel.Text = "&Cancel";
		this.button_Cancel.UseVisualStyleBackColor = true;
		// 
		// AddHostsDialog
		// 
		this.AcceptButton = this.button_OK;
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.CancelButton = this.button_Cancel;
		this.ClientSize = new System.Drawing.Size(344, 105);
		this.Controls.Add(this.button_Cancel);
		this.Controls.Add(this.button_OK);
		this.Controls.Add(this.textBox_Hosts);
		this.Controls.Add(this.label_Hosts);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "AddHostsDialog";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Add Hosts";
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion
}
}
