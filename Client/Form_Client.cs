/*
 * The chat window for one signed-in user. Send encodes the typed text as UTF-8 and sends it
 * through the passive engine's custom channel to the ID in the target box, then appends the text
 * to the output pane. Incoming chat is appended by ShowChatMsg, which ClientHandler calls on the
 * UI thread. The Video button opens a separate video window for the same target ID.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ESPlus.Rapid;
using ESBasic;
using Core;

namespace Client
{
	 public class Form_Client : Form
	{
		private Label label1;
		private TextBox textBox_TargetUserID;
		private Label label2;
		private RichTextBox richTextBox_Output;
		private TextBox textBox_Input;
		private Button button_Send;
		private Button button_Video;

        /// <summary>
        /// The constructor sets the engine and the user's own ID once. The form only reads them
        /// after that.
        /// </summary>
        IRapidPassiveEngine clientEngine; 
        string selfUserID;
        string targetUserID;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
		    this.label1 = new System.Windows.Forms.Label();
		    this.textBox_TargetUserID = new System.Windows.Forms.TextBox();
		    this.label2 = new System.Windows.Forms.Label();
		    this.richTextBox_Output = new System.Windows.Forms.RichTextBox();
		    this.textBox_Input = new System.Windows.Forms.TextBox();
		    this.button_Send = new System.Windows.Forms.Button();
		    this.button_Video = new System.Windows.Forms.Button();
		    this.SuspendLayout();
		    // 
		    // label1
		    // 
		    this.label1.AutoSize = true;
		    this.label1.Location = new System.Drawing.Point(8, 25);
		    this.label1.Name = "label1";
		    this.label1.Size = new System.Drawing.Size(68, 15);
		    this.label1.TabIndex = 0;
		    this.label1.Text = "向ID为：";
		    // 
		    // textBox_TargetUserID
		    // 
		    this.textBox_TargetUserID.Location = new System.Drawing.Point(72, 20);
		    this.textBox_TargetUserID.Name = "textBox_TargetUserID";
		    this.textBox_TargetUserID.Size = new System.Drawing.Size(72, 25);
		    this.textBox_TargetUserID.TabIndex = 1;
		    // 
		    // label2
		    // 
		    this.label2.AutoSize = true;
		    this.label2.Location = new System.Drawing.Point(149, 25);
		    this.label2.Name = "label2";
		    this.label2.Size = new System.Drawing.Size(127, 15);
		    this.label2.TabIndex = 2;
		    this.label2.Text = "的用户发起聊天！";
		    // 
		    // richTextBox_Output
		    // 
		    this.richTextBox_Output.Location = new System.Drawing.Point(13, 58);
		    this.richTextBox_Output.Name = "richTextBox_Output";
		    this.richTextBox_Output.Size = new System.Drawing.Size(257, 125);
		    this.richTextBox_Output.TabIndex = 3;
		    this.richTextBox_Output.Text = "";
		    // 
		    // textBox_Input
		    // 
		    this.textBox_Input.Location = new System.Drawing.Point(13, 190);
		    this.textBox_Input.Name = "textBox_Input";
		    this.textBox_Input.Size = new System.Drawing.Size(257, 25);
		    this.textBox_Input.TabIndex = 4;
		    // 
		    // button_Send
		    // 
		    this.button_Send.Location = new System.Drawing.Point(195, 222);
		    this.button_Send.Name = "button_Send";
		    this.button_Send.Size = new System.Drawing.Size(75, 23);
		    this.button_Send.TabIndex = 5;
		    this.button_Send.Text = "发送";
		    this.button_Send.UseVisualStyleBackColor = true;
		    this.button_Send.Click += new System.EventHandler(this.button_Send_Click);
		    // 
		    // button_Video
		    // 
		    this.button_Video.Location = new System.Drawing.Point(13, 222);
		    this.button_Video.Name = "button_Video";
		    this.button_Video.Size = new System.Drawing.Size(75, 23);
		    this.button_Video.TabIndex = 6;
		    this.button_Video.Text = "视频聊天";
		    this.button_Video.UseVisualStyleBackColor = true;
		    this.button_Video.Click += new System.EventHandler(this.button_Video_Click);
		    // 
		    // Form_Client
		    // 
		    this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.ClientSize = new System.Drawing.Size(282, 255);
		    this.Controls.Add(this.button_Video);
		    this.Controls.Add(this.button_Send);
		    this.Controls.Add(this.textBox_Input);
		    this.Controls.Add(this.richTextBox_Output);
		    this.Controls.Add(this.label2);
		    this.Controls.Add(this.textBox_TargetUserID);
		    this.Controls.Add(this.label1);
		    this.Name = "Form_Client";
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}
		private IContainer components = null;

		public Form_Client( IRapidPassiveEngine _clientEngine, string _selfUserID)
		{
            clientEngine = _clientEngine;
            selfUserID = _selfUserID;
            // InitializeComponent never assigns this.Text, so the title set here stays in place.
            this.Text = _selfUserID;

		    InitializeComponent();
		}

        private void button_Send_Click(object sender, EventArgs e)
        {
            // The target is read again on every click, so editing the box sends the next message
            // elsewhere. The text is used as it is.
            targetUserID = this.textBox_TargetUserID.Text;
            string msg = this.textBox_Input.Text;
            byte[] info = Encoding.UTF8.GetBytes(msg);
            // Chat is the only type ClientHandler shows. UTF-8 must match its decoding.
            clientEngine.CustomizeOutter.Send(targetUserID, InformationType.Chat, info);
            // The sender's own message is echoed locally here, and only the sender's input is cleared.
            this.ShowChatMsg(selfUserID, msg);
            this.textBox_Input.Text = "";
        }


        /// <summary>
        /// Touches controls, so it must run on the UI thread. It leaves the input box alone.
        /// </summary>
        public void  ShowChatMsg( string UserID, string msg)
        {
            // Each message takes two lines: a header with the sender ID and the local time, then
            // the text itself.
            this.richTextBox_Output.AppendText(UserID+"  "+ DateTime.Now.ToString()+   "\n" );
            this.richTextBox_Output.AppendText(msg + "\n");

            this.richTextBox_Output.ScrollToCaret();
        }

        private void button_Video_Click(object sender, EventArgs e)
        {
            targetUserID = this.textBox_TargetUserID.Text;
            Form_Video form_Video = new Form_Video(targetUserID);
            form_Video.Show();
        }
 

	}
}
