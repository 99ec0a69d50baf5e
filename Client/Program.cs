/*
 * Main creates one passive engine and one ClientHandler and shows the login dialog. It then builds
 * the chat form, hands that form to the handler and runs the message loop. ClientHandler receives
 * custom information on the engine's thread. Chat messages wait on a reset event until the form
 * exists, then move to the UI thread through Invoke and are decoded as UTF-8. Every query gets
 * null back.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using ESBasic;
using ESPlus.Rapid;
using ESPlus.Application.CustomizeInfo;
using Core;

namespace Client
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            IRapidPassiveEngine clientEngine = RapidEngineFactory.CreatePassiveEngine();

            ClientHandler clientHandler = new ClientHandler();
            Form_Login form_Login = new Form_Login(clientEngine, clientHandler);
            // ShowDialog blocks until the login window closes, and only after that is SelfUserID
            // read.
            form_Login.ShowDialog();
            Form_Client form_Client = new Form_Client(clientEngine, form_Login.SelfUserID);

            // A message that arrived after login waits in HandleInformation until this line.
            clientHandler.ClientForm = form_Client;
            
            Application.Run(form_Client);
        }
    }

    public class ClientHandler : ICustomizeHandler
    {
        private Form_Client clientForm; 
        /// <summary>
        /// The event starts unset and is set once by the ClientForm setter. It is never reset, so
        /// later waits return at once.
        /// </summary>
        private readonly ManualResetEvent clientFormReady = new ManualResetEvent(false);
        public Form_Client ClientForm
        {
            get { return clientForm; }
            set
            {
                clientForm = value;
                // Invoke needs the window handle, so it is made here on the UI thread.
                IntPtr handle = clientForm.Handle;
                clientFormReady.Set();
            }
        }

        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        {
            // Only Chat is handled. Other types are silently ignored.
            if (informationType == InformationType.Chat)
            {
                clientFormReady.WaitOne();
                if (clientForm.InvokeRequired)
                {
                    // Invoke is synchronous, so the engine's thread waits until the message is
                    // shown. On the UI thread this same method runs again and takes the else
                    // branch.
                    clientForm.Invoke(new CbGeneric<string, int, byte[]>(HandleInformation), sourceUserID, informationType, info);
                }
                else
                {
                    string msg = Encoding.UTF8.GetString(info);
                    clientForm.ShowChatMsg(sourceUserID, msg);
                }
            }
        }

        #region ICustomizeHandler 成员

        public byte[] HandleQuery(string sourceUserID, int informationType, byte[] info)
        {
            return null;
        }

        #endregion
    }
}
