/*
 * Sets up the server process. It creates an ESPlus rapid server engine on port 2000, with a
 * ServerHandler for custom messages, and then an OMCS multimedia server on port 2400 with a
 * default user verifier and configuration. Finally it opens the Form_Server window.
 */
using System;
using System.Windows.Forms;
using ESPlus.Rapid;
using ESPlus.Application.CustomizeInfo;
using OMCS;
using OMCS.Passive;
using OMCS.Server;
namespace Server
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
           // 1. instantiate and initialize a ES+ server engine.
            IRapidServerEngine serverEngine = RapidEngineFactory.CreateServerEngine();
            // port: 2000
            ServerHandler sh = new ServerHandler();
            serverEngine.Initialize(2000, sh);

            // 2. initialize OMCS multimedia server.
            DefaultUserVerifier defaultVerifier = new DefaultUserVerifier();
            OMCSConfiguration config = new OMCSConfiguration(15, 15, EncodingQuality.Good);
            IMultimediaServer multiServer = MultimediaServerFactory.CreateMultimediaServer(2400, defaultVerifier, config, false);
            // Application.Run blocks here, so Main does not return until this form closes.
            Application.Run(new Form_Server());
        }
        
    }
}
