/*
 * Logs the typed ID on in two steps: first to the message server on port 2000, through the engine
 * and handler the caller passes in, then to the multimedia server on port 2400, both at the
 * ServerIP app setting. A failure at either step shows a message and keeps the window open.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using ESPlus.Rapid;
using OMCS.Passive;

namespace Client
{
	 /// <summary>
	 /// Login window. Logs the user on to the message server and the multimedia server; on
	 /// success SelfUserID is set and the window closes with DialogResult.OK.
	 /// </summary>
	 public class Form_Login : Form
	{
		private Label label1;
		private TextBox textBox_UserID;
		private Button button_Login;

        IRapidPassiveEngine clientEngine;
        ClientHandler clientHandler;

        public string SelfUserID { get; private set; }

		private void InitializeComponent()
		{
		    this.label1 = new System.Windows.Forms.Label();
		    this.textBox_UserID = new System.Windows.Forms.TextBox();
		    this.button_Login = new System.Windows.Forms.Button();
		    this.SuspendLayout();
		    this.label1.AutoSize = true;
		    this.label1.Location = new System.Drawing.Point(12, 20);
		    this.label1.Name = "label1";
		    this.label1.Text = "用户ID：";
		    this.textBox_UserID.Location = new System.Drawing.Point(80, 16);
		    this.textBox_UserID.Name = "textBox_UserID";
		    this.textBox_UserID.Size = new System.Drawing.Size(120, 25);
		    this.textBox_UserID.TabIndex = 0;
		    this.button_Login.Location = new System.Drawing.Point(125, 52);
		    this.button_Login.Name = "button_Login";
		    this.button_Login.Size = new System.Drawing.Size(75, 23);
		    this.button_Login.TabIndex = 1;
		    this.button_Login.Text = "登录";
		    this.button_Login.Click += new System.EventHandler(this.button_Login_Click);
		    this.AcceptButton = this.button_Login;
		    this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.ClientSize = new System.Drawing.Size(215, 88);
		    this.Controls.Add(this.button_Login);
		    this.Controls.Add(this.textBox_UserID);
		    this.Controls.Add(this.label1);
		    this.Name = "Form_Login";
		    this.Text = "登录";
		    this.ResumeLayout(false);
		    this.PerformLayout();
		}

		public Form_Login(IRapidPassiveEngine _clientEngine, ClientHandler _clientHandler)
		{
            clientEngine = _clientEngine;
            clientHandler = _clientHandler;

		    InitializeComponent();
		}

        private void button_Login_Click(object sender, EventArgs e)
        {
            string userID = this.textBox_UserID.Text;
            // A missing ServerIP key gives null here.
            string serverIP = ConfigurationManager.AppSettings["ServerIP"];
            try
            {
                LogonResult result = clientEngine.Initialize(userID, serverIP, 2000, clientHandler);
                if (result != LogonResult.Succeed)
                {
                    MessageBox.Show("登录失败：" + result);
                    return;
                }
                MultimediaManagerFactory.GetSingleton().Initialize(userID, serverIP, 2400);
            }
            catch (Exception ee)
            {
                MessageBox.Show("无法连接服务器：" + ee.Message);
                return;
            }
            // This line is reached only when both logons succeed, so callers can treat a set
            // SelfUserID as a full logon.
            SelfUserID = userID;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
	}
}
