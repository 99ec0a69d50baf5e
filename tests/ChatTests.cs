/*
 * Drives the real client windows against a Server.exe child process run under mono. The
 * ServerProcess fixture starts the server once for the test class and waits until it accepts
 * connections. Each test then logs users on through Form_Login and wires the ClientHandler to the
 * new Form_Client. Results are checked by polling control text in WaitUntil, which also pumps the
 * message loop.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Client;
using ESPlus.Rapid;
using OMCS.Passive;
using Xunit;

/// <summary>Runs Server.exe, as its users start it, for the tests of one class.</summary>
public class ServerProcess : IDisposable
{
    private readonly Process server = Process.Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.exe"));

    public ServerProcess()
    {
        ChatTests.WaitUntil(() =>
        {
            // Port 2400 is the multimedia port Form_Login logs on to; each refused connect counts
            // as not ready yet and is retried.
            try { new TcpClient(ConfigurationManager.AppSettings["ServerIP"], 2400).Close(); return true; }
            catch (SocketException) { return false; }
        });
    }

    public void Dispose() { server.Kill(); }
}

public class ChatTests : IClassFixture<ServerProcess>
{
    internal static void WaitUntil(Func<bool> done)
    {
        // Polls every 20 ms for up to 20 seconds. DoEvents lets the windows run calls queued by
        // BeginInvoke, such as CameraConnector frames, which would otherwise never run on this
        // test thread.
        for (DateTime end = DateTime.Now.AddSeconds(20); !done(); Thread.Sleep(20))
        {
            Assert.True(DateTime.Now < end, "timed out");
            Application.DoEvents();
        }
    }

    /// <summary>
    /// Searches child controls recursively by Name; if none matches, indexing the empty array
    /// throws IndexOutOfRangeException.
    /// </summary>
    private static Control Find(Form form, string name) { return form.Controls.Find(name, true)[0]; }

    /// <summary>Logs a user on through the login window and opens the chat window, as Program.Main does.</summary>
    private static Form_Client LogOn(string userID, Action afterLogin = null)
    {
        IRapidPassiveEngine clientEngine = RapidEngineFactory.CreatePassiveEngine();
        ClientHandler clientHandler = new ClientHandler();
        Form_Login form_Login = new Form_Login(clientEngine, clientHandler);
        form_Login.Show();
        Find(form_Login, "textBox_UserID").Text = userID;
        ((Button)Find(form_Login, "button_Login")).PerformClick();
        Assert.Equal(userID, form_Login.SelfUserID);
        // The afterLogin callback runs after logon but before the chat window exists; the second
        // test sends its message in this gap.
        if (afterLogin != null) afterLogin();
        Form_Client form_Client = new Form_Client(clientEngine, form_Login.SelfUserID);
        // The second test expects text that reached the handler before this assignment to appear
        // in the window anyway.
        clientHandler.ClientForm = form_Client;
        form_Client.Show();
        return form_Client;
    }

    [Fact]
    public void TextSentByOneUserShowsAtTheOtherUnderTheSendersID()
    {
        Form_Client alice = LogOn("alice"), bob = LogOn("bob");
        // Bob's half-typed input must survive the incoming message, while Alice's input box must
        // be cleared by sending.
        Find(bob, "textBox_Input").Text = "半句";
        Find(alice, "textBox_TargetUserID").Text = "bob";
        Find(alice, "textBox_Input").Text = "你好，bob";
        ((Button)Find(alice, "button_Send")).PerformClick();

        WaitUntil(() => Find(bob, "richTextBox_Output").Text.Contains("你好，bob"));
        // Each received line starts with the sender's ID followed by two spaces.
        Assert.StartsWith("alice  ", Find(bob, "richTextBox_Output").Text);
        Assert.Equal("", Find(alice, "textBox_Input").Text);
        Assert.Equal("半句", Find(bob, "textBox_Input").Text);
    }

    [Fact]
    public void TextThatArrivesBeforeTheChatWindowOpensShowsInIt()
    {
        Form_Client erin = LogOn("erin");
        Form_Client dave = LogOn("dave", () =>
        {
            Find(erin, "textBox_TargetUserID").Text = "dave";
            Find(erin, "textBox_Input").Text = "早";
            ((Button)Find(erin, "button_Send")).PerformClick();
            // Gives the message time to reach dave's engine before his chat window is created.
            Thread.Sleep(500);
        });
        WaitUntil(() => Find(dave, "richTextBox_Output").Text.Contains("早"));
    }

    [Fact]
    public void VideoWindowConnectsToAnOnlineUserAndSaysWhenTheUserIsOffline()
    {
        LogOn("carol");
        Form_Video online = new Form_Video("carol"), offline = new Form_Video("nobody");
        online.Show();
        offline.Show();
        // The window titled for carol should report 正常 once connected, while the one for "nobody",
        // an ID that never logged on, should show the OwnerOffline result name.
        WaitUntil(() => online.Text == "视频：正常");
        WaitUntil(() => offline.Text == "视频：" + ConnectResult.OwnerOffline);
    }
}
