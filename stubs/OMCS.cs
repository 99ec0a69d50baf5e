// Stand-in for the OMCS audio/video library (not served by any registry): a multimedia server, the
// client's manager with a simulated camera (it draws its frames, it captures nothing) and the
// control that shows another user's camera. It is unlicensed, like the library without a licence:
// the server ends every guest connection two minutes after it connected (TrialTimeout).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ESBasic;
using ESPlus.Rapid;
using OMCS.Passive;

namespace OMCS
{
    public enum EncodingQuality { Good }

    public class OMCSConfiguration
    {
        internal readonly int CameraFramerate;

        public OMCSConfiguration(int cameraFramerate, int desktopFramerate, EncodingQuality quality)
        {
            CameraFramerate = cameraFramerate;
        }
    }

    /// <summary>Message types. The server answers a guest with a ConnectResult, then Frame or Ended.</summary>
    internal static class Link
    {
        public const int Owner = 0, Guest = 1, Frame = 2, Ended = 3;
    }
}

namespace OMCS.Server
{
    public interface IUserVerifier
    {
        bool VerifyUser(string userID);
    }

    public class DefaultUserVerifier : IUserVerifier
    {
        public bool VerifyUser(string userID) { return true; }
    }

    public interface IMultimediaServer { }

    public static class MultimediaServerFactory
    {
        /// <summary>
        /// The securityLogEnabled flag is ignored in this stub, whereas OMCS uses it to switch its
        /// security log on.
        /// </summary>
        public static IMultimediaServer CreateMultimediaServer(int port, IUserVerifier verifier, OMCSConfiguration config, bool securityLogEnabled)
        {
            return new MultimediaServer(port, verifier, config);
        }
    }

    internal class MultimediaServer : IMultimediaServer
    {
        private const int TrialSpanMs = 2 * 60 * 1000;
        // Each online owner's guests. One lock guards the map and every list.
        private readonly Dictionary<string, List<Peer>> owners = new Dictionary<string, List<Peer>>();

        public MultimediaServer(int port, IUserVerifier verifier, OMCSConfiguration config)
        {
            Peer.Listen(port, peer =>
            {
                string userID, unused; int type; byte[] data;
                if (!peer.Receive(out userID, out type, out data)) return;
                if (type == Link.Guest)
                {
                    ServeGuest(peer, userID);
                    return;
                }
                if (!verifier.VerifyUser(userID)) return;
                List<Peer> guests = new List<Peer>();
                lock (owners) owners[userID] = guests;
                peer.Send(userID, config.CameraFramerate, new byte[0]);
                try
                {
                    while (peer.Receive(out unused, out type, out data))
                        lock (owners) foreach (Peer guest in guests) guest.Send("", Link.Frame, data);
                }
                finally
                {
                    lock (owners)
                    {
                        owners.Remove(userID);
                        foreach (Peer guest in guests) End(guest, ConnectorDisconnectedType.OwnerOffline);
                    }
                }
            });
        }

        private void ServeGuest(Peer guest, string ownerID)
        {
            List<Peer> guests;
            lock (owners)
            {
                if (owners.TryGetValue(ownerID, out guests)) guests.Add(guest);
                guest.Send("", (int)(guests == null ? ConnectResult.OwnerOffline : ConnectResult.Succeed), new byte[0]);
            }
            if (guests == null) return;
            using (new System.Threading.Timer(_ => End(guest, ConnectorDisconnectedType.TrialTimeout), null, TrialSpanMs, Timeout.Infinite))
            {
                string unused; int type; byte[] data;
                while (guest.Receive(out unused, out type, out data)) { }
            }
            lock (owners) guests.Remove(guest);
        }

        private static void End(Peer guest, ConnectorDisconnectedType type)
        {
            guest.Send("", Link.Ended, new[] { (byte)type });
            guest.Close();
        }
    }
}

namespace OMCS.Passive
{
    public enum ConnectResult { Succeed, OwnerOffline }

    public enum ConnectorDisconnectedType { OwnerOffline, ServerDisconnected, TrialTimeout }

    public interface IMultimediaManager
    {
        void Initialize(string userID, string serverIP, int serverPort);
    }

    public static class MultimediaManagerFactory
    {
        internal static readonly MultimediaManager Singleton = new MultimediaManager();

        public static IMultimediaManager GetSingleton() { return Singleton; }
    }

    internal class MultimediaManager : IMultimediaManager
    {
        internal string ServerIP;
        internal int ServerPort;

        /// <summary>Logs the user on as an owner, then its camera sends a frame at the server's frame rate.</summary>
        public void Initialize(string userID, string serverIP, int serverPort)
        {
            Peer owner = new Peer(new TcpClient(serverIP, serverPort));
            string unused; int framerate; byte[] data;
            owner.Send(userID, Link.Owner, new byte[0]);
            if (!owner.Receive(out unused, out framerate, out data)) throw new IOException("多媒体服务器拒绝了登录");
            ServerIP = serverIP;
            ServerPort = serverPort;
            Peer.Start(() =>
            {
                for (int count = 0; owner.Client.Connected; count++)
                {
                    using (Bitmap frame = new Bitmap(160, 120))
                    using (Graphics graphics = Graphics.FromImage(frame))
                    using (MemoryStream png = new MemoryStream())
                    {
                        graphics.Clear(Color.SteelBlue);
                        graphics.DrawString(userID + "\n" + count, SystemFonts.DefaultFont, Brushes.White, 8, 8);
                        frame.Save(png, ImageFormat.Png);
                        owner.Send("", Link.Frame, png.ToArray());
                    }
                    Thread.Sleep(1000 / framerate);
                }
            });
        }
    }
}

namespace OMCS.Passive.Video
{
    public class CameraConnector : Control
    {
        private Peer peer;
        private volatile bool disconnecting;

        public bool AutoSynchronizeVideoToAudio { get; set; }
        public bool DrawBadFrame { get; set; }
        public int MaxIdleSpan4BlackScreen { get; set; }
        public int WaitOwnerOnlineSpanInSecs { get; set; }

        public event CbGeneric<ConnectResult> ConnectEnded;
        public event CbGeneric<ConnectorDisconnectedType> Disconnected;

        public CameraConnector()
        {
            BackgroundImageLayout = ImageLayout.Zoom;
            DoubleBuffered = true;
        }

        /// <summary>Connects on a thread of its own to the manager's server; events come from that thread.</summary>
        public void BeginConnect(string ownerID)
        {
            MultimediaManager manager = MultimediaManagerFactory.Singleton;
            Peer.Start(() =>
            {
                ConnectorDisconnectedType type = ConnectorDisconnectedType.ServerDisconnected;
                try
                {
                    peer = new Peer(new TcpClient(manager.ServerIP, manager.ServerPort));
                    peer.Send(ownerID, Link.Guest, new byte[0]);
                    string unused; int kind; byte[] data;
                    while (!disconnecting && peer.Receive(out unused, out kind, out data))
                    {
                        if (kind == Link.Frame) ShowFrame(Image.FromStream(new MemoryStream(data)));
                        else if (kind == Link.Ended)
                        {
                            type = (ConnectorDisconnectedType)data[0];
                            break;
                        }
                        else
                        {
                            ConnectEnded?.Invoke((ConnectResult)kind);
                            if (kind != (int)ConnectResult.Succeed) return;
                        }
                    }
                }
                catch (SocketException) { }
                finally { peer?.Close(); }
                if (!disconnecting) Disconnected?.Invoke(type);
            });
        }

        private void ShowFrame(Image frame)
        {
            try
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    Image old = BackgroundImage;
                    BackgroundImage = frame;
                    old?.Dispose();
                }));
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>Ends the connection; raises nothing.</summary>
        public void Disconnect()
        {
            disconnecting = true;
            peer?.Close();
        }
    }
}
