using ESPlus.Application.CustomizeInfo;
using OMCS.Passive;
using OMCS.Server;

namespace Server
{
    //implement ICustomizeHandler
    partial class ServerHandler : ICustomizeHandler
    {
        /// <summary>
        /// Receives the messages whose target is blank. No client job sends one, so nothing is done.
        /// </summary>
        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        {
        }

        public byte[] HandleQuery(string sourceUserID, int informationType, byte[] info)
        {
            return null;
        }
    }


}
