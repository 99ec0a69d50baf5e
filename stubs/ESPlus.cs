// Stand-in for the ESPlus messaging library (not served by any registry): a small TCP engine.
// Users log on to the server by ID; a message to another user is handed on by the server, one
// with a blank target goes to the server's handler. On the wire each message is a user ID, a
// type and a block of bytes (see Peer), which the OMCS stand-in uses too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESPlus.Application.CustomizeInfo;

namespace ESPlus.Application.CustomizeInfo
{
    public interface ICustomizeHandler
    {
        void HandleInformation(string sourceUserID, int informationType, byte[] info);
        byte[] HandleQuery(string sourceUserID, int informationType, byte[] info);
    }
}

namespace ESPlus.Rapid
{
    public enum LogonResult { Succeed, EmptyUserID, HadLoggedOn }

    public interface ICustomizeOutter
    {
        void Send(string targetUserID, int informationType, byte[] info);
    }

    public interface IRapidServerEngine
    {
        void Initialize(int port, ICustomizeHandler handler);
    }

    public interface IRapidPassiveEngine
    {
        ICustomizeOutter CustomizeOutter { get; }
        LogonResult Initialize(string userID, string serverIP, int serverPort, ICustomizeHandler handler);
    }

    public static class RapidEngineFactory
    {
        public static IRapidServerEngine CreateServerEngine() { return new ServerEngine(); }
        public static IRapidPassiveEngine CreatePassiveEngine() { return new PassiveEngine(); }
    }

    internal class ServerEngine : IRapidServerEngine
    {
        private readonly Dictionary<string, Peer> users = new Dictionary<string, Peer>();

        public void Initialize(int port, ICustomizeHandler handler)
        {
            Peer.Listen(port, peer =>
            {
                string userID, targetUserID; int type; byte[] info;
                if (!peer.Receive(out userID, out type, out info)) return;
                LogonResult result = LogonResult.Succeed;
                lock (users)
                {
                    if (string.IsNullOrWhiteSpace(userID)) result = LogonResult.EmptyUserID;
                    else if (users.ContainsKey(userID)) result = LogonResult.HadLoggedOn;
                    else users[userID] = peer;
                }
                peer.Send(userID, (int)result, new byte[0]);
                if (result != LogonResult.Succeed) return;
                try
                {
                    while (peer.Receive(out targetUserID, out type, out info))
                    {
                        Peer target = null;
                        if (targetUserID == "") handler.HandleInformation(userID, type, info);
                        else lock (users) users.TryGetValue(targetUserID, out target);
                        if (target != null) target.Send(userID, type, info);
                    }
                }
                finally { lock (users) users.Remove(userID); }
            });
        }
    }

    internal class PassiveEngine : IRapidPassiveEngine, ICustomizeOutter
    {
        private Peer peer;

        public ICustomizeOutter CustomizeOutter { get { return this; } }

        public LogonResult Initialize(string userID, string serverIP, int serverPort, ICustomizeHandler handler)
        {
            Peer logon = new Peer(new TcpClient(serverIP, serverPort));
            string sourceUserID; int type; byte[] info;
            logon.Send(userID, 0, new byte[0]);
            if (!logon.Receive(out sourceUserID, out type, out info)) throw new IOException("服务器断开了连接");
            if ((LogonResult)type != LogonResult.Succeed)
            {
                logon.Close();
                return (LogonResult)type;
            }
            peer = logon;
            Peer.Start(() =>
            {
                while (logon.Receive(out sourceUserID, out type, out info)) handler.HandleInformation(sourceUserID, type, info);
            });
            return LogonResult.Succeed;
        }

        public void Send(string targetUserID, int informationType, byte[] info)
        {
            peer.Send(targetUserID, informationType, info);
        }
    }

    /// <summary>
    /// One TCP connection. Sends may come from several threads; a closed connection drops them.
    /// </summary>
    internal class Peer
    {
        public readonly TcpClient Client;
        private readonly BinaryReader reader;
        private readonly BinaryWriter writer;

        public Peer(TcpClient client)
        {
            Client = client;
            reader = new BinaryReader(client.GetStream());
            writer = new BinaryWriter(client.GetStream());
        }

        /// <summary>Accepts connections on background threads, one thread a connection.</summary>
        public static void Listen(int port, Action<Peer> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Start(() =>
            {
                while (true)
                {
                    Peer peer = new Peer(listener.AcceptTcpClient());
                    Start(() => { try { serve(peer); } finally { peer.Close(); } });
                }
            });
        }

        public static void Start(ThreadStart body)
        {
            new Thread(body) { IsBackground = true }.Start();
        }

        public void Send(string userID, int type, byte[] data)
        {
            lock (writer)
            {
                try
                {
                    writer.Write(userID ?? "");
                    writer.Write(type);
                    writer.Write(data.Length);
                    writer.Write(data);
                    writer.Flush();
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            }
        }

        /// <summary>Returns false once the connection has closed.</summary>
        public bool Receive(out string userID, out int type, out byte[] data)
        {
            try
            {
                userID = reader.ReadString();
                type = reader.ReadInt32();
                data = reader.ReadBytes(reader.ReadInt32());
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                userID = null; type = 0; data = null;
                return false;
            }
        }

        public void Close()
        {
            Client.Close();
        }
    }
}
