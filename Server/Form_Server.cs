using System.Windows.Forms;

namespace Server
{
	 /// <summary>
	 /// The server's main window. Closing it ends Application.Run, and with it the program and
	 /// both servers.
	 /// </summary>
	 public class Form_Server : Form
	{
		private void InitializeComponent()
		{
		    this.SuspendLayout();
		    this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.ClientSize = new System.Drawing.Size(282, 120);
		    this.Name = "Form_Server";
		    this.Text = "服务器";
		    this.ResumeLayout(false);
		}

		public Form_Server()
		{
		    InitializeComponent();
		}
	}
}
