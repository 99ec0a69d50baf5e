/*
 * A window that shows a remote user's camera. The constructor builds the connector control,
 * subscribes to its ConnectEnded and Disconnected events and only then starts the connection, so
 * the outcome cannot be missed. Those events can arrive on another thread, so each handler
 * re-posts itself to the UI thread before it updates the title. Closing the window disconnects the
 * connector and then disposes it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ESBasic;

namespace Client
{
	 public class Form_Video : Form
	{
		private OMCS.Passive.Video.CameraConnector cameraConnector;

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
		    this.cameraConnector = new OMCS.Passive.Video.CameraConnector();
		    this.SuspendLayout();
			// 
			// cameraConnector
			// 
		    this.cameraConnector.AutoSynchronizeVideoToAudio = true;
		    this.cameraConnector.BackColor = System.Drawing.Color.Black;
		    this.cameraConnector.DrawBadFrame = false;
		    this.cameraConnector.Location = new System.Drawing.Point(13, 13);
		    this.cameraConnector.Margin = new System.Windows.Forms.Padding(4);
		    this.cameraConnector.MaxIdleSpan4BlackScreen = 300;
		    this.cameraConnector.Name = "cameraConnector";
		    this.cameraConnector.Size = new System.Drawing.Size(256, 229);
		    this.cameraConnector.TabIndex = 0;
		    this.cameraConnector.WaitOwnerOnlineSpanInSecs = 0;
			// 
			// Form_Video
			// 
		    this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.ClientSize = new System.Drawing.Size(282, 255);
		    this.Controls.Add(this.cameraConnector);
		    this.Name = "Form_Video";
		    this.Text = "Form_Video";
		    this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_Video_FormClosed);
		    this.ResumeLayout(false);

		}
		private IContainer components = null;

		 public Form_Video(string targetUserID)
		 {
			InitializeComponent();
			
			// The handlers are attached before BeginConnect so that a quick result still reaches
			// them.
			cameraConnector.ConnectEnded += new CbGeneric<OMCS.Passive.ConnectResult>(cameraConnector_ConnectEnded);
			cameraConnector.Disconnected += new CbGeneric<OMCS.Passive.ConnectorDisconnectedType>(cameraConnector_Disconnected);

			cameraConnector.BeginConnect(targetUserID);
             
		 }

		 private void cameraConnector_Disconnected(OMCS.Passive.ConnectorDisconnectedType connectorDisconnectedType)
		 {
			 if (this.InvokeRequired)
			 {
				 // BeginInvoke queues this same method on the UI thread. There InvokeRequired is
				 // false, so the else branch runs.
				 this.BeginInvoke(new CbGeneric<OMCS.Passive.ConnectorDisconnectedType>(cameraConnector_Disconnected), connectorDisconnectedType);
			 }
			 else
			 {
				 this.Text = string.Format("视频：断开，{0}", connectorDisconnectedType);

				 if (connectorDisconnectedType == OMCS.Passive.ConnectorDisconnectedType.TrialTimeout)
				 {
					 MessageBox.Show("Trial Timeout");
				 }
			 }
		 }

		 private void cameraConnector_ConnectEnded(OMCS.Passive.ConnectResult result)
		 {
			 if (this.InvokeRequired)
			 {
				 this.BeginInvoke(new CbGeneric<OMCS.Passive.ConnectResult>(cameraConnector_ConnectEnded), result);
			 }
			 else
			 {
				 this.Text = string.Format("视频：{0}", result == OMCS.Passive.ConnectResult.Succeed ? "正常" : result.ToString());
			 }
		 }

		 private void Form_Video_FormClosed(object sender, FormClosedEventArgs e)
		 {
			 // Disconnect runs before Dispose, while the connector is still usable.
			 cameraConnector.Disconnect();
			 cameraConnector.Dispose();
		 }
 
	}
}
